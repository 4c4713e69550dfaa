[System.Serializable]
public enum MissionEndResult
{
	Win,
	Fail
}
