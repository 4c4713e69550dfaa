/// <summary>
/// Two tutorial steps. The welcome step hides the weapon-switch, secondary-fire and medkit buttons,
/// then waits for readiness after loading and one real-time second before naming the melee step
/// once the scene holds exactly three enemies. The melee step listens to kill events and calls
/// Finish on a kill made by the player while in melee, removing its handler through
/// onDestroyDelegate.
/// </summary>
public class TutorialScript_HowToPlayPart5_Welcome : TutorialScript
{
    private StopwatchTimer _scriptTimer = new StopwatchTimer(StopwatchTimer.TimeType.RealTime);

    private void Awake()
    {
        Main.Instance.Nui.hud.WeaponSwitchNextButton.gameObject.SetActive(false);
        Main.Instance.Nui.hud.SecondaryFireButton.gameObject.SetActive(false);
        Main.Instance.Nui.hud.MedkitButton.gameObject.SetActive(false);
        _scriptTimer.Start();
    }

    private void Update() {
        if (!TutorialScript.IsReadyAfterLoading())
        {
            return;
        }

        if (_scriptTimer.time < 1f)
        {
            return;
        }

        // Exact match: with 2 or 4 enemies in the scene the step keeps waiting.
        if (Scene.Enemies.Count == 3)
        {
            Next<TutorialScript_HowToPlayPart5_MeleeKill>();
        }
    }
}

public class TutorialScript_HowToPlayPart5_MeleeKill : TutorialScript
{
    private int _numKills = 0;

    private void Awake()
    {
    }

    protected void Start()
    {
        Main.Instance.Events.onKill += OnKill;
        onDestroyDelegate += () =>
                                 {
                                     if (Main.Exists)
                                     {
                                         Main.Instance.Events.onKill -= OnKill;
                                     }
                                 };
    }

    private void Update() {
       
    }

    private void OnKill(Character killer, Character victim, DamageInfo damageInfo)
    {
        _numKills++;
        if (_numKills >= 1 && killer is Player && (killer as Player).IsInMelee)
        {
            Finish();
        }
    }
}
