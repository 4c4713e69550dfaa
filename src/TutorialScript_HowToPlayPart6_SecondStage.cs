/// <summary>
/// Re-enables the in-game HUD controls once when the script starts. It then checks every frame
/// until the current mission is at stage 2 and the player is in cover. At that point it hides the
/// tips and finishes a single time.
/// </summary>
public class TutorialScript_HowToPlayPart6_SecondStage : TutorialScript
{
    private bool isMessageShown;

    protected void Start()
    {
        Main.Instance.Nui.hud.CoverButton.gameObject.SetActive(false);
        Main.Instance.Nui.hud.CoverButton.gameObject.SetActive(false);
        Main.Instance.Nui.hud.WeaponSwitchNextButton.gameObject.SetActive(true);
        Main.Instance.Nui.hud.hudTouch.isLeftZoneEnabled = true;
        Main.Instance.Nui.hud.hudTouch.isRightZoneEnabled = true;
        Main.Instance.Nui.hud.ReloadButton.collider.enabled = true;
        Main.Instance.Nui.hud.CoverButton.collider.enabled = true;
        Main.Instance.Nui.hud.WeaponSwitchNextButton.collider.enabled = true;
        Main.Instance.Nui.hud.FireButton.collider.enabled = true;
        Main.Instance.Nui.hud.SecondaryFireButton.collider.enabled = true;
    }

    private void Update()
    {
        // The flag is set after the first completion, so HideTips, tip.Hide and Finish run only
        // once, even though Unity keeps calling Update afterwards.
        if (isMessageShown)
        {
            return;
        }

        if (Singleton<MissionManager>.Instance.CurrentMission.CurrentStage == 2 && Scene.Player.IsCoveredIn())
        {
            this.HideTips();
            Main.Instance.Tutorial.tip.Hide();
            this.Finish();
            isMessageShown = true;
        }
    }
}
