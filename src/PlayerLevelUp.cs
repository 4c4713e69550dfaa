/*
 * Rank-up popup: on activation it fills localized labels, marks the level-up as seen, shows the
 * new level and its reward, plays a sting and starts a coroutine that reveals the OK button and
 * reward block after two seconds. Pressing OK saves the player, then DelayedClose flies the reward
 * number toward the home overlay's currency label and closes the popup once that move finishes.
 * Both the OK handler and DelayedClose read the active HomeOverlay without a null check, so one
 * must be open.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Zenmetor.SoundManager;

public class PlayerLevelUp : NUIPopup
{
    public UIMainButton mOkButton;
    public UILabel mButtonText;
    public UILabel mTitleLabel;
    public UILabel mMessage;
    public UILabel mRank;
    public UILabel mRewardLabel;
    public UILabel mRewardPoints;
    public UISprite mRewardIcon;
    public UILabel mHeadingTitle;
    public Transform mRewardBlock;
    public AnimationCurve goldRotationY;

    StopwatchTimer _animTime = new StopwatchTimer();

    public static PlayerLevelUp Open()
    {
        return NUIWindow.Open<PlayerLevelUp>();
    }

    public override bool IsCached()
    {
        // Not interested in cached since it should not be opened again.
        return false;
    }

    void Awake()
    {
        mOkButton.onClick = OnOkButtonPressed;
    }

    void Start()
    {
    }

    protected override void OnActivate()
    {
        base.OnActivate();

        // The button and reward block start hidden, so the popup cannot be dismissed before
        // LevelUpAnimation reveals them.
        mOkButton.gameObject.SetActive(false);
        StartCoroutine(LevelUpAnimation());
        mTitleLabel.text = Singleton<HdLocalizationManager>.Instance.Localize("you_have_been");
        mMessage.text = Singleton<HdLocalizationManager>.Instance.Localize("loc_promoted_to_rank");

        mRewardBlock.gameObject.SetActive(false);
        mRewardLabel.text = Singleton<HdLocalizationManager>.Instance.Localize("loc_reward"); ;

        mButtonText.text = Singleton<HdLocalizationManager>.Instance.Localize("loc_continue");
        mHeadingTitle.text = Singleton<HdLocalizationManager>.Instance.Localize("loc_from_sgt_mariam");

        // once we see the notice, we set the current player level to that level (move "seen" flag forward)
        Main.Instance.PlayerInfo.stats.ResolveLevelUp();

        // Read after ResolveLevelUp, so the rank label and reward reflect the newly reached level.
        mRank.text = Main.Instance.PlayerInfo.stats.level.ToString();
        mRewardPoints.text =  Main.Instance.Data.GetCurrentLevelData().rewardHard.ToString();

        ISoundEffect sfx = SoundManager.Instance.GetEffect("STING_levelup");
        if (sfx != null)
        {
            sfx.Play();
            sfx.Dispose();
        }
    }

    protected void OnOkButtonPressed()
    {
        ISoundEffect tapSound = SoundManager.Instance.GetEffect("generic_button_tap");
        if (tapSound != null)
        {
            tapSound.Play();
            tapSound.Dispose();
        }

        Main.Instance.PlayerInfo.SaveImmediate();

        StartCoroutine(DelayedClose());
        // Plays the overlay's energy animation alongside the closing sequence that DelayedClose
        // runs.
        Main.Instance.Nui.windowManager.FindActiveWindowOfType<HomeOverlay>().energySpendAnim.ForcePlay();
    }

    protected IEnumerator LevelUpAnimation()
    {
        // A fixed two-second pause before the OK button can appear.
        yield return new WaitForSeconds(2.0f);

        this.mOkButton.gameObject.SetActive(true);
        this.mOkButton.PlayAppearAnimation(0.5f);
        this.mRewardBlock.gameObject.SetActive(true);
    }
    
    protected IEnumerator DelayedClose()
    {
        _animTime.Start();
        this.mOkButton.gameObject.SetActive(false);
        mRewardPoints.text = Main.Instance.Data.GetCurrentLevelData().rewardHard.ToString();

        float flyAwayDelay = 0.2f;
        UILabel hcLabelSource = Main.Instance.Nui.windowManager.FindActiveWindowOfType<HomeOverlay>().hcLabel;
        // The target is the HUD label's world position converted into the reward label's parent
        // space, matching the local start position; Setup also takes the 0.2 flyAwayDelay, 0.6 and
        // an exponential ease-out.
        UIAnimationMoveAbsolute moveAnim = mRewardPoints.gameObject.AddComponent<UIAnimationMoveAbsolute>().Setup(mRewardPoints.cachedTransform.localPosition,
                                                                                                mRewardPoints.cachedTransform.parent.InverseTransformPoint(hcLabelSource.cachedTransform.position),
                                                                                                flyAwayDelay,
                                                                                                0.6f,
                                                                                                Interpolators.EasingType.ExponentialOut);
        // Keeping the component after it finishes lets the loop below keep reading isPlaying.
        moveAnim.destroyOnFinish = false;
        UIAnimationUtil.PlayAllUIAnimations(mRewardPoints);

        // Polls once per frame until the move completes, so Close waits for the number to reach
        // the HUD.
        while (moveAnim.isPlaying)
        {
            yield return new WaitForEndOfFrame();
        }

        Main.Instance.PlayerInfo.stats.ResolveLevelUp();
        this.Close();
    }
}
