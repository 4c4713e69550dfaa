/*
 * Builds a debug mission menu with three linked button grids: tiers, then groups within a chosen
 * tier, then missions within a chosen group. OnAllAssetsLoaded instantiates the menu prefab and
 * fills the tier grid. Each tier button rebuilds the group grid, each group button rebuilds the
 * mission grid, and a mission button sets the current mission and asks the game to start it. Each
 * button carries its selection as a string (tier number, 'tier,group' or mission id) that the next
 * handler parses, and Destroy removes the instantiated menu.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class MissionSelect : GameMode
{
    /// <summary>
    /// Instantiated menu root; every grid lookup searches under it, so CreateTierButtons must run
    /// before the other Create methods.
    /// </summary>
    private GameObject mTierRoot;
    /// <summary>
    /// Tier grid; its cell size also sizes the Home button.
    /// </summary>
    private UIGrid mTierScrollList;

    private UIGrid mGroupScrollList;

    private UIGrid mMissionScrollList;

    public MissionSelect()
    {
        mMode = eMode.StoryMissionSelect;
    }

    ~MissionSelect()
    {
    }

    /// <summary>
    /// DestroyImmediate removes the menu during this call instead of at the end of the frame.
    /// </summary>
    public override void Destroy()
    {
        if (mTierRoot != null)
        {
            GameObject.DestroyImmediate(mTierRoot);
        }

        mTierRoot = null;

        mTierScrollList = null;
    }

    public override void Update(float deltaTime)
    {
    }

    public override void LateUpdate()
    {
    }

    public override void OnAllAssetsLoaded()
    {
        CreateTierButtons();
        Main.Instance.Nui.CloseShopOverlay();
    }

    /// <summary>
    /// Loads the menu prefab from Resources, attaches it to the centre UI anchor and empties all
    /// three grids. It then adds a Home button, followed by one button per tier found among
    /// menu-visible missions outside the Challenge1, Challenge2, Rare and Grind classes.
    /// </summary>
    private void CreateTierButtons()
    {
        mTierRoot = Resources.Load("Debug/Prefabs/MissionCenterList") as GameObject;
        mTierRoot = GameObject.Instantiate(mTierRoot) as GameObject;

        Util.SetParentAndReset(mTierRoot.transform,
            Main.Instance.GetUIAnchorBySide(UIAnchor.Side.Center).transform);

        mTierRoot.transform.localScale *= 1.3f; // because it still reads a bit small after aspect ratio fixing.

        GameObject go = HdGameObjectUtils.FindChildRecursively(mTierRoot, "TierGrid");
        mTierScrollList = go.GetComponent<UIGrid>();

        // Remove all existing buttons.
        while (go.transform.childCount > 0)
        {
            Transform trans = go.transform.GetChild(0);

            // Detaching first matters because Destroy only takes effect at frame end; a child that
            // stayed attached would keep childCount above zero and the loop would never end.
            trans.parent = null;
            GameObject.Destroy(trans.gameObject);
        }

        GameObject go2 = HdGameObjectUtils.FindChildRecursively(mTierRoot, "GroupGrid");
        // Remove all existing buttons.
        while (go2.transform.childCount > 0)
        {
            Transform trans = go2.transform.GetChild(0);

            trans.parent = null;
            GameObject.Destroy(trans.gameObject);
        }

        GameObject go3 = HdGameObjectUtils.FindChildRecursively(mTierRoot, "MissionGrid");
        // Remove all existing buttons.
        while (go3.transform.childCount > 0)
        {
            Transform trans = go3.transform.GetChild(0);

            trans.parent = null;
            GameObject.Destroy(trans.gameObject);
        }

        { // "Home"" button when user is in tier page.
            GameObject buttonPrefab = Resources.Load("Debug/Prefabs/MissionButton") as GameObject;
            // The Home button goes into the tier grid ahead of the tier buttons.
            AddWeaponUpgradeButton(go, buttonPrefab);
        }

        GameObject prefab = Resources.Load("Debug/Prefabs/MissionButton") as GameObject;

        List<MissionData> missions =
            Main.Instance.Data.missions.Values.Where(
                m => m.showInMenu && m.GetMissionClass() != MissionData.MissionClass.Challenge1 &&
                     m.GetMissionClass() != MissionData.MissionClass.Challenge2 &&
                     m.GetMissionClass() != MissionData.MissionClass.Rare &&
                     m.GetMissionClass() != MissionData.MissionClass.Grind).ToList();

        // One entry per distinct tier number, e.g. missions in tiers 1, 1 and 2 give two buttons
        // labelled '1' and '2'; button order follows dictionary enumeration, not a sort.
        Dictionary<int, List<MissionData>> tiers = missions.GroupBy(m => m.tier).ToDictionary(g => g.Key, g => g.ToList());

        foreach (var pair in tiers)
        {
            GameObject clone = GameObject.Instantiate(prefab) as GameObject;

            clone.transform.SetParent(go.transform);
            clone.transform.localPosition = new Vector3(0, 0, -2.0f);
            clone.transform.localScale = Vector3.one;

            UIImageButton imageButton = clone.GetComponentInChildren<UIImageButton>();

            clone.GetComponentInChildren<UILabel>().text = pair.Key.ToString();
            clone.GetComponentInChildren<UILabel>().color = Color.white;

            // Sprite scale and collider size both match the grid cell, so the visible and
            // clickable areas line up.
            Vector3 setScale = new Vector3(mTierScrollList.cellWidth, mTierScrollList.cellHeight, 1.0f);

            clone.GetComponentInChildren<UISprite>().transform.localScale = setScale;
            clone.GetComponent<BoxCollider>().size = setScale;

            // The tier number as text is passed back to OnPressTierButton, which parses it.
            imageButton.SetDelegateForButtonClicked(OnPressTierButton, pair.Key.ToString());
        }

        // Reset the grid to force repositioning
        mTierScrollList.ResetGrid();
        mTierScrollList.Reposition();
    }

    /// <summary>
    /// Clears the group and mission grids, then adds one button per distinct non-empty group among
    /// the tier's menu-visible missions. No mission-class filter applies here, unlike the tier
    /// list.
    /// </summary>
    private void CreateGroupButtons(int tierId)
    {
        GameObject go = HdGameObjectUtils.FindChildRecursively(mTierRoot, "GroupGrid");
        mGroupScrollList = go.GetComponent<UIGrid>();

        // Remove all existing buttons.
        while (go.transform.childCount > 0)
        {
            Transform trans = go.transform.GetChild(0);

            trans.parent = null;
            GameObject.Destroy(trans.gameObject);
        }

        GameObject go2 = HdGameObjectUtils.FindChildRecursively(mTierRoot, "MissionGrid");
        // Remove all existing buttons.
        while (go2.transform.childCount > 0)
        {
            Transform trans = go2.transform.GetChild(0);

            trans.parent = null;
            GameObject.Destroy(trans.gameObject);
        }

        GameObject prefab = Resources.Load("Debug/Prefabs/MissionButton") as GameObject;

        List<MissionData> missions =
            Main.Instance.Data.missions.Values.Where(m => m.tier == tierId && m.showInMenu && !string.IsNullOrEmpty(m.group)).ToList();

        Dictionary<string, List<MissionData>> subTiers =
            missions.GroupBy(m => m.group).ToDictionary(g => g.Key, g => g.ToList());

        foreach (var pair in subTiers)
        {
            GameObject clone = GameObject.Instantiate(prefab) as GameObject;
            clone.transform.SetParent(go.transform);
            clone.transform.localPosition = new Vector3(0, 0, -2.0f);
            clone.transform.localScale = Vector3.one;

            UIImageButton imageButton = clone.GetComponentInChildren<UIImageButton>();

            clone.GetComponentInChildren<UILabel>().text = pair.Key + "\n";
            clone.GetComponentInChildren<UILabel>().color = Color.white;

            Vector3 setScale = new Vector3(mGroupScrollList.cellWidth, mGroupScrollList.cellHeight, 1.0f);

            clone.GetComponentInChildren<UISprite>().transform.localScale = setScale;
            clone.GetComponent<BoxCollider>().size = setScale;

            // User data is 'tier,group', e.g. tier 2 and group 'A' give '2,A'. CreateLevelButtons
            // splits it on commas, so only the text before any further comma reaches the group
            // name.
            imageButton.SetDelegateForButtonClicked(OnPressGroupButton, tierId + "," + pair.Key);
        }

        // Reset the grid to force repositioning
        mGroupScrollList.ResetGrid();
        mGroupScrollList.Reposition();
    }

    /// <summary>
    /// Parses the 'tier,group' string from a group button and clears only the mission grid. It then
    /// adds a button for each menu-visible mission in that tier and group, and int.Parse throws if
    /// the first part is not a number.
    /// </summary>
    private void CreateLevelButtons(string userData)
    {
        string[] data = userData.Split(',');
        int tierId = int.Parse(data[0]);
        string groupName = data[1];
        GameObject go = HdGameObjectUtils.FindChildRecursively(mTierRoot, "MissionGrid");
        mMissionScrollList = go.GetComponent<UIGrid>();

        // Remove all existing buttons.
        while (go.transform.childCount > 0)
        {
            Transform trans = go.transform.GetChild(0);

            trans.parent = null;
            GameObject.Destroy(trans.gameObject);
        }

        GameObject prefab = Resources.Load("Debug/Prefabs/MissionButton") as GameObject;

        List<MissionData> missions =
            Main.Instance.Data.missions.Values.Where(m =>
                m.tier == tierId && m.group == groupName && m.showInMenu == true).ToList();

        for (int i = 0; i < missions.Count; ++i)
        {
            GameObject clone = GameObject.Instantiate(prefab) as GameObject;

            clone.transform.SetParent(go.transform);
            clone.transform.localPosition = new Vector3(0, 0, -2.0f);
            clone.transform.localScale = Vector3.one;

            UIImageButton imageButton = clone.GetComponentInChildren<UIImageButton>();

            // The label shows the id on one line, then the raw display-name key, a colon and its
            // localized text.
            clone.GetComponentInChildren<UILabel>().text = missions[i].id + "\n" + missions[i].display_name + ":" +
                                                           Singleton<HdLocalizationManager>.Instance.Localize(
                                                               missions[i].display_name);
            clone.GetComponentInChildren<UILabel>().color = Color.white;

            Vector3 setScale = new Vector3(mMissionScrollList.cellWidth, mMissionScrollList.cellHeight, 1.0f);

            clone.GetComponentInChildren<UISprite>().transform.localScale = setScale;
            clone.GetComponent<BoxCollider>().size = setScale;

            // The mission id is the callback data; OnPressLevelButton uses it as the key into the
            // missions dictionary.
            imageButton.SetDelegateForButtonClicked(OnPressLevelButton, missions[i].id);
        }

        mMissionScrollList.ResetGrid();
        mMissionScrollList.Reposition();
    }

    private void OnPressTierButton(UIImageButton button, string buttonID, string tierInfo)
    {
        // tierInfo is the tier number text attached when the tier button was built.
        int tierId = int.Parse(tierInfo);
        CreateGroupButtons(tierId);
    }

    private void OnPressGroupButton(UIImageButton button, string buttonID, string userData)
    {
        CreateLevelButtons(userData);
    }

    /// <summary>
    /// Always sets the current mission from the id, and requests the level at Normal difficulty
    /// only if scene data exists for that mission's scene_name. The dictionary indexer throws on an
    /// unknown id.
    /// </summary>
    private void OnPressLevelButton(UIImageButton button, string buttonID, string missionName)
    {
        Singleton<MissionManager>.Instance.CurrentMissionData = Main.Instance.Data.missions[missionName];

        SceneData sceneData =
            Singleton<HdSceneDataManager>.Instance.GetDataById(Singleton<MissionManager>.Instance.CurrentMissionData.scene_name);

        if (sceneData != null)
        {
            var equippedCostume = Main.Instance.PlayerInfo.costumes.GetEquippedCostumeData();

            Main.Instance.AppGame.TryGoToGameLevel(Singleton<MissionManager>.Instance.CurrentMissionData,
                Mission.Difficulty.Normal);
        }
    }

    /// <summary>
    /// Adds a 'Home' button to the given grid, sized to the tier grid's cell and with null callback
    /// data; clicking it loads the 'Home' scene.
    /// </summary>
    private void AddWeaponUpgradeButton(GameObject scrollListObj, GameObject buttonPrefab)
    {
        GameObject clone = GameObject.Instantiate(buttonPrefab) as GameObject;
        Util.SetParentAndReset(clone.transform, scrollListObj.transform);

        UIImageButton imageButton = clone.GetComponentInChildren<UIImageButton>();
        clone.GetComponentInChildren<UILabel>().text = "Home" + "\n";
        clone.GetComponentInChildren<UILabel>().color = Color.white;

        Vector3 setScale = new Vector3(mTierScrollList.cellWidth, mTierScrollList.cellHeight, 1.0f);
        clone.GetComponentInChildren<UISprite>().transform.localScale = setScale;
        clone.GetComponent<BoxCollider>().size = setScale;

        imageButton.SetDelegateForButtonClicked(OnPressHomeButton, null);
    }

    private void OnPressHomeButton(UIImageButton button, string buttonID, string missionName)
    {
        Main.Instance.LoadScene("Home");
    }
}
