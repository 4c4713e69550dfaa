/*
 * Shows the end-of-mission screen. Init titles it as completed or failed, builds animated stat
 * rows under the stats block, totals their score and schedules the reward reveal. The reveal
 * starts either from a timer sized to the number of stat rows or from an early button press, and a
 * flag lets it run only once. Stat rows and reward text queue timed sounds that Update plays when
 * due. After the reveal, the OK and restart buttons play a slide-off sound, call onClose or
 * onRestart and close the popup. The share button can post _totalScore for boss missions.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Zenmetor.SoundManager;
using System.Linq;
public class MissionFinalPopup : NUIPopup {
    #region Inspector

    /// <summary>
    /// Font size for every label AddStat creates, both the name and the multiplier.
    /// </summary>
    private const int statTextSize = 40;

    private UILabel _title;
    
    private UILabel _rewardsLabel;
    private UILabel _reward1Label;
    private UILabel _reward2Label;
    private UISprite _menuLayoutStart;

    private RewardBlock weaponPartRoot;

    private UILabelCustom _objectiveText;
    private UIMainButton _okButton;
    private UIMainButton mRestartButton;
    private UISprite bgInner;
    private MapIcon _mapIcon;


    #endregion

    #region Logic

    /// <summary>
    /// Vertical gap between stat rows: row n sits at y = -n * statsSpacingY, so with 42 the third
    /// row (n = 2) is at -84.
    /// </summary>
    public int statsSpacingY = 42;
    public float statsCenterPosPercent = 0.60f;
    public Color statColor = Color.grey;
    public System.Action onClose;
    public System.Action onRestart;

    private Transform _back;
    private Transform _statsBlock;
    /// <summary>
    /// Sum of every AddStat score. Init adds it to the player's total and the share button posts
    /// it, so it must be complete before either reads it.
    /// </summary>
    private int _totalScore;
    /// <summary>
    /// _isOkPressed and mIsRestartPressed stop a second early press of the same button from
    /// starting another reveal coroutine. _isRewardAnimStarted switches both buttons from skipping
    /// to closing.
    /// </summary>
    private bool _isOkPressed;
    private bool _isRewardAnimStarted;
    private bool mIsRestartPressed;
    private UIMainButton _fbShareButton;

    private BundleHandle mBundleHandle;

    /// <summary>
    /// Count of stat rows added so far. It sets each row's position and start delay, and in Init it
    /// sets the delay before the reward reveal.
    /// </summary>
    private int _stats;
    
    /// <summary>
    /// Pending sounds as pairs of the realtimeSinceStartup at which to play and the effect name;
    /// PlaySoundWithDelay fills the list and Update drains it.
    /// </summary>
    private List<KeyValuePair<float, string>> _delayedSounds = new List<KeyValuePair<float, string>>();
    
    /// <summary>
    /// Reward animations are rebuilt by AddRewardAnimations. Stat row animations are kept in a
    /// separate list so a button press can stop them alone.
    /// </summary>
    private UIAnimationList _rewardAnimations = new UIAnimationList(16);
    private UIAnimationList _statsAnimations = new UIAnimationList(64);

    public static MissionFinalPopup Open()
    {
        return NUIWindow.Open<MissionFinalPopup>();
    }

    public override bool IsCached()
    {
        return false;
    }
    
    #endregion

    #region Unity
    
    void Awake()
    {
        _isOkPressed = false;
        _isRewardAnimStarted = false;
        mIsRestartPressed = false;
        GetComponent(out _back, "All/Back");

        GetComponent(out _title, "All/LeftAnchor/Title");

        GetComponent(out _rewardsLabel, "All/LeftAnchor/RewardsBlock/Rewards");
        GetComponent(out _reward1Label, "All/LeftAnchor/RewardsBlock/Reward1Label");
        GetComponent(out _reward2Label, "All/LeftAnchor/RewardsBlock/Reward2Label");

        GetComponent(out _okButton, "All/OkButton");
        GetComponent(out _statsBlock, "All/StatsBlock");

        GetComponent(out _objectiveText, "All/LeftAnchor/Objective/Text");

        GetComponent(out _menuLayoutStart, "All/LeftAnchor/MenuLayoutStart");

        _objectiveText.text = HdLocalizationManager.Instance.Localize(MissionManager.Instance.CurrentMissionData.Objective1);

        GetComponent(out weaponPartRoot, "All/LeftAnchor/RewardsBlock/RewardBlock");
        GetComponent(out mRestartButton, "All/RestartButton");

        // Hidden until AddRewardAnimations finds an item reward to show.
        weaponPartRoot.gameObject.SetActive(false);

        _reward1Label.color = Main.Instance.Nui.colors.fontHC;
        _reward2Label.color = Main.Instance.Nui.colors.fontSC;
        // Before the reveal starts, a press stops the stat row animations and starts the reveal at
        // once. After it, a press plays the slide-off sound, calls onClose and closes.
        _okButton.onClick = () =>
        {
            if (_isRewardAnimStarted)
            {
                ISoundEffect effect = SoundManager.Instance.GetEffect("mission_complete_slideoff");

                if (effect != null)
                {
                    effect.Play();
                    effect.Dispose();
                }
                

                if (onClose != null) onClose();
                Close();
            }
            else if (!_isOkPressed)
            {
                _isOkPressed = true;
                _statsAnimations.Stop();
                StartCoroutine(WaitAndStartRewardAnimation(0.0f));
            }
        };

        // Same two-stage behavior as the OK button, except it calls onRestart and clears the HUD
        // hide indicators before closing.
        mRestartButton.onClick = () =>
        {
            if (_isRewardAnimStarted)
            {
                ISoundEffect effect = SoundManager.Instance.GetEffect("mission_complete_slideoff");

                if (effect != null)
                {
                    effect.Play();
                    effect.Dispose();
                }

                if (onRestart != null) onRestart();
                Main.Instance.Nui.hud.ClearHideIndicators();
                Close();
            }
            else if (!mIsRestartPressed)
            {
                mIsRestartPressed = true;
                _statsAnimations.Stop();
                StartCoroutine(WaitAndStartRewardAnimation(0.0f));
            }
        };

        GetComponent(out _fbShareButton, "All/FbShareButton");

        PluginFacebook fb = Singleton<PluginManager>.Instance.Facebook;
        int bossMission = Singleton<MissionManager>.Instance.CurrentMissionData.isBossMission;

        // The share button shows only while the Facebook plugin is enabled and the mission's
        // isBossMission value is nonzero.
        _fbShareButton.gameObject.SetActive(fb.Enabled && bossMission != 0);
		
		if (fb.Enabled)
        {
		    // On click the button component is disabled to block repeat posts, and a successful
		    // post hides the button and checks first-post rewards. When not logged in, it logs in
		    // first and posts only if the plugin reports being logged in afterwards.
		    _fbShareButton.onClick = () =>
		        {
		            PluginFacebook.FbPostCallback callback = (bool success) =>
		                {
		                    if (success)
		                    {
		                        _fbShareButton.gameObject.SetActive(false);
                                FacebookManager.instance.CheckRewardsForFirstMessagePost();
		                    }
		                }
		                ;
		            _fbShareButton.enabled = false;

		            string mission = MissionManager.Instance.CurrentMissionData.display_name;
                    

                    if (FB.IsLoggedIn)
		            {
		                fb.PostMissionResultMessageToWall(_totalScore, mission, callback);
		            }
		            else
		            {
		                fb.Login(PluginFacebook.DefaultScopes, (bool bError) =>
		                    {
		                        if (fb.IsLoggedIn)
		                        {
		                            fb.PostMissionResultMessageToWall(_totalScore, mission, callback);
		                        }
		                    }
		                    );
		            }
		        }
		        ;
        }
    }

    protected override void OnActivate()
    {
        // Set before base.OnActivate so the tint is in place when the base activation runs.
        bgTintColor = new Color(0.01568f, 0.08235f, 0.10980f, 0.96078f);
        base.OnActivate();
    }
    
    /// <summary>
    /// Starts the reward reveal after delay. Init's timer and early button presses both start this
    /// coroutine, and the _isRewardAnimStarted check lets only the first arrival act. The OK and
    /// share buttons hidden in Init reappear here with their appear animations.
    /// </summary>
    IEnumerator WaitAndStartRewardAnimation(float delay)
    {
        // A zero delay, as the buttons pass, still resumes on a later frame.
        yield return new WaitForSeconds(delay * Time.timeScale);

        if (_isRewardAnimStarted == false)
        {
            _isRewardAnimStarted = true;

            _okButton.gameObject.SetActive(true);
            _okButton.PlayAppearAnimation(1.5f);

            PluginFacebook fb = Singleton<PluginManager>.Instance.Facebook;
            int bossMission = Singleton<MissionManager>.Instance.CurrentMissionData.isBossMission;

            _fbShareButton.gameObject.SetActive(fb.Enabled && bossMission != 0);
            if (fb.Enabled && bossMission != 0)
            {
                _fbShareButton.PlayAppearAnimation(1.5f);
            }
            
            // Drops sounds still pending from the stat rows, so a skipped stat sequence does not
            // keep playing its text loop sounds during the reveal.
            _delayedSounds.Clear();
            AddRewardAnimations(0.0f);
        }
    }

    private void Start()
    {
        _okButton.SetText(HdLocalizationManager.Instance.Localize("loc_continue"));
    }

    /// <summary>
    /// Stores the absolute real time to play at. For example, a call with delay 0.5 at 10.0 s plays
    /// on the first Update at or after 10.5 s.
    /// </summary>
    private void PlaySoundWithDelay(float delay, string soundName)
    {
        _delayedSounds.Add(new KeyValuePair<float, string>(Time.realtimeSinceStartup + delay, soundName));
    }

    void Update()
    {
        // Walks backwards so RemoveAt does not shift entries not yet checked. It compares against
        // real time, so due sounds play regardless of Time.timeScale.
        for (int i = _delayedSounds.Count - 1; i >= 0; i--)
        {
            KeyValuePair<float, string> pair = _delayedSounds[i];
            if (pair.Key <= Time.realtimeSinceStartup)
            {
                ISoundEffect effect = SoundManager.Instance.GetEffect(_delayedSounds[i].Value);
                if (effect != null)
                {
                    effect.Play();
                    effect.Dispose();
                }
                _delayedSounds.RemoveAt(i);
            }
        }
    }

    #endregion

    #region Outcome

    /// <summary>
    /// Expects Awake to have found the widgets it writes to. It clears both animation lists so that
    /// earlier stat and reward animations are not replayed.
    /// </summary>
    public void Init(bool fail)
    {		
		_rewardAnimations.Clear();
		_statsAnimations.Clear();

        string missionWord = HdLocalizationManager.Instance.Localize("loc_mission");
        string completedWord = fail == false ? HdLocalizationManager.Instance.Localize("loc_completed") : HdLocalizationManager.Instance.Localize("loc_failed");
        _title.text = missionWord + " " + completedWord;


        _rewardsLabel.text = string.Empty;
        _reward1Label.text = System.String.Empty;
        _reward2Label.text = System.String.Empty;

        bool missionCompleted = true;
        MissionStatistics missionStats = Main.Instance.Statistics.missionStatistics;
        bool enemyKills = true;

        Color color = Main.Instance.Nui.colors.fontHighlight;

        // LTM and grind missions fail the first three checks and fall through to the later
        // branches. A grind mission also hides the MenuLayoutStart sprite.
        if (IsKillAll() || IsAssassinate() || IsSurvival() || Tutorial.IsRunning())
        {
            enemyKills = true;
        }
        else if (IsLTMMission())
        {
            enemyKills = true;
        }
        else if (IsGrindMission())
        {
            UIUtil.SetActive(_menuLayoutStart, false);
        }

        var enemyCount = missionStats.totalEnemyKills;

        if (enemyKills)
        {
            // Adds the kill row. With missionCompleted set, each kill scores 50, so 12 kills add
            // 600 to _totalScore and the row counts up to x12.
            AddStat(missionCompleted ? HdLocalizationManager.Instance.Localize("loc_enemy_killed") : HdLocalizationManager.Instance.Localize("loc_enemy_killed"), enemyCount, missionCompleted ? 50 : 100, color);
        }

        // Runs after the AddStat calls so that the full _totalScore reaches the player's
        // statistics.
        Main.Instance.PlayerInfo.statistics.AddTotalScore(_totalScore);

        // Both buttons stay hidden until the reward reveal shows them.
        _okButton.gameObject.SetActive(false);
        _fbShareButton.gameObject.SetActive(false);
        _back.gameObject.AddComponent<UIAnimationScaleRelative>().Setup(0.01f, 1.0f, 0.2f, 0.3f, Interpolators.EasingType.ExponentialOut).Play();

        _statsAnimations.Play();
        // Waits past the last stat row. With one row, that row starts at 0.3 s and its counter
        // ends at 0.9 s, while this delay is (1 + 1) * 0.3 + 0.5 = 1.1 s.
        float delay = (_stats + 1) * 0.3f + 0.5f;

        StartCoroutine(WaitAndStartRewardAnimation(delay));

        ISoundEffect sound = SoundManager.Instance.GetEffect("mission_complete_zoomin");
        if (sound != null)
        {
            sound.Play();
            sound.Dispose();
        }
    }
    

    #endregion

    #region Utils

    /// <summary>
    /// Matches the objective type by substring. LTM and grind missions never count here, whatever
    /// their objective type; the same holds for IsKillAll and IsSurvival.
    /// </summary>
    private bool IsAssassinate()
    {
        if (IsLTMMission() || IsGrindMission())
        {
            return false;
        }
        if (Singleton<MissionManager>.Instance.CurrentMissionData.objectiveType.Contains("Assasinate"))
        {
            return true;
        }
        return false;
    }

    private bool IsGrindMission()
    {
        return Scene.inst.IsGrindMission(Singleton<MissionManager>.Instance.CurrentMissionData.id);
    }

    private bool IsKillAll()
    {
        if (IsLTMMission() || IsGrindMission())
        {
            return false;
        }
        if (Singleton<MissionManager>.Instance.CurrentMissionData.objectiveType.Contains("Kill_All"))
        {
            return true;
        }
        return false;
    }

    private bool IsLTMMission()
    {
        return Scene.inst.IsLTMMIssion(Singleton<MissionManager>.Instance.CurrentMissionData.id);
    }

    /// <summary>
    /// Returns true if the objective type contains any of the four substrings. Unlike the other
    /// checks, it does not exclude LTM or grind missions.
    /// </summary>
    private bool IsProtectOrDestroy()
    {
        string ot = Singleton<MissionManager>.Instance.CurrentMissionData.objectiveType;
        if(ot.Contains("Bomb_Plant") ||
           ot.Contains("Destroy_Assets") ||
           ot.Contains("Hack") ||
           ot.Contains("Protect"))
        {
            return true;
        }
        return false;
    }

    private bool IsSurvival()
    {
        if (IsLTMMission() || IsGrindMission())
        {
            return false;
        }
        if (Singleton<MissionManager>.Instance.CurrentMissionData.objectiveType.Contains("Survival"))
        {
            return true;
        }
        return false;
    }

    #endregion

    #region Rewards

    /// <summary>
    /// Fills the reward labels in the fixed order XP, RP, SC, HC. The first positive amount goes
    /// into _reward1Label and each later one is written into _reward2Label, so with XP, SC and HC
    /// all positive, _reward2Label ends with the HC text. An item reward uses the separate reward
    /// block instead of a label.
    /// </summary>
    private void AddRewardAnimations(float rewardsDelay)
    {
        MissionReward reward = Main.Instance.AppGame.lastMissionReward;
        UILabel label = _reward1Label;
        bool hasRewards = false;

        if (reward.xp > 0)
        {
            string goldColor = UIUtil.ToNGUIString(Main.Instance.Nui.colors.fontGold);
            string textColor = UIUtil.ToNGUIString(Main.Instance.Nui.colors.fontText);
            // The NGUI color codes make the XP word gold and the amount the normal text color.
            label.text = goldColor + HdLocalizationManager.Instance.Localize("loc_xp") + textColor + " " + reward.xp;
            label = _reward2Label;
            hasRewards = true;
        }

        if (reward.rp > 0)
        {
            label.text = UIUtil.FormatRpCurrencyString(reward.rp, true);
            label = _reward2Label;
            hasRewards = true;
        }

        if (reward.sc > 0)
        {
            label.text = UIUtil.FormatScCurrencyString(reward.sc, true);
            label = _reward2Label;
            hasRewards = true;
        }

        if (reward.hc > 0)
        {
            label.text = UIUtil.FormatHcCurrencyString(reward.hc, true);
            label = _reward2Label;
            hasRewards = true;
        }

        if (reward.item != null && reward.ItemCanBeRewarded)
        {
            weaponPartRoot.gameObject.SetActive(true);
            weaponPartRoot.Init(reward);
            hasRewards = true;
        }

        // The heading text is set only when a reward was found, but its animations are added
        // either way.
        _rewardsLabel.text = string.Empty;
        if (hasRewards)
        {
            _rewardsLabel.text = HdLocalizationManager.Instance.Localize("loc_rewards");
        }

        _rewardAnimations.Clear();

        GameObject rewardsObj = _rewardsLabel.gameObject;
        _rewardAnimations.Add(rewardsObj.AddComponent<UIAnimationTypingText>().Setup(rewardsDelay, 0.3f, Interpolators.EasingType.Linear));
        _rewardAnimations.Add(AnimationPresets.SetupPresetForText(Util.GetOrAddComponent<UIAnimationShaderDistortionTextureLabel>(rewardsObj)).Setup(rewardsDelay + 0.1f, 0.3f, Interpolators.EasingType.Linear));
        PlaySoundWithDelay(rewardsDelay, "mission_complete_reward_reveal");

        // The heading animates at rewardsDelay, _reward1Label 0.5 s later and _reward2Label 1.0 s
        // later. A label with empty text gets no animations.
        float labelDelay = rewardsDelay + 0.5f;

        if (_reward1Label.text.Length > 0)
        {
            AddRewardLabelAnimations(_reward1Label, labelDelay);
        }

        if (_reward2Label.text.Length > 0)
        {
            AddRewardLabelAnimations(_reward2Label, labelDelay + 0.5f);
        }

        _rewardAnimations.Play();
    }

    /// <summary>
    /// Adds fade-in, distortion and glow effects for one reward label. The glow and its sound start
    /// at delay, and the fade and distortion start 0.4 s after.
    /// </summary>
    private void AddRewardLabelAnimations(UILabel label, float delay)
    {
        GameObject labelObj = label.gameObject;

        _rewardAnimations.Add(labelObj.AddComponent<UIAnimationAlpha>().Setup(0.01f, 1.0f, delay + 0.4f, 0.3f, Interpolators.EasingType.Linear));
        _rewardAnimations.Add(AnimationPresets.SetupPresetForText(Util.GetOrAddComponent<UIAnimationShaderDistortionTextureLabel>(labelObj), 3.0f).Setup(delay + 0.4f, 0.6f, Interpolators.EasingType.Linear));

        UIAnimationRewardFx fx = labelObj.AddComponent<UIAnimationRewardFx>();
        // Moves the glow left by half the label's measured text width. With destroyOnFinish off,
        // the component stays on the label after it ends.
        fx.shift = new Vector3(-UIUtil.GetTextSize(label).x / 2.0f, 0.0f, 0.0f);
        fx.scale.x = 0.66f;
        fx.delayBeforeStart = delay;
        fx.destroyOnFinish = false;
        _rewardAnimations.Add(fx);

        PlaySoundWithDelay(delay, "mission_complete_hotglow");
    }

    #endregion

    #region Stats

    /// <summary>
    /// Colors the multiplier text with the inspector statColor.
    /// </summary>
    private void AddStat(string name, int mult, int score)
    {
        AddStat(name, mult, score, statColor);
    }

    /// <summary>
    /// Creates one stat row and adds its score to _totalScore. The score is multiplied by mult when
    /// present, so mult 12 with score 50 adds 600; a null mult adds the score once and creates no
    /// multiplier label. Row n is placed at -n * statsSpacingY and starts after 0.3 + n * 0.3 s.
    /// </summary>
    private void AddStat(string name, int? mult, int score, Color color)
    {
        score *= mult.HasValue ? mult.Value : 1;
        _totalScore += score;

        float posY = -_stats * statsSpacingY;
        float delay = 0.3f + _stats * 0.3f;

        PlaySoundWithDelay(delay, "mission_complete_textloop");

        UILabel nameLabel = AttachLabel(statTextSize, 0, _statsBlock);
        nameLabel.pivot = UIWidget.Pivot.Left;
        nameLabel.cachedTransform.localPosition = new Vector3(0.0f, posY, 0.0f);
        nameLabel.text = name;

        UILabel multLabel = null;
        if (mult.HasValue)
        {
            multLabel = AttachLabel(statTextSize, 0, _statsBlock);
            multLabel.pivot = UIWidget.Pivot.Left;
            // The multiplier label sits 430 units right of the name and starts empty; the count
            // animation fills it in.
            multLabel.cachedTransform.localPosition = new Vector3(430.0f, posY, 0.0f);
            multLabel.text = string.Empty;
            multLabel.color = color;
        }

        // Incremented only after posY and delay are computed, so the first row uses index 0.
        _stats++;

        GameObject nameObj = nameLabel.gameObject;
        _statsAnimations.Add(nameObj.AddComponent<UIAnimationTypingText>().Setup(delay, 0.3f, Interpolators.EasingType.Linear));
        _statsAnimations.Add(AnimationPresets.SetupPresetForText(Util.GetOrAddComponent<UIAnimationShaderDistortionTextureLabel>(nameObj)).Setup(delay + 0.1f, 0.3f, Interpolators.EasingType.Linear));

        if (multLabel != null)
        {
            GameObject multObj = multLabel.gameObject;
            _statsAnimations.Add(AnimationPresets.SetupPresetForText(Util.GetOrAddComponent<UIAnimationShaderDistortionTextureLabel>(multObj)).Setup(delay + 0.2f, 0.3f, Interpolators.EasingType.Linear));
            // Counts from 0 up to mult starting 0.3 s into the row, showing each value as x
            // followed by the rounded number.
            _statsAnimations.Add(multObj.AddComponent<UIAnimationCountText>().Setup(0.0f, mult.Value, delay + 0.3f, 0.3f, Interpolators.EasingType.Linear, (float n) => "x" + Mathf.RoundToInt(n)));
        }
    }

    #endregion
}
