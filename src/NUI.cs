/*
 * Keeps one current full screen at a time, plus a separately tracked shop overlay, death overlay
 * and fader, and routes screen changes through CloseCurrentScreen before opening and storing the
 * next screen. Awake must run first: it loads the fonts, finds the UI camera and builds the window
 * and element managers, whose open and close events pause the game and hide the HUD while popups
 * are up. Most openers take a back action the new screen runs to return, and several capture the
 * previous screen to choose where back leads. The last methods open info, confirmation and
 * not-enough-currency popups with localized text.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using System;

public class NUI : MonoBehaviour
{
	/// <summary>
	/// Public so they can be set in the inspector, but Awake overwrites all three from Resources.
	/// </summary>
	public UIFont proxyFont;
    public UIFont proxyDistortionFont;
    public UIFont proxyWideFont;

    public UICamera uiCamera { get; private set; }
    public NUIWindowManager windowManager  { get; private set; }
    public NUIElementManager elementManager  { get; private set; }
    public NUIEffectsManager effectsManager { get; private set; }
    public UIColors colors { get; private set; }
    public MapIconsSetting iconsSetting { get; private set; }
    

    /// <summary>
    /// The one open full screen; openers close it through CloseCurrentScreen and then replace it.
    /// It is null before the first open and between a close and the next open.
    /// </summary>
    private NUIScreen _currentScreen = null;

    /// <summary>
    /// Tracked apart from _currentScreen, so CloseCurrentScreen leaves the overlay open; the
    /// openers that must hide it close it themselves.
    /// </summary>
    private ShopOverlay _shopOverlay = null;
    public ShopOverlay ShopOverlayScreen
    {
        get { return _shopOverlay; }
    }

    /// <summary>
    /// Also independent of _currentScreen; the open and close methods guard on it so only one is
    /// tracked at a time.
    /// </summary>
    private HudScreenArnoldDeath _deathScreenOverlay = null;

    /// <summary>
    /// Does nothing when no overlay is tracked, so callers may call it without checking first.
    /// </summary>
    public void CloseShopOverlay()
    {
        if (_shopOverlay != null)
        {
            _shopOverlay.Close();
            _shopOverlay = null;   
        }
    }

    /// <summary>
    /// Opens at most one overlay and never while the tutorial runs, so callers that use
    /// _shopOverlay afterwards must make the same tutorial check, as OpenMissionsScreen does.
    /// </summary>
    public void OpenShopOverlay()
    {
        if (_shopOverlay == null && !Tutorial.IsRunning())
        {
            _shopOverlay = ShopOverlay.Open();            
        }
    }

    /// <summary>
    /// Resources.Load returns null for a missing asset, and the cast result then fails on
    /// GetComponent, so each font prefab must exist under Resources/Fonts. The managers are created
    /// here, so no other member may be used before Awake.
    /// </summary>
    private void Awake()
    {
        proxyFont = (Resources.Load("Fonts/proxy") as GameObject).GetComponent<UIFont>();
        proxyWideFont = (Resources.Load("Fonts/proxyWide") as GameObject).GetComponent<UIFont>();
        proxyDistortionFont = (Resources.Load("Fonts/proxyDistortion") as GameObject).GetComponent<UIFont>();
        uiCamera = GetComponentInChildren<UICamera>();
        windowManager = new NUIWindowManager(uiCamera);
        // Subscribed once for the object's lifetime; these two handlers drive pausing and HUD
        // visibility for popups.
        windowManager.onWindowOpen += OnWindowOpen;
        windowManager.onWindowClose += OnWindowClose;
        elementManager = new NUIElementManager(uiCamera);
	    effectsManager = GetComponent<NUIEffectsManager>();
        colors = this.gameObject.GetComponent<UIColors>();
        iconsSetting = this.gameObject.GetComponent<MapIconsSetting>();  
    }

    /// <summary>
    /// Counts only windows whose depth priority is Popup; other kinds of window do not affect
    /// pausing.
    /// </summary>
    public int GetActivePopupsCount()
    {
        return windowManager.GetActiveWindowsCount(w => w.GetDepthOrderPriority() == NUIWindow.DepthOrderPriority.Popup);
    }

    /// <summary>
    /// Example: when the first popup opens in a game scene the count is 1, so time pauses with the
    /// Dialog pause type and the HUD hides if it is the current screen; outside game scenes nothing
    /// happens.
    /// </summary>
    private void OnWindowOpen(NUIWindow window)
    {
        if (GetActivePopupsCount() > 0 && SceneLoader.IsGameScene())
        {
            TimeControl.Pause(true, TimeControl.PauseTypes.Dialog);
            if (hud != null)
            {
                hud.Show(false, this);
            }
        }
    }

    /// <summary>
    /// Resumes when the popup count drops to 0, for example after the last of one popup closes, and
    /// on any window close outside a game scene.
    /// </summary>
    private void OnWindowClose(NUIWindow window)
    {
        if (GetActivePopupsCount() == 0 || !SceneLoader.IsGameScene())
        {
            TimeControl.Pause(false, TimeControl.PauseTypes.Dialog);
            if (hud != null)
            {
                hud.Show(true, this);
            }
        }
    }

    /// <summary>
    /// The popup is found as a child of CenterAnchor under the HUD's parent, so hud must be the
    /// current screen and CenterAnchor must exist, as both are dereferenced before the null check.
    /// </summary>
    public void CloseObjectivePopup()
    {
        Transform objectivePopup = hud.transform.parent.FindChild("CenterAnchor").FindChild("ObjectiveInfoPopup(Clone)");
        if(objectivePopup != null)
        {
            Destroy(objectivePopup.gameObject);
        }
    }

    /// <summary>
    /// Null whenever the current screen is not a HudScreen, which is why the window handlers check
    /// it.
    /// </summary>
    public HudScreen hud
    {
        get { return _currentScreen as HudScreen; }
    }

    public NUIScreen screen
    {
        get { return _currentScreen; }
    }

    /// <summary>
    /// The overlay is closed first so it does not stay above the HUD; Init runs after
    /// _currentScreen is set, so hud already returns this screen during Init.
    /// </summary>
    public void OpenHudScreen()
    {
        if(_shopOverlay != null)
        {
            _shopOverlay.Close();
            _shopOverlay = null;
        }
        
        CloseCurrentScreen();
        HudScreen screen = HudScreen.Open();
        _currentScreen = screen;
        screen.Init();
    }

    /// <summary>
    /// Handles all logic for calling the Mission Map Screen.
    /// </summary>
    public void OpenMissionsScreen()
    {
        // While cutscenes are pending they play first and this method is passed as the action to
        // run afterwards, so the map opens only once GetPendingCutscene returns none.
        var cutScenes = Singleton<MissionManager>.Instance.GetPendingCutscene();
        if (cutScenes != null && cutScenes.Count > 0)
        {
            CloseShopOverlay();
            OpenCutsceneScreen(cutScenes, () => OpenMissionsScreen());
            return;
        }
        CloseCurrentScreen();
        _currentScreen = MissionsScreen.Open();

        // In the tutorial the overlay is closed; otherwise it is opened or reused with the
        // Missions button hidden and the other four shown.
        if(Tutorial.IsRunning())
        {
            CloseShopOverlay();
        }
        else
        {
            OpenShopOverlay();
            _shopOverlay.SetSkinsButtonVisibleStatus(true);
            _shopOverlay.SetBaseDefenceButtonVisibleStatus(true);
            _shopOverlay.SetMissionButtonVisibleStatus(false);
            _shopOverlay.SetSpecialsButtonVisibleStatus(true);
            _shopOverlay.SetWeaponButtonVisibleStatus(true);
        }
    }
    
    /// <summary>
    /// Both the overlay and the current screen close before the spender opens; backAction becomes
    /// its back button handler.
    /// </summary>
    public void OpenTierSpenderScreen(Action backAction)
    {
        CloseShopOverlay();
        CloseCurrentScreen();
        
        TierSpenderScreen screen = TierSpenderScreen.Open();
        _currentScreen = screen;
        screen.AddBackButtonAction(backAction);
    }
        
    /// <summary>
    /// Remembers the last non-null back action so later calls without one reuse it; it stays null
    /// until some caller passes one.
    /// </summary>
    Action _lastBackActionPVE = null;
    public void OpenPvEScreen(Action backAction = null)
    {
        if(backAction != null)
        {
            _lastBackActionPVE = backAction;
        }
        else
        {
            backAction = _lastBackActionPVE;
        }
        
        CloseShopOverlay();
        CloseCurrentScreen();
        
        GlobalAssaultScreen screen = GlobalAssaultScreen.Open();
        _currentScreen = screen;
        screen.AddBackButtonAction(backAction);
    }
    

    /// <summary>
    /// Same cutscene-first flow as OpenMissionsScreen, but it leaves the shop overlay as it is and
    /// then selects the grind icon on the map.
    /// </summary>
    public void OpenMissionsScreenSelectGrind()
    {
        var cutScenes = Singleton<MissionManager>.Instance.GetPendingCutscene();
        if (cutScenes != null && cutScenes.Count > 0)
        {
            OpenCutsceneScreen(cutScenes, () => OpenMissionsScreenSelectGrind());
            return;
        }
        CloseCurrentScreen();
        _currentScreen = MissionsScreen.Open();
        MissionsScreen screen = _currentScreen as MissionsScreen;
        screen.PopulateAndSelectGrindMapIcon();
    }
    
    public void OpenMissionsScreenSelectLTM()
    {
        var cutScenes = Singleton<MissionManager>.Instance.GetPendingCutscene();
        if (cutScenes != null && cutScenes.Count > 0)
        {
            OpenCutsceneScreen(cutScenes, () => OpenMissionsScreenSelectLTM());
            return;
        }
        CloseCurrentScreen();
        _currentScreen = MissionsScreen.Open();
        MissionsScreen screen = _currentScreen as MissionsScreen;
        screen.PopulateAndSelectLTMMapIcon();
    }
    
    /// <summary>
    /// The lambda captures tier, so the call rerun after the cutscenes selects the same tier.
    /// </summary>
    public void OpenMissionsScreenSelectLTM(int tier)
    {
        var cutScenes = Singleton<MissionManager>.Instance.GetPendingCutscene();
        if (cutScenes != null && cutScenes.Count > 0)
        {
            OpenCutsceneScreen(cutScenes, () => OpenMissionsScreenSelectLTM(tier));
            return;
        }
        CloseCurrentScreen();
        _currentScreen = MissionsScreen.Open();
        MissionsScreen screen = _currentScreen as MissionsScreen;
        screen.PopulateAndSelectLTMMapIcon(tier);
    }
    
    /// <summary>
    /// Story and event screens get the mission and whether they come before it; these openers leave
    /// the shop overlay as it is.
    /// </summary>
    public void OpenStoryScreen(MissionData mission, bool beforeMission)
    {
        CloseCurrentScreen();
        StoryScreen screen = StoryScreen.Open();
        _currentScreen = screen;
        screen.Init(mission, beforeMission);
    }
    
    public void OpenEventScreen(MissionData mission, bool beforeMission)
    {
        CloseCurrentScreen();
        EventScreen screen = EventScreen.Open();
        _currentScreen = screen;
        screen.Init(mission, beforeMission);
    }

    /// <summary>
    /// Closes the current screen and opens the Weapon Selection screen
    /// </summary>
    public void OpenWeaponSelectionScreen()
    {
        CloseCurrentScreen();
        WeaponSelectionScreen screen = WeaponSelectionScreen.Open();
        _currentScreen = screen;
        screen.Init();
    }

    /// <summary>
    /// Closes the current screen and opens the Event Reminder screen
    /// </summary>
    public void OpenEventReminderScreen()
    {
        CloseCurrentScreen();
        EventReminderScreen screen = EventReminderScreen.Open();
        _currentScreen = screen;
        screen.Init();
    }

    /// <summary>
    /// Opens the Mission Reward Global Screen during Limited Time Missions
    /// </summary>
    public void OpenEventMissionRewardScreen()
    {
        CloseCurrentScreen();
        EventMissionRewardScreen screen = EventMissionRewardScreen.Open();
        _currentScreen = screen;
        screen.Init();
    }

    /// <summary>
    /// Returns before closing anything when the daily bonus manager reports invalid, so the current
    /// screen stays up and backAction is never run.
    /// </summary>
    public void OpenDailyBonusScreen(Action backAction)
    {
        if (!DailyBonusManager.Instance.IsValid())
        {
            return;
        }
        CloseCurrentScreen();
        DailyBonusScreen screen = DailyBonusScreen.Open();
        _currentScreen = screen;
        screen.AddBackButtonAction(backAction);
    }
    
    /// <summary>
    /// bookEnd is a comma-separated list of cutscene names. Example: with "a,b" where "a" was
    /// already shown, only "b" is queued and the cutscene screen runs the action afterwards; if the
    /// setting is off, the string is empty, or every name was shown, the action runs at once, and a
    /// null action is skipped.
    /// </summary>
    public void CheckCutScenesAndOpen(string bookEnd, Action _postCutsceneAction)
    {
        if (Main.Instance.Settings.GetBool("bookends_enabled").Value && !string.IsNullOrEmpty(bookEnd))
        {
            List<string> cutscenes = new List<string>();
            foreach (string data in Util.Split(bookEnd, new string[] { "," }))
            {
                if (!Main.Instance.PlayerInfo.missions.GetCutscenesShown().Contains(data)) 
                {
                    cutscenes.Add(data);
                }
            }                    
           
            if (cutscenes.Count > 0)
            {
                Main.Instance.Nui.OpenCutsceneScreen(cutscenes, _postCutsceneAction);
                return;
            }
        }
        if(_postCutsceneAction != null)
        {
            _postCutsceneAction();
        }
    }

    /// <summary>
    /// Handles all logic for calling the Cutscene screen for the specified cutscenes.
    /// </summary>
    /// <param name="_cutsceneName">The names of the cutscenes to be displayed.</param>
    public void OpenCutsceneScreen(List<string> _cutsceneName, Action _postCutsceneAction)
    {
        // Assigning in one statement makes _currentScreen point to the cutscene screen before
        // LoadCutscene runs.
        Main.Instance.Nui.CloseCurrentScreen();
        CutsceneScreen screen;
        _currentScreen = screen = CutsceneScreen.Open();
        screen.LoadCutscene(_cutsceneName, _postCutsceneAction);
    }

    /// <summary>
    /// The overlay exists on the home screen in both modes, opening even during the tutorial unlike
    /// OpenShopOverlay; tutorial hides all five buttons, otherwise all five are shown.
    /// </summary>
    public void OpenHomeScreen()
    {
        CloseCurrentScreen();
        
        if(!Tutorial.IsRunning())
        {
            if(_shopOverlay == null)
            {
                _shopOverlay = ShopOverlay.Open();
            }
            _shopOverlay.SetSkinsButtonVisibleStatus(true);
            _shopOverlay.SetBaseDefenceButtonVisibleStatus(true);
            _shopOverlay.SetMissionButtonVisibleStatus(true);
            _shopOverlay.SetSpecialsButtonVisibleStatus(true);
            _shopOverlay.SetWeaponButtonVisibleStatus(true);
        }
        else
        {
            if(_shopOverlay == null)
            {
                _shopOverlay = ShopOverlay.Open();
            }
            _shopOverlay.SetBaseDefenceButtonVisibleStatus(false);
            _shopOverlay.SetSkinsButtonVisibleStatus(false);
            _shopOverlay.SetMissionButtonVisibleStatus(false);
            _shopOverlay.SetSpecialsButtonVisibleStatus(false);
            _shopOverlay.SetWeaponButtonVisibleStatus(false);
        }
        _currentScreen = HomeScreen.Open();
        // Resets the home background tint to full white, undoing the 88/255 grey that the shop and
        // resistance base openers set.
        Home.instance.robocopView.bgTexture.color = new Color(1f, 1f, 1f, 1f);
    }

    public void OpenLevelUpScreen()
    {
        CloseCurrentScreen();
        _currentScreen = LevelUpScreen.Open();
    }

    /// <summary>
    /// Reads the group name kept by ShopScreen itself, not this class's _lastGroup.
    /// </summary>
    public void OpenShopScreenLastGroup()
    {
        OpenShopScreen(ShopScreen.lastGroupName);
    }

    /// <summary>
    /// lastScr is captured before the shop replaces the current screen, so back returns to Home or
    /// Missions by its type, and any other screen or none leads Home. Back requests a StoreClose
    /// interstitial first.
    /// </summary>
    public void OpenShopScreenWeapons()
    {
		if(_shopOverlay != null)
		{
			_shopOverlay.Close();
			_shopOverlay = null;
		}
		
        NUIScreen lastScr = _currentScreen;
        OpenShopScreenWeapons(()=>
        {
            Singleton<PluginManager>.Instance.Mopub.ShowInterstitial( PluginMopub.PrefetchType.StoreClose );
            if(lastScr != null)
            {
                if(lastScr is HomeScreen)
                {
                    Main.Instance.Nui.OpenHomeScreen();
                    return;
                }
                else if(lastScr is MissionsScreen)
                {
                    Main.Instance.Nui.OpenMissionsScreen();
                    return;
                }
            }
            Main.Instance.Nui.OpenHomeScreen();
        });
    }

    /// <summary>
    /// Opens a plain shop filled with weapon types; this path does not update _lastGroup.
    /// </summary>
    public void OpenShopScreenWeapons(Action backAction)
    {
        ShopScreen screen = OpenShopScreen();
        screen.PopulateWithWeaponTypes();
        screen.AddBackButtonAction(backAction);
    }

    /// <summary>
    /// Defaults the back action to the home screen.
    /// </summary>
    public void OpenShopScreenWeapons(WeaponData.Type type)
    {
        OpenShopScreenWeapons(type, Main.Instance.Nui.OpenHomeScreen);
    }

    /// <summary>
    /// Opens the shop group that holds weapons of the given type, found by its GroupId.
    /// </summary>
    public void OpenShopScreenWeapons(WeaponData.Type type, Action backAction)
    {
        ShopScreen screen = OpenShopScreen(Main.Instance.ShopData.GetShopGroupOfWeaponsWithTheSameType(type).GroupId);        
        screen.AddBackButtonAction(backAction);
    }
    
    /// <summary>
    /// Looks up the group that holds the item, then opens that group with the item selected.
    /// </summary>
    public void OpenShopScreen(string shopItemId, Action backAction)
    {
        OpenShopScreenAndSelectItem( Main.Instance.ShopData.FindGroupWithStoreItem(shopItemId).GroupId,shopItemId,backAction);
    }
    
    /// <summary>
    /// consumables is also the initial _lastGroup, so ReloadShopScreen opens it when no other group
    /// has been opened.
    /// </summary>
    public void OpenShopScreenItems()
    {
        ShopScreen screen = OpenShopScreen("consumables");
        screen.AddBackButtonAction(Main.Instance.Nui.OpenHomeScreen);
    }
    
    public void OpenShopScreenItems(Action backAction)
    {
        ShopScreen screen = OpenShopScreen("consumables");
        screen.AddBackButtonAction(backAction);
    }

    /// <summary>
    /// Selects the item inside the fixed packs group, with no group lookup.
    /// </summary>
    public void OpenShopScreenMysteryBoxAndPickItem(string shopItemId, Action backAction)
    {
        OpenShopScreenAndSelectItem("packs",shopItemId,backAction);
    }
    
    public void OpenShopScreenPacks(Action backAction)
    {
        ShopScreen screen = OpenShopScreen("packs");
        screen.AddBackButtonAction(backAction);
    }
    
    /// <summary>
    /// Same back routing as the parameterless OpenShopScreenWeapons: the captured previous screen
    /// picks Home or Missions after the interstitial request.
    /// </summary>
    public void OpenShopScreenPacks()
    {
        if(_shopOverlay != null)
        {
            _shopOverlay.Close();
            _shopOverlay = null;
        }
        
        NUIScreen lastScr = _currentScreen;
        ShopScreen screen = OpenShopScreen("packs");
        screen.AddBackButtonAction(() => 
        {
            Singleton<PluginManager>.Instance.Mopub.ShowInterstitial( PluginMopub.PrefetchType.StoreClose );
            if(lastScr != null)
            {
                if(lastScr is HomeScreen)
                {
                    Main.Instance.Nui.OpenHomeScreen();
                    return;
                }
                else if(lastScr is MissionsScreen)
                {
                    Main.Instance.Nui.OpenMissionsScreen();
                    return;
                }
            }
            Main.Instance.Nui.OpenHomeScreen();
        });
    }
    
    /// <summary>
    /// A non-empty selectItem opens its group with the item selected, and a null backAction there
    /// falls back to the previous-screen routing of OpenShopScreenAndSelectItem; otherwise
    /// costumePack opens, with backAction added only when given.
    /// </summary>
    public void OpenShopScreenCostumes(Action backAction = null, string selectItem = "")
    {
        if(!string.IsNullOrEmpty(selectItem))
        {
            OpenShopScreenAndSelectItem( Main.Instance.ShopData.FindGroupWithStoreItem(selectItem).GroupId,selectItem,backAction);
        }
        else if(backAction != null)
        {
            ShopScreen screen = OpenShopScreen("costumePack");
            screen.AddBackButtonAction(backAction);
        }
        else
        {
            OpenShopScreen("costumePack");
        }
    }

    /// <summary>
    /// Shared core of the shop openers: closes the overlay and current screen, opens and stores a
    /// ShopScreen, and dims the home background to grey 88/255 (about 0.345) on every channel.
    /// </summary>
    private ShopScreen OpenShopScreen()
    {
		if(_shopOverlay != null)
		{
			_shopOverlay.Close();
			_shopOverlay = null;
		}

        CloseCurrentScreen();
        ShopScreen screen = ShopScreen.Open();
        _currentScreen = screen;
        Home.instance.robocopView.bgTexture.color = new Color(88f / 255f, 88f / 255f, 88f / 255f, 1f);        
        return screen;
    }
    
    /// <summary>
    /// Without a back action, back returns to the home screen.
    /// </summary>
    public ResistanceBaseScreen OpenResistanceBaseScreen(Action backAction = null)
    {
        if(_shopOverlay != null)
        {
            _shopOverlay.Close();
            _shopOverlay = null;
        }

        CloseCurrentScreen();
        ResistanceBaseScreen screen = ResistanceBaseScreen.Open();
        _currentScreen = screen;
        if(backAction != null)
        {
            screen.AddBackButtonAction(backAction);
        }
        else
        {
            screen.AddBackButtonAction(OpenHomeScreen);
        }
        
        Home.instance.robocopView.bgTexture.color = new Color(88f / 255f, 88f / 255f, 88f / 255f, 1f);
        return screen;
    }
    
    /// <summary>
    /// Without a back action, back reopens the resistance base screen, whose own back then defaults
    /// to home.
    /// </summary>
    public ResistanceBaseUpgradeScreen OpenResistanceBaseUpgradeScreen(Action backAction = null)
    {
        if (_shopOverlay != null)
        {
            _shopOverlay.Close();
            _shopOverlay = null;
        }

        CloseCurrentScreen();
        ResistanceBaseUpgradeScreen screen = ResistanceBaseUpgradeScreen.Open();
        _currentScreen = screen;
        if (backAction != null)
        {
            screen.AddBackButtonAction(backAction);
        }
        else
        {
            screen.AddBackButtonAction(() => OpenResistanceBaseScreen());
        }

        Home.instance.robocopView.bgTexture.color = new Color(88f / 255f, 88f / 255f, 88f / 255f, 1f);
        return screen;
    }
    
    /// <summary>
    /// lastScr is read before OpenShopScreen closes it. With no action given, back goes to Home or
    /// Missions by the previous screen's type; from another ShopScreen, any other type or no
    /// screen, no back action is added. _lastGroup is set so ReloadShopScreen reopens this group,
    /// though without the selected item.
    /// </summary>
    public void OpenShopScreenAndSelectItem(string groupName, string itemName, Action action = null)
    {
        NUIScreen lastScr = _currentScreen;
            
        ShopScreen screen = OpenShopScreen();
        screen.Populate(groupName, itemName);
        _lastGroup = groupName;
        if(action != null)
        {
            screen.AddBackButtonAction(action);
        }
        else
        {
            Action _backAction = null;
            if(lastScr != null)
            {
                if(lastScr is HomeScreen)
                {
                    _backAction = () => Main.Instance.Nui.OpenHomeScreen();
                }
                else if(lastScr is MissionsScreen)
                {
                    _backAction = () => Main.Instance.Nui.OpenMissionsScreen();
                }
                else if(lastScr is ShopScreen)
                {
                    _backAction = null;
                }
                
                if(_backAction != null)
                {
                    screen.AddBackButtonAction(_backAction);
                }
            }
        }
    }

    /// <summary>
    /// Last group opened by name; ReloadShopScreen reopens it with no back action and no selected
    /// item.
    /// </summary>
    private string _lastGroup = "consumables";
    public void ReloadShopScreen()
	{
        // Skipped only for an empty name; a null name is not equal to string.Empty and still
        // passes this check.
        if(_lastGroup != string.Empty)
        {
            OpenShopScreen(_lastGroup);
        }
	}

    /// <summary>
    /// The overlay is closed here and again inside OpenShopScreen, where it is then already null;
    /// groupName is recorded for ReloadShopScreen.
    /// </summary>
    private ShopScreen OpenShopScreen(string groupName)
    {
		CloseShopOverlay();
        ShopScreen screen = OpenShopScreen();
        screen.Populate(groupName);
        _lastGroup = groupName;
        return screen;
    }

    public void OpenStatsUpgradeScreen()
    {
        OpenStatsUpgradeScreen(Main.Instance.Nui.OpenHomeScreen);
    }
    
    /// <summary>
    /// OpenUpgradeScreen stores the screen in _currentScreen before OpenTree, so the cast reads
    /// that same screen; the required attack and backAction then go to its power badge.
    /// </summary>
    public void OpenUpgradeScreenForMission(float attackRequirement, WeaponShopItem weaponItem, Action backAction)
    { 
        OpenUpgradeScreen(backAction).OpenTree(weaponItem);
        UpgradeScreen anUpgradeScreen = _currentScreen as UpgradeScreen;
        anUpgradeScreen.SetPowerBadgeRequirement(attackRequirement, backAction);
    }

    public void OpenStatsUpgradeScreen(Action backAction)
    {
        OpenUpgradeScreen(backAction).OpenStatsTree();
    }

    /// <summary>
    /// Resolves the equipped weapon to its shop item and opens that item's upgrade tree.
    /// </summary>
    public void OpenUpgradeScreenForCurrentWeapon(Action backAction)
    {
        OpenUpgradeScreen(Main.Instance.ShopData.GetWeaponShopItemByWeapon(Main.Instance.PlayerInfo.weapons.GetEquippedWeapon()), backAction);
    }
    
    public void OpenUpgradeScreenForWeapon(string weaponId, Action backAction)
    {
        OpenUpgradeScreen(Main.Instance.ShopData.GetWeaponShopItemByWeapon(weaponId), backAction);
    }
    
    /// <summary>
    /// After the weapon tree opens, the same stored screen is told to prompt the 3C upgrade.
    /// </summary>
    public void OpenUpgradeScreenFor3CUpgrade(string weaponId, Action backAction)
    {
       OpenUpgradeScreen(Main.Instance.ShopData.GetWeaponShopItemByWeapon(weaponId), backAction);
       UpgradeScreen _upgradeScreen = _currentScreen as UpgradeScreen;
       _upgradeScreen.Prompt3CUpgrade(true);
       
    }
    
    /// <summary>
    /// Resolves the equipped costume to its shop item and opens its tree.
    /// </summary>
    public void OpenUpgradeScreenForCurrentCostume(Action backAction)
    {
        OpenUpgradeScreen(Main.Instance.ShopData.GetCostumeShopItemByCostume(Main.Instance.PlayerInfo.costumes.GetEquippedCostume()), backAction);
    }
    
    public void OpenUpgradeScreen(WeaponShopItem weaponItem, Action backAction)
    {
        OpenUpgradeScreen(backAction).OpenTree(weaponItem);
    }
    
    public void OpenUpgradeScreen(CostumeShopItem costumeItem, Action backAction)
    {
        OpenUpgradeScreen(backAction).OpenTree(costumeItem);
    }

    /// <summary>
    /// Closes overlay and current screen, adds the back action, then stores the screen; callers
    /// choose which tree to open on the returned screen.
    /// </summary>
    private UpgradeScreen OpenUpgradeScreen(Action backAction)
    {
        CloseShopOverlay();
        CloseCurrentScreen();
        UpgradeScreen screen = UpgradeScreen.Open();
        screen.AddBackButtonAction(backAction);
        _currentScreen = screen;
        return screen;
    }

    /// <summary>
    /// Clearing the field makes a second call skip the close. Every call, even with no screen open,
    /// adds another UICameraInputDisableOnFewUpdates component to the UI camera's object.
    /// </summary>
    public void CloseCurrentScreen()
    {
        if (_currentScreen != null)
        {
            _currentScreen.Close();
            _currentScreen = null;
        }
        uiCamera.gameObject.AddComponent<UICameraInputDisableOnFewUpdates>();
    }

    /// <summary>
    /// Opens and initializes the death overlay only if none is tracked; screen changes do not close
    /// it.
    /// </summary>
    public void OpenArnoldDeathScreen()
    {
        if (_deathScreenOverlay == null)
        {
            _deathScreenOverlay =  HudScreenArnoldDeath.Open();
            _deathScreenOverlay.Init();
        }
    }

    public void CloseArnoldDeathScreen()
    {
        if (_deathScreenOverlay != null)
        {
            _deathScreenOverlay.Close();
            _deathScreenOverlay = null;
        }
    }

    /// <summary>
    /// Opened lazily; a new fader opens whenever none exists or the cached one is not activated.
    /// </summary>
    private FaderWindow _fader = null;
    public FaderWindow fader
    {
        get
        {
            if (_fader == null || !_fader.isActivated)
            {
                _fader = FaderWindow.Open();
            }
            return _fader;
        }
    }
    /// <summary>
    /// Unlike the fader property this never opens a fader, and it is false when none was opened or
    /// it is not activated.
    /// </summary>
    public bool IsFading()
    {
        return _fader != null && _fader.isActivated && _fader.IsFading();
    }

    /// <summary>
    /// Opens a new loading window on each call; this class keeps no reference to it.
    /// </summary>
    public LoadingWindow OpenLoadingWindow()
    {
        return LoadingWindow.Open();
    }



    /// <summary>
    /// Shows a generic info popup with 'Ok' button.
    /// </summary>
    /// <param name="text">Text.</param>
    public void ShowInfoPopup(string text, bool playParticles = false)
    {
        ShowInfoPopup(Singleton<HdLocalizationManager>.Instance.Localize("loc_info"), text, playParticles);
    }

    /// <summary>
    /// Shows a generic info popup with 'Ok' button.
    /// </summary>
    /// <param name="title">Title.</param>
    /// <param name="text">Text.</param>
    public void ShowInfoPopup(string title, string text, bool playParticles = false)
    {
        // Init sets the title and text, then one button with the localized OK label is added.
        InfoPopup popup = InfoPopup.Open();
        popup.Init(title, text);
        popup.AddButton(Singleton<HdLocalizationManager>.Instance.Localize("loc_ok"));
		if(playParticles)
		{
		    popup.PlayParticles();
		}
    }

    /// <summary>
    /// Shows a generic Confirmation Purchase popup by default.
    /// </summary>
    /// <param name="currency">Currency.</param>
    /// <param name="price">Price.</param>
    /// <param name="confirmAction">Confirm action.</param>
    /// <param name="cancelAction">Cancel action.</param>
    public void ShowConfirmationPopup(string currency, int price, System.Action confirmAction, System.Action cancelAction = null, string msgBody = "")
    {
        // An empty msgBody falls back to the purchase confirmation key, which is passed to Init
        // unchanged.
        ConfirmationPopup popup = ConfirmationPopup.Open();
        if (string.IsNullOrEmpty(msgBody))
        {
            msgBody = "loc_confirm_purchase";
        }
        popup.Init(currency, price, confirmAction, cancelAction, msgBody);
    }

    /// <summary>
    /// Plain confirmation without a price: passes currency "none" and price 0, and an empty message
    /// falls back to the "are you sure" key.
    /// </summary>
    public void ShowConfirmationPopup(string msgBody, System.Action confirmAction, System.Action cancelAction = null)
    {
        ConfirmationPopup popup = ConfirmationPopup.Open();
        if (string.IsNullOrEmpty(msgBody))
        {
            msgBody = "loc_wt_are_you_sure";
        }
        popup.Init("none", 0, confirmAction, cancelAction, msgBody);
    }
    
    /// <summary>
    /// Shows a generic Not Enough Currency Popup.
    /// </summary>
    /// <param name="currency">Currency.</param>
    public void ShowNotEnoughMoney(string currency, int count)
    {
        // For hard currency a PlayHaven placement is requested in addition to the popup below.
        if (currency == "hard")
        {
            Singleton<PluginManager>.Instance.PlayHaven.ShowPlacement("insufficient_funds_hc", true);
        }

        // showPopup is set to true just above, so the popup always opens.
        bool showPopup = true;
        if (showPopup)
        {
            string coinImg = UIUtil.FormatCurrencyIconFromFont(currency);

            NotEnoughCurrencyPopup popup = NotEnoughCurrencyPopup.Open();

            // hard and hc get a yes/no popup whose yes opens the bank with the missing count;
            // soft, rp and sc get an OK popup whose actions do nothing; any other currency opens
            // the popup without calling Init.
            if (currency == "hard" || currency == "hc")
            {

                popup.Init(Singleton<HdLocalizationManager>.Instance.LocalizeFormat("loc_not_enough_hard_currency", coinImg),
                           Singleton<HdLocalizationManager>.Instance.Localize("loc_yes"),
                           Singleton<HdLocalizationManager>.Instance.Localize("loc_no"),
                           UIMainButton.Style.Positive, UIMainButton.Style.Negative, () => { BankPopup.Open(count); }, () =>
                           {
                           });
            }
            else if (currency == "soft" || currency == "rp" || currency == "sc")
            {

                popup.Init(string.Format(Singleton<HdLocalizationManager>.Instance.Localize("loc_not_enough_soft_currency"), coinImg),
                   Singleton<HdLocalizationManager>.Instance.Localize("loc_ok"),
                   Singleton<HdLocalizationManager>.Instance.Localize(string.Empty),
                   UIMainButton.Style.Positive, UIMainButton.Style.Negative, () =>
                   {
                   }, () =>
                   {
                   });
            }
        }
    }

    /// <summary>
    /// Offers to cover a shortfall with hard currency: the positive button shows the hard-currency
    /// price and runs okAction, and the other reads Cancel and runs an empty action.
    /// </summary>
    public void ShowNotEnoughCurrencyButHC(string currency, int diffHC, int requiredRP, Action okAction, NUIPopup _parentPopup = null)
    {
        string _coinimg = UIUtil.FormatCurrencyIconFromFont(currency);
        string _hcimg = UIUtil.FormatCurrencyIconFromFont("hard");
        bool _is_rp = currency == "rp";

        NotEnoughCurrencyPopup popup = NotEnoughCurrencyPopup.Open();

        // Example: diffHC 25 gives the format "{0}    25", with the hard-currency icon put in at
        // {0}.
        string buyMessage = Singleton<HdLocalizationManager>.Instance.LocalizeFormat("{0}    " + diffHC, _hcimg);
        string findMoreMesasge = string.Format(Singleton<HdLocalizationManager>.Instance.Localize("loc_not_enough_soft_currency"), _coinimg);
        string watchVideoMsg = Singleton<HdLocalizationManager>.Instance.Localize("loc_cancel");

        Action watchvideoaction = () => { };
        UIMainButton.Style negative = UIMainButton.Style.Negative;

        // For rp outside the tutorial the message names the required amount; rp also activates the
        // spec op button, tied to _parentPopup, after Init.
        if (_is_rp && !Tutorial.IsRunning())
        {
            findMoreMesasge = Singleton<HdLocalizationManager>.Instance.LocalizeFormat("loc_you_need_x_plasma_cells", UIUtil.FormatValueForCurrency(requiredRP, currency));
        }

        popup.Init(findMoreMesasge, buyMessage,
                   watchVideoMsg,
                   UIMainButton.Style.Positive, negative, okAction, watchvideoaction);

        if (_is_rp)
        {
            popup.ActivateSpecOpButton(_parentPopup);
        }
    }


    public void ShowAssetBundlesFailDialog()
    {
        ShowInfoPopup(Singleton<HdLocalizationManager>.Instance.Localize("loc_unable_to_connect_to_server"));
    }
    
    public void ShowIAPFailedPopup()
    {
        ShowInfoPopup(Singleton<HdLocalizationManager>.Instance.Localize("loc_you_purchase_failed"));
    }
    
    public void ShowIAPCanceledPopup()
    {
        ShowInfoPopup(Singleton<HdLocalizationManager>.Instance.Localize("loc_your_purchase_cancelled"));
    }

    public void ShowIAPNoNetworkPopup()
    {
        ShowInfoPopup(Singleton<HdLocalizationManager>.Instance.Localize("loc_unable_to_connect_to_store"));
    }

    /// <summary>
    /// Hard-currency purchases build their own InfoPopup so the OK button can get the extra
    /// AddButton arguments; other currencies use the generic info popup.
    /// </summary>
    public void ShowIAPBoughtPopup(IAPShopItem iap)
    {
        string message = string.Format(Singleton<HdLocalizationManager>.Instance.Localize("loc_you_successfully_purchased_product_x"), iap.GetPurchaseResultString());
        if (iap.currency.Equals("hard"))
        {
            InfoPopup popup = InfoPopup.Open();
            popup.Init(Singleton<HdLocalizationManager>.Instance.Localize("loc_info"), message);
            popup.AddButton(Singleton<HdLocalizationManager>.Instance.Localize("loc_ok"), UIMainButton.Style.Normal, null, true);
        }
        else
        {
            ShowInfoPopup(message);
        }
    }

    /// <summary>
    /// These openers show their popups and keep no reference to them.
    /// </summary>
    public void ShowPausePopup()
    {
        PausePopup.Open();
    }

    public void ShowMGMCodePopup()
    {
        MGMCodePopup.Open();
    }

    public void ShowCheatsPopup()
    {
        CheatsPopup.Open();
    }

    /// <summary>
    /// Uses its own localized title instead of the generic info title.
    /// </summary>
    public void ShowTimeErrorPopup()
    {
        InfoPopup popup = InfoPopup.Open();
        popup.Init(Singleton<HdLocalizationManager>.Instance.Localize("loc_time_error"), Singleton<HdLocalizationManager>.Instance.Localize("loc_timer_error_text"));
        popup.AddButton(Singleton<HdLocalizationManager>.Instance.Localize("loc_ok"));
    }
}
