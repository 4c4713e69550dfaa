/// <summary>
/// Runs the start of the sixth tutorial part. A welcome step pauses the game behind an info popup,
/// and the popup's button resumes play and names the secondary-button step. That step waits for
/// mission stage 2 with the player still and in cover, points the tip at the secondary-fire button,
/// then advances once the player aims in secondary fire mode. The last step shown reopens touch and
/// firing and moves on after the first kill, removing its kill handler through onDestroyDelegate.
/// </summary>
public class TutorialScript_HowToPlayPart6_Welcome : TutorialScript
{
    /// <summary>
    /// Keeps the popup to a single opening; Next only runs later from the popup callback, so
    /// without this flag each Update would open another popup.
    /// </summary>
    private bool _messageWasShown = false;
    private StopwatchTimer _scriptTimer = new StopwatchTimer(StopwatchTimer.TimeType.RealTime);

    private void Awake()
    {
        Main.Instance.Nui.hud.ReloadButton.collider.enabled = false;
        Main.Instance.Nui.hud.SecondaryFireButton.gameObject.SetActive(false);
        Main.Instance.Nui.hud.WeaponSwitchNextButton.gameObject.SetActive(false);
        Main.Instance.Nui.hud.CoverButton.gameObject.SetActive(false);
        Main.Instance.Nui.hud.FireButton.gameObject.SetActive(false);
        Main.Instance.Nui.hud.MedkitButton.gameObject.SetActive(false);
        _scriptTimer.Start();
    }

    private void Update()
    {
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

        // The mission-start pause flag and a Misc pause are set here and both cleared in the
        // callback before Next, so the game stays paused until the player presses the popup's
        // button.
        Tutorial.missionStartingShowIsPaused = true;
        TutorialInfoPopup mPopup = TutorialInfoPopup.Open();
        mPopup.Init(HdLocalizationManager.Instance.Localize("tutorial_popup_title_8"), HdLocalizationManager.Instance.Localize("tutorial_popup_text_8"), HdLocalizationManager.Instance.Localize("generic_next"), Tutorial.Speakers.Kim, () =>
        {
            Tutorial.missionStartingShowIsPaused = false;
            TimeControl.Pause(false, TimeControl.PauseTypes.Misc);
            Next<TutorialScript_HowToPlayPart6_SpawnSecondayButton>();
        });
        TimeControl.Pause(true, TimeControl.PauseTypes.Misc);

        _messageWasShown = true;
    }
}

public class TutorialScript_HowToPlayPart6_SpawnSecondayButton : TutorialScript
{
    bool _tipShown = false;

    private void Awake()
    {
        Tutorial.playerCanShoot = false;
        _tipShown = false;
        Main.Instance.Nui.hud.FireButton.gameObject.SetActive(false);
    }

    private void Start()
    {
        Main.Instance.Nui.hud.hudTouch.isLeftZoneEnabled = false;
        Main.Instance.Nui.hud.hudTouch.isRightZoneEnabled = false;
        Main.Instance.Nui.hud.FireButton.gameObject.SetActive(false);
    }

    private void Update()
    {
        if (!_tipShown)
        {
            // The fire button is hidden again on every Update until the tip appears, keeping it
            // out of view while waiting for stage 2.
            Main.Instance.Nui.hud.FireButton.gameObject.SetActive(false);
            if (Singleton<MissionManager>.Instance.CurrentMission.CurrentStage == 2
                && !Scene.Player.IsMoving()
                && Scene.Player.IsCoveredIn()
                && !Scene.Camera.IsDoingBehaviour)
            {
                _tipShown = true;
                ShowTips(string.Empty, string.Empty, HdLocalizationManager.Instance.Localize("tutorial_tap_on_secondary_emp"));
                Main.Instance.Nui.hud.SecondaryFireButton.gameObject.SetActive(true);
                Main.Instance.Tutorial.tip.SetTarget(Main.Instance.Nui.hud.SecondaryFireButton.transform, TutorialTip.Side.TopLeft, false);
            }
        }
        else if (Main.Instance.Nui.hud.IsPlayerAiming(true) && Scene.Player.IsInSecondaryFireMode)
        {
            // Reached only after the tip has been shown, since this is the else branch of the tip
            // check.
            HideTips();
            Next<TutorialScript_HowToPlayPart6_HowToShootEMP0>();
        }
    }
}

public class TutorialScript_HowToPlayPart6_HowToShootEMP0 : TutorialScript
{
    private int _numKills = 0;
    private bool _fireButtonHighlighted = false;

    private void Awake()
    {
        Tutorial.playerCanShoot = true;
        Main.Instance.Nui.hud.hudTouch.isLeftZoneEnabled = true;
        Main.Instance.Nui.hud.hudTouch.isRightZoneEnabled = true;
        Main.Instance.Nui.hud.FireButton.gameObject.SetActive(true);
        // Locks the secondary-fire and cover colliders so firing is the only action left.
        Main.Instance.Nui.hud.SecondaryFireButton.collider.enabled = false;
        Main.Instance.Nui.hud.CoverButton.collider.enabled = false;
    }

    protected void Start()
    {
        ShowTips(string.Empty, string.Empty, HdLocalizationManager.Instance.Localize("tutorial_tap_on_fire_for_emp"));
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
        // Every kill counts, and the counter starts at zero, so the first one meets >= 1 and
        // advances.
        _numKills++;
        if (_numKills >= 1)
        {
            HideTips();
            Main.Instance.Tutorial.tip.Hide();
            Next<TutorialScript_HowToPlayPart6_SecondStage>();
        }
    }
}
