/*
 * Builds a mission-selection menu once all assets are loaded. A panel prefab is placed under the
 * center UI anchor and its five grids are emptied. Tier buttons are then generated from the
 * mission table grouped by tier, along with fixed Home, Invasion and PVE buttons. A tier or
 * Invasion button passes its user-data string to CreateLevelButtons, which refills the mission
 * grid with one button per matching mission; the PVE button does the same for PVEEvent missions. A
 * mission button stores that mission in MissionManager and asks AppGame to start it when the
 * mission's scene data exists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class LTMMissionSelect : GameMode
{
    /// <summary>
    /// Root of the instantiated panel; every grid lookup searches under it, and Destroy removes it.
    /// </summary>
    GameObject mTierRoot;
    /// <summary>
    /// Grid holding the Home button and the Challenge/Rare tier buttons; its cell size also sizes
    /// the Home and PVE buttons.
    /// </summary>
    UIGrid mLTMTierScrollList;
    /// <summary>
    /// Grid holding the Grind tier buttons, the Invasion button and the PVE button.
    /// </summary>
    UIGrid mGrindTierScrollList;
    /// <summary>
    /// Only its cell width and height are read, to size the Invasion button.
    /// </summary>
    UIGrid mInvasionScrollList;
    UIGrid mGroupScrollList;
    /// <summary>
    /// Reassigned each time the mission grid is rebuilt; its cell size sizes every mission button.
    /// </summary>
    UIGrid mMissionScrollList;


    public LTMMissionSelect()
    {
        mMode = eMode.LTMMissionSelect;
    }

    ~LTMMissionSelect()
    {
    }

    /// <summary>
    /// DestroyImmediate removes the panel at once rather than at the end of the frame, taking every
    /// grid and button under it along.
    /// </summary>
    public override void Destroy()
    {
        if (mTierRoot != null)
        {
            GameObject.DestroyImmediate(mTierRoot);
        }
        // The field is cleared even when the panel was already null, so a second Destroy call
        // skips DestroyImmediate.
        mTierRoot = null;
        mLTMTierScrollList = null;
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
        // The panel must exist before any press handler runs, because they all search under
        // mTierRoot.
        CreateTierButtons();
        Main.Instance.Nui.CloseShopOverlay();
    }

    void CreateTierButtons()
    {
        mTierRoot = GameObject.Instantiate(Resources.Load("Debug/Prefabs/LTMMissionList")) as GameObject;
        Util.SetParentAndReset(mTierRoot.transform, Main.Instance.GetUIAnchorBySide(UIAnchor.Side.Center).transform);
        // Multiplies the panel's local scale by 1.3 on every axis after it is attached to the
        // center anchor.
        mTierRoot.transform.localScale *= 1.3f;
        Transform gridObj;

        GameObject ltmTierGrid = HdGameObjectUtils.FindChildRecursively(mTierRoot, "LTMTierGrid");
        mLTMTierScrollList = ltmTierGrid.GetComponent<UIGrid>();
        // Removes any children the prefab's grid already holds by always taking child 0.
        // Unparenting first is required: Destroy only takes effect at the end of the frame, so
        // without it childCount would never drop and the loop would not end.
        while (ltmTierGrid.transform.childCount > 0)
        {
            gridObj = ltmTierGrid.transform.GetChild(0);
            gridObj.parent = null;
            GameObject.Destroy(gridObj.gameObject);
        }

        GameObject grindTierGrid = HdGameObjectUtils.FindChildRecursively(mTierRoot, "GrindTierGrid");
        mGrindTierScrollList = grindTierGrid.GetComponent<UIGrid>();
        while (grindTierGrid.transform.childCount > 0)
        {
            gridObj = grindTierGrid.transform.GetChild(0);
            gridObj.parent = null;
            GameObject.Destroy(gridObj.gameObject);
        }

        GameObject invasionTierGrid = HdGameObjectUtils.FindChildRecursively(mTierRoot, "InvasionTierGrid");
        mInvasionScrollList = invasionTierGrid.GetComponent<UIGrid>();
        while (invasionTierGrid.transform.childCount > 0)
        {
            gridObj = invasionTierGrid.transform.GetChild(0);
            gridObj.parent = null;
            GameObject.Destroy(gridObj.gameObject);
        }

        // The group grid is emptied the same way but receives no buttons here.
        GameObject groupGrid = HdGameObjectUtils.FindChildRecursively(mTierRoot, "GroupGrid");
        while (groupGrid.transform.childCount > 0)
        {
            gridObj = groupGrid.transform.GetChild(0);
            gridObj.parent = null;
            GameObject.Destroy(gridObj.gameObject);
        }

        GameObject missionGrid = HdGameObjectUtils.FindChildRecursively(mTierRoot, "MissionGrid");
        while (missionGrid.transform.childCount > 0)
        {
            gridObj = missionGrid.transform.GetChild(0);
            gridObj.parent = null;
            GameObject.Destroy(gridObj.gameObject);
        }

        // load tiers from missions
        GameObject template = Resources.Load("Debug/Prefabs/MissionButton") as GameObject;
        // Home is added before the tier buttons, so it is the first child of the LTM tier grid.
        AddHomeButton(ltmTierGrid, template);

        List<MissionData> missions;
        // Only menu-visible missions of class Challenge1, Challenge2 or Rare count. Grouping by
        // tier gives one button per distinct tier; for example, missions with tiers 1, 1 and 3
        // produce buttons labelled 1 and 3.
        missions = Main.Instance.Data.missions.Values.Where(m => m.showInMenu && (m.GetMissionClass() == MissionData.MissionClass.Challenge1 || m.GetMissionClass() == MissionData.MissionClass.Challenge2 || m.GetMissionClass() == MissionData.MissionClass.Rare)).ToList();
        Dictionary<int, List<MissionData>> mTierMissionData = missions.GroupBy(m => m.tier).ToDictionary(g => g.Key, g => g.ToList()); ;        
        foreach(KeyValuePair<int, List<MissionData>> entry in mTierMissionData)
        {
            // tier buttons
            GameObject buttonObj = GameObject.Instantiate(template) as GameObject;
            buttonObj.transform.SetParent(ltmTierGrid.transform);
            buttonObj.transform.localPosition = new Vector3(0f, 0f, -2f);
            buttonObj.transform.localScale = Vector3.one;
            UIImageButton button = buttonObj.GetComponentInChildren<UIImageButton>();
            buttonObj.GetComponentInChildren<UILabel>().text = entry.Key.ToString();
            buttonObj.GetComponentInChildren<UILabel>().color = Color.white;
            // The sprite is scaled and the collider resized to one grid cell, so the visible area
            // and the clickable area match.
            Vector3 size = new Vector3(mLTMTierScrollList.cellWidth, mLTMTierScrollList.cellHeight, 1f);
            buttonObj.GetComponentInChildren<UISprite>().transform.localScale = size;
            buttonObj.GetComponent<BoxCollider>().size = size;
            // The user data joins the tier and a class tag, for example "3,LTM" for tier 3, and
            // CreateLevelButtons splits it back on the comma.
            button.SetDelegateForButtonClicked(OnPressTierButton, entry.Key.ToString() + ",LTM");
        }


        mLTMTierScrollList.ResetGrid();
        mLTMTierScrollList.Reposition();


        missions.Clear();
        mTierMissionData.Clear();
        // Repeats the grouping for menu-visible Grind missions, whose buttons carry data such as
        // "2,Grind".
        missions = Main.Instance.Data.missions.Values.Where(m => m.showInMenu && m.GetMissionClass() == MissionData.MissionClass.Grind).ToList();
        mTierMissionData = missions.GroupBy(m => m.tier).ToDictionary(g => g.Key, g => g.ToList());
        foreach (KeyValuePair<int, List<MissionData>> entry in mTierMissionData)
        {
            // tier buttons
            GameObject buttonObj = GameObject.Instantiate(template) as GameObject;
            buttonObj.transform.SetParent(grindTierGrid.transform);
            buttonObj.transform.localPosition = new Vector3(0f, 0f, -2f);
            buttonObj.transform.localScale = Vector3.one;
            UIImageButton button = buttonObj.GetComponentInChildren<UIImageButton>();
            buttonObj.GetComponentInChildren<UILabel>().text = entry.Key.ToString();
            buttonObj.GetComponentInChildren<UILabel>().color = Color.white;
            Vector3 size = new Vector3(mGrindTierScrollList.cellWidth, mGrindTierScrollList.cellHeight, 1f);
            buttonObj.GetComponentInChildren<UISprite>().transform.localScale = size;
            buttonObj.GetComponent<BoxCollider>().size = size;
            button.SetDelegateForButtonClicked(OnPressTierButton, entry.Key.ToString() + ",Grind");
        }

        mLTMTierScrollList.ResetGrid();
        mLTMTierScrollList.Reposition();


        // For Invasion buttons
        missions.Clear();
        mTierMissionData.Clear();
        missions = Main.Instance.Data.missions.Values.Where(m => m.showInMenu && m.GetMissionClass() == MissionData.MissionClass.Invasion).ToList();
        mTierMissionData = missions.GroupBy(m => m.tier).ToDictionary(g => g.Key, g => g.ToList());

        // A single Invasion button is created however many Invasion missions exist, even none. Its
        // user data has no comma and is handled as a special case by CreateLevelButtons.
        GameObject invasionButtonObj = GameObject.Instantiate(template) as GameObject;
        invasionButtonObj.transform.SetParent(grindTierGrid.transform);
        invasionButtonObj.transform.localPosition = new Vector3(0f, 0f, -2f);
        invasionButtonObj.transform.localScale = Vector3.one;
        UIImageButton invasionButton = invasionButtonObj.GetComponentInChildren<UIImageButton>();
        invasionButtonObj.GetComponentInChildren<UILabel>().text = "Invasion";
        invasionButtonObj.GetComponentInChildren<UILabel>().color = Color.white;
        Vector3 invasionSize = new Vector3(mInvasionScrollList.cellWidth, mInvasionScrollList.cellHeight, 1f);
        invasionButtonObj.GetComponentInChildren<UISprite>().transform.localScale = invasionSize;
        invasionButtonObj.GetComponent<BoxCollider>().size = invasionSize;
        invasionButton.SetDelegateForButtonClicked(OnPressTierButton, "Invasion");

        // Lays out the grind tier grid, which by now holds the Grind tier buttons and the Invasion
        // button.
        mGrindTierScrollList.ResetGrid();
        mGrindTierScrollList.Reposition();

        // PVE
        AddPVEButton(grindTierGrid, template);


    }

    /// <summary>
    /// Parses the user data: "3,Grind" gives tierId 3 and class "Grind", while "Invasion" leaves
    /// tierId at 0. Any other string without a comma makes split[1] throw, and a non-numeric tier
    /// makes int.Parse throw.
    /// </summary>
    void CreateLevelButtons(string userData) // userData = "tier,missionClass" or "Invasion"
    {
        string missionClass = string.Empty;
        int tierId = 0;
        if (userData == "Invasion")
        {
            missionClass = "Invasion";
        }
        else
        {
            string[] split = userData.Split(',');
            tierId = int.Parse(split[0]);
            missionClass = split[1];
        }

        GameObject missionGrid = HdGameObjectUtils.FindChildRecursively(mTierRoot, "MissionGrid");
        mMissionScrollList = missionGrid.GetComponent<UIGrid>();
        Transform gridObj;
        // Clears the previous tier's mission buttons, using the same unparent-then-destroy loop as
        // above.
        while (missionGrid.transform.childCount > 0)
        {
            gridObj = missionGrid.transform.GetChild(0);
            gridObj.parent = null;
            GameObject.Destroy(gridObj.gameObject);
        }
        GameObject template = Resources.Load("Debug/Prefabs/MissionButton") as GameObject;

        // create new level buttons
        List<MissionData> missions = null;

        if (missionClass == "LTM")
        {
            missions = Main.Instance.Data.missions.Values.Where(m => m.tier == tierId && m.showInMenu && (m.GetMissionClass() == MissionData.MissionClass.Rare || m.GetMissionClass() == MissionData.MissionClass.Challenge1 || m.GetMissionClass() == MissionData.MissionClass.Challenge2)).ToList();

        }
        else if (missionClass == "Invasion")
        {
            // Unlike the other branches, this query ignores tier and showInMenu, so every Invasion
            // mission gets a button.
            missions = Main.Instance.Data.missions.Values.Where(m => m.GetMissionClass() == MissionData.MissionClass.Invasion).ToList();

        }
        else
        {
            // Any class string other than "LTM" or "Invasion" falls through to this Grind query.
            missions = Main.Instance.Data.missions.Values.Where(m => m.tier == tierId && m.showInMenu && m.GetMissionClass() == MissionData.MissionClass.Grind).ToList();
        }






        for (int i = 0; i < missions.Count; ++i)
        {
            GameObject buttonObj = GameObject.Instantiate(template) as GameObject;
            buttonObj.transform.SetParent(missionGrid.transform);
            buttonObj.transform.localPosition = new Vector3(0f, 0f, -2f);
            buttonObj.transform.localScale = Vector3.one;
            UIImageButton button = buttonObj.GetComponentInChildren<UIImageButton>();
            // The label shows the mission id followed by its localized display name. Only the id
            // is passed as user data, so OnPressLevelButton can look the mission up by key.
            buttonObj.GetComponentInChildren<UILabel>().text = missions[i].id + ":" + Singleton<HdLocalizationManager>.Instance.Localize(missions[i].display_name);
            buttonObj.GetComponentInChildren<UILabel>().color = Color.white;
            Vector3 size = new Vector3(mMissionScrollList.cellWidth, mMissionScrollList.cellHeight, 1f);
            buttonObj.GetComponentInChildren<UISprite>().transform.localScale = size;
            buttonObj.GetComponent<BoxCollider>().size = size;
            button.SetDelegateForButtonClicked(OnPressLevelButton, missions[i].id);
        }

        mMissionScrollList.ResetGrid();
        mMissionScrollList.Reposition();
    }

    void OnPressTierButton(UIImageButton button, string buttonID, string userData)
    {
        CreateLevelButtons(userData);
    }

    void OnPressLevelButton(UIImageButton button, string buttonID, string missionName)
    {


        // The mission is stored as current before the scene check, so it stays set even when no
        // scene data is found and nothing starts.
        Singleton<MissionManager>.Instance.CurrentMissionData = Main.Instance.Data.missions[missionName];
        SceneData sceneData = Singleton<HdSceneDataManager>.Instance.GetDataById(Singleton<MissionManager>.Instance.CurrentMissionData.scene_name);

        if (sceneData != null)
        {
            // Starts the stored mission at Normal difficulty.
            Main.Instance.AppGame.TryGoToGameLevel(Singleton<MissionManager>.Instance.CurrentMissionData,Mission.Difficulty.Normal);
        }
    }


    /// <summary>
    /// Adds a button sized to the LTM tier grid's cells that loads the Home scene; its user data is
    /// null because the handler ignores it.
    /// </summary>
    void AddHomeButton(GameObject scrollListObj, GameObject buttonPrefab)
    {
        GameObject buttonObj = GameObject.Instantiate(buttonPrefab) as GameObject;
        Util.SetParentAndReset(buttonObj.transform, scrollListObj.transform);
        UIImageButton button = buttonObj.GetComponentInChildren<UIImageButton>();
        buttonObj.GetComponentInChildren<UILabel>().text = "Home" + "\n";
        buttonObj.GetComponentInChildren<UILabel>().color = Color.white;
        Vector3 size = new Vector3(mLTMTierScrollList.cellWidth, mLTMTierScrollList.cellHeight, 1f);
        buttonObj.GetComponentInChildren<UISprite>().transform.localScale = size;
        buttonObj.GetComponent<BoxCollider>().size = size;
        button.SetDelegateForButtonClicked(OnPressHomeButton, null);
    }

    /// <summary>
    /// Adds a button sized to the LTM tier grid's cells whose press fills the mission grid with
    /// PVEEvent missions.
    /// </summary>
    void AddPVEButton(GameObject scrollListObj, GameObject buttonPrefab)
    {
        GameObject buttonObj = GameObject.Instantiate(buttonPrefab) as GameObject;
        Util.SetParentAndReset(buttonObj.transform, scrollListObj.transform);
        UIImageButton button = buttonObj.GetComponentInChildren<UIImageButton>();
        buttonObj.GetComponentInChildren<UILabel>().text = "PVE" + "\n";
        buttonObj.GetComponentInChildren<UILabel>().color = Color.white;
        
        Vector3 size = new Vector3(mLTMTierScrollList.cellWidth, mLTMTierScrollList.cellHeight, 1f);
        buttonObj.GetComponentInChildren<UISprite>().transform.localScale = size;
        buttonObj.GetComponent<BoxCollider>().size = size;
        
        button.SetDelegateForButtonClicked(OnPressPVEButton, null);

    }

    void OnPressHomeButton(UIImageButton button, string buttonID, string missionName)
    {
       
        Main.Instance.LoadScene("Home");

    }

    /// <summary>
    /// Works like CreateLevelButtons but selects every PVEEvent mission with no tier or showInMenu
    /// filter. Its buttons reuse OnPressLevelButton to start the chosen mission.
    /// </summary>
    void OnPressPVEButton(UIImageButton buttonObject, string buttonID, string missionName)
    {
        List<MissionData> missions = Main.Instance.Data.missions.Values.Where(m => m.GetMissionClass() == MissionData.MissionClass.PVEEvent).ToList();
        
        GameObject template = Resources.Load("Debug/Prefabs/MissionButton") as GameObject;
        GameObject missionGrid = HdGameObjectUtils.FindChildRecursively(mTierRoot, "MissionGrid");

        mMissionScrollList = missionGrid.GetComponent<UIGrid>();

        // Unparenting before Destroy lets childCount fall right away, so the loop ends.
        while (missionGrid.transform.childCount > 0)
        {
            Transform gridObj = missionGrid.transform.GetChild(0);
            gridObj.parent = null;
            GameObject.Destroy(gridObj.gameObject);
        }

        for (int i = 0; i < missions.Count; ++i)
        {
            GameObject buttonObj = GameObject.Instantiate(template) as GameObject;
            buttonObj.transform.SetParent(missionGrid.transform);
            buttonObj.transform.localPosition = new Vector3(0f, 0f, -2f);
            buttonObj.transform.localScale = Vector3.one;
            UIImageButton button = buttonObj.GetComponentInChildren<UIImageButton>();
            buttonObj.GetComponentInChildren<UILabel>().text = missions[i].id+":"+Singleton<HdLocalizationManager>.Instance.Localize(missions[i].display_name);
            buttonObj.GetComponentInChildren<UILabel>().color = Color.white;
            Vector3 size = new Vector3(mMissionScrollList.cellWidth, mMissionScrollList.cellHeight, 1f);
            buttonObj.GetComponentInChildren<UISprite>().transform.localScale = size;
            buttonObj.GetComponent<BoxCollider>().size = size;
            button.SetDelegateForButtonClicked(OnPressLevelButton, missions[i].id);
        }

        // Lays out the new PVE mission buttons in the mission grid.
        mMissionScrollList.ResetGrid();
        mMissionScrollList.Reposition();

    }
}
