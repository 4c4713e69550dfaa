/*
 * Shows the end-of-mission summary for the active global assault event and awards the victory
 * points. OnActivate clears the animation list, starts a coroutine that calls AddRewardAnimations,
 * and wires the continue button. AddRewardAnimations computes the total from the mission's reward,
 * the clamped win streak and the weapon bonus. It writes that total back to the mission data,
 * credits the player, then queues staggered label animations and plays them. Continue runs
 * onContinue before closing.
 */
using UnityEngine;
using System.Collections;

public class EventMissionFinalPopUp : NUIPopup 
{
    public UILabel vpAmount;
    public UILabel streakAmont;
    public UILabel ammoBonusAmount;
    public UILabel eventWeaponBonusAmount;
    public UILabel ammoBonusAmountTitle;
    public UILabel eventWeaponBonusAmountTitle;
    public UILabel totalVPAmount;

    public UIImageButton continueButton;

    private UIAnimationList mRewardAnimations = new UIAnimationList(16);

    public System.Action onContinue;

    public static EventMissionFinalPopUp Open()
    {
        return NUIWindow.Open<EventMissionFinalPopUp>();
    }

    public override bool IsCached()
    {
        return false;
    }

    void Awake()
    {

    }


    protected override void OnActivate()
    {
        mRewardAnimations.Clear();

        base.OnActivate();

        StartCoroutine(WaitAndStartRewardAnimation(0));

        continueButton.SetDelegateForButtonClicked(new UIImageButton.OnButtonClicked(OnButtonPressed), continueButton.gameObject.name);
    }

    void Start()
    {
    }

    void Update()
    {
    }

    private IEnumerator WaitAndStartRewardAnimation(float delay)
    {
        // The delay is scaled by Time.timeScale; OnActivate passes 0.
        yield return new WaitForSeconds(delay * Time.timeScale);

        AddRewardAnimations(0.1f);
    }

    private void AddRewardAnimations(float rewardsDelay)
    {
        GlobalAssaultEventData eventData = Singleton<MissionManager>.Instance.GetCurrentActiveGlobalAssaultEventData();

        if (eventData != null)
        {
            vpAmount.text = string.Format ("{0:0}", Singleton<MissionManager>.Instance.CurrentMissionData.rewardVp);

            // The streak counts as at least 1, so a streak of 0 never zeroes the total, and at
            // most maxWinStreak.
            int winStreak = Mathf.Clamp (Main.Instance.PlayerInfo.stats.pveWinningStreak, 1, eventData.maxWinStreak);

            streakAmont.text = string.Format ("X {0}", winStreak);

            double total = 0;

            try {
                // checked makes an integer overflow in the streak-times-bonus product throw, and
                // the catch then caps total at double.MaxValue. For example, a reward of 100,
                // streak 3 and bonus 2 give 600.
                total = Singleton<MissionManager>.Instance.CurrentMissionData.rewardVp * checked(winStreak * Singleton<PVEConfig>.Instance.WeaponBonus());
            } catch (System.OverflowException) {
                total = double.MaxValue;
            }
           

            totalVPAmount.text =  string.Format("{0:0}", total);

            // From here rewardVp holds the multiplied total rather than the base reward, and the
            // same total is credited to the player under "PvE".
            Singleton<MissionManager>.Instance.CurrentMissionData.rewardVp = total;
            Main.Instance.PlayerInfo.stats.EarnVictoryPoints (total, "PvE", GameAnalytics.GetMID (Singleton<MissionManager>.Instance.CurrentMissionData));
        }
        // The animation steps below are added even when no event is active, leaving the labels
        // with their current text.
        mRewardAnimations.Clear();

        mRewardAnimations.Add(vpAmount.gameObject.AddComponent<UIAnimationTypingText>().Setup(
                rewardsDelay, 0.3f, Interpolators.EasingType.Linear
        ));

        // With rewardsDelay 0.1, the offsets are 0.6 here and 1.1 below. The streak label's Setup
        // therefore gets 0.9, and the bonus and total labels get 1.4.
        float ammoBonusDelay = rewardsDelay + 0.5f;

        mRewardAnimations.Add(Util.GetOrAddComponent<UIAnimationAlpha>(streakAmont.gameObject).Setup(
            0.01f, 1, ammoBonusDelay + 0.3f, 0.3f, Interpolators.EasingType.Linear
        ));

        float eventWeaponBonusDelay = ammoBonusDelay + 0.5f;

        GlobalAssaultEventData eventData2 = Singleton<MissionManager>.Instance.GetCurrentActiveGlobalAssaultEventData();

        if (eventData2 != null) {
            

            // Three cases pick the bonus row. A valid weapon with a valid upgrade shows the ammo
            // modifier. A valid weapon without one shows the weapon modifier. No valid weapon
            // shows the weapon row with the localized "none" text. In each case only the chosen
            // row's title and value are enabled.
            if (eventData2.PlayerHasValidWeapon ()) {
                if (eventData2.IsValidUpgrade ()) {
                    ammoBonusAmountTitle.enabled = true;

                    ammoBonusAmount.enabled = true;

                    ammoBonusAmount.text = string.Format ("X {0}", eventData.ammoMod);

                    eventWeaponBonusAmount.enabled = false;
                    eventWeaponBonusAmountTitle.enabled = false;
          
                    mRewardAnimations.Add (Util.GetOrAddComponent<UIAnimationAlpha> (ammoBonusAmount.gameObject).Setup (
                        0.01f, 1, eventWeaponBonusDelay + 0.3f, 0.3f, Interpolators.EasingType.Linear
                    ));
                } else {
                    ammoBonusAmountTitle.enabled = false;

                    ammoBonusAmount.enabled = false;

                    eventWeaponBonusAmount.enabled = true;
                    eventWeaponBonusAmountTitle.enabled = true;

                    eventWeaponBonusAmount.text = string.Format ("X {0}", eventData.weaponMod);

                    mRewardAnimations.Add (Util.GetOrAddComponent<UIAnimationAlpha> (eventWeaponBonusAmount.gameObject).Setup (
                        0.01f, 1, eventWeaponBonusDelay + 0.3f, 0.3f, Interpolators.EasingType.Linear
                    ));
                }
            } else {
                ammoBonusAmountTitle.enabled = false;

                ammoBonusAmount.enabled = false;

                eventWeaponBonusAmount.enabled = true;
                eventWeaponBonusAmountTitle.enabled = true;

                eventWeaponBonusAmount.text = string.Format ("X {0}", Singleton<HdLocalizationManager>.Instance.Localize ("loc_none_x"));

                mRewardAnimations.Add (Util.GetOrAddComponent<UIAnimationAlpha> (eventWeaponBonusAmount.gameObject).Setup (
                    0.01f, 1, eventWeaponBonusDelay + 0.3f, 0.3f, Interpolators.EasingType.Linear
                ));
            }
        }

        mRewardAnimations.Add(Util.GetOrAddComponent<UIAnimationAlpha>(totalVPAmount.gameObject).Setup(
                0.01f, 1, eventWeaponBonusDelay + 0.3f, 0.3f, Interpolators.EasingType.Linear
        ));

      

        mRewardAnimations.Play();
    }

    private void OnButtonPressed(UIImageButton button, string buttonID, string data)
    {

        // onContinue is optional and runs before Close.
        if (onContinue != null)
        {
            onContinue();
        }
     
        Close();
    }

}
