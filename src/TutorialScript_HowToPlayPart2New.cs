/// <summary>
/// Runs three chains of tutorial steps, where each step names the step after it through
/// Next&lt;T&gt; and the last step of each chain calls Finish. The chains are Part2New_GoodWork →
/// Part2_Secondary → Part2_SecondaryDone, Part3_Welcome → weapon switch → scope entry → firing in
/// scope → cover → Part3_GoodWork, and Part4_Welcome → secondary button → firing it → closing it →
/// SecondStage. Each step enables, hides or locks HUD buttons and touch zones in Awake or Start,
/// then polls player, camera, scene and HUD state in Update, or counts kills through
/// Main.Instance.Events.onKill. The HUD, Tutorial.playerCanShoot and the shared tip on
/// Main.Instance.Tutorial are global, so settings made by one step carry into the next. For that
/// reason each step sets again the buttons it depends on.
/// </summary>
public class TutorialScript_HowToPlayPart2New_GoodWork : TutorialScript {
    private void Awake()
    {
        // Reopens both touch zones and the colliders of the cover, weapon-switch, fire and
        // zoom-thumb controls so the player can fight freely after the guided part.
        Main.Instance.Nui.hud.hudTouch.isLeftZoneEnabled = true;
        Main.Instance.Nui.hud.hudTouch.isRightZoneEnabled = true;
        Main.Instance.Nui.hud.CoverButton.collider.enabled = true;
        Main.Instance.Nui.hud.WeaponSwitchNextButton.collider.enabled = true;
        Main.Instance.Nui.hud.FireButton.collider.enabled = true;
        Main.Instance.Nui.hud.SniperHUD.ZoomBarThumb.collider.enabled = true;        
        
        ShowTips(string.Empty, string.Empty, HdLocalizationManager.Instance.Localize("tutorial_take_out_enemies"));
        GameAnalytics.LogTutorialStepCompleted(Tutorial.Step.TakeOutRemaining);
    }

    private void Update() 
    {
        // Any movement by the player ends this step: the tip is dismissed, the secondary step is
        // named via Next, and the fire and cover buttons are hidden after that call.
        if (Scene.Player.IsMoving()) 
        {
            Main.Instance.Tutorial.tip.Hide();
            HideTips();

            Next<TutorialScript_HowToPlay_Part2_Secondary>();

            Main.Instance.Nui.hud.FireButton.gameObject.SetActive(false);
            Main.Instance.Nui.hud.CoverButton.gameObject.SetActive(false);
        }
    }
}

public class TutorialScript_HowToPlay_Part2_Secondary : TutorialScript
{
    /// <summary>
    /// Makes the transition below run once; without it every later Update with the player standing
    /// still would log the step and call Next again.
    /// </summary>
    private bool _messageWasShown = false;

    private void Awake() {
        // Locks reload and hides the secondary-fire and medkit buttons so the following step can
        // reveal the secondary button on its own.
        Main.Instance.Nui.hud.ReloadButton.collider.enabled = false;
        Main.Instance.Nui.hud.SecondaryFireButton.gameObject.SetActive(false);
        Main.Instance.Nui.hud.MedkitButton.gameObject.SetActive(false);
    }

    void Update() {

        // Waits while the player is still moving; the first Update in which the player stands
        // still sets the mission-start pause flag, logs the step and moves on.
        if (_messageWasShown || Scene.Player.IsMoving()) {
            return;
        }

        Tutorial.missionStartingShowIsPaused = true;

        GameAnalytics.LogTutorialStepCompleted(Tutorial.Step.NEGates);

        _messageWasShown = true;
        Next<TutorialScript_HowToPlay_Part2_SecondaryDone>();
    }
}

public class TutorialScript_HowToPlay_Part2_SecondaryDone : TutorialScript
{
    /// <summary>
    /// Splits Update into two phases: while false it waits for the player to settle into cover;
    /// once true it watches for leaving cover, switching weapons and the enemies being cleared.
    /// </summary>
    private bool _tipShown = false;

    /// <summary>
    /// Animation components found under the secondary-fire button when it is revealed, kept so the
    /// same set can be stopped later; they stay null until then, hence the null checks before each
    /// loop.
    /// </summary>
    private UIAnimationAlpha[] mUIAlphaComp = null;
    private UIAnimationScaleAbsolute[] mUIScaleComp = null;

    private void Awake()
    {
        // Shooting is allowed from this step on, and the phase flag is reset so the step starts in
        // its waiting phase.
        Tutorial.playerCanShoot = true;
        _tipShown = false;
    }

    private void Update()
    {
        if (!_tipShown)
        {
            // The buttons appear only once the player is stationary, fully in cover and the camera
            // is not running a behaviour, so the highlight shows in a settled view.
            if (!Scene.Player.IsMoving()
                && Scene.Player.IsCoveredIn()
                && !Scene.Camera.IsDoingBehaviour)
            {
                _tipShown = true;
                Main.Instance.Nui.hud.WeaponSwitchNextButton.gameObject.SetActive(true);
                Main.Instance.Nui.hud.SecondaryFireButton.gameObject.SetActive(true);

				GameAnalytics.LogTutorialStepCompleted(Tutorial.Step.TapRocket);

                // Every UIAnimationAlpha and UIAnimationScaleAbsolute component under the button
                // is started so it pulses; the same arrays are stopped later instead of being
                // searched again.
                mUIAlphaComp = Main.Instance.Nui.hud.SecondaryFireButton.gameObject.GetComponentsInChildren<UIAnimationAlpha>();
                mUIScaleComp = Main.Instance.Nui.hud.SecondaryFireButton.gameObject.GetComponentsInChildren<UIAnimationScaleAbsolute>();
                if( mUIAlphaComp != null )
                {
                    foreach( UIAnimationAlpha item in mUIAlphaComp )
                    {
                        item.Play();
                    }
                }

                if( mUIScaleComp != null )
                {
                    foreach( UIAnimationScaleAbsolute item in mUIScaleComp )
                    {
                        item.Play();
                    }
                }
            }
        }
        else
        {
            // Leaving cover, moving out of it or switching weapons clears the tips and stops the
            // pulse; this runs on each Update of the second phase, so Stop can be called again on
            // later frames while the condition holds.
            if (Scene.Player.IsCoveredOut()
                || Scene.Player.IsCoveringOut()
                || Scene.Player.IsSwitchingWeapons())
            {
                HideTips();
                Main.Instance.Tutorial.tip.Hide();
                if( mUIAlphaComp != null )
                {
                    foreach( UIAnimationAlpha item in mUIAlphaComp )
                    {
                        item.Stop();
                    }
                }

                if( mUIScaleComp != null )
                {
                    foreach( UIAnimationScaleAbsolute item in mUIScaleComp )
                    {
                        item.Stop();
                    }
                }
            }

            // With no enemies left the pulse is also stopped, which covers a player who never left
            // cover, and then the chain ends with Finish.
            if (Scene.Enemies.Count == 0)
            {
                if( mUIAlphaComp != null )
                {
                    foreach( UIAnimationAlpha item in mUIAlphaComp )
                    {
                        item.Stop();
                    }
                }

                if( mUIScaleComp != null )
                {
                    foreach( UIAnimationScaleAbsolute item in mUIScaleComp )
                    {
                        item.Stop();
                    }
                }

                Finish();
            }
        }
    }
}

public class TutorialScript_HowToPlayPart3_Welcome : TutorialScript
{
    private bool _messageWasShown = false;
    /// <summary>
    /// Real-time stopwatch started in Awake; Update waits until it reads at least one second.
    /// </summary>
    private StopwatchTimer _scriptTimer = new StopwatchTimer(StopwatchTimer.TimeType.RealTime);

    private void Awake()
    {
        // Hides the change-cover buttons, disables both touch zones, turns AlternativeControls on
        // and hides or locks the action buttons, leaving a bare HUD that later steps reveal one
        // control at a time.
        Main.Instance.Nui.hud.isChangeCoverLeftButtonVisible = false;
        Main.Instance.Nui.hud.isChangeCoverRightButtonVisible = false;
        Main.Instance.Nui.hud.hudTouch.isLeftZoneEnabled = false;
        Main.Instance.Nui.hud.hudTouch.isRightZoneEnabled = false;

        Main.Instance.RobocopSettings.AlternativeControls = true;

        Main.Instance.Nui.hud.WeaponSwitchNextButton.gameObject.SetActive(false);
        Main.Instance.Nui.hud.ReloadButton.collider.enabled = false;
        Main.Instance.Nui.hud.CoverButton.gameObject.SetActive(false);
        Main.Instance.Nui.hud.FireButton.gameObject.SetActive(false);
        Main.Instance.Nui.hud.SecondaryFireButton.gameObject.SetActive(false);
        Main.Instance.Nui.hud.MedkitButton.gameObject.SetActive(false);
        _scriptTimer.Start();
    }

    private void Update()
    { 
        // Guards are checked in order: readiness after loading, the one-shot flag, the one-second
        // delay, then the scene existing with its game started; only when all pass is Next called,
        // and the flag keeps this to a single call.
        if (!TutorialScript.IsReadyAfterLoading())
        {
            return;
        }
        if (_messageWasShown)
        {
            return;
        }

        if (_scriptTimer.time < 1f)
        {
            return;
        }

        if (!Scene.Exists() || !Scene.inst.IsGameStarted)
        {
            return;
        }

        _messageWasShown = true;
        Next<TutorialScript_HowToPlayPart3_SpawnWeaponSwitchButton>();
    }
}

public class TutorialScript_HowToPlayPart3_SpawnWeaponSwitchButton : TutorialScript
{
    private bool _tipShown = false;
    /// <summary>
    /// Countdown in seconds, reduced by Time.deltaTime on each Update; for example, at 60 updates a
    /// second it reaches zero after about 180 updates.
    /// </summary>
    private float _leftTime = 3f;
    private void Awake()
    {
        // Shooting stays blocked until the scope step turns it back on.
        Tutorial.playerCanShoot = false;
        _tipShown = false;
    }

    private void Start()
    {
        Main.Instance.Nui.hud.hudTouch.isLeftZoneEnabled = false;
        Main.Instance.Nui.hud.hudTouch.isRightZoneEnabled = false;
        Main.Instance.Nui.hud.FireButton.gameObject.SetActive(false);
    }

    private void Update()
    {
        _leftTime -= UnityEngine.Time.deltaTime;
        // The tip appears once the countdown has run out, the HUD is not hidden and the camera is
        // idle; the weapon-switch button is then shown and the tip pointed at its bottom-left.
        if (_leftTime <= 0 && !_tipShown
            && !Main.Instance.Nui.hud.hidden && !Scene.Camera.IsDoingBehaviour)
        {
            _tipShown = true;
            Main.Instance.Nui.hud.WeaponSwitchNextButton.gameObject.SetActive(true);
            Main.Instance.Nui.hud.FireButton.gameObject.SetActive(false);
            ShowTips(string.Empty, string.Empty, HdLocalizationManager.Instance.Localize("tutorial_tap_on_weapon_switch"));
            Main.Instance.Tutorial.tip.SetTarget(Main.Instance.Nui.hud.WeaponSwitchNextButton.transform, TutorialTip.Side.BottomLeft, false);
        }

        if (_tipShown)
        {
			// After the tip is shown this runs on each Update: once a sniper is equipped and no
			// switch is in progress, the tips close, the scope step is named and the switch button
			// is locked; until then the fire button is forced hidden again.
			if (Scene.Player != null)
			{
				if( Scene.Player.HasEquippedSniper() && !Scene.Player.IsSwitchingWeapons() )
				{
					HideTips();
					Next<TutorialScript_HowToPlayPart3_EnterScopeMode>();
					Main.Instance.Nui.hud.WeaponSwitchNextButton.collider.enabled = false;
				}
				else
				{
					Main.Instance.Nui.hud.FireButton.gameObject.SetActive(false);
				}
			}
        }
    }
}

public class TutorialScript_HowToPlayPart3_EnterScopeMode : TutorialScript
{
    /// <summary>
    /// Lets the tip be pointed at the fire button only once, on the first Update in which that
    /// button is active.
    /// </summary>
    private bool _fireButtonHighlighted = false;

    private void Awake()
    {
        // Shooting and both touch zones are reopened, while the cover button stays hidden so only
        // the fire button is offered.
        Tutorial.playerCanShoot = true;
        Main.Instance.Nui.hud.hudTouch.isLeftZoneEnabled = true;
        Main.Instance.Nui.hud.hudTouch.isRightZoneEnabled = true;
        Main.Instance.Nui.hud.CoverButton.gameObject.SetActive(false);
    }

    protected void Start()
    {
        ShowTips(string.Empty, string.Empty, HdLocalizationManager.Instance.Localize("tutorial_tap_fire_to_zoom"));
        Main.Instance.Nui.hud.FireButton.gameObject.SetActive(true);
        Main.Instance.Nui.hud.FireButton.collider.enabled = true;
    }

    private void Update()
    {
        if (!_fireButtonHighlighted && Main.Instance.Nui.hud.FireButton.gameObject.activeSelf)
        {
            _fireButtonHighlighted = true;
            Main.Instance.Tutorial.tip.SetTarget(Main.Instance.Nui.hud.FireButton.transform, TutorialTip.Side.TopLeft, false);
        }
       
        // Advances as soon as the sniper HUD reports its scope visible, hiding the tip and the
        // cover button and disabling the cover button's collider for the firing step.
        if (Main.Instance.Nui.hud.SniperHUD.ScopeVisible )
        {
            Main.Instance.Tutorial.tip.Hide();
            Main.Instance.Nui.hud.CoverButton.gameObject.SetActive( false );
            Main.Instance.Nui.hud.CoverButton.collider.enabled = false;
            Next<TutorialScript_HowToPlayPart3_FireInScopeMode1>();
        }
    }
}

public class TutorialScript_HowToPlayPart3_FireInScopeMode1 : TutorialScript
{
    bool _fireButtonHighlighted = false;

    private void Awake()
    {
        Tutorial.playerCanShoot = true;
        Main.Instance.Nui.hud.hudTouch.isLeftZoneEnabled = true;
        Main.Instance.Nui.hud.hudTouch.isRightZoneEnabled = true;
        Main.Instance.Nui.hud.FireButton.collider.enabled = true;
        Main.Instance.Nui.hud.CoverButton.gameObject.SetActive( false );
    }

    protected void Start()
    {
        ShowTips(string.Empty, string.Empty, HdLocalizationManager.Instance.Localize( "tutorial_tap_fire_2" ));
    }

    private void Update()
    {
        if (!_fireButtonHighlighted && Main.Instance.Nui.hud.FireButton.gameObject.activeSelf)
        {
            _fireButtonHighlighted = true;
            Main.Instance.Tutorial.tip.SetTarget(Main.Instance.Nui.hud.FireButton.transform, TutorialTip.Side.TopLeft, false);                    
        }

        // The scope must be visible and the fire button held in the same Update, so pressing fire
        // outside the scope does not advance.
        if (Main.Instance.Nui.hud.SniperHUD.ScopeVisible && Main.Instance.Nui.hud.IsFireButtonDown() )
        {
            HideTips();
            Main.Instance.Tutorial.tip.Hide();
            Next<TutorialScript_HowToPlayPart3_CoverOutFromZoom>();
        }
    }
}

public class TutorialScript_HowToPlayPart3_CoverOutFromZoom : TutorialScript
{
    bool _coverButtonHighlighted = false;

    private void Awake()
    {
        // Leaves only the cover button usable: the touch zones, fire and zoom thumb are disabled,
        // and the cover button is shown with its collider on.
        Main.Instance.Nui.hud.hudTouch.isLeftZoneEnabled = false;
        Main.Instance.Nui.hud.hudTouch.isRightZoneEnabled = false;
        Main.Instance.Nui.hud.FireButton.collider.enabled = false;
        Main.Instance.Nui.hud.CoverButton.collider.enabled = true;
        Main.Instance.Nui.hud.SniperHUD.ZoomBarThumb.collider.enabled = false;
        Main.Instance.Nui.hud.CoverButton.gameObject.SetActive( true );
    }

    protected void Start()
    {
        ShowTips(string.Empty, string.Empty, HdLocalizationManager.Instance.Localize( "tutorial_cover_out" ));
    }

    private void Update()
    {
        if (!_coverButtonHighlighted && Main.Instance.Nui.hud.FireButton.gameObject.activeSelf)
        {
            _coverButtonHighlighted = true;
            Main.Instance.Tutorial.tip.SetTarget(Main.Instance.Nui.hud.CoverButton.transform, TutorialTip.Side.TopRight, false);                    
        }

        // Advances when the player is already in cover or is moving into it.
        if( Scene.Player.IsCoveredIn() || Scene.Player.IsCoveringIn() )
        {
            Main.Instance.Tutorial.tip.Hide();
            HideTips();
            Next<TutorialScript_HowToPlayPart3_GoodWork>();
        }
    }
}

public class TutorialScript_HowToPlayPart3_GoodWork : TutorialScript
{
    private void Awake()
    {
        Main.Instance.Nui.hud.hudTouch.isLeftZoneEnabled = true;
        Main.Instance.Nui.hud.hudTouch.isRightZoneEnabled = true;            
        Main.Instance.Nui.hud.CoverButton.collider.enabled = true;
        Main.Instance.Nui.hud.WeaponSwitchNextButton.collider.enabled = true;
        Main.Instance.Nui.hud.FireButton.collider.enabled = true;           
        Main.Instance.Nui.hud.SniperHUD.ZoomBarThumb.collider.enabled = true;

        ShowTips(string.Empty, string.Empty, HdLocalizationManager.Instance.Localize( "tutorial_take_out_enemies" ) );
    }

    private void Update() 
    {
        // Ends the chain once Scene.Enemies holds no entries.
        if( Scene.Enemies.Count <= 0 )
        {
            Finish();
        }
    }
}

public class TutorialScript_HowToPlayPart4_Welcome : TutorialScript
{
    private bool _messageWasShown = false;
    private StopwatchTimer _scriptTimer = new StopwatchTimer(StopwatchTimer.TimeType.RealTime);

    private void Awake()
    {
        Main.Instance.Nui.hud.isChangeCoverLeftButtonVisible = false;
        Main.Instance.Nui.hud.isChangeCoverRightButtonVisible = false;
        Main.Instance.Nui.hud.hudTouch.isLeftZoneEnabled = false;
        Main.Instance.Nui.hud.hudTouch.isRightZoneEnabled = false;

        Main.Instance.RobocopSettings.AlternativeControls = true;

        Main.Instance.Nui.hud.SecondaryFireButton.gameObject.SetActive(false);
        Main.Instance.Nui.hud.WeaponSwitchNextButton.gameObject.SetActive(false);
        Main.Instance.Nui.hud.CoverButton.gameObject.SetActive(false);
        Main.Instance.Nui.hud.ReloadButton.collider.enabled = false;
        Main.Instance.Nui.hud.FireButton.gameObject.SetActive(false);
        Main.Instance.Nui.hud.MedkitButton.gameObject.SetActive(false);
        Main.Instance.Nui.hud.ShowLeftHandTip( false );
        _scriptTimer.Start();
    }

    private void Update()
    {
        // Same guard order as the part-three welcome without the scene check: readiness after
        // loading, the one-shot flag, then one real-time second.
        if (!TutorialScript.IsReadyAfterLoading())
        {
            return;
        }
        if (_messageWasShown)
        {
            return;
        }

        if (_scriptTimer.time < 1f)
        {
            return;
        }

        Next<TutorialScript_HowToPlayPart4_SpawnSecondayButton>();
        _messageWasShown = true;
    }
}

public class TutorialScript_HowToPlayPart4_SpawnSecondayButton : TutorialScript
{
    private bool _tipShown = false;

    private void Awake()
    {
        Tutorial.playerCanShoot = false;
        _tipShown = false;
    }

    private void Start()
    {
        Main.Instance.Nui.hud.hudTouch.isLeftZoneEnabled = false;
        Main.Instance.Nui.hud.hudTouch.isRightZoneEnabled = false;
        Main.Instance.Nui.hud.FireButton.gameObject.SetActive(false);
    }

    private void Update()
    {
        // Shows the secondary-fire tip once the player stands still and the camera is idle,
        // revealing the button and pointing the tip at it.
        if (!_tipShown && !Scene.Player.IsMoving() && !Scene.Camera.IsDoingBehaviour)
        {            
            _tipShown = true;
            ShowTips(string.Empty, string.Empty, HdLocalizationManager.Instance.Localize("tutorial_tap_on_secondary_rocket"));
            Main.Instance.Nui.hud.SecondaryFireButton.gameObject.SetActive(true);
            Main.Instance.Tutorial.tip.SetTarget(Main.Instance.Nui.hud.SecondaryFireButton.transform, TutorialTip.Side.TopLeft, false);
        }

        // Checked on every Update, even before the tip: if the HUD reports aiming and the player
        // is in secondary fire mode, the step advances straight away.
        if (Main.Instance.Nui.hud.IsPlayerAiming(true) && Scene.Player.IsInSecondaryFireMode)
        {
            HideTips();
            Next<TutorialScript_HowToPlayPart4_HowToShootRocket0>();
        }
    }

}

public class TutorialScript_HowToPlayPart4_HowToShootRocket0 : TutorialScript
{
    /// <summary>
    /// Kill counter fed by OnKill; it starts at zero, so the first counted kill already advances
    /// the step.
    /// </summary>
    private int _numKills = 0;
    private bool _fireButtonHighlighted = false;

    private void Awake()
    {
        Tutorial.playerCanShoot = true;
        Main.Instance.Nui.hud.hudTouch.isLeftZoneEnabled = true;
        Main.Instance.Nui.hud.hudTouch.isRightZoneEnabled = true;
        Main.Instance.Nui.hud.FireButton.gameObject.SetActive(true);
        // Secondary-fire and cover colliders are locked so firing is the only action left.
        Main.Instance.Nui.hud.SecondaryFireButton.collider.enabled = false;
        Main.Instance.Nui.hud.CoverButton.collider.enabled = false;
    }

    protected void Start()
    {
        ShowTips(string.Empty, string.Empty, HdLocalizationManager.Instance.Localize("tutorial_tap_on_fire_for_rocket"));
        // OnKill is subscribed here and removed through onDestroyDelegate; the Main.Exists check
        // skips the removal when Main is already gone at teardown.
        Main.Instance.Events.onKill += OnKill;
        onDestroyDelegate += () =>
                                 {
                                     if (Main.Exists)
                                     {
                                         Main.Instance.Events.onKill -= OnKill;
                                     }
                                 };
    }

    private void Update()
    {
        if (!_fireButtonHighlighted && Main.Instance.Nui.hud.FireButton.gameObject.activeSelf)
        {
            _fireButtonHighlighted = true;
            Main.Instance.Nui.hud.FireButton.collider.enabled = true;
            Main.Instance.Tutorial.tip.SetTarget(Main.Instance.Nui.hud.FireButton.transform, TutorialTip.Side.TopLeft, false);
        }
    }

    private void OnKill(Character killer, Character victim, DamageInfo damageInfo)
    {
        // Counts every kill whatever the killer or victim, so the first kill reaching the handler
        // meets >= 1.
        _numKills++;
        if (_numKills >= 1)
        {
            HideTips();
            Main.Instance.Tutorial.tip.Hide();
            Next<TutorialScript_HowToPlayPart4_SecondaryButtonClose>();
        }
    }
}

public class TutorialScript_HowToPlayPart4_SecondaryButtonClose : TutorialScript
{
    bool _tipShown = false;

    private void Awake()
    {
        Tutorial.playerCanShoot = false;
        _tipShown = false;
    }

    private void Start()
    {
        Main.Instance.Nui.hud.hudTouch.isLeftZoneEnabled = false;
        Main.Instance.Nui.hud.hudTouch.isRightZoneEnabled = false;
        Main.Instance.Nui.hud.FireButton.collider.enabled = false;
    }

    private void Update()
    {
        // Reveals and unlocks the secondary-fire button on the first Update only.
        if (!_tipShown)
        {            
            _tipShown = true;
            Main.Instance.Nui.hud.SecondaryFireButton.gameObject.SetActive(true);
            Main.Instance.Nui.hud.SecondaryFireButton.collider.enabled = true;
        }

        // Advances as soon as the player is not in secondary fire mode; if the player has already
        // left that mode, this happens on the first Update.
        if (!Scene.Player.IsInSecondaryFireMode)
        {
            Main.Instance.Tutorial.tip.Hide();
            HideTips();
            Next<TutorialScript_HowToPlayPart4_SecondStage>();
        }
    }
}

public class TutorialScript_HowToPlayPart4_SecondStage : TutorialScript
{
    private bool isMessageShown = false;
    private int _numKills = 0;

    private void Awake()
    {
        Tutorial.playerCanShoot = true;
        // The cover button is hidden here and again in Start, while Start reopens its collider
        // along with the other controls.
        Main.Instance.Nui.hud.CoverButton.gameObject.SetActive(false);
    }

    protected void Start()
    {
        Main.Instance.Nui.hud.hudTouch.isLeftZoneEnabled = true;
        Main.Instance.Nui.hud.hudTouch.isRightZoneEnabled = true;

        Main.Instance.Nui.hud.ReloadButton.collider.enabled = true;
        Main.Instance.Nui.hud.CoverButton.collider.enabled = true;
        Main.Instance.Nui.hud.WeaponSwitchNextButton.collider.enabled = true;
        Main.Instance.Nui.hud.FireButton.collider.enabled = true;

        Main.Instance.Nui.hud.CoverButton.gameObject.SetActive(false);
        Main.Instance.Nui.hud.WeaponSwitchNextButton.gameObject.SetActive(true);

        Main.Instance.Events.onKill += OnKill;
        onDestroyDelegate += () =>
                                 {
                                     if (Main.Exists)
                                     {
                                         Main.Instance.Events.onKill -= OnKill;
                                     }
                                 };
    }

    private void Update() 
    {
        if (isMessageShown) 
        {
            return;
        }

        // Shows the repeat-fire tip once, when the current mission stage is 2 and the player is in
        // cover; isMessageShown then makes later Updates return early.
        if (Singleton<MissionManager>.Instance.CurrentMission.CurrentStage == 2 && Scene.Player.IsCoveredIn())
        {
            ShowTips(string.Empty, string.Empty, HdLocalizationManager.Instance.Localize("tutorial_tap_on_secondary_rocket_fire_again"));

            isMessageShown = true;
        }
    }

    private void OnKill(Character killer, Character victim, DamageInfo damageInfo)
    {
        // Any kill ends the chain with Finish, counted the same way as in the firing step.
        _numKills++;
        if (_numKills >= 1)
        {
            HideTips();
            Main.Instance.Tutorial.tip.Hide();
            Finish();
        }
    }
}
