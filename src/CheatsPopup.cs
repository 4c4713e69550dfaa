/*
 * Builds a developer cheat and debug popup whose pages are grids of buttons, each pairing a label
 * function with an action. Each Open method first empties the button grid with Clear, then adds
 * buttons through AddCheatButton, which places them row by row four columns wide, and finally
 * sizes them with SetMaxSizeForUISimpleButtons. Which buttons appear depends on whether a game
 * scene is loaded. Paging methods for enemies and missions rebuild the grid from game data and add
 * navigation buttons that call the same method with another page number.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using System;

public class CheatsPopup : NUIPopup
{
	/// <summary>
	/// Grid width used by AddCheatButton to turn an item index into a column and a row, e.g. index
	/// 5 goes to column 1, row 1.
	/// </summary>
	private const int colCount = 4;
	/// <summary>
	/// Seven full rows of four; OpenEnemies keeps the last row for navigation.
	/// </summary>
	private const int maxButtons = 28;

	private UIGridLayout _buttonsLayout;
    private UIGridLayout _menuLayout;

    /// <summary>
    /// Returns the button label; AddCheatButton calls it again after every click, so labels that
    /// show state stay current.
    /// </summary>
    delegate string TextSetter();
    
	public static CheatsPopup Open()
    { 
        return Open<CheatsPopup>();
    }
	/// <summary>
	/// Both child lookups must succeed before any Open method runs, because every page writes into
	/// _buttonsLayout.
	/// </summary>
	void Awake()
    {
        _buttonsLayout = transform.Find("Buttons").GetComponent<UIGridLayout>();
        _menuLayout = transform.Find("Menu").GetComponent<UIGridLayout>();
	}
    protected override void OnActivate()
    {
        base.OnActivate();
    }

    List<GameObject> _createdObjects = new List<GameObject>();

    /// <summary>
    /// Buttons whose action ends in Close leave the popup, while toggles stay open so their
    /// refreshed labels can be read.
    /// </summary>
    void OpenCheats()
    {
        Clear();

        // Mission cheats read Scene.Player and its inventory, so they are only added when a game
        // scene is loaded.
        bool isMission = SceneLoader.IsGameScene();
        if (isMission)
        {
            AddCheatButton(() => string.Format("Invulnerable (O): {0}", Main.Instance.RobocopSettings.InvulnerablePlayer), () => Cheat.InvulnerablePlayer());
            AddCheatButton(() => "Damage Player", () => Cheat.DamagePlayer());
            AddCheatButton(() => "Kill enemies (K)", () => { Cheat.KillEnemies(); Close(); });
            AddCheatButton(() => "Complete mission (M)", () => { Cheat.CompleteMission(); Close(); });
            AddCheatButton(() => "Complete task (N)", () => { Cheat.CompleteTask(); Close(); });
            AddCheatButton(() => string.Format("Overheat: {0}", !Cheat.isOverheatDisabled ? "enabled" : "disabled"), () => Cheat.ToggleOverheat());
			AddCheatButton(() => string.Format("Switch {0} GodMode", !Scene.Player.godMode ? "ON" : "OFF"), () => Cheat.ToggleGodMode());
			AddCheatButton(() => string.Format("Switch Weapon ({0})", Scene.Player.inventory.weapon.name), () => Cheat.SwitchToNextWeapon(true));
        }
        else
        {
            // If energy is below max it is set to max, otherwise to 0; the label says "Add"
            // whenever energy differs from max.
            AddCheatButton(() => Main.Instance.PlayerInfo.stats.energy != Main.Instance.PlayerInfo.stats.maxEnergy
                    ? "Add energy!"
                    : "Dec energy!",
                () => Main.Instance.PlayerInfo.stats.energy = Main.Instance.PlayerInfo.stats.energy < Main.Instance.PlayerInfo.stats.maxEnergy
                    ? Main.Instance.PlayerInfo.stats.maxEnergy
                    : 0);
        }
        AddCheatButton(() => "Unlock all story", () => Cheat.UnlockStory());
        AddCheatButton(() => "Unlock next story", () => Cheat.UnlockStorySingle());
        AddCheatButton(() => "Unlock next event", () => Cheat.UnlockEventSingle());
        AddCheatButton(() => "Add 100k soft", () => Main.Instance.PlayerInfo.stats.EarnMoney("soft", 100000, "Cheat", "Reward"));
        AddCheatButton(() => "Add 10k hard", () => Main.Instance.PlayerInfo.stats.EarnMoney("hard", 10000, "Cheat", "Reward"));
        AddCheatButton(() => "Add 10k rp", () => Main.Instance.PlayerInfo.stats.EarnMoney("rp", 10000, "Cheat", "Reward"));
        // xp += next - xp leaves xp equal to nextLevelXP; the line below does the same with
        // prevLevelXP.
        AddCheatButton(() => "+1 Level", () => Main.Instance.PlayerInfo.stats.xp += Main.Instance.PlayerInfo.stats.nextLevelXP - Main.Instance.PlayerInfo.stats.xp);
        AddCheatButton(() => "-1 Level", () => Main.Instance.PlayerInfo.stats.xp += Main.Instance.PlayerInfo.stats.prevLevelXP - Main.Instance.PlayerInfo.stats.xp);
        AddCheatButton(() => "Get All Weapons/Suits & Upgrade", () => Cheat.GetAndUpgradeAllWeaponsAndCostumes());
        AddCheatButton(() => "Upgrade Suit Max", () => Cheat.UpgradeSuitMax());
        AddCheatButton(() => "Finish tutorial", () =>
                {
                    // Every TutorialScript in the scene is destroyed before the tutorial is marked
                    // finished.
                    foreach (TutorialScript o in FindObjectsOfType(typeof(TutorialScript)))
                        Destroy(o);

                    Main.Instance.Tutorial.tip.Hide();
                    Main.Instance.Tutorial.Finish();
                    Main.Instance.PlayerInfo.stats.CompleteAllSideTutorials();
                    HomeScreen homeScreen = Main.Instance.Nui.windowManager.FindActiveWindowOfType<HomeScreen>();

                    Tutorial.playerCanShoot = true;
                    Tutorial.aimingTipEnabled = false;
                    Close();

                    // Inside a mission, HUD caching is turned off before the mission is completed.
                    if (SceneLoader.IsGameScene())
                    {
                        Main.Instance.Nui.hud.DisableCaching();
                        Cheat.CompleteMission();
                    }
                    
                });
        AddCheatButton(() => "Reset progress", () => Main.Instance.PlayerInfo.ResetProgress());
        // Loads the scene at build index 0.
        AddCheatButton(() => "Restart app", () => Application.LoadLevel(0));
        AddCheatButton(() => "Simplify achievements", () => { });
        _buttonsLayout.SetMaxSizeForUISimpleButtons();
    }

    void OpenDebug()
    {
        Clear();

        bool isMission = SceneLoader.IsGameScene();
        // Loading a mission is offered only outside a mission and spawning enemies only inside
        // one.
        if (!isMission)
            AddCheatButton(() => "Load mission... (.)", () => OpenMissions(0));

        if (isMission)
            AddCheatButton(() => "Spawn enemy... (/)", () => OpenEnemies(0));

        AddCheatButton(() => "Fill memory", () =>
            {
                // A MemoryFiller is created only when none exists, so repeated clicks add no
                // second one.
                if (!Util.FindObjectOfType<MemoryFiller>())
                    new GameObject("MemoryFiller", typeof(MemoryFiller));
                Close();
            });
        AddCheatButton(() => "Quality Setup...", OpenQuality);
        AddCheatButton(() => "Toggle post effects", () =>
            {
                var pm = Scene.PostEffects.gameObject.GetComponent<PostProcessManager>();
                // Toggles the whole PostProcessManager component rather than single effects.
                pm.enabled = !pm.enabled;
            });
        AddCheatButton(() => "Print PostEffect debug", () =>
            {
                Debug.Log(Scene.MainCamera.targetTexture);
                // Logs each PostEffectSettings under the current configuration with its enabled
                // flag.
                foreach (var s in Scene.PostEffects.gameObject.GetComponent<PostProcessManager>().CurrentConfiguration.gameObject.GetComponentsInChildren<PostEffectSettings>())
                    Debug.Log("settings:" + s.GetType() + " - " + s.enabled);
            });
        _buttonsLayout.SetMaxSizeForUISimpleButtons();
    }
    /// <summary>
    /// Each page shows 24 enemy buttons and a bottom row of Prev, two blanks and Next; e.g. page 1
    /// covers indices 24 to 47.
    /// </summary>
    public CheatsPopup OpenEnemies(int page)
    {
        Clear();

        List<EnemyData> enemies = Main.Instance.Data.enemies.Values.ToList();

        int visibleEnemies = maxButtons - 4;
        int index = page * visibleEnemies;

        for (int i = index; i < index + visibleEnemies; i++)
        {
            // Slots past the last enemy get blank buttons, so the navigation row stays on the last
            // row of the grid.
            if (i >= enemies.Count())
            {
                AddCheatButton(() => string.Empty, () => { });
            }
            else
            {
                // Copying into a local gives each lambda its own enemy; capturing i would make
                // every button use the value i has after the loop.
                EnemyData enemy = enemies[i];
                AddCheatButton(() => enemy.id, () => Scene.Hive.Spawn(enemy.id));
            }
        }

        if (page > 0)
            AddCheatButton(() => "Prev...", () => OpenEnemies(page - 1));
        else
            AddCheatButton(() => "---", () => { });

        for (int i = 0; i < 2; i++)
            AddCheatButton(() => string.Empty, () => { });

        // Next appears only when an enemy exists past this page; e.g. 30 enemies on page 1 ends at
        // 48, so "---" is shown.
        if (index + visibleEnemies < enemies.Count())
            AddCheatButton(() => "Next...", () => OpenEnemies(page + 1));
        else
            AddCheatButton(() => "---", () => { });

        _buttonsLayout.SetMaxSizeForUISimpleButtons();
        return this;
    }
    /// <summary>
    /// Up to 27 mission buttons per page, plus a Next Page button as the 28th when more missions
    /// remain.
    /// </summary>
    public CheatsPopup OpenMissions(int page)
    {
        Clear();

        int missionsPerPage = 27;
        int index = missionsPerPage * page;

        MissionData[] missions = Main.Instance.Data.missions.Values.ToArray();
        for (int i = index; i < missions.Length; i++)
        {
            // Reached only when a mission exists past this page, so Next Page never leads to an
            // empty page.
            if (i >= index + missionsPerPage)
            {
                // The label shows the 1-based range of the next page; e.g. page 0 with 60 missions
                // gives "Next Page (28-54)".
                AddCheatButton(() => string.Format("Next Page ({0}-{1})",
                        (page + 1) * missionsPerPage + 1,
                        Mathf.Min((page + 2) * missionsPerPage, missions.Length)),
                        () => OpenMissions(page + 1)
                        );
                break;
            }

            // Copied to a local so each button loads its own mission.
            MissionData mission = missions[i];
            AddCheatButton(() => mission.id, () =>
                {
                    Main.Instance.AppGame.GoToGameLevel(mission);
                    Close();
                });
        }

        _buttonsLayout.SetMaxSizeForUISimpleButtons();
        return this;
    }

    /// <summary>
    /// Reads the default post-process configuration of the map camera under Home.instance.
    /// </summary>
    PostProcessConfiguration mapPostProcessConfiguration
    {
        get
        {
            return Home.instance.mapView.mapCamera.postProcessManager.defaultConfiguration;
        }
    }
    public void OpenQuality()
    {
        Clear();

        // Each button shows a setting and flips or steps it when clicked.
        AddCheatButton(() => "Preset:" + UnityEngine.QualitySettings.names[UnityEngine.QualitySettings.GetQualityLevel()],
            () =>
            {
                // Steps to the next preset and wraps past the last; e.g. with 6 names, level 5
                // becomes 0.
                UnityEngine.QualitySettings.SetQualityLevel((UnityEngine.QualitySettings.GetQualityLevel() + 1) % UnityEngine.QualitySettings.names.Length);
                Main.Instance.QualitySetter.UpdateQualitySetup();
                // Rebuilds the page because a preset change also changes the other settings, whose
                // labels otherwise refresh only on their own click.
                OpenQuality();
            });
        AddCheatButton(() => "EyeCandyOnScene:" + Main.Instance.QualitySetter.EyeCandyOnScene.ToString(),
            () =>
            {
                Main.Instance.QualitySetter.EyeCandyOnScene = !Main.Instance.QualitySetter.EyeCandyOnScene;
            });
        AddCheatButton(() => "DecalsOnScene:" + Main.Instance.QualitySetter.DecalsOnScene.ToString(), 
            () =>
            {
                Main.Instance.QualitySetter.DecalsOnScene = !Main.Instance.QualitySetter.DecalsOnScene;
            });
        AddCheatButton(() => "HitEffectsOnScene:" + Main.Instance.QualitySetter.HitEffectsOnScene.ToString(),
            () =>
            {
                Main.Instance.QualitySetter.HitEffectsOnScene = !Main.Instance.QualitySetter.HitEffectsOnScene;
            }); 
        AddCheatButton(() => "ShellEffectsOnScene:" + Main.Instance.QualitySetter.ShellEffectsOnScene.ToString(),
            () =>
            {
                Main.Instance.QualitySetter.ShellEffectsOnScene = !Main.Instance.QualitySetter.ShellEffectsOnScene;
            });
        AddCheatButton(() => "ComplexShadows:" + Main.Instance.QualitySetter.ComplexShadows.ToString(),
            () =>
            {
                Main.Instance.QualitySetter.ComplexShadows = !Main.Instance.QualitySetter.ComplexShadows;
            });
        AddCheatButton(() => "HitSoundsOnScene:" + Main.Instance.QualitySetter.HitSoundsOnScene.ToString(),
            () =>
            {
                Main.Instance.QualitySetter.HitSoundsOnScene = !Main.Instance.QualitySetter.HitSoundsOnScene;
            });
        AddCheatButton(() => "AdvancedUIAnimations:" + Main.Instance.QualitySetter.AdvancedUIAnimations.ToString(),
            () =>
            {
                Main.Instance.QualitySetter.AdvancedUIAnimations = !Main.Instance.QualitySetter.AdvancedUIAnimations;
            });
        AddCheatButton(() => "SmokeInMainMenu:" + Main.Instance.QualitySetter.smokeInMainMenu.ToString(),
            () =>
            {
                Main.Instance.QualitySetter.smokeInMainMenu = !Main.Instance.QualitySetter.smokeInMainMenu;
            });
        AddCheatButton(() => "SimplifiedHudUI:" + Main.Instance.QualitySetter.simplifiedHudUI,
            () =>
            {
                Main.Instance.QualitySetter.simplifiedHudUI = !Main.Instance.QualitySetter.simplifiedHudUI;
            });
        AddCheatButton(() => "DepthShadows:" + Main.Instance.QualitySetter.DepthShadows,
            () =>
            {
                Main.Instance.QualitySetter.DepthShadows = !Main.Instance.QualitySetter.DepthShadows;
            });
        AddCheatButton(() => "SoftDepthShadows:" + Main.Instance.QualitySetter.SoftDepthShadows,
            () =>
            {
                Main.Instance.QualitySetter.SoftDepthShadows = !Main.Instance.QualitySetter.SoftDepthShadows;
            });
        AddCheatButton(() => "Shader LOD:" + Shader.globalMaximumLOD,
            () =>
            {
                // Steps through the levels set by NextShaderLODLevel.
                NextShaderLODLevel();
            });
        AddCheatButton(() => "BlastWaveEffect: " + Main.Instance.QualitySetter.BlastWaveEnabled,
            () =>
            {
                Main.Instance.QualitySetter.BlastWaveEnabled = !Main.Instance.QualitySetter.BlastWaveEnabled;
            });
        AddCheatButton(() => "AnisotropicFiltering:" + UnityEngine.QualitySettings.anisotropicFiltering,
            () =>
            {
                // The setting is replaced by what Util.IterateEnum returns for the current value;
                // BlendWeights below works the same way.
                UnityEngine.QualitySettings.anisotropicFiltering = Util.IterateEnum<AnisotropicFiltering>(UnityEngine.QualitySettings.anisotropicFiltering);
            });
        AddCheatButton(() => "AntiAliasing:" + UnityEngine.QualitySettings.antiAliasing,
            () =>
            {
                // Cycles 0, 2, 4, 8 and back to 0: for 4, 4/2+1 = 3 and 2^3 = 8.
                UnityEngine.QualitySettings.antiAliasing = UnityEngine.QualitySettings.antiAliasing == 8 ? 0 : (int)Mathf.Pow(2, (UnityEngine.QualitySettings.antiAliasing / 2) + 1);
            });
        AddCheatButton(() => "MasterTextureLimit:" + UnityEngine.QualitySettings.masterTextureLimit,
            () =>
            {
                // Steps up while the limit is 10 or less, so it goes up to 11 and then wraps to 0.
                UnityEngine.QualitySettings.masterTextureLimit = UnityEngine.QualitySettings.masterTextureLimit <= 10 ? UnityEngine.QualitySettings.masterTextureLimit + 1 : 0;
            });
        AddCheatButton(() => "BlendWeights:" + UnityEngine.QualitySettings.blendWeights,
            () =>
            {
                UnityEngine.QualitySettings.blendWeights = Util.IterateEnum<BlendWeights>(UnityEngine.QualitySettings.blendWeights);
            });
        _buttonsLayout.SetMaxSizeForUISimpleButtons();
    }

	/// <summary>
	/// Removes every button from the grid; the menu layout is left as it is.
	/// </summary>
	void Clear()
	{
        _buttonsLayout.DestroyAll();
	}
    /// <summary>
    /// Puts a button in the menu layout at column _menuLayout.colCount, row 0, with a fixed text
    /// set once.
    /// </summary>
    void AddMenuButton(string text, System.Action action)
    {
        var b = Util.CreateGameObject("ZombieButton")
                    .GetComponent<UISimpleButton>();

        _menuLayout.AddItem(b.gameObject, _menuLayout.colCount, 0);

        b.SetText(text);
        b.SetHeight(140);
        b.onClick += action;
    }
    /// <summary>
    /// The button position comes from the layout item count, so each page starts at the top left
    /// only when Clear has brought that count back to zero.
    /// </summary>
    void AddCheatButton(TextSetter textSetter, System.Action action)
    {
        var button = Util.CreateGameObject("ZombieButton")
                        .GetComponent<UISimpleButton>();
        _createdObjects.Add(button.gameObject);
        button.SetHeight(140);
        button.textLabel.multiLine = true;
        // The label wraps at the background width, so long texts such as weapon names fit in their
        // cell.
        button.textLabel.lineWidth = Mathf.RoundToInt(UIUtil.GetWidth(button.background));
        int itemIndex = _buttonsLayout.itemsCount;
        _buttonsLayout.AddItem(button.gameObject, itemIndex % colCount, itemIndex / colCount);

        button.SetText(textSetter());
        // The action runs first and the label is rebuilt after it, so a toggle shows its new
        // state; actions that close the popup still call SetText afterwards.
        button.onClick += () => { action(); button.SetText(textSetter()); };
    }

	/// <summary>
	/// Steps the global shader LOD by 100 below 600, then 600 goes to 650 and anything higher back
	/// to 200; e.g. 550 becomes 650.
	/// </summary>
	void NextShaderLODLevel()
	{
		int lev = Shader.globalMaximumLOD;
		if (lev < 600)
			lev += 100;
		else if (lev == 600)
		{
			lev = 650;
		}
		else
			lev = 200;
		Shader.globalMaximumLOD = lev;
	}
}
