/*
 * Level-up window: on activation it resolves the pending level-up, shows the new level and the
 * level's nonzero rewards, animates its two buttons in and plays a sting. The OK button returns to
 * the home screen. The share button posts the level to Facebook, logging in first when needed, and
 * removes itself after a successful post.
 */
using UnityEngine;

public sealed class LevelUpScreen : BaseHomeScreen
{
    public static LevelUpScreen Open()
    {
        return NUIWindow.Open<LevelUpScreen>();
    }

    private UILabel _titleLabel;
    private UILabel _infoLabel;

    private UIMainButton _okButton;
    private UIMainButton _shareButton;

    private void Awake()
    {
        GetComponent(ref _okButton, "Center/OkButton");
        GetComponent(ref _shareButton, "Center/ShareButton");
        _titleLabel = transform.Find("Center/TitleLabel").GetComponent<UILabel>();
        _infoLabel = transform.Find("Center/InfoLabel").GetComponent<UILabel>();

        _okButton.onClick += () =>
        {
            Main.Instance.Nui.OpenHomeScreen();
        };
        _shareButton.onClick += () =>
        {
            OnShareButtonClick();
        };
    }

    private void Start()
    {
        _okButton.SetText(HdLocalizationManager.Instance.Localize("CONTINUE"));
        _shareButton.SetText(HdLocalizationManager.Instance.Localize("SHARE"));
    }

    protected override void OnActivate()
    {
        base.OnActivate();
        // Called before stats.level and the current level data are read below.
        Main.Instance.PlayerInfo.stats.ResolveLevelUp();
        SetBackButtonAction(null);
        _titleLabel.text = HdLocalizationManager.Instance.Localize("LEVEL UP") + " " + Main.Instance.PlayerInfo.stats.level;

        LevelData levelData = Main.Instance.Data.GetCurrentLevelData();
        string rewardsInfo = HdLocalizationManager.Instance.Localize("Rewards") + " ";
        // Each reward of zero or less is left out. With rewardSoft 500, rewardHard 0 and rewardRp
        // 10, the text reads the localized Rewards word, then 500 and SC, then 10 and RP, each
        // part ending in two spaces.
        rewardsInfo += levelData.rewardSoft <= 0 ? string.Empty : levelData.rewardSoft + " " + HdLocalizationManager.Instance.Localize("SC") + "  ";
        rewardsInfo += levelData.rewardHard <= 0 ? string.Empty : levelData.rewardHard + " " + HdLocalizationManager.Instance.Localize("HC") + "  ";
        rewardsInfo += levelData.rewardRp <= 0 ? string.Empty : levelData.rewardRp + " " + HdLocalizationManager.Instance.Localize("RP") + "  ";
        _infoLabel.text = rewardsInfo;

        _shareButton.PlayAppearAnimation(0.0f);
        // The 0.2 delay brings the OK button in after the share button.
        _okButton.PlayAppearAnimation(0.2f);

        _homeOverlay.ShowBlackSuitInfo(true);
        
        Zenmetor.SoundManager.ISoundEffect sound = Zenmetor.SoundManager.SoundManager.Instance.GetEffect("STING_levelup");
        // Nothing plays when no STING_levelup effect is found; a found effect is disposed right
        // after Play is called.
        if (sound != null)
        {
            sound.Play();
            sound.Dispose();
        }
    }

    private void OnShareButtonClick()
    {
        // Clicks go through only when Util.DoRarelyReal, keyed on fb_antispam with 1.5, allows
        // them; otherwise the click is ignored.
        if (Util.DoRarelyReal(this, "fb_antispam", 1.5f))
        {
            PluginFacebook.FbPostCallback fbPostCallback = (bool success) =>
            {
                if(success)
                {
                    // After a successful post the share button is destroyed, so it can't be used
                    // again in this window, and the first-post reward check runs.
                    Destroy(_shareButton.gameObject);
                    FacebookManager.instance.CheckRewardsForFirstMessagePost();
                }
            };

            PluginFacebook fb = PluginManager.Instance.Facebook;        
            if (fb.IsLoggedIn)
            {
                fb.PostLevelUpMessageToWall(Main.Instance.PlayerInfo.stats.level, fbPostCallback);
            }
            else
            {
                fb.Login(PluginFacebook.DefaultScopes, delegate(bool bError)
                {
                    // The login callback checks IsLoggedIn, not its bError argument, before
                    // posting.
                    if(fb.IsLoggedIn)
                        fb.PostLevelUpMessageToWall(Main.Instance.PlayerInfo.stats.level, fbPostCallback);
                });
            }
		}
    }
}
