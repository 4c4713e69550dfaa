/// <summary>
/// One scene entry of SceneData.xml: the scene's name, the game mode built for it, the folder of
/// its event prefabs, and whether the debug level select lists it.
/// </summary>
public class SceneData : BaseData
{
	public string Scene;
	public GameMode.eMode Mode;
	public string EventsFolderPath;
	public bool ShowInLevelSelect;

	/// <summary>
	/// Missions are played in MainGame scenes only.
	/// </summary>
	public bool IsGameScene
	{
		get
		{
			return Mode == GameMode.eMode.MainGame;
		}
	}
}
