/// <summary>
/// Two mission outcomes; Success and Failure are aliases equal to Win (0) and Fail (1).
/// </summary>
[System.Serializable]
public enum MissionEndResult
{
	Win,
	Fail,
	Success = Win,
	Failure = Fail
}
