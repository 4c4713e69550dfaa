using System.Collections.Generic;

/// <summary>
/// Holds the scene entries of SceneData.xml: &lt;scenes&gt; with one &lt;scene&gt; element per
/// scene, its fields as child elements.
/// </summary>
public class HdSceneDataManager : Singleton<HdSceneDataManager>
{
	private List<SceneData> mDataList = new List<SceneData>();

	public List<SceneData> DataList
	{
		get
		{
			return mDataList;
		}
	}

	public void OnDataLoaded(object data, string filePath)
	{
		mDataList = DataLoader.Load<SceneData>(data, filePath, "scene");
	}

	/// <summary>
	/// The entry of the named scene, or null.
	/// </summary>
	public SceneData GetDataById(string sceneName)
	{
		return mDataList.Find(x => x.Scene == sceneName);
	}
}
