/*
 * Builds a debug list with one button per scene whose data has ShowInLevelSelect set, labelled
 * with the scene name. Pressing a button looks up that scene's data, makes the first mission found
 * whose scene_name matches it the current mission, and loads the scene.
 */
using System.Collections.Generic;
using UnityEngine;

public class LevelSelect : GameMode
{
    GameObject mCenterList;
    UIGrid mScrollList;


    public LevelSelect()
    {
        mMode = eMode.LevelSelect;
    }

    ~LevelSelect()
    {
    }

    public override void Destroy()
    {
        if (mCenterList != null)
        {
            GameObject.DestroyImmediate(mCenterList);
        }
        mCenterList = null;
        mScrollList = null;
    }

    public override void Update(float deltaTime)
    {
    }

    public override void LateUpdate()
    {
    }


    // --------------------------- //
    // public member method
    // --------------------------- //
    public override void OnAllAssetsLoaded()
    {
        CreateLevelButtons();

        Main.Instance.Nui.CloseShopOverlay();
    }
    
    void CreateLevelButtons()
    {
        List<SceneData> sceneDataList = Singleton<HdSceneDataManager>.Instance.DataList;

        mCenterList = GameObject.Instantiate(Resources.Load("Debug/Prefabs/DebugCenterList")) as GameObject;
        Util.SetParentAndReset(mCenterList.transform, Main.Instance.GetUIAnchorBySide(UIAnchor.Side.Center).transform);
        // Doubles the list's local scale after it is attached to the center anchor.
        mCenterList.transform.localScale *= 2f;
        GameObject listBg = HdGameObjectUtils.FindChildRecursively(mCenterList, "CenterListBg");
        GameObject listItemsObj = GameObject.Instantiate(Resources.Load("Debug/Prefabs/DebugItems")) as GameObject;
        Util.SetParentAndReset(listItemsObj.transform, listBg.transform);
        listItemsObj.transform.localPosition = Vector3.zero;
        // The grid on the items object arranges the buttons; Reposition runs once, after all of
        // them are added.
        mScrollList = listItemsObj.GetComponent<UIGrid>();
        GameObject buttonTemplate = Resources.Load("Debug/Prefabs/DebugButton") as GameObject;
        
        foreach (SceneData sceneData in sceneDataList)
        {
            if (!sceneData.ShowInLevelSelect)
            {
                continue;
            }
            GameObject buttonObj = GameObject.Instantiate(buttonTemplate) as GameObject;
            Util.SetParentAndReset(buttonObj.transform, listItemsObj.transform);
            UIButton button = buttonObj.GetComponentInChildren<UIButton>();
            buttonObj.GetComponentInChildren<UILabel>().text = sceneData.Scene;

            // The scene name serves as both label and user data, so the handler can look the scene
            // up by it.
            button.SetDelegate(OnPressLevelButton, sceneData.Scene);
        }

        mScrollList.Reposition();

    }

    void OnPressLevelButton(UIButton button, string buttonID, string sceneName)
    {
        SceneData sceneData = Singleton<HdSceneDataManager>.Instance.GetDataById(sceneName);
        if (sceneData != null)
        {
            // Stops at the first matching mission in enumeration order. If none matches, the
            // previously current mission stays set.
            foreach (KeyValuePair<string, MissionData> data in Main.Instance.Data.missions)
            {
                if (data.Value.scene_name == sceneData.Scene)
                {
                    Singleton<MissionManager>.Instance.CurrentMissionData = data.Value;
                    break;
                }
            }

            // The scene loads whether or not a mission matched.
            Main.Instance.LoadScene(sceneData.Scene);
        }
    }

}
