/*
 * Drives one mission icon on the home map. Init fills the name, progress label and bar from the
 * player's mission data for a class and tier. Update and LateUpdate then refresh countdown texts
 * each frame, turn the icon to face the same way as the map camera, and bob it on a sine path. The
 * selected setter swaps between the selection and deselection children and their animations.
 * SetMapComponents recolors the icon for its missionTypeId and lock state, and PlayLockToUnlock
 * steps that state from locked to unlocked, sometimes through an Unlock animation.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class MapIcon : NUIElement
{
    private UISprite _back;
    private UISprite _arrow;
    public UISprite _icon;
    public UISprite _missionTypeIcon;
    private UILabel _nameLabel;
    private UILabelCustom mLTMTimer;
    private UILabel VIPTimer;
    private UILabel _infoLabel;

    private UISprite _labelBack;
    private UISprite _labelBackBig;

    public GameObject _selection;
    public GameObject _deSelection;

    private UIProgressBarWithBack _progressBar;
    public UILabel iconText;

    private UIAnimation _selectionAnimation;
    private UIAnimation _deSelectionAnimation;

    private UILabel missionInfo;

    /// <summary>
    /// Random phase offset in seconds, so icons with equal frequencies don't bob in step.
    /// </summary>
    private float _timeRandShift;

    private UIBaseButton _button;

    private string _missionId;

    public string missionClass { get; set; }
    public string pureMissionClass { get; private set; }
    public int tier { get; set; }

    public string missionTypeId = string.Empty;

    [CompactAttribute]
    public Vector3 oscillationFreq = Vector3.one;
    [CompactAttribute]
    public Vector3 oscillationAmplitude = Vector3.one;

    public System.Action<MapIcon> onClick;

    private Vector2 _selectionScale;

    public bool isOnMap = true;
    public bool isAppearedOnMap = true;

    private bool _selected;
    private bool _locked;

    private const float fadeFactor = 0.4f;
    public const float WorldScale = 0.005f;

    public Transform selectionTransfrom { get { return _selection.transform; } }

    public string missionId
    {
        get
        {
            return _missionId;
        }
        set
        {
            _missionId = value;
            // For WeaponTrial the timer is shown only once the trial is completed; before Awake
            // has found the timer label, nothing changes.
            if (missionId == "WeaponTrial" && mLTMTimer != null)
            {
                UIUtil.SetActive(mLTMTimer, Main.Instance.PlayerInfo.stats.WeaponTrialCompleted);
            }
        }
    }

    private void Awake()
    {
        // Each child is optional: a missing one leaves its field null, and later code checks for
        // null before use.
        Util.TryGetComponent(this, ref _back, "Back");
        Util.TryGetComponent(this, ref _arrow, "Arrow");
        Util.TryGetComponent(this, ref _icon, "IconParent/Icon");
        Util.TryGetComponent(this, ref _missionTypeIcon, "IconParent/Icon_mission");
        Util.TryGetComponent(this, ref _nameLabel, "NameLabel");
        Util.TryGetComponent(this, ref _infoLabel, "InfoLabel");
        Util.TryGetComponent(this, ref _labelBack, "LabelBack");
        Util.TryGetComponent(this, ref _labelBackBig, "LabelBackBig");
        Util.TryGetComponent(this, ref _progressBar, "ProgressBar");
        Util.TryGetComponent(this, ref mLTMTimer, "LTMTimer");
        Util.TryGetComponent(this, ref missionInfo, "MissionTitleLabel");

        _timeRandShift = Random.Range(0, 100f);

        // Reuses a button already present or adds a scaling one; clicks are forwarded to onClick
        // with this icon.
        _button = gameObject.GetOrAddComponent<UIBaseButtonWithScale>();
        _button.pressSound = "menu_map_click";
        _button.onClick += () =>
        {
            if (onClick != null)
                onClick(this);
        };

        // _selection and _deSelection are set in the inspector; both start with their child
        // animations playing, and their active state is left as authored.
        if (_selection != null)
        {
            _selectionAnimation = _selection.GetComponent<UIAnimation>();
            PlayUiAnimationInChildren(_selectionAnimation, true);
        }


        if (_deSelection != null)
        {
            _deSelectionAnimation = _deSelection.GetComponent<UIAnimation>();
            PlayUiAnimationInChildren(_deSelectionAnimation, true);
        }
    }

    public bool selected
    {
        get
        {
            return _selected;
        }
        set
        {
            // Setting the same value does nothing, so no animation is restarted.
            if (_selected == value)
                return;

            _selected = value;
            // Both animation sets are stopped before the swap, so only the set matching the new
            // state is replayed. Without _selection or its UIAnimation, the flag changes but
            // nothing visual does.
            if (_selection != null && _selectionAnimation != null)
            {
                PlayUiAnimationInChildren(_selectionAnimation, false);
                PlayUiAnimationInChildren(_deSelectionAnimation, false);
                _selection.SetActive(value);
                if (_deSelection != null)
                {
                    _deSelection.SetActive(!value);
                }

                // Reapplies the colors for the stored lock state after the swap.
                SetMapComponents(_locked);

                if (_selected)
                {
                    PlayUiAnimationInChildren(_selectionAnimation, true);
                }
                else
                {
                    PlayUiAnimationInChildren(_deSelectionAnimation, true);
                }
            }
        }
    }

    public bool MapLocked
    {
        get
        {
            return _locked;
        }
        set
        {
            _locked = value;
        }
    }

    public void PlayLockToUnlock()
    {
        // Shows the locked look and deselects before deciding how to unlock.
        SetMapComponents(true);
        MapLocked = true;
        selected = false;

        // Only these walkthrough and story types that have an Unlock child take the animated path.
        // Other types, or a missing child, fall through to the immediate unlock below.
        if (missionTypeId == "Walkthrough_LongRange" ||
            missionTypeId == "Walkthrough_MidRange" ||
            missionTypeId == "Walkthrough_ShortRange" ||
            missionTypeId == "Story Mission" ||
            missionTypeId == "Story Boss")
        {
            GameObject unlockAnimation = Util.FindChildInHierarchy(this, "Unlock");
            if (unlockAnimation != null)
            {
                unlockAnimation.SetActive(true);
                UIAnimation unlockUiAnimation = unlockAnimation.GetComponent<UIAnimation>();
                // onFinish is set only when empty, so repeated calls keep the first handler
                // instead of replacing it.
                if (unlockUiAnimation.onFinish == null)
                {
                    System.Action onFinish = () =>
                    {
                        OnWalkthroughIconUnlockFinish(unlockAnimation);
                    };
                    unlockUiAnimation.onFinish = onFinish;
                }
                unlockUiAnimation.Play();
                UIAnimationUtil.PlayAllUIAnimationsInChildren(unlockUiAnimation);
                // Returns here so the unlocked state waits for OnWalkthroughIconUnlockFinish.
                return;
            }
        }

        SetMapComponents(false);
        MapLocked = false;
        selected = true;
    }

    private void OnWalkthroughIconUnlockFinish(GameObject unlockIcon)
    {
        // Hides the unlock effect, then applies the unlocked colors and selects the icon, reaching
        // the same end state as the immediate path.
        unlockIcon.SetActive(false);
        _locked = false;
        SetMapComponents(false);
        MapLocked = false;
        selected = true;
    }

    public void PlayUnlockToLock()
    {

    }

    public void SetMapComponents(bool locked)
    {
        // Starts with no sprite change and white colors; only the cases below alter them.
        string iconSpriteName = string.Empty;
        string missionTypeSpriteName = string.Empty;
        Color selectionAndDeSelectionColor = Color.white;
        Color missionTypeSpriteColor = Color.white;

        Color red = new Color(0.9607f, 0.1176f, 0.2352f, 1); // F51E3C
        Color blue = new Color(0.2862f, 0.3921f, 1f, 1); // 4964FF

        // VIP Mission refreshes its reward text. Boss and Story Mission tint the selection, the
        // deselection and the icon red when locked and blue when unlocked. Walkthrough types pick
        // a mission-type sprite. The other listed types and any unlisted id keep the defaults.
        switch (missionTypeId)
        {
            case "LTM Mission":
            case "Grind Mission":
                break;
            case "VIP Mission":
                SetVIPMissionInfo();
                break;
            case "PvE Mission":
                break;
            case "Weapon Trial":
                break;
            case "Boss":
                Color bossColor = red;
                if (locked)
                {
                    bossColor = red;
                    selectionAndDeSelectionColor = red;
                }
                else
                {
                    bossColor = blue;
                    selectionAndDeSelectionColor = blue;
                }

                ChangeSpriteColorInChildren(_selection, bossColor);
                ChangeSpriteColorInChildren(_deSelection, bossColor);
                break;
            case "Story Mission":
                Color storyColor = red;
                if (locked)
                {
                    storyColor = red;
                    selectionAndDeSelectionColor = red;
                }
                else
                {
                    storyColor = blue;
                    selectionAndDeSelectionColor = blue;
                }

                ChangeSpriteColorInChildren(_selection, storyColor);
                ChangeSpriteColorInChildren(_deSelection, storyColor);
                break;
            case "Walkthrough_ShortRange":
                missionTypeSpriteName = "mission_shot_gun_skew";
                break;
            case "Walkthrough_MidRange":
                missionTypeSpriteName = "mission_mid_gun_skew";
                break;
            case "Walkthrough_LongRange":
                missionTypeSpriteName = "mission_long_gun_skew";
                break;
        }

        // For walkthrough types the icon is red when locked and green when unlocked, with the type
        // sprite white or cyan. Red or green icon sprites under _selection are swapped to match;
        // _deSelection is not changed here.
        if (missionTypeId == "Walkthrough_LongRange" || missionTypeId == "Walkthrough_MidRange" || missionTypeId == "Walkthrough_ShortRange")
        {
            if (locked)
            {
                iconSpriteName = "mission_icon_red";
                missionTypeSpriteColor = Color.white;
            }
            else
            {
                iconSpriteName = "mission_icon_green";
                missionTypeSpriteColor = Color.cyan;
            }


            UISprite[] components = _selection.GetComponentsInChildren<UISprite>();
            if (components != null)
            {
                for (int i = 0; i < components.Count(); ++i)
                {
                    if (locked && components[i].spriteName == "mission_icon_green")
                    {
                        components[i].spriteName = "mission_icon_red";
                    }
                    else if (!locked && components[i].spriteName == "mission_icon_red")
                    {
                        components[i].spriteName = "mission_icon_green";
                    }
                }
            }
        }

        if (_icon != null)
        {
            if (!string.IsNullOrEmpty(iconSpriteName))
            {
                _icon.spriteName = iconSpriteName;
                _icon.MakePixelPerfect();
            }

            // The icon color is written on every call, so types other than Boss and Story Mission
            // end up white.
            _icon.color = selectionAndDeSelectionColor;
        }

        // Skipped when no type sprite was picked, so non-walkthrough types keep whatever the type
        // icon already shows.
        if (_missionTypeIcon != null && !string.IsNullOrEmpty(missionTypeSpriteName))
        {
            _missionTypeIcon.spriteName = missionTypeSpriteName;
            _missionTypeIcon.color = missionTypeSpriteColor;
            _missionTypeIcon.MakePixelPerfect();
        }
    }

    public void Init(string missionClass, int tier)
    {
        this.missionClass = missionClass;
        // missionClass keeps the full id, while pureMissionClass drives localization and the daily
        // and event cases.
        this.pureMissionClass = MissionData.GetPureMissionClass(missionClass);
        this.tier = tier;

        int current;
        int target;
        // A progress of -1 is treated as no progress: the info label is left empty and the bar is
        // hidden.
        float progress = Main.Instance.PlayerInfo.missions.ProgressOf(missionClass, tier, out current, out target);

        float desiredWidth = 0;

        if (missionClass != null && _nameLabel != null)
        {
            _nameLabel.text = HdLocalizationManager.Instance.Localize(pureMissionClass);

            if (pureMissionClass == "event")
            {
                // An event icon with current 3 and target 10 reads as the localized name followed
                // by 3/10.
                _nameLabel.text += string.Format(" {0}/{1}", current, target);
            }
        }

        if (_infoLabel != null)
        {
            // A daily mission with a running timer also gets an empty label here, because
            // LateUpdate writes its countdown every frame.
            if (progress == -1 || (missionClass == "daily" && Main.Instance.PlayerInfo.missions.DailyTimer() != -1))
            {
                _infoLabel.text = string.Empty;
            }
            else
            {
                _infoLabel.text = string.Format("{0}/{1}", current, target);
            }
        }

        // The big back shows when the info label has text and the small one shows otherwise; with
        // desiredWidth at 0, the big back gets width 100 and the small one 0.
        if (_labelBack != null && _labelBackBig != null && _infoLabel != null)
        {
            bool hasInfo = !string.IsNullOrEmpty(_infoLabel.text);

            _labelBack.gameObject.SetActive(!hasInfo);
            _labelBackBig.gameObject.SetActive(hasInfo);

            if (_labelBackBig.gameObject.activeSelf)
                _labelBackBig.SetWidth(100f + desiredWidth);
            else
                _labelBack.SetWidth(desiredWidth);
        }

        if (_progressBar != null)
        {
            _progressBar.gameObject.SetActive(progress != -1);
            _progressBar.progressValue = progress;
            _progressBar.SetWidth(desiredWidth);
        }

        // The selected setter returns early when the value is unchanged, so this plays the
        // deselection animation only on an icon that was selected.
        _button.ResetOriginalScale();
        selected = false;

        RefreshView();
        isAppearedOnMap = true;
    }


    private void ChangeSpriteColorInChildren(GameObject go, Color glowSpriteColor)
    {
        if (go == null)
        {
            return;
        }

        // GetComponentsInChildren without includeInactive skips inactive objects. An inactive root
        // is therefore turned on for the search and off again afterwards, leaving its state as it
        // was.
        bool previouslyActive = true;
        if (!go.activeSelf)
        {
            previouslyActive = false;
            go.SetActive(true);
        }

        UISprite[] components = go.GetComponentsInChildren<UISprite>();
        if (components != null)
        {
            for (int i = 0; i < components.Count(); ++i)
            {
                components[i].color = glowSpriteColor;
            }
        }


        if (!previouslyActive)
        {
            go.SetActive(false);
        }
    }

    private void PlayUiAnimationInChildren(UIAnimation animation, bool play)
    {
        // A null animation is ignored, which the selected setter relies on when
        // _deSelectionAnimation is missing.
        if (animation == null)
        {
            return;
        }

        if (play)
        {
            UIAnimationUtil.PlayAllUIAnimationsInChildren(animation);
        }
        else
        {
            UIAnimationUtil.StopAllUIAnimationsInChildren(animation);
        }
    }

    private void RefreshView()
    {
        if (missionClass == null)
        {
            return;
        }
    }

    private void Update()
    {

        // The timer is cleared each frame and then filled by the last matching case below, so a
        // later case overwrites an earlier one.
        if (mLTMTimer != null)
        {
            mLTMTimer.text = string.Empty;
        }

        MissionData missionData = null;
        if (!string.IsNullOrEmpty(missionId))
        {
            Main.Instance.Data.missions.TryGetValue(missionId, out missionData);
        }
        // The grind countdown runs only while the grind time for MissionsScreen.CurrentTier is
        // nonzero. The format uses the Hours component, so 1 day 2 h 3 min 4 s shows as 02:03:04.
        if (missionData != null && mLTMTimer != null && missionData.GetMissionClass() == MissionData.MissionClass.Grind && Main.Instance.PlayerInfo.missions.GetGrindMissionTime(MissionsScreen.CurrentTier) != 0)
        {
            System.TimeSpan timeLeft = Main.Instance.PlayerInfo.missions.TimeToNextGrindMission(MissionsScreen.CurrentTier);
            mLTMTimer.text = string.Format("{0:00}:{1:00}:{2:00}", timeLeft.Hours, timeLeft.Minutes, timeLeft.Seconds);
        }

        if (missionId == "LTM" && mLTMTimer != null)
        {
            System.TimeSpan timeLeft = Main.Instance.PlayerInfo.missions.TimeToNextLTMMission(MissionsScreen.CurrentTier);
            mLTMTimer.text = string.Format("{0:00}:{1:00}:{2:00}", timeLeft.Hours, timeLeft.Minutes, timeLeft.Seconds);
        }

        if (missionId == "WeaponTrial" && mLTMTimer != null && Main.Instance.PlayerInfo.stats.WeaponTrialCompleted)
        {
            // weaponTrialNextResetTime is read as DateTime ticks and compared with
            // Util.UnReliableUtcNow.
            System.TimeSpan timeLeft = new System.DateTime((long)Main.Instance.PlayerInfo.stats.weaponTrialNextResetTime) - Util.UnReliableUtcNow;
            mLTMTimer.text = string.Format("{0:00}:{1:00}:{2:00}", timeLeft.Hours, timeLeft.Minutes, timeLeft.Seconds);
        }

        if (missionTypeId == "VIP Mission")
        {
            // Without an active VIP event the icon hides itself. Unity calls no Update on an
            // inactive object, and SetVIPMissionInfo can show it again.
            if (MissionManager.Instance.GetCurrentActiveVIPEventData() == null)
            {
                gameObject.SetActive(false);
                return;
            }
            else
            {
                gameObject.SetActive(true);
                // VIPTimer is found only by SetVIPMissionInfo, so no VIP countdown is written
                // until that has run.
                if (VIPTimer == null)
                {
                    return;
                }

                VIPTimer.text = string.Empty;
                System.TimeSpan timeLeft = MissionManager.Instance.GetCurrentActiveVIPEventData().GetRemainingTime();

                // The VIP countdown shows days, hours and minutes: 2 d 5 h 7 min reads 02:05:07.
                VIPTimer.text = string.Format("{0:00}:{1:00}:{2:00}", timeLeft.Days, timeLeft.Hours, timeLeft.Minutes);
            }
        }
    }

    private void LateUpdate()
    {
        // Icons marked as off the map neither update their labels nor move.
        if (!isOnMap)
            return;

        if (pureMissionClass == "daily")
        {
            // A daily timer of -1 leaves the label as Init set it.
            float timeLeft = Main.Instance.PlayerInfo.missions.DailyTimer();
            if (timeLeft != -1)
            {
                System.TimeSpan span = System.TimeSpan.FromSeconds(timeLeft);
                _infoLabel.text = string.Format("{0:D2}:{1:D2}:{2:D2}", span.Hours, span.Minutes, span.Seconds);
            }
        }

        if (pureMissionClass == "event")
        {

            System.TimeSpan timeLeft = Main.Instance.Data.missionEvent.timeLeft;
            _infoLabel.text = Util.ToRBCStyleString(timeLeft);
        }

        HomeMapCamera cam = Home.instance.mapView.mapCamera;

        // Copying the camera's forward keeps the icon square to the view instead of aiming it at
        // the camera position.
        transform.forward = cam.transform.forward;

        float t = Time.time + _timeRandShift;
        // localPosition is overwritten every frame, so the parent places the icon and this adds
        // only the bobbing. With amplitude 1 and frequency 1 on an axis, the offset swings between
        // -1 and 1 every 2π, about 6.3 s.
        transform.localPosition = Vector3.Scale(oscillationAmplitude,
                                                new Vector3(
                                                    Mathf.Sin(t * oscillationFreq.x),
                                                    Mathf.Sin(t * oscillationFreq.y),
                                                    Mathf.Sin(t * oscillationFreq.z)
                                                  )
                                               );
    }

    public void SetVIPMissionInfo()
    {
        // Hides the icon when no VIP event is active, as Update does.
        if (MissionManager.Instance.GetCurrentActiveVIPEventData() == null)
        {
            gameObject.SetActive(false);
            return;
        }
        gameObject.SetActive(true);

        int currentHardAmount = Main.Instance.PlayerInfo.stats.hardCurrencySpend;
        VIPEventData vipEvent = MissionManager.Instance.GetCurrentActiveVIPEventData();
        List<TierSpenderData> vipTierSpendsList = vipEvent.GetAllRewards().Values.ToList<TierSpenderData>();
        // Is the first tier target below it, the next tier target between two consecutive
        // targets, or the amount spent itself once past the last; the list is taken in dictionary
        // order, which is assumed to rise.
        int nextTierTargetHardCurrency = currentHardAmount;
        // With targets 100, 500 and 1000 and 300 spent, the loop stops at the 100-to-500 pair and
        // the label shows 200. With 50 spent, the first target gives 50. Past 1000 the difference
        // is 0.
        if (vipTierSpendsList.Count > 0 && currentHardAmount < vipTierSpendsList[0].targetHC)
            nextTierTargetHardCurrency = vipTierSpendsList[0].targetHC;
        for (int vipIdx = 0; vipIdx < vipTierSpendsList.Count - 1; vipIdx++)
        {
            if (currentHardAmount >= vipTierSpendsList[vipIdx].targetHC && currentHardAmount < vipTierSpendsList[vipIdx + 1].targetHC)
            {
                nextTierTargetHardCurrency = vipTierSpendsList[vipIdx + 1].targetHC;
                break;
            }
        }

        // Both children are expected in the hierarchy; VIPTimer is cached here for Update's
        // countdown.
        UILabel labelRewardProgress = Util.FindChildInHierarchy(this, "RewardProgress").GetComponent<UILabel>();
        VIPTimer = Util.FindChildInHierarchy(this, "VIPTimer").GetComponent<UILabel>();

        labelRewardProgress.text = string.Format("{0} {1} {2}", (nextTierTargetHardCurrency - currentHardAmount).ToString(), UIUtil.FormatCurrencyIconFromFont("hard"), HdLocalizationManager.Instance.Localize("vip_to_reward"));
    }

    public void SetTimerColor(Color _col)
    {
        // Uses Unity's object truth test, so a destroyed label also counts as absent.
        if (mLTMTimer)
        {
            mLTMTimer.color = _col;
        }
    }

    public void GreyOut()
    {
        UISprite[] sprites = GetComponentsInChildren<UISprite>();

        foreach (var sprite in sprites)
        {
            sprite.DrawnInGrey = true;
            Color c = sprite.color;
            // Alpha is halved on each call, so two calls leave a quarter. Sprites under inactive
            // children are not found and stay unchanged.
            c.a = c.a / 2;
            sprite.color = c;
        }
    }
}
