/*
 * Runs a tier map: it builds a map icon and a paired edge arrow for each available mission of the
 * current tier, handles panning, pinch zoom and paging between tiers, and opens one of four info
 * panels when an icon is chosen. SetTier decides whether a tier is coming soon, locked, not
 * downloaded or playable, and only the playable case rebuilds icons through ClearAll then
 * Populate. Update, gated by popups, level-ups and bundle loading, steps the walk-through that
 * reveals new icons one at a time, replays deferred panel switches, clamps the map and places
 * arrows. Static flags let other code request rebuilds that Update consumes.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

using Zenmetor.SoundManager;

public sealed class MissionsScreen : BaseHomeScreen
{
	/// <summary>
	/// Only the starting value of _mapZoom; SetMapSizeAndScale overwrites _mapZoom with 3408
	/// divided by the screen height before the map is ever shown, so changing this constant alone
	/// does not change the map size.
	/// </summary>
	const float ZoomDefault 					= 2.0f;
    #region Variables
    /// <summary>
    /// Read by updateWalkThrough once the list of icons waiting to be revealed is empty: when true
    /// and an ArnoldTrial icon is queued, the map pans to that icon and the flag is reset, so each
    /// request acts once.
    /// </summary>
    public bool selectArnoldTrialIcon = false;
    private GameObject mCenterList = null;
    private GameObject mStoryMissionProgressBG = null;
    private GameObject mStoryMissionProgressIcon = null;
    private GameObject mBossMissionProgressIcon = null;
    private GameObject mStoryMissionScrollListObject = null;
    private UIGrid mStoryMissionScrollList = null;
    private GameObject mCenterNode = null;
    private GameObject mSelectedMissionIcon = null;
    private TweenPosition mTweenPosition = null;
    private Transform mLockIcon = null;
    private UILabel mLockInfo = null;
    private UILabel mLockDesc = null;
    private UITexture mTierImage;
    private UILabel mChapterNo;
    private GameObject mDownloadInfo = null;
    private Transform mDownloadInfoBg = null;
    private UILabel mDownloadInfoLabel = null;
    private Transform mDownloadInfoRotateCircle = null;
    private UIMainButton mDownloadButton;
    private GameObject mDownloadOverlay = null;
    private UILabel mDownloadingText;
    private UILabel mDownloadPercentage;
    private UISprite mDownloadBar;
    private Vector2 cachedVIPIconPos;
    [SerializeField]
    private Color mStoryMissionUnlockColor;
    [SerializeField]
    private Color mStoryMissionLockColor;

    private Transform mMissionInfoPanel = null;
    private ControlStateController mMissionInfoPanelController = null;
    private MissionInfoPanel mMissionInfoPanelScript = null;

    private Transform mLTMInfoPanel = null;
    private ControlStateController mLTMInfoPanelController = null;
    private LTMInfoPanel mLTMInfoPanelScript = null;

    public Transform mWeaponTrialInfoPanel = null;
	public WeaponTrialInfoPanel mWeaponTrialInfoPanelScript = null;
	public ControlStateController mWeaponTrialPanelController = null;

    public Transform mArnoldTrialInfoPanel = null;
    public ArnoldTrialInfoPanel mArnoldTrialInfoPanelScript = null;
    public ControlStateController mArnoldTrialPanelController = null;

    /// <summary>
    /// Shows the localized name of the current tier, built from the key "tier_name_" plus the tier
    /// number by SetTier and ShowComingSoon.
    /// </summary>
    private UILabel _missionInfoLabel = null;
    /// <summary>
    /// Height of the top bar in screen pixels, computed once in Awake; it is subtracted when
    /// topPoint is derived, so arrows for icons hidden behind the bar still appear.
    /// </summary>
    private float topBgHeight = 0;
    /// <summary>
    /// These four limits are pixel offsets from the screen centre, set once in Awake.
    /// UpdateDirectionIconForMapIcons shows an arrow for an icon whose screen offset passes one of
    /// them and pins the arrow just inside that limit.
    /// </summary>
    private float topPoint = 0;
    private float bottomPoint = 0;
    private float leftPoint = 0;
    private float rightPoint = 0;
    /// <summary>
    /// Distance in pixels from the bottom screen edge to bottomPoint. It is read only in Awake, so
    /// a value changed later takes effect only when the object is created again.
    /// </summary>
    public float bottomOffset = 87;

    private Transform _tierSwitcher = null;
    private UIDotsIndicator _tierDots = null;
    private UILabel _tierLabel = null;
    private UIBaseButton _tierNextButton = null;
    private UILabel mNextTierLabel;
    private UILabel mNextTierName;
    private UIAnimationAlpha _tierNextButtonAnimation = null;
    private UIBaseButton _tierPrevButton = null;
    private UILabel mPrevTierLabel;
    private UILabel mPrevTierName;

    private Transform _lockedTier = null;
    private UILabel _lockedTierLabel = null;
    private StoryBossPlate _lockedTierBossPlate = null;

    private MapIcon _infoMapIcon = null;

    /// <summary>
    /// Parent of every map icon and of the selection marker; its local position is the pan offset
    /// and its local scale the pinch zoom, both limited by Update.
    /// </summary>
    private GameObject _map = null;
    private Transform _mapBackground = null;
    private UIDragObject mMapDragObject = null;
    private UITexture mMapImage = null;
    private TweenPosition mMapTweenPosition = null;

    /// <summary>
    /// Screen size from UIUtil, captured in Awake; together with the fixed map size it decides how
    /// far the map may pan.
    /// </summary>
    private float _mapScreenWidth = 0;
    private float _mapScreenHeight = 0;
    private float _mapWidth = 0;
    private float _mapHeight = 0;
    /// <summary>
    /// Pan limits for the map's local position: x stays within [_mapRestrictWidthRight,
    /// _mapRestrictWidthLeft] and y within plus or minus _mapRestrictHeight. On a 1920 by 1080
    /// screen the 5112 by 3408 map gives x within 1596 either way and y within 1164.
    /// </summary>
    private float _mapRestrictWidthLeft = 0;
    private float _mapRestrictWidthRight = 0;
    private float _mapRestrictHeight = 0;
    private	float 					_mapZoom 							= ZoomDefault;
	/// <summary>
	/// Its state doubles as a mode flag: while it is NotActive the player may pinch and Update
	/// clamps the map; selecting an icon brings it in, which suspends both until OnClick dismisses
	/// it again.
	/// </summary>
	private	ControlStateController	_mapZoomController 					= null;
    /// <summary>
    /// _mapIdealScale is the scale the current pinch asks for and _mapScale the scale actually
    /// applied; Update moves the applied scale toward the ideal one a little each frame.
    /// </summary>
    private float _mapIdealScale = 1f;
    private float _mapScale = 1f;

    /// <summary>
    /// Default used until OnActivate reads max_tier_count from settings. Tiers above tierMax but
    /// below this count show the coming soon view instead of a map.
    /// </summary>
    private int maxTierCount = 6;
    /// <summary>
    /// Set by SetTier; while false, Update polls download progress every frame and the shop overlay
    /// stays closed.
    /// </summary>
    private bool mIsPackageDownloadedForCurrentTier = true;

    /// <summary>
    /// ArnoldTrial icon that updateWalkThrough may pan to once every pending icon has been
    /// revealed; set by AddArnoldTrialsIcon unless IgnoreArnoldTrial is set, and cleared at the
    /// start of each SetTier and Populate.
    /// </summary>
    private MapIcon walkThroughNextMissionToPlay = null;
    /// <summary>
    /// Callback run once by updateWalkThrough when no icons are left to reveal, then cleared. The
    /// PopulateAndSelect methods park their selection here while reveals are pending, because every
    /// select method returns early during a walk-through.
    /// </summary>
    public Action walkThroughPostAction = null;
    /// <summary>
    /// Set by OnActivate when a popup is open; Update then runs Refresh on the first frame without
    /// popups, and does nothing else in that frame.
    /// </summary>
    private bool postponeRefresh = false;
    #endregion

    #region Static

    public static MissionsScreen Open()
    {
        return Open<MissionsScreen>();
    }

    /// <summary>
    /// Static so the chosen tier survives deactivation and reopening; -1 means no tier yet, and
    /// OnActivate then starts from the player's story tier.
    /// </summary>
    private static int _currentTier = -1;

    /// <summary>
    /// While true, clicks on icons are ignored (calls with autoSelect still pass) and
    /// SetStatusOfMapIcons turns icon colliders off.
    /// </summary>
    public static bool IsDownloadingMissionData { get; set; }
    public static MissionData DownloadingMissionData { get; set; }
    public static bool IgnoreArnoldTrial { get; set; } // Used by Missions screen to disable the Arnold Trial when coming back from player info screen

    /// <summary>
    /// Requests consumed near the end of Update: each set flag causes one ClearAll and Populate for
    /// the current tier, after which the flag is reset.
    /// </summary>
    public static bool RefreshIcons { get; set; }
    public static bool RefreshMapIcons { get; set; }

    public override bool IsBlockingInput()
    {
        return false;
    }

    public LTMInfoPanel LTMInfoPanelScript { get { return mLTMInfoPanelScript; } }


    #endregion

    /// <summary>
    /// Read-only view of the static tier; only methods of this class assign it.
    /// </summary>
    public static int CurrentTier
    {
        get
        {
            return MissionsScreen._currentTier;
        }
    }

    /// <summary>
    /// Keeps the selected flag on at most one icon: assigning a new icon clears the flag on the
    /// previous one, and assigning the same icon does nothing. ClearAll sets it to null before
    /// icons are destroyed.
    /// </summary>
    MapIcon selectedMapIcon
    {
        get
        {
            return _selectedMapIcon;
        }

        set
        {
            if (this._selectedMapIcon != value)
            {
                if (this._selectedMapIcon != null)
                {
                    this._selectedMapIcon.selected = false;
                }

                this._selectedMapIcon = value;

                if (this._selectedMapIcon != null)
                {
                    this._selectedMapIcon.selected = true;
                }
            }
        }
    }
    #region MonoBehaviour Lifecycle
    /// <summary>
    /// Caches child references by fixed hierarchy paths, so renaming or moving any of these
    /// children breaks the lookups. The screen size has to be read before SetMapSizeAndScale, which
    /// derives the pan limits from it, and _map and _mapBackground must already be found for it to
    /// work.
    /// </summary>
    void Awake()
    {
        mCenterNode = transform.FindChild("Center").gameObject;
        mSelectedMissionIcon = transform.FindChild("Center/Map/SelectedMission").gameObject;
        mTweenPosition = mSelectedMissionIcon.GetComponent<TweenPosition>();
        _map = transform.FindChild("Center/Map").gameObject;
        this.GetComponent<Transform>(ref _mapBackground, "Center/Map/MapBackground");
        mMapTweenPosition = _map.GetComponent<TweenPosition>();
        mMapDragObject = _mapBackground.gameObject.GetComponent<UIDragObject>();
        GameObject mapImageGO = transform.FindChild("Center/Map/MapBackground/Image").gameObject;
        this.mMapImage = mapImageGO.GetComponent<UITexture>();
        this.mStoryMissionProgressIcon = transform.FindChild("Top/StoryProgressIcon").gameObject;
        this.mStoryMissionScrollListObject = transform.FindChild("Top/Items/List/Grid").gameObject;
        this.mBossMissionProgressIcon = transform.FindChild("Top/BossIcon").gameObject;
        this.mStoryMissionProgressBG = transform.FindChild("Top/Items/Bg").gameObject;
        this.GetComponent<UILabel>(ref _missionInfoLabel, "Top/MissionInfoLabel");
        _mapScreenHeight = UIUtil.ScreenHeight();
        _mapScreenWidth = UIUtil.ScreenWidth();
        SetMapSizeAndScale();
        GameObject topBg = transform.FindChild("Top/Background").gameObject;
        // Scales the sprite height by Screen.height / 640; a 100 pixel sprite on a 1280 pixel tall
        // screen gives 200.
        topBgHeight = UIUtil.GetHeight(topBg.GetComponent<UISprite>()) * (Screen.height / 640f);


        this.GetComponent<Transform>(ref mLockIcon, "Center/LockIcon");
        this.GetComponent<UILabel>(ref mLockDesc, "Center/LockIcon/Text");
        this.GetComponent<UILabel>(ref mLockInfo, "Center/LockIcon/LockInfo");
        this.GetComponent<UILabel>(ref mChapterNo, "Center/LockIcon/Chapter");

        this.GetComponent<UIMainButton>(ref mDownloadButton, "Center/LockIcon/DownloadButton");

        this.GetComponent<UITexture>(ref mTierImage, "Center/LockIcon/Tier/Image");
        mDownloadInfo = transform.FindChild("Center/LoadBundle").gameObject;
        Util.GetComponent<UILabel>(mDownloadInfo.transform, ref mDownloadInfoLabel, "Text");
        Util.GetComponent<Transform>(mDownloadInfo.transform, ref mDownloadInfoBg, "Background");
        Util.GetComponent<Transform>(mDownloadInfoBg.transform, ref mDownloadInfoRotateCircle, "loading_circle");

        this.mDownloadOverlay = transform.FindChild("Center/LockIcon/DownloadOverlay").gameObject;
        Util.GetComponent<UILabel>(mDownloadOverlay.transform, ref mDownloadingText, "Text");
        Util.GetComponent<UILabel>(mDownloadOverlay.transform, ref mDownloadPercentage, "Percentage");
        Util.GetComponent<UISprite>(mDownloadOverlay.transform, ref mDownloadBar, "ProgressBar");
        this.mDownloadOverlay.SetActive(false);

        this.GetComponent<Transform>(ref mMissionInfoPanel, "TopRight/InfoPanel");
        this.GetComponent<ControlStateController>(ref mMissionInfoPanelController, "TopRight/InfoPanel");

        this.GetComponent<Transform>(ref mLTMInfoPanel, "TopRight/LTMPanel");
        this.GetComponent<ControlStateController>(ref mLTMInfoPanelController, "TopRight/LTMPanel");

        mMissionInfoPanelScript = mMissionInfoPanel.GetComponent<MissionInfoPanel>();
        mLTMInfoPanelScript = mLTMInfoPanel.GetComponent<LTMInfoPanel>();

        this.GetComponent<Transform>(ref _tierSwitcher, "Center/Tier");
        Util.GetComponent<UIDotsIndicator>(_tierSwitcher, ref _tierDots, "Dots");
        Util.GetComponent<UILabel>(_tierSwitcher, ref _tierLabel, "Label");

        this._tierNextButton = transform.FindChild("Right/NextButton").gameObject.GetComponent<UISimpleButton>();
        this._tierPrevButton = transform.FindChild("Left/PrevButton").gameObject.GetComponent<UISimpleButton>();
        this.mNextTierLabel = transform.FindChild("Right/NextButton/Label_TierNo").gameObject.GetComponent<UILabel>();
        this.mPrevTierLabel = transform.FindChild("Left/PrevButton/Label_TierNo").gameObject.GetComponent<UILabel>();
        mNextTierName = transform.FindChild("Right/NextButton/Label_TierName").gameObject.GetComponent<UILabel>();
        mPrevTierName = transform.FindChild("Left/PrevButton/Label_TierName").gameObject.GetComponent<UILabel>();
        this._tierNextButtonAnimation = _tierNextButton.GetComponentInChildren<UIAnimationAlpha>();
        this._tierNextButton.onClick += () => OnChangeTier(1);
        this._tierPrevButton.onClick += () => OnChangeTier(-1);

        // Worked for a 1920 by 1080 screen with topBgHeight 120: topPoint is 540 - 120 + 30 = 450,
        // bottomPoint is -540 + 87 = -453, leftPoint is -960 - 30 = -990 and rightPoint is 990, so
        // an icon must be 30 pixels past a side edge before its side arrow appears.
        float bottomUIHeight = 60; // bottom UI e.g. dots etc.
        float bottomBgHeight = 60; // bottom background image

        topPoint = (Screen.height / 2.0f) - topBgHeight + (bottomBgHeight / 2f);
        bottomPoint = -Screen.height / 2f + bottomOffset;

        leftPoint = -Screen.width / 2.0f - bottomUIHeight / 2;
        rightPoint = Screen.width / 2.0f + bottomUIHeight / 2;
    }

    protected override bool ArePRButtonsVisible()
    {
        return false;
    }

    void Start()
    {
    }

    /// <summary>
    /// Gives the map a fixed size on any screen: _mapZoom is 3408 divided by the screen height and
    /// the height is the screen height times that, which is always 3408, with width 1.5 times that,
    /// 5112. The background's scale holds that size while the child Image is scaled by 1/1.5 in x,
    /// ending up 3408 by 3408. Runs in Awake and in each OnActivate, and resets the map to the left
    /// pan limit.
    /// </summary>
    void SetMapSizeAndScale()
    {
        _mapZoom = 3408f / UIUtil.ScreenHeight();
        _mapHeight = UIUtil.ScreenHeight() * _mapZoom;

        // Width to height ratio of the map
        const float ratioWitdth = 1.5f;
        _mapWidth = _mapHeight * ratioWitdth;

        _mapBackground.localScale = new Vector3(_mapWidth, _mapHeight, 1f);
        _mapBackground.FindChild("Image").transform.localScale = new Vector3(1f / ratioWitdth, 1f, 1f);

        _mapZoomController = _map.GetComponent<ControlStateController>();


        ParallaxDrag layer = null;
        this.GetComponent<ParallaxDrag>(ref layer, "Center/Map/MapForeground");
        if (layer != null)
        {
            // The foreground layer is square, its side being the map width times the layer's
            // Ratio; with Ratio 0.5 it is 2556 by 2556.
            float width = _mapWidth * layer.Ratio;
            layer.transform.localScale = new Vector3(width, width, 1f);
        }

        // Half the amount by which the map is wider than the screen; for 5112 and 1920 that is
        // 1596, so x may run from -1596 to 1596.
        _mapRestrictWidthLeft = (_mapWidth - _mapScreenWidth) / 2f;
        _mapRestrictWidthRight = -_mapRestrictWidthLeft;
        _mapRestrictHeight = (_mapHeight - _mapScreenHeight) / 2f;

        // Starts the map at the left pan limit; z 1 matches the z used by the other pan targets in
        // this class.
        this._map.transform.localPosition = new Vector3(_mapRestrictWidthLeft, 0, 1);
    }

    /// <summary>
    /// Handler for the next and previous buttons, change being +1 or -1. It does nothing while
    /// either button is disabled, a tutorial runs or a walk-through is pending, so a tier switch
    /// cannot cut into either. After SetTier it closes the mission panel, hides the selection
    /// marker and slides the map in from a pan limit.
    /// </summary>
    void OnChangeTier(int change)
    {
        if (!this._tierNextButton.isDisabled && !this._tierPrevButton.isDisabled)
        {
            if (!Tutorial.IsRunning())
            {
                if (!IsWalkingThrough())
                {
                    SetTier(_currentTier + change, false, true);
                    SetTierBlink();
                    this.mMissionInfoPanelController.Dismiss();

                    this.mSelectedMissionIcon.SetActive(false);
                    this.mMapTweenPosition.Reset();

                    // A SpringPosition left on the map would keep driving its position against the
                    // slide tween, so it is removed before the tween starts.
                    SpringPosition spring = this._map.GetComponent<SpringPosition>();
                    if (spring != null)
                    {
                        Destroy(spring);
                    }

                    // Going forward slides from the left limit 200 toward the centre, going back
                    // from the right limit 300 toward the centre, so both end inside the pan
                    // range; with limits of 1596 either way that is 1596 to 1396, or -1596 to
                    // -1296.
                    if (change > 0)
                    {
                        this.mMapTweenPosition.from = new Vector3(this._mapRestrictWidthLeft, 0, 1);
                        this.mMapTweenPosition.to = new Vector3(this._mapRestrictWidthLeft - 200, 0, 1);
                    }
                    else if (change < 0)
                    {
                        this.mMapTweenPosition.from = new Vector3(this._mapRestrictWidthRight, 0, 1);
                        this.mMapTweenPosition.to = new Vector3(this._mapRestrictWidthRight + 300, 0, 1);
                    }
                    this.mMapTweenPosition.duration = 0.5f;
                    this.mMapTweenPosition.Play(true);
                }
            }
        }
    }

#endregion // MonoBehaviour Lifecycle
    /// <summary>
    /// Parallel lists: AddMapAndArrowIcon always appends one arrow and one map icon together, so
    /// index i in each refers to the same mission. UpdateDirectionIconForMapIcons and ClearAll
    /// index both with the icon count and rely on equal lengths.
    /// </summary>
    List<UISprite> _arrowIconList = new List<UISprite>();
    List<MapIcon> _mapIconList = new List<MapIcon>();

    /// <summary>
    /// Plays the next button's animation when the player's Story progress for the current tier
    /// reaches 1.0 and stops it otherwise; called after each tier change and on activation.
    /// </summary>
    void SetTierBlink()
    {
        if (_tierNextButtonAnimation != null)
        {
            int completed;
            int total;
            var current = Main.Instance.PlayerInfo.missions.ProgressOf("Story", _currentTier, out completed, out total);

            if (current >= 1.0f)
            {
                _tierNextButtonAnimation.Play();
            }
            else
            {
                _tierNextButtonAnimation.Stop();
            }
        }
    }

    /// <summary>
    /// Emptied last-first by ClearAll, each element being asked to remove itself before it leaves
    /// the list.
    /// </summary>
    List<NUIElement> _mapElements = new List<NUIElement>();

    /// <summary>
    /// Each frame, for every visible icon of the current tier, converts its world position to
    /// screen pixels and takes its offset from the screen centre. Side limits are tested before top
    /// and bottom, so an icon off a corner gets a side arrow pinned to the top or bottom band and
    /// rotated to match. Icons inside all four limits have their arrows hidden; icons of another
    /// tier or without an id leave their arrows untouched.
    /// </summary>
    void UpdateDirectionIconForMapIcons()
    {
        if (_arrowIconList.Count == 0)
            return;
        
        // The camera of the first arrow's UIAnchor is used to convert every icon and arrow, in
        // both directions.
        UIAnchor anchor = Util.FindComponentInParents<UIAnchor>(_arrowIconList[0].gameObject);
        Camera cam = anchor.uiCamera;

        for (int i = 0; i < this._mapIconList.Count; i++)
        {
            // Populate gives the VIP icon tier 1, so its arrow is only updated while tier 1 is
            // shown.
            if (this._mapIconList[i].gameObject.activeSelf && this._mapIconList[i].missionId != string.Empty && this._mapIconList[i].tier == _currentTier)
            {
                Vector3 missionPos = this._mapIconList[i].gameObject.transform.position;
                Vector3 missionScreenPos = cam.WorldToScreenPoint(missionPos);
                // Example on a 1920 by 1080 screen: an icon at screen x 3000 gives adx 2040, past
                // rightPoint 990, so the right arrow branch is taken.
                float adx = missionScreenPos.x - (Screen.width / 2.0f);
                float ady = missionScreenPos.y - (Screen.height / 2.0f);
                float extraOffset = 10;


                // Off the right side: the arrow follows the icon's height, but when the icon is
                // also above or below the bands it is pinned there and its rotation switches to
                // 180 or 0 degrees.
                if (adx > this.rightPoint)
                {
                    this._arrowIconList[i].gameObject.SetActive(true);
                    this._arrowIconList[i].transform.rotation = Quaternion.Euler(0, 0, 90);

                    Vector3 screenIconPos = this._arrowIconList[i].gameObject.transform.position;
                    screenIconPos = cam.WorldToScreenPoint(screenIconPos);
                    screenIconPos.y = missionScreenPos.y;

                    if (ady > this.topPoint - extraOffset)
                    {
                        // topPoint plus half the screen height turns the centre offset back into
                        // screen pixels, and half the arrow height plus extraOffset keeps it
                        // inside; with topPoint 450 on a 1080 screen and a 40 pixel arrow: 450 +
                        // 540 - 20 - 10 = 960.
                        screenIconPos.y = this.topPoint + (Screen.height / 2.0f) - (UIUtil.GetHeight(this._arrowIconList[i]) / 2f) - extraOffset;

                        this._arrowIconList[i].transform.rotation = Quaternion.Euler(0, 0, 180);
                    }

                    // The bottom test uses a 30 pixel margin above bottomPoint, while the top test
                    // uses extraOffset, 10 pixels, below topPoint.
                    if (ady < this.bottomPoint + 30)
                    {
                        screenIconPos.y = this.bottomPoint + (Screen.height / 2.0f) + (UIUtil.GetHeight(this._arrowIconList[i]) / 2f) + extraOffset;

                        this._arrowIconList[i].transform.rotation = Quaternion.Euler(0, 0, 0);
                    }

                    // Pins the arrow one arrow width plus 10 pixels inside rightPoint; on a 1920
                    // screen with rightPoint 990 and a 40 pixel arrow: 990 + 960 - 40 - 10 = 1900.
                    screenIconPos.x = this.rightPoint + (Screen.width / 2.0f) - UIUtil.GetWidth(this._arrowIconList[i]) - extraOffset;


                    // The arrow keeps the z of its own screen position, so converting back leaves
                    // its depth unchanged.
                    screenIconPos = cam.ScreenToWorldPoint(screenIconPos);

                    this._arrowIconList[i].gameObject.transform.position = screenIconPos;
                }
                else if (adx < this.leftPoint)
                {
                    this._arrowIconList[i].gameObject.SetActive(true);
                    this._arrowIconList[i].transform.rotation = Quaternion.Euler(0, 0, -90);

                    Vector3 screenIconPos = this._arrowIconList[i].gameObject.transform.position;
                    screenIconPos = cam.WorldToScreenPoint(screenIconPos);
                    screenIconPos.y = missionScreenPos.y;

                    if (ady > this.topPoint - extraOffset)
                    {
                        screenIconPos.y = this.topPoint + (Screen.height / 2.0f) - (UIUtil.GetHeight(this._arrowIconList[i]) / 2f) - extraOffset;

                        this._arrowIconList[i].transform.rotation = Quaternion.Euler(0, 0, 180);
                    }

                    if (ady < this.bottomPoint + 30)
                    {
                        screenIconPos.y = this.bottomPoint + (Screen.height / 2.0f) + (UIUtil.GetHeight(this._arrowIconList[i]) / 2f) + extraOffset;

                        this._arrowIconList[i].transform.rotation = Quaternion.Euler(0, 0, 0);
                    }

                    // Pinned one arrow width plus 10 pixels inside leftPoint; with leftPoint -990
                    // on a 1920 screen and a 40 pixel arrow: -990 + 960 + 40 + 10 = 20.
                    screenIconPos.x = this.leftPoint + (Screen.width / 2.0f) + UIUtil.GetWidth(this._arrowIconList[i]) + extraOffset;

                    screenIconPos = cam.ScreenToWorldPoint(screenIconPos);

                    this._arrowIconList[i].gameObject.transform.position = screenIconPos;
                }
                else if (ady > this.topPoint)
                {
                    this._arrowIconList[i].gameObject.SetActive(true);
                    this._arrowIconList[i].transform.rotation = Quaternion.Euler(0, 0, 180);

                    Vector3 screenIconPos = this._arrowIconList[i].gameObject.transform.position;
                    screenIconPos = cam.WorldToScreenPoint(screenIconPos);
                    screenIconPos.x = missionScreenPos.x;

                    if (adx > this.rightPoint - 30)
                    {
                        screenIconPos.x = this.rightPoint + (Screen.width / 2.0f) - UIUtil.GetWidth(this._arrowIconList[i]) - extraOffset;

                        this._arrowIconList[i].transform.rotation = Quaternion.Euler(0, 0, 180);
                    }

                    if (adx < this.leftPoint + 30)
                    {
                        screenIconPos.x = this.leftPoint + (Screen.width / 2.0f) + UIUtil.GetWidth(this._arrowIconList[i]) + extraOffset;

                        this._arrowIconList[i].transform.rotation = Quaternion.Euler(0, 0, 0);
                    }

                    screenIconPos.y = this.topPoint + (Screen.height / 2.0f) - (UIUtil.GetHeight(this._arrowIconList[i]) / 2f) - extraOffset;

                    screenIconPos = cam.ScreenToWorldPoint(screenIconPos);

                    this._arrowIconList[i].gameObject.transform.position = screenIconPos;
                }
                else if (ady < this.bottomPoint)
                {
                    this._arrowIconList[i].gameObject.SetActive(true);
                    this._arrowIconList[i].transform.rotation = Quaternion.Euler(0, 0, 0);

                    Vector3 screenIconPos = this._arrowIconList[i].gameObject.transform.position;
                    screenIconPos = cam.WorldToScreenPoint(screenIconPos);
                    screenIconPos.x = missionScreenPos.x;

                    if (adx > this.rightPoint - 30)
                    {
                        screenIconPos.x = this.rightPoint + (Screen.width / 2.0f) - UIUtil.GetWidth(this._arrowIconList[i]) - extraOffset;

                        this._arrowIconList[i].transform.rotation = Quaternion.Euler(0, 0, 180);
                    }

                    if (adx < this.leftPoint + 30)
                    {
                        screenIconPos.x = this.leftPoint + (Screen.width / 2.0f) + UIUtil.GetWidth(this._arrowIconList[i]) + extraOffset;

                        this._arrowIconList[i].transform.rotation = Quaternion.Euler(0, 0, 0);
                    }

                    screenIconPos.y = this.bottomPoint + (Screen.height / 2.0f) + (UIUtil.GetHeight(this._arrowIconList[i]) / 2f) + extraOffset;

                    screenIconPos = cam.ScreenToWorldPoint(screenIconPos);

                    this._arrowIconList[i].gameObject.transform.position = screenIconPos;
                }
                else
                {
                    // Back inside all limits, so the arrow is hidden.
                    this._arrowIconList[i].gameObject.SetActive(false);
                }
            }
        }
    }

    /// <summary>
    /// Matches by exact float equality on the icons' local x and y. Populate places mission icons
    /// at exactly the data's mapPositionX and mapPositionY, so a lookup with those values finds the
    /// icon as long as it has not been moved. Returns the first match, or null.
    /// </summary>
    MapIcon GetIconAtLocation(float x, float y)
    {
        foreach (MapIcon _icon in this._mapIconList)
        {
            Vector3 p = _icon.gameObject.transform.localPosition;
            if (p.x == x && _icon.gameObject.transform.localPosition.y == y)
            {
                return _icon;
            }
        }

        return null;

    }

    /// <summary>
    /// Performs the walk though.
    /// 1. Pan to the icon
    /// 2. Turn on Selection marks
    /// </summary>
    /// <param name="_data">Mission data.</param>
    void PerformWalkThough(MissionData _data)
    {

        // pan to the icon
        MapIcon _icon = this.GetIconAtLocation(_data.mapPositionX, _data.mapPositionY);

        // The map pans so the icon lands on the map's local origin: pos is the negated icon
        // position, with only x clamped to the pan range. The selection marker tweens to the icon
        // at the same time, both over one second.
        if (_icon)
        {
            Vector3 pos = -_icon.gameObject.transform.localPosition;
            pos.x = Mathf.Clamp(pos.x, _mapRestrictWidthRight, _mapRestrictWidthLeft);
            TweenPosition.Begin(_map.gameObject, 1.0f, pos);

            mSelectedMissionIcon.SetActive(true);
            TweenPosition _tp = TweenPosition.Begin(mSelectedMissionIcon.gameObject, 1f, _icon.gameObject.transform.localPosition);

            //play sound 
            ISoundEffect missionCompleteZoomin = SoundManager.Instance.GetEffect("mission_complete_zoomin");
            if (missionCompleteZoomin != null)
            {
                missionCompleteZoomin.Play();
                missionCompleteZoomin.Dispose();
            }

            // Chained callbacks: when the marker arrives, the hidden icon is shown and bounces in
            // from a quarter of its scale over 0.75 seconds with its collider off, and only when
            // that bounce ends may the next icon start.
            _tp.onFinished = delegate(UITweener tween)
            {

                // Cleared first so the callback runs once, since the same tween component is
                // reused for later selections.
                _tp.onFinished = null;

                _icon.gameObject.SetActive(true);
                _icon.collider.enabled = false;
                TweenScale tw = TweenScale.Begin(_icon.gameObject, 0.75f, _icon.gameObject.transform.localScale);
                tw.from = _icon.gameObject.transform.localScale * 0.25f;
                tw.method = UITweener.Method.BounceIn;

                tw.onFinished = delegate(UITweener _tweenScale)
                {

                    // Re-arms updateWalkThrough and drops this mission from the pending list. Once
                    // the list is empty, every active icon's collider is re-enabled, because
                    // revealed icons came in with colliders off.
                    walkThroughChooseNextIcon = true;
                    List<string> missions = this.walkThroughMissinList;
                    missions.Remove(_data.id);
                    if (missions.Count == 0)
                    {
                        foreach (MapIcon _mIcon in this._mapIconList)
                        {
                            if (_mIcon.gameObject.activeSelf)
                            {
                                _mIcon.collider.enabled = true;
                            }
                        }
                    }

                    // Recording the id in the saved list means Populate shows this icon directly
                    // next time instead of revealing it again.
                    List<string> walkThroughMissionsList = Main.Instance.PlayerInfo.missions.GetWalkThroughMissionsList();
                    walkThroughMissionsList.Add(_data.id);
                    Main.Instance.PlayerInfo.Save();
                };
            };

        }
        else
        {
            // No icon at that position: only the choose flag is re-armed, so the same first id is
            // tried again on the next call.
            walkThroughChooseNextIcon = true;
        }
    }

    /// <summary>
    /// True when updateWalkThrough may start the next reveal; false while one PerformWalkThough
    /// animation runs, so reveals happen one at a time.
    /// </summary>
    bool walkThroughChooseNextIcon = true;
    /// <summary>
    /// Ids of icons Populate hid because they are not yet in the player's saved walk-through list.
    /// updateWalkThrough reveals them in list order, and a non-empty list is what IsWalkingThrough
    /// reports.
    /// </summary>
    List<string> walkThroughMissinList = new List<string>();

    /// <summary>
    /// Updates the walk though.
    /// Walks through the first pending mission of the walkThroughMissinList; returns true while a walk through is in progress.
    /// </summary>
    bool updateWalkThrough()
    {
        List<string> missionList = this.walkThroughMissinList;
        if (missionList.Count == 0)
        {
            // With nothing left to reveal, a queued ArnoldTrial icon is focused only if
            // selectArnoldTrialIcon was requested; either way the queue entry is dropped, so this
            // happens at most once per queueing.
            if ( walkThroughNextMissionToPlay )
            {
                if (selectArnoldTrialIcon)
                {
                    TweenSelectMapIcon(walkThroughNextMissionToPlay);
                    selectArnoldTrialIcon = false;
                }
                walkThroughNextMissionToPlay = null;
            }
            // Deferred selections from the PopulateAndSelect methods run here, after all reveals,
            // and are then cleared.
            if (walkThroughPostAction != null)
            {
                walkThroughPostAction();
                walkThroughPostAction = null;
            }
            return false;
        }

        // At most one reveal starts per call; the list shrinks only in PerformWalkThough's last
        // callback, so this returns true every frame until that callback has run for every id.
        if (walkThroughChooseNextIcon)
        {
            walkThroughChooseNextIcon = false;

            MissionData _data = Main.Instance.Data.missions[missionList[0]];
            PerformWalkThough(_data);
        }

        return true;
    }

    /// <summary>
    /// Last positions parsed by GetWeaponTrialIconPos and GetArnoldTrialIconPos.
    /// </summary>
    private Vector2 _cachedWeaponTrialsIconPos = new Vector2(0.0f, 0.0f);
    private Vector2 _cachedArnoldTrialsIconPos = new Vector2(0.0f, 0.0f);

    /// <summary>
    /// Reset to false by CreateStoryMissionProgressIcons each time it builds the progress bar.
    /// </summary>
    public static bool ShowProgressAnimations { get; set; }

    /// <summary>
    /// Update opens the shop overlay only when this is false and no walk-through runs: no info
    /// panel is active, the tier is not a coming soon tier, no tutorial runs, the tier is unlocked
    /// and its package is present.
    /// </summary>
    bool ShouldCloseShopOverlay()
    {
        return
            IsAnyPanelVisible() ||
            _currentTier > Main.Instance.Data.tierMax ||
            Tutorial.IsRunning() ||
            IsTierLocked(_currentTier) ||
            !mIsPackageDownloadedForCurrentTier;
    }

    /// <summary>
    /// Steps run in a fixed order and several return early, leaving the rest for a later frame:
    /// nothing happens while bundles load, data is incomplete or a popup is open; a pending
    /// level-up opens its screen instead; a postponed refresh or the invasion popup check each use
    /// a whole frame. Only then do the walk-through, deferred selections, shop overlay, zoom,
    /// clamp, arrows, refresh flags and download progress run.
    /// </summary>
    void Update()
    {
        if (BundleManager.Instance.IsBusy() || !Main.Instance.Data.IsFullyLoaded)
            return;

        int activePopUpCount = Main.Instance.Nui.GetActivePopupsCount();

        if (activePopUpCount > 0)
            return;

        // While levelUpState stays above 0, PlayerLevelUp.Open is called and the rest of this
        // method is skipped.
        if ( Main.Instance.PlayerInfo.stats.levelUpState > 0 )
        {
            PlayerLevelUp.Open();
            return;
        }

        if (postponeRefresh)
        {
            this.Refresh();

            this.postponeRefresh = false;

            return;
        }

        // Set by OnActivate, so the invasion popup check runs once per activation, on the first
        // frame free of the checks above.
        if (refreshBDPopups)
        {
            if (Singleton<InvasionManager>.Instance != null)
            {
                Singleton<InvasionManager>.Instance.CheckAndDisplayInvasionPopups();
            }
            refreshBDPopups = false;
            return;
        }

        bool isWalkingThough = updateWalkThrough();

        // Second half of the panel switch: SelectMapIcon and SelectLTMMapIcon store an id and
        // dismiss an open panel, and once that panel reports NotActive the stored selection is
        // replayed here and cleared.
        if (Tutorial.IsMenuTutorialFinished() && !isWalkingThough)
        {
            if (_infoPanelNextMission != string.Empty && this.mMissionInfoPanelController.State == ControlStateController.ControlState.NotActive)
            {
                SelectMapIcon(_infoPanelNextMission, true);
                _infoPanelNextMission = string.Empty;
            }

            if (_infoPanelNexLTMtMission != string.Empty && this.mLTMInfoPanelController.State == ControlStateController.ControlState.NotActive)
            {
                SelectLTMMapIcon(_infoPanelNexLTMtMission, true);
                _infoPanelNexLTMtMission = string.Empty;
            }
        }

        // Re-evaluated every frame, so the overlay follows the panels, tier lock, tutorial and
        // download state without separate event handling.
        if (!ShouldCloseShopOverlay() && !isWalkingThough)
        {
            Main.Instance.Nui.OpenShopOverlay();

            //Hide mission button
            Main.Instance.Nui.ShopOverlayScreen.SetMissionButtonVisibleStatus(false);
        }
        else
        {
            Main.Instance.Nui.CloseShopOverlay();
        }

        // Zoom and clamping only apply while the zoom controller is NotActive, that is, while no
        // icon is selected.
        if (this._mapZoomController.State == ControlStateController.ControlState.NotActive )
        {

            //
            // Handle zoom
            //

            float pinch = this.mMapDragObject.Pinch;

            // Pinch is a fraction of the screen size. A positive pinch shrinks the map and a
            // negative one enlarges it, each capped at a pinch of 0.25: pinch 0.1 gives 1 - 0.4 ×
            // 0.3 = 0.88, and pinch -0.5 is capped at 1 + 0.3 = 1.3. With no pinch the target
            // returns to 1.
            if (pinch != 0) // Zoom changed
            {
                float pinchMax = 0.25f;    // Max pinch value, where 1 corresponds to full screen dimension
                float zoomMax = 0.3f; // max zoom difference (zoom isn't [0..1], but it changes the size of the map)
                float newScale = 1.0f;

                // Zoom in/out from the current value
                if (pinch > 0)
                {
                    float val = pinch / pinchMax;
                    if (val > 1)
                    {
                        val = 1;
                    }
                    newScale -= val * zoomMax;
                }
                else if (pinch < 0)
                {
                    float val = pinch / - pinchMax;
                    if (val > 1)
                    {
                        val = 1;
                    }
                    newScale += val * zoomMax;
                }

                _mapIdealScale = newScale;
            }
            else // Use the default one
            {
                _mapIdealScale = 1;
            }
            // Calculate the current scale step

            if (_mapScale != _mapIdealScale)
            {
                // Eases toward the target by diff × deltaTime / 0.25 per frame and is clamped so
                // it never overshoots: at 60 frames per second a gap of 0.3 closes by 0.02 on the
                // first frame, and each later step is smaller.
                float diff_scale = _mapIdealScale - _mapScale;
                if (diff_scale > 0)
                {
                    _mapScale += diff_scale * Time.deltaTime / 0.25f;
                    if (_mapScale > _mapIdealScale)
                    {
                        _mapScale = _mapIdealScale;
                    }
                }
                else if (diff_scale < 0)
                {
                    _mapScale += diff_scale * Time.deltaTime / 0.25f;
                    if (_mapScale < _mapIdealScale)
                    {
                        _mapScale = _mapIdealScale;
                    }
                }

                _map.transform.localScale = Vector3.one * _mapScale;

            }

            // pos is a copy, so each correction is written back; the y test sees any x already
            // corrected, and the last write carries both.
            Vector3 pos = this._map.transform.localPosition;
            if ( pos.x > this._mapRestrictWidthLeft )
            {
                pos.x = this._mapRestrictWidthLeft;
                this._map.transform.localPosition = pos;
            }
            else if ( pos.x < this._mapRestrictWidthRight )
            {
                pos.x = this._mapRestrictWidthRight;
                this._map.transform.localPosition = pos;
            }
            if ( pos.y > this._mapRestrictHeight )
            {
                pos.y = this._mapRestrictHeight;
                this._map.transform.localPosition = pos;
            }
            else if ( pos.y < -this._mapRestrictHeight )
            {
                pos.y = -this._mapRestrictHeight;
                this._map.transform.localPosition = pos;
            }
        }

        // Runs after pan and zoom so the arrows follow the map's final position for this frame.
        UpdateDirectionIconForMapIcons();

        // Both refresh flags lead to the same full rebuild of the current tier's icons.
        if (RefreshIcons)
        {
            UpdateWeaponTrialMapIconInMissionScreen();
            RefreshIcons = false;
        }

        if (RefreshMapIcons)
        {
            ClearAll();
            Populate(_currentTier, true);
            RefreshMapIcons = false;
        }

        // Keeps the download bar current while the tier's package is missing.
        if (!mIsPackageDownloadedForCurrentTier)
            UpdatePackageDownloadInfo();
    }

    /// <summary>
    /// Registered with MissionManager as the weapon trial status callback in OnActivate; it
    /// rebuilds every icon of the current tier, not only the weapon trial icon.
    /// </summary>
    void UpdateWeaponTrialMapIconInMissionScreen()
    {
        ClearAll();
        Populate(_currentTier, true);
    }

    /// <summary>
    /// Shown for tiers above tierMax but below maxTierCount: removes all icons and shows the lock
    /// overlay with coming soon text. The labels read _currentTier, which SetTier assigns just
    /// before the call.
    /// </summary>
    void ShowComingSoon(int tier)
    {
        ClearAll();

        _missionInfoLabel.text = Singleton<HdLocalizationManager>.Instance.Localize("tier_name_" + _currentTier);

        this.SetTierButtons();
        SetTierLock(true,false);
        mLockInfo.text = Singleton<HdLocalizationManager>.Instance.Localize("coming_soon");
        mLockDesc.text = Singleton<HdLocalizationManager>.Instance.Localize(string.Format("loc_tier_{0}_lock_description", _currentTier.ToString()));
        mChapterNo.text = Singleton<HdLocalizationManager>.Instance.Localize("loc_chapter") + string.Format(" {0}", _currentTier.ToString());
    }

    /// <summary>
    /// Main entry for showing a tier. It always drops walk-through state, then tests the coming
    /// soon range before the same-tier shortcut, so a coming soon tier is redrawn even without
    /// force. Otherwise the tier is clamped to [tierMin, tierMax], its map texture set, and icons
    /// are rebuilt only when it is unlocked and downloaded; other cases show the lock overlay with
    /// a download button or status.
    /// </summary>
    void SetTier(int tier, bool force, bool forceDismissAll = false)
    {
        this.walkThroughMissinList.Clear();
        this.walkThroughNextMissionToPlay = null;
        this.walkThroughChooseNextIcon = true;

        if (tier > Main.Instance.Data.tierMax && tier < maxTierCount)
        {
            _currentTier = tier;
            ShowComingSoon(tier);
            return;

        }

        if (_currentTier == tier && !force)
        {
            return;
        }

        // With tierMin 1, tierMax 4 and maxTierCount 6: tier 5 took the coming soon path above,
        // while tier 7 arrives here and becomes 4.
        tier = Mathf.Clamp(tier, Main.Instance.Data.tierMin, Main.Instance.Data.tierMax);
        _currentTier = tier;

        FrontEnd frontEnd = (Main.Instance.CurrentGameMode as FrontEnd);
        if (frontEnd != null)
        {
            Texture2D mapTexture = frontEnd.GetMapTextureForTier(_currentTier);
            UIUtil.SetTexture(this.mMapImage, mapTexture);
        }

        this._missionInfoLabel.text = Singleton<HdLocalizationManager>.Instance.Localize("tier_name_" + _currentTier);
        this.SetTierButtons();

        bool isTierLocked = false;
        // Same rule as IsTierLocked: the tier is locked when any earlier tier still has a next
        // Story mission, that is, NextOf returns non-null. For tier 3 with tier 1 done and tier 2
        // unfinished, the loop stops at i = 2 and the tier is locked.
        for ( int i = 1; i < _currentTier; i++ )
        {
            isTierLocked = isTierLocked || Main.Instance.PlayerInfo.missions.NextOf("Story", i) != null;
            if ( isTierLocked )
                break;
        }

        mLockInfo.text = Singleton<HdLocalizationManager>.Instance.Localize("loc_region_locked");
        mChapterNo.text = Singleton<HdLocalizationManager>.Instance.Localize("loc_chapter") + string.Format(" {0}", _currentTier.ToString());
        string key = isTierLocked ? string.Format("loc_tier_{0}_lock_description", _currentTier.ToString()) : "loc_tier_unlock";
        mLockDesc.text = Singleton<HdLocalizationManager>.Instance.Localize(key);


        // Tier 1 is always treated as downloaded; higher tiers ask the package manager.
        mIsPackageDownloadedForCurrentTier = true;
        if (_currentTier > 1)
            mIsPackageDownloadedForCurrentTier = Singleton<PackageDataManager>.Instance.IsPackageDownloaded(_currentTier);


        SetTierLock(isTierLocked, mIsPackageDownloadedForCurrentTier);

        mDownloadButton.gameObject.SetActive(false);
        mDownloadButton.onClick = null;

        // Unlocked and present: the tier's grind and LTM missions are checked first, since
        // Populate reads the current grind and LTM missions of the tier, then icons are rebuilt.
        if (!isTierLocked && mIsPackageDownloadedForCurrentTier)
        {
            Singleton<MissionManager>.Instance.CheckAndGenerateGrindAndLTMMissions(_currentTier, false);
            ClearAll();
            Populate(tier, forceDismissAll);
        }
        else
        {
            // Every blocked path clears the icons first, so nothing of the previously shown tier
            // remains on the map.
            ClearAll();

            if (!mIsPackageDownloadedForCurrentTier)
            {
                mLockInfo.text = Singleton<HdLocalizationManager>.Instance.Localize("loc_region_not_downloaded");
                if (Singleton<CacheManager>.Instance.OfflineMode == false)
                {
                    // The download button only appears when the previous tier's package is
                    // present, tiers 1 and 2 counting as present, which keeps downloads from this
                    // screen in tier order.
                    bool isPreviousTierPackageDownloaded = false;
                    if (_currentTier <= 2)
                        isPreviousTierPackageDownloaded = true;
                    else
                        isPreviousTierPackageDownloaded = Singleton<PackageDataManager>.Instance.IsPackageDownloaded(_currentTier - 1);

                    if (!Singleton<PackageDataManager>.Instance.IsDownloading(_currentTier))
                    {
                        // Reset download indicators
                        mDownloadInfo.SetActive(false);
                        mDownloadOverlay.SetActive(false);

                        if (isPreviousTierPackageDownloaded)
                        {
                            mDownloadButton.gameObject.SetActive(true);
                            mLockInfo.text = Singleton<HdLocalizationManager>.Instance.Localize("loc_download_region");
                        }
                        else
                        {
                            mLockInfo.text = Singleton<HdLocalizationManager>.Instance.Localize("loc_region_locked");
                        }

                        SetTierLock(true,false);

                        // The handler checks reachability at click time; on success it starts the
                        // download, swaps the button for the progress overlay and draws the first
                        // progress value at once rather than waiting for Update.
                        mDownloadButton.onClick = delegate()
                        {
                            if (!Singleton<InternetReachability>.Instance.Reachable)
                            {
                                Main.Instance.ShowNetworkPopup(Singleton<HdLocalizationManager>.Instance.Localize("network_error"), Singleton<HdLocalizationManager>.Instance.Localize("popupNoInternetConnectionText"), null);
                            }
                            else
                            {
                                mLockInfo.text = "     ";
                                Singleton<PackageDataManager>.Instance.DownloadPackage(_currentTier);
                                mDownloadButton.gameObject.SetActive(false);

                                mDownloadOverlay.SetActive(true);
    
                                UpdatePackageDownloadInfo();
                            }
                        };
                    }
                    else
                    {
                        // A download for this tier is already running, so only its progress is
                        // drawn.
                        UpdatePackageDownloadInfo();
                    }
                }
                else
                {
                    UpdatePackageDownloadInfo();
                }
            }
            else
            {
                // Downloaded but locked by an unfinished earlier tier.
                mLockInfo.text = string.Format(Singleton<HdLocalizationManager>.Instance.Localize("loc_region_locked"), _currentTier - 1);
                SetTierLock(true);
            }
        }

        SetTierButtons();
    }

    /// <summary>
    /// Shows previous when the tier is above 1 and next while the tier is below tierMax + 1 and
    /// below maxTierCount - 1, both hidden during a tutorial. With tierMax 4 and maxTierCount 6,
    /// next shows on tiers 1 to 4, so the player can reach coming soon tier 5 but not go beyond it.
    /// Labels of hidden buttons are emptied after being filled.
    /// </summary>
    public void SetTierButtons()
    {
        this._tierPrevButton.gameObject.SetActive(_currentTier > 1 && !Tutorial.IsRunning());
        this._tierNextButton.gameObject.SetActive(_currentTier < (Main.Instance.Data.tierMax + 1) && _currentTier < (maxTierCount - 1) && !Tutorial.IsRunning());

        this.mNextTierLabel.text = string.Format(Singleton<HdLocalizationManager>.Instance.Localize("tier_number"), _currentTier + 1);
        this.mPrevTierLabel.text = string.Format(Singleton<HdLocalizationManager>.Instance.Localize("tier_number"), _currentTier - 1);
        this.mNextTierName.text = Singleton<HdLocalizationManager>.Instance.Localize("tier_name_" + (_currentTier + 1));
        this.mPrevTierName.text = Singleton<HdLocalizationManager>.Instance.Localize("tier_name_" + (_currentTier - 1));

        if (!_tierPrevButton.gameObject.activeSelf)
        {
            mPrevTierLabel.text = string.Empty;
            mPrevTierName.text = string.Empty;
        }
        if (!_tierNextButton.gameObject.activeSelf)
        {
            mNextTierLabel.text = string.Empty;
            mNextTierName.text = string.Empty;
        }
    }

    /// <summary>
    /// Shows the lock overlay when the tier is locked or its package missing, otherwise hides it.
    /// Both detail blocks are hidden first, then at most one is shown: the not downloaded block
    /// with the tier name and difficulty, or the locked block naming the previous tier to complete.
    /// The tier image loads asynchronously from the tier's lockedImage path. mLockInfo follows
    /// active only, so a missing package alone leaves it hidden.
    /// </summary>
    private void SetTierLock(bool active, bool isPackageDownloaded = true)
    {
        Color color1 = new Color(249.0f / 255.0f, 188.0f / 255.0f, 62.0f / 255.0f, 255.0f / 255.0f);
        Color color2 = new Color(135.0f / 255.0f, 135.0f / 255.0f, 135.0f / 255.0f, 255.0f / 255.0f);

        Transform map_info = Util.FindChildInHierarchy(this.mLockIcon, "MapInfo");
        if (map_info != null)
            map_info.gameObject.SetActive(false);

        Transform tier = Util.FindChildInHierarchy(this.mLockIcon, "Tier");

        Transform unlock_info = Util.FindChildInHierarchy(this.mLockIcon, "UnlockInfo");
        if (unlock_info != null)
            unlock_info.gameObject.SetActive(false);

        if (active || !isPackageDownloaded)
        {
            this.mLockIcon.gameObject.SetActive(true);

            TierData tierData;
            Main.Instance.Data.tierData.TryGetValue(_currentTier.ToString(), out tierData);
            string tierText = Singleton<HdLocalizationManager>.Instance.Localize("tier_name_" + _currentTier);

            if (tierData != null)
            {
                string imagePath = tierData.lockedImage;
                SetLockTierTexture(imagePath);
            }

            if (!isPackageDownloaded)
            {
                if (map_info != null)
                {
                    map_info.gameObject.SetActive(true);

                    UILabel mapname = Util.FindChildInHierarchy(map_info, "Name").GetComponent<UILabel>();
                    mapname.text = tierText;

                    UILabel mapdiff = Util.FindChildInHierarchy(map_info, "Difficulty").GetComponent<UILabel>();

                    // Difficulty defaults to the challenge color with the medium key; a tierData
                    // difficulty of exactly "hard" switches to the locked color and the "hard"
                    // key.
                    Color col = Main.Instance.Nui.colors.challengeMissionColor;

                    string txt = "loc_medium";
                    if (tierData != null)
                    {
                        if (tierData.difficulty == "hard")
                            col = Main.Instance.Nui.colors.lockedColor;
                        if (tierData.difficulty == "hard")
                            txt = "hard";
                    }

                    mapdiff.text = UIUtil.ToNGUIString(col) + Singleton<HdLocalizationManager>.Instance.Localize(txt);
                }
                if (tier != null)
                {
                    UISprite tierBorder = Util.FindChildInHierarchy(tier, "Border").GetComponent<UISprite>();
                    tierBorder.color = color1;
                }
            }
            else if (unlock_info != null)
            {
                unlock_info.gameObject.SetActive(true);

                String locked = UIUtil.ToNGUIString(Main.Instance.Nui.colors.lockedColor) + Singleton<HdLocalizationManager>.Instance.Localize("loc_locked");
                String complete = UIUtil.ToNGUIString(Main.Instance.Nui.colors.fontText) + Singleton<HdLocalizationManager>.Instance.Localize("loc_complete_all");
                // Builds the line from three colored parts, the locked word, the complete-all text
                // and the name of tier _currentTier - 1, each prefixed by its color code from
                // UIUtil.ToNGUIString.
                String tname = UIUtil.ToNGUIString(color1) + Singleton<HdLocalizationManager>.Instance.Localize("tier_name_" + (_currentTier - 1));

                String infoText = String.Format("{0}! {1} {2} ", locked, complete, tname);

                UILabel text_info = Util.FindChildInHierarchy(unlock_info, "text_info").GetComponent<UILabel>();
                text_info.text = infoText;

                if (tier != null)
                {
                    UISprite tierBorder = Util.FindChildInHierarchy(tier, "Border").GetComponent<UISprite>();
                    tierBorder.color = color2;
                }
            }
        }
        else
        {
            this.mLockIcon.gameObject.SetActive(false);
        }

        mLockInfo.gameObject.SetActive(active);
    }
    
    /// <summary>
    /// True while any icon still waits to be revealed; the select methods, OnChangeTier and
    /// RefreshCurrentTier all refuse to act then.
    /// </summary>
    public bool IsWalkingThrough()
    {
        return this.walkThroughMissinList.Count > 0;
    }

    /// <summary>
    /// Reports whether the tween component on the map, which OnChangeTier plays, is currently
    /// enabled.
    /// </summary>
    public bool IsMapTweening()
    {
        return mMapTweenPosition != null && this.mMapTweenPosition.enabled;
    }

    public bool IsTierLocked(int tier)
    {
        // Tutorial tier is never locked
        if ( tier == 1 )
            return false;

        // Stops at the first earlier tier with a pending Story mission; a tier of 0 or below skips
        // the loop and counts as unlocked.
        bool isTierLocked = false;
        for (int i = 1; i < tier; i++)
        {
            isTierLocked = isTierLocked || Main.Instance.PlayerInfo.missions.NextOf("Story", i) != null;
            if (isTierLocked)
                return true;
        }

        return false;
    }

    /// <summary>
    /// Ignored for other tiers. For the shown tier it hides the progress UI and forces SetTier,
    /// which now finds the package and rebuilds the icons.
    /// </summary>
    public void OnPackageDownloadFinish(int tier)
    {
        if (CurrentTier == tier)
        {
            if (mDownloadInfo != null)
                mDownloadInfo.SetActive(false);

            this.mDownloadOverlay.SetActive(false);

            this.SetTier(_currentTier, true);
        }
    }

    /// <summary>
    /// Online, shows the overlay and progress while this tier downloads, as DownloadedSizeMb /
    /// TotalSizeMb clamped to 0..1: 42 of 100 MB shows 42% and fills the bar to 0.42. Offline,
    /// hides the overlay and background, centres the label, picks the restart-online or
    /// no-connection text by reachability and moves the info block to (-500, -500, -4).
    /// </summary>
    public void UpdatePackageDownloadInfo()
    {
        bool isBundleDownloading = Singleton<PackageDataManager>.Instance.IsDownloading(_currentTier);

        if (mDownloadInfo != null)
        {
            if (Singleton<CacheManager>.Instance.OfflineMode == false)
            {
                if (isBundleDownloading)
                {
                    if (!mDownloadOverlay.activeSelf)
                        this.mDownloadOverlay.SetActive(true);

                    this.mDownloadingText.text = Singleton<HdLocalizationManager>.Instance.Localize("downloading");

                    float percent = Mathf.Clamp01(Singleton<PackageDataManager>.Instance.DownloadedSizeMb / Singleton<PackageDataManager>.Instance.TotalSizeMb);

                    // The 0% format multiplies by 100 and rounds to a whole percent, so 0.426
                    // shows as 43%.
                    this.mDownloadPercentage.text = string.Format("{0:0%}", percent);
                    this.mDownloadBar.fillAmount = percent;
                }
            }
            else
            {
                this.mDownloadOverlay.SetActive(false);

                this.mDownloadInfoBg.gameObject.SetActive(false);
                this.mDownloadInfoLabel.pivot = UIWidget.Pivot.Center;


                if (Singleton<InternetReachability>.Instance.Reachable)
                    this.mDownloadingText.text = Singleton<HdLocalizationManager>.Instance.Localize("loc_restart_online");
                else
                    this.mDownloadingText.text =  Singleton<HdLocalizationManager>.Instance.Localize("no_internet_connect");

                mDownloadInfo.gameObject.transform.localPosition = new Vector3(-500, -500, -4);
            }
        }

    }

#region Mission Info Panel Setters/Getters
    /// <summary>
    /// Pass-through accessors to the mission panel's buttons for code outside this screen.
    /// </summary>
    public UILandingGlowButton PlayButton
    {
        get
        {
            return this.mMissionInfoPanelScript.playButton;
        }
    }

    public UISimpleButton WeaponButton
    {
        get
        {
            return this.mMissionInfoPanelScript.weaponButton;
        }
    }
    public UILandingGlowButton TutWeaponButton
    {
        get
        {
            return this.mMissionInfoPanelScript.tutWeaponButton;
        }
    }

    public UIMainButton UpgradeButton
    {
        get
        {
            return this.mMissionInfoPanelScript.upgradeButton;
        }
    }

    public UIBaseButton tierNextButton
    {
        get
        {
            return this._tierNextButton;
        }
    }

    public UIBaseButton tierPrevButton
    {
        get
        {
            return this._tierPrevButton;
        }
    }

    /// <summary>
    /// Looked up by name on every access.
    /// </summary>
    private GameObject tutorialBlindBoxes
    {
        get
        {
            GameObject gameObject = transform.Find("Hidden").gameObject;
            return gameObject;
        }
    }

    /// <summary>
    /// Opened means the Hidden object is inactive. Setting false shows it only while a tutorial
    /// runs; setting true always hides it.
    /// </summary>
    public bool areTutorialBlindBoxesOpened
    {
        get
        {
            return !tutorialBlindBoxes.activeSelf;
        }
        set
        {
            tutorialBlindBoxes.SetActive(!value && Tutorial.IsRunning());
        }

    }

    


    /// <summary>
    /// Rebuilds the story progress bar for the current tier: one icon per Story mission, the last
    /// from the boss prefab. The flags depend only on how many of the tier's story missions are
    /// completed, so the first N icons show as done: with five missions and two completed, icons 0
    /// and 1 are completed, 1 is the latest completed, 2 is current and 4 is the boss.
    /// </summary>
    void CreateStoryMissionProgressIcons()
    {
        ClearStoryMissionIconScrollList();
        mStoryMissionProgressBG.SetActive(true);

        mStoryMissionScrollList = mStoryMissionScrollListObject.GetComponent<UIGrid>();

        List<MissionData> missionList = Main.Instance.Data.MissionsOfClassTier("Story", _currentTier).ToList();

        // Intersect keeps the tier's missions that also appear in the completed Story list, so
        // completions from other tiers are not counted.
        int countMissionsCompleted = missionList.Intersect(Main.Instance.PlayerInfo.missions.CompletedOf("Story")).Count(); 

        for (int i = 0; i < missionList.Count; i++)
        {
            GameObject icon = null;

            if (i == missionList.Count - 1)
            {
                icon = Instantiate(mBossMissionProgressIcon) as GameObject;
            }
            else
            {
                icon = Instantiate(mStoryMissionProgressIcon) as GameObject;
            }
            
            // z -2 and unit scale reset what instantiating and parenting left; the grid positions
            // the icons afterwards.
            icon.transform.SetParent(mStoryMissionScrollListObject.transform);

            icon.transform.localPosition = new Vector3(0,0,-2);
            icon.transform.localScale = Vector3.one;

            MissionProgressIcon scriptIcon = icon.GetComponent<MissionProgressIcon>();
            scriptIcon.SetData(missionList[i], i == countMissionsCompleted, i == countMissionsCompleted - 1, i < countMissionsCompleted, i == missionList.Count - 1, i == 0);
        }

        if (ShowProgressAnimations == true)
        {
            ShowProgressAnimations = false;
        }

        mStoryMissionScrollList.ResetGrid();
        mStoryMissionScrollList.Reposition();
    }

    /// <summary>
    /// Destroy only takes effect at the end of the frame, so each child is detached first; that
    /// lowers childCount at once and lets the loop end.
    /// </summary>
    void ClearStoryMissionIconScrollList()
    {
        mStoryMissionProgressBG.SetActive(false);
        while (mStoryMissionScrollListObject.transform.childCount > 0)
        {
            Transform child = mStoryMissionScrollListObject.transform.GetChild(0);
            child.parent = null;
            Destroy(child.gameObject);
        }
    }

    /// <summary>
    /// Created on the first lock texture request, reused for later ones and released in OnDestroy.
    /// </summary>
    BundleHandle mBundleHandle;

    /// <summary>
    /// The handle is built from the first path only; later loads pass their own path together with
    /// that same handle.
    /// </summary>
    void SetLockTierTexture(string imagePath)
    {
        if (mBundleHandle == null)
        {
            mBundleHandle = new BundleHandle(imagePath);
        }

        BundleManager.Instance.LoadAssetAsync(imagePath, OnAssetLoaded, mBundleHandle, BundleJob.AssetType.Item);
    }

    /// <summary>
    /// Asserts on a null asset, then shows the texture with a white tint so an earlier tint does
    /// not color it.
    /// </summary>
    void OnAssetLoaded(UnityEngine.Object asset, string filePath)
    {
        HdDebug.Assert(asset != null, string.Format("Cannot load object {0}", filePath));

        if (mTierImage != null)
        {
            UIUtil.SetTexture(mTierImage, asset as Texture);
            mTierImage.color = Color.white;
        }
    }

    void OnDestroy()
    {
        if (mBundleHandle != null)
        {
            mBundleHandle.Release();
            mBundleHandle = null;
        }
    }
#endregion

	#region Map Icon Populator
	private int GetTotalMissionsCompleted()
	{
		return Main.Instance.Statistics.globalStatistics.missionsCompleted;
	}
	
	/// <summary>
	/// A class missing from the statistics leaves the count at 0.
	/// </summary>
	private int GetMissionsCompletedByClass(string missionClass)
	{
		int missionsCompleted = 0;
		Main.Instance.Statistics.globalStatistics.missionsCompletedByClass.TryGetValue(missionClass, out missionsCompleted);
		
		return missionsCompleted;
	}
	
	/// <summary>
	/// Snapshot of the total completed missions, taken by TryRunMissionClassTutorial("daily") while
	/// the daily tutorial is still pending; training counts as enabled only after at least one more
	/// mission completes.
	/// </summary>
	private int _countMissionsCompleted = 0;
	
	/// <summary>
	/// Story and escalation are always enabled; daily and event classes need no running tutorial
	/// and an available server time; training needs the daily tutorial done plus one mission beyond
	/// the snapshot; hostage, onslaught and survival need at least 5, 10 and 15 completed Story
	/// missions. Any other class is disabled.
	/// </summary>
	private bool IsMissionClassEnabled(string missionClass)
	{
		if (missionClass == "Story")
		{
			return true;
		}
		else if (missionClass == "escalation")
		{
			return true;
		}
		else if (missionClass == "daily")
		{
			return Tutorial.IsRunning() == false && Util.IsServerTimeAvailable();
		}
        else if (MissionData.GetPureMissionClass(missionClass) == "event")
        {
            return Tutorial.IsRunning() == false && Util.IsServerTimeAvailable();
        }
		else if (missionClass == "training")
		{
			return Main.Instance.PlayerInfo.stats.IsSideTutorialCompleted(Events.GameFeature.DailyMission) == true &&
				this.GetTotalMissionsCompleted() > this._countMissionsCompleted;
		}
		else if (missionClass == "hostage")
		{
			return this.GetMissionsCompletedByClass("Story") >= 5;
		}
		else if (missionClass == "onslaught")
		{
			return this.GetMissionsCompletedByClass("Story") >= 10;
		}
		else if (missionClass == "survival")
		{
			return this.GetMissionsCompletedByClass("Story") >= 15;
		}
		
		return false;
	}
	
	/// <summary>
	/// Raises game feature events for a class. Training can raise up to three in one call, easy,
	/// medium and hard, each needing the previous side tutorial completed; medium needs escalation
	/// tier 1 progress of 0.3 or 2 Story missions, hard 0.6 or 4. Daily first snapshots the total
	/// completed count while its tutorial is pending.
	/// </summary>
	private void TryRunMissionClassTutorial(string missionClass)
	{
		if (missionClass == "training")
		{
			int current = 0;
			int next = 0;
			float escalationProgress = Main.Instance.PlayerInfo.missions.ProgressOf("escalation", 1, out current, out next);
			
			if (Main.Instance.PlayerInfo.stats.IsSideTutorialCompleted(Events.GameFeature.DailyMission) == true &&
			    this.GetTotalMissionsCompleted() > this._countMissionsCompleted)
			{
				Main.Instance.Events.onGameFeatureAppeared(Events.GameFeature.EasyChallengeMission);
			}
			
			if (Main.Instance.PlayerInfo.stats.IsSideTutorialCompleted(Events.GameFeature.EasyChallengeMission) == true &&
			    (escalationProgress >= 0.3f || this.GetMissionsCompletedByClass("Story") >= 2))
			{
				Main.Instance.Events.onGameFeatureAppeared(Events.GameFeature.MediumChallengeMission);
			}
			
			if (Main.Instance.PlayerInfo.stats.IsSideTutorialCompleted(Events.GameFeature.MediumChallengeMission) == true &&
			    (escalationProgress >= 0.6f || this.GetMissionsCompletedByClass("Story") >= 4))
			{
				Main.Instance.Events.onGameFeatureAppeared(Events.GameFeature.HardChallengeMission);
			}
		}
		else if (missionClass == "daily")
		{
			if (!Main.Instance.PlayerInfo.stats.IsSideTutorialCompleted(Events.GameFeature.DailyMission))
			{
				this._countMissionsCompleted = this.GetTotalMissionsCompleted();
			}
			
			Main.Instance.Events.onGameFeatureAppeared(Events.GameFeature.DailyMission);
		}
		else if (missionClass == "hostage")
		{
			Main.Instance.Events.onGameFeatureAppeared(Events.GameFeature.HostageMission);
		}
		else if (missionClass == "onslaught")
		{
			Main.Instance.Events.onGameFeatureAppeared(Events.GameFeature.OnslaughtMission);
		}
		else if (missionClass == "survival")
		{
			Main.Instance.Events.onGameFeatureAppeared(Events.GameFeature.SurvivalMission);
		}
	}


    /// <summary>
    /// Reads the VIP icon position from tierData as an "x,y" string of map coordinates. A missing
    /// tier falls back to "0,0". float.Parse uses the invariant culture and throws on malformed text.
    /// </summary>
    private Vector2 GetVIPIconPos(int tier)
    {
        float xVal = 0;
        float yVal = 0;
        string val = "0,0";

        TierData tierData;
        Main.Instance.Data.tierData.TryGetValue(tier.ToString(), out tierData);
        if (tierData != null)
        {
            val = tierData.vipIcon;
        }

        char[] delim = { ',' };
        string[] split = val.Split(delim);

        if (split != null)
        {
            if (split[0] != null)
            {
                xVal = float.Parse(split[0], CultureInfo.InvariantCulture);
            }
            if (split[1] != null)
            {
                yVal = float.Parse(split[1], CultureInfo.InvariantCulture);
            }
        }

        Vector2 v = new Vector2(xVal, yVal);
        return v;
    }

    /// <summary>
    /// Same parsing as GetVIPIconPos, read from pveIcon: "120.5,-340" gives (120.5, -340).
    /// </summary>
    private Vector2 GetPvEIconPos(int tier)
    {
        float xVal = 0;
        float yVal = 0;
        string val = "0,0";

        TierData tierData;
        Main.Instance.Data.tierData.TryGetValue(tier.ToString(), out tierData);
        if (tierData != null)
        {
            val = tierData.pveIcon;
        }

        char[] delim = { ',' };
        string[] split = val.Split(delim);

        if (split != null)
        {
            if (split[0] != null)
            {
                xVal = float.Parse(split[0], CultureInfo.InvariantCulture);
            }
            if (split[1] != null)
            {
                yVal = float.Parse(split[1], CultureInfo.InvariantCulture);
            }
        }

        Vector2 v = new Vector2(xVal, yVal);
        return v;
    }

	/// <summary>
	/// Same parsing from weaponTrialsIcon; the result is also stored in _cachedWeaponTrialsIconPos.
	/// </summary>
	private Vector2 GetWeaponTrialIconPos(int tier)
	{
		float xVal = 0;
		float yVal = 0;
		string val = "0,0";
		
		TierData tierData;
		Main.Instance.Data.tierData.TryGetValue(tier.ToString(), out tierData);
		if (tierData != null)
		{
			val = tierData.weaponTrialsIcon;
		}
		
		char[] delim = { ',' };
		string[] split = val.Split(delim);
		
		if (split != null)
		{
			if (split[0] != null)
			{
				xVal = float.Parse(split[0], CultureInfo.InvariantCulture);
			}
			if (split[1] != null)
			{
				yVal = float.Parse(split[1], CultureInfo.InvariantCulture);
			}
		}
		
		_cachedWeaponTrialsIconPos = new Vector2(xVal, yVal);
		return _cachedWeaponTrialsIconPos;
	}

	/// <summary>
	/// Same parsing from arnoldTrialsIcon; the result is also stored in _cachedArnoldTrialsIconPos.
	/// </summary>
	private Vector2 GetArnoldTrialIconPos(int tier)
	{
		float xVal = 0;
		float yVal = 0;
		string val = "0,0";
		
		TierData tierData;
		Main.Instance.Data.tierData.TryGetValue(tier.ToString(), out tierData);
		if (tierData != null)
		{
			val = tierData.arnoldTrialsIcon;
		}
		
		char[] delim = { ',' };
		string[] split = val.Split(delim);
		
		if (split != null)
		{
			if (split[0] != null)
			{
				xVal = float.Parse(split[0], CultureInfo.InvariantCulture);
			}
			if (split[1] != null)
			{
				yVal = float.Parse(split[1], CultureInfo.InvariantCulture);
			}
		}
		
		_cachedArnoldTrialsIconPos = new Vector2(xVal, yVal);
		return _cachedArnoldTrialsIconPos;
	}
	
	/// <summary>
	/// Collects indices of the tier's current grind missions that are not completed and picks one
	/// uniformly, the int form of Random.Range excluding its upper bound; with none left it falls
	/// back to index 0. The list is indexed directly, so the tier needs at least one current grind
	/// mission.
	/// </summary>
	private MissionData GetRandomGrindMissionData()
	{
		int currentGrindMissionNum = -1;
        List<int> uncompletedGrindMissions = new List<int>();
        for (int i = 0; i < Main.Instance.PlayerInfo.missions.GetCurrentGrindMissions(_currentTier).Count; i++)
        {
            if (!Main.Instance.PlayerInfo.missions.IsMissionCompleted(Main.Instance.PlayerInfo.missions.GetCurrentGrindMissions(_currentTier)[i].data.id))
            {
                currentGrindMissionNum = i;
                uncompletedGrindMissions.Add(i);
            }
        }

        if (uncompletedGrindMissions.Count > 0)
        {
            currentGrindMissionNum = uncompletedGrindMissions[UnityEngine.Random.Range(0, uncompletedGrindMissions.Count)];
        }
        else
            currentGrindMissionNum = 0;

		MissionData grindMissionData = Main.Instance.PlayerInfo.missions.GetCurrentGrindMissions(_currentTier)[currentGrindMissionNum].data;
		
		return grindMissionData;
	}
	
	#endregion
	
	#region Map Icon management

	/// <summary>
	/// Index into _mapIconList of the icon the select methods last found; the pan and marker tween
	/// use it after the search loops.
	/// </summary>
	private	int					_selectedIcon						= 0;
	
	/// <summary>
	/// Set by SelectMission and read by the panel setters and OnStartButtonClick.
	/// </summary>
	private MissionData 		_selectedMission					= null;
	private Mission.Difficulty 	_selectedDifficulty					= default(Mission.Difficulty);
	
	private	MapIcon				_selectedMapIcon					= null;
	/// <summary>
	/// True until the first Populate ends; while true, SetMapIcon sets the lock look directly
	/// instead of animating an unlock.
	/// </summary>
	private bool isMapIconPopulatedFirstTime = true;

    /// <summary>
    /// Adds icons in a fixed order: available story and other missions, one grind, VIP when its
    /// event is valid, ArnoldTrial or weapon trial, PvE when its event is valid, and LTM last. It
    /// expects _mapIconList to be empty, since mapMissionIconIndex counts from 0 and must equal the
    /// index AddMapAndArrowIcon just appended; callers run ClearAll first. It then picks an icon to
    /// focus and finally sets the colliders.
    /// </summary>
    public void Populate(int tier, bool forceDismissAll = false)
    {
        if (IsTierLocked(tier))
            return;

        this.walkThroughMissinList.Clear();
        this.walkThroughNextMissionToPlay = null;
        this.walkThroughChooseNextIcon = true;


        bool arnoldEnabled = true;
        // A missing setting counts as enabled; only a present value can turn the ArnoldTrial off.
        if(Main.Instance.Settings.GetBool("Arnold_enabled") != null )
        {
            arnoldEnabled = Main.Instance.Settings.GetBool("Arnold_enabled").Value;
        }

        // Prepare packages for download
        if (_currentTier > 1)
        {
            // Without the package nothing is added; this check reads _currentTier rather than the
            // tier argument.
            if (!Singleton<PackageDataManager>.Instance.IsPackageDownloaded(_currentTier))
            {
                return;
            }
        }
        List<MissionData> missionList = GetAvailableMissions(tier);
        int mapMissionIconIndex = 0;

        Vector3 iconPos;

        UILabel mapTitle = null;

        // Hiding icons for a walk-through only starts once Tutorial02 is completed.
        bool hasCompletedTutorial02 = Main.Instance.PlayerInfo.missions.IsMissionCompleted("Tutorial02");
        List<string> walkThroughMissionsList = Main.Instance.PlayerInfo.missions.GetWalkThroughMissionsList();
        List<MissionData> missions = Main.Instance.Data.MissionsOfClassTier("Story", _currentTier).ToList();

        foreach (MissionData _m in missionList)
        {
            // An icon counts as boss when its id matches the last Story mission of the current
            // tier.
            bool isBoss = ((missions[missions.Count - 1].id == _m.id) ? true : false);

            this.AddMapAndArrowIcon(_m.missionClass, _m.missionType, isBoss);

            this._mapIconList[mapMissionIconIndex].missionId = _m.id;
            this._mapIconList[mapMissionIconIndex].missionClass = _m.missionClass;
            this._mapIconList[mapMissionIconIndex].tier = _m.tier;
            // z -1 keeps icons in front of the map, and GetIconAtLocation later finds them by
            // these same x and y.
            this._mapIconList[mapMissionIconIndex].transform.localPosition = new Vector3(_m.mapPositionX, _m.mapPositionY, -1.0f);

            this._mapIconList[mapMissionIconIndex].onClick = delegate(MapIcon mi)
            {
                this.SelectMapIcon(mi.missionId, false);
            };

            this._mapIconList[mapMissionIconIndex].transform.localScale = Vector3.one;

            mapTitle = null;
            Util.GetComponent<UILabel>(this._mapIconList[mapMissionIconIndex], ref mapTitle, "MissionTitleLabel");
            mapTitle.text = string.Empty;

            bool forceHideMapIcon = false;
            // After Tutorial02, an icon whose id is not in the saved walk-through list is hidden
            // with its collider off and queued for reveal; in that case, with ArnoldTrial enabled,
            // the saved show flag for the ArnoldTrial icon is turned on and saved at once.
            if (hasCompletedTutorial02)
            {
                forceHideMapIcon = !walkThroughMissionsList.Contains(this._mapIconList[mapMissionIconIndex].missionId);
                if (forceHideMapIcon)
                {
                    if (arnoldEnabled)
                    {
                        if ( Main.Instance.PlayerInfo.stats.show_arnoldTrialIcon == false)
                        {
                            Main.Instance.PlayerInfo.stats.show_arnoldTrialIcon = true;
                            Main.Instance.PlayerInfo.SaveImmediate();
                        }
                    }
                }             
                
                this._mapIconList[mapMissionIconIndex].gameObject.SetActive(!forceHideMapIcon);
                if (forceHideMapIcon)
                {
                    this._mapIconList[mapMissionIconIndex].collider.enabled = false;
                    this.walkThroughMissinList.Add(this._mapIconList[mapMissionIconIndex].missionId);
                }
            }

            this.SetMapIcon(_m.missionClass, _m.missionType, this._mapIconList[mapMissionIconIndex], _m, forceHideMapIcon);

            mapMissionIconIndex++;
        }

        // Prepare Grind mission
        MissionData grindMissionData = this.GetRandomGrindMissionData();

        // The grind icon carries the class "Grind" and the chosen mission's id, so SelectMapIcon
        // can find it by that id.
        this.AddMapAndArrowIcon("Grind", grindMissionData.missionType, false);

        this._mapIconList[mapMissionIconIndex].gameObject.SetActive(true);

        this._mapIconList[mapMissionIconIndex].tier = grindMissionData.tier;
        this._mapIconList[mapMissionIconIndex].missionId = grindMissionData.id;
        this._mapIconList[mapMissionIconIndex].missionClass = grindMissionData.missionClass;

        iconPos = new Vector3(grindMissionData.mapPositionX, grindMissionData.mapPositionY, -1.0f);
        this._mapIconList[mapMissionIconIndex].transform.localPosition = iconPos;

        this.SetMapIcon("Grind", string.Empty, this._mapIconList[mapMissionIconIndex], null, false);

        this._mapIconList[mapMissionIconIndex].onClick = delegate(MapIcon mi)
        {

            this.SelectMapIcon(mi.missionId, false);
        };

        mapTitle = null;
        Util.GetComponent<UILabel>(this._mapIconList[mapMissionIconIndex], ref mapTitle, "MissionTitleLabel");
        mapTitle.text = string.Empty;

        this._mapIconList[mapMissionIconIndex].SetTimerColor(Color.yellow);

        mapMissionIconIndex++;

        Vector2 vipIconPos;
        if (Singleton<MissionManager>.Instance.GetCurrentActiveVIPEventData() != null && Singleton<MissionManager>.Instance.CheckIfSavedVIPEventIsValid())
        {
            vipIconPos = GetVIPIconPos(tier);

            this.AddMapAndArrowIcon("VIP", string.Empty);

            this._mapIconList[mapMissionIconIndex].gameObject.SetActive(true);

            // Fixed tier 1, whereas other icons take the current tier or the data's tier.
            this._mapIconList[mapMissionIconIndex].tier = 1;
            this._mapIconList[mapMissionIconIndex].missionId = "VIP";
            this._mapIconList[mapMissionIconIndex].missionClass = "VIP";

            iconPos = new Vector3(vipIconPos.x, vipIconPos.y, -1.0f);
            this._mapIconList[mapMissionIconIndex].transform.localPosition = iconPos;

            this.SetMapIcon("VIP", string.Empty, this._mapIconList[mapMissionIconIndex], null, false);

            // VIP and PvE icons open their own screens, which return to this screen on close, and
            // ignore clicks during a tutorial.
            this._mapIconList[mapMissionIconIndex].onClick = delegate(MapIcon mi)
            {
                if (!Tutorial.IsRunning())
                    Main.Instance.Nui.OpenTierSpenderScreen(()=>Main.Instance.Nui.OpenMissionsScreen());
            };

            mapTitle = null;
            Util.GetComponent<UILabel>(this._mapIconList[mapMissionIconIndex], ref mapTitle, "MissionTitleLabel");
            mapTitle.text = "VIP";


            this._mapIconList[mapMissionIconIndex].SetTimerColor(Color.yellow);

            mapMissionIconIndex++;
        }


        // A saved PvE event counts only when IsValidEvent is true.
        GlobalAssaultEventData pveEventData = Singleton<MissionManager>.Instance.GetSavedPVEEventData();
        bool hasValidPveEventData = (pveEventData != null) ? pveEventData.IsValidEvent() : false;

        // Note that we currently don't have a PvE feature flag so have to make our own check.

        if (ShouldShowArnoldTrialMapIcon())
        {
            // Only one of ArnoldTrial and weapon trial is offered. Without ArnoldTrial, the weapon
            // trial is added when there is no valid PvE event, or when there is one and the player
            // lacks its valid weapon.
            AddArnoldTrialsIcon(ref mapMissionIconIndex, tier);
        }        
        else 
        {
            if (hasValidPveEventData)
            {
                if ( !pveEventData.PlayerHasValidWeapon())
                {
                    AddWeaponTrialsIcon(ref mapMissionIconIndex, tier);
                }
            }
            else
            {
                AddWeaponTrialsIcon(ref mapMissionIconIndex, tier);
            }
        }
        
        if (hasValidPveEventData)
        {
            Vector2 pveIconPos = GetPvEIconPos(tier);
            
            this.AddMapAndArrowIcon("PvE", string.Empty);
            
            this._mapIconList[mapMissionIconIndex].gameObject.SetActive(true);
            
            this._mapIconList[mapMissionIconIndex].tier = _currentTier;
            this._mapIconList[mapMissionIconIndex].missionId = "PvE";
            this._mapIconList[mapMissionIconIndex].missionClass = "PvE";
            
            iconPos = new Vector3(pveIconPos.x, pveIconPos.y, -1.0f);
            this._mapIconList[mapMissionIconIndex].transform.localPosition = iconPos;
            
            this.SetMapIcon("PvE", string.Empty, this._mapIconList[mapMissionIconIndex], null, false);
            
            this._mapIconList[mapMissionIconIndex].onClick = delegate(MapIcon mi)
            {
                if (!Tutorial.IsRunning())
                    Main.Instance.Nui.OpenPvEScreen(()=>Main.Instance.Nui.OpenMissionsScreen());
            };

            mapMissionIconIndex++;
        }

        // Prepare LTM mission
        MissionData Lmissions = Main.Instance.PlayerInfo.missions.GetCurrentLTMMissions(_currentTier)[0].data;


        // Position and tier come from the first current LTM mission, while the icon's id is the
        // fixed "LTM" that SelectLTMMapIcon and the focus search below look for.
        this.AddMapAndArrowIcon("LTM", Lmissions.missionType);

        this._mapIconList[mapMissionIconIndex].gameObject.SetActive(true);

        this._mapIconList[mapMissionIconIndex].tier = Lmissions.tier;
        this._mapIconList[mapMissionIconIndex].missionId = "LTM";
        this._mapIconList[mapMissionIconIndex].missionClass = "LTM";

        iconPos = new Vector3(Lmissions.mapPositionX, Lmissions.mapPositionY, -1.0f);
        this._mapIconList[mapMissionIconIndex].transform.localPosition = iconPos;

        this.SetMapIcon("LTM", string.Empty, this._mapIconList[mapMissionIconIndex], null, false);
        this._mapIconList[mapMissionIconIndex].onClick = delegate(MapIcon mi)
        {
            this.SelectLTMMapIcon("LTM", false);
        };

        mapTitle = null;
        Util.GetComponent<UILabel>(this._mapIconList[mapMissionIconIndex], ref mapTitle, "MissionTitleLabel");
        mapTitle.text = Singleton<HdLocalizationManager>.Instance.Localize("loc_spec_op");

        MapIcon latestMapIcon = null;

        // Right after Tutorial01, only the Tutorial02 icon stays visible and becomes the focus.
        if (!Main.Instance.PlayerInfo.missions.IsMissionCompleted("Tutorial02"))
        {
            if (Main.Instance.PlayerInfo.missions.lastMission == "Tutorial01")
            {
                latestMapIcon = this.HideOtherMissionButons("Tutorial02");
            }
        }

        else
        {
            // Otherwise the focus is the mission icon with the lowest attackRequirement, a strict
            // less-than keeping the first of equal values. Icons without an id and the LTM, grind,
            // VIP, PvE, weapon trial and ArnoldTrial icons are skipped before the data lookup.
            float prev = float.MaxValue;
            for (int i = 0; i < this._mapIconList.Count; i++)
            {
                if (string.IsNullOrEmpty(this._mapIconList[i].missionId) || this._mapIconList[i].missionId == "LTM" || this._mapIconList[i].missionClass == "WeaponTrial" || this._mapIconList[i].missionClass == "LTM" || this._mapIconList[i].missionClass == "Grind" || this._mapIconList[i].missionClass == "VIP" || this._mapIconList[i].missionClass == "PvE")
                {
                    //Skip these missions
                    continue;
                }
                if (this._mapIconList[i].missionClass == "ArnoldTrial")
                {
                    //Skip these missions for this logic
                    continue;
                }

                float newC = Main.Instance.Data.missions[this._mapIconList[i].missionId].attackRequirement;

                if (newC < prev)
                {
                    prev = newC;
                    latestMapIcon = this._mapIconList[i];
                }
            }
        }

        // An unfinished current mission takes priority over the focus icon and its panel is
        // reopened, unless forceDismissAll is set, in which case only an ArnoldTrial mission is
        // reselected. A current Grind mission is replaced by a freshly picked random grind mission
        // before selection.
        MissionData currentMission = Singleton<MissionManager>.Instance.CurrentMissionData;
        if (currentMission != null && !Main.Instance.PlayerInfo.missions.IsMissionCompleted(currentMission.id))
        {
            if (!forceDismissAll)
            {
                walkThroughNextMissionToPlay = null; // Not needed since we're not going to walk through
                // So...we're in the middle of something, bring that back up
                if (Singleton<MissionManager>.Instance.IsMissionLTM(Singleton<MissionManager>.Instance.CurrentMissionData))
                    this.SelectLTMMapIcon(currentMission.id, true);
                else if (currentMission.missionClass == "Grind")
                {
                    Singleton<MissionManager>.Instance.CurrentMissionData = this.GetRandomGrindMissionData();
                    this.SelectMapIcon(Singleton<MissionManager>.Instance.CurrentMissionData.id, true);
                }
                else
                    this.SelectMapIcon(Singleton<MissionManager>.Instance.CurrentMissionData.id, true);
            }
            else
            {
                if (currentMission.missionClass == "ArnoldTrial")
                {
                    this.SelectMapIcon(Singleton<MissionManager>.Instance.CurrentMissionData.id, true);
                }
            }
        }
        else
        {
            // We're not in the middle of nothing, just focus on the latest iocn
            Singleton<MissionManager>.Instance.CurrentMissionData = null;

            // No mission in progress: the current mission data is cleared and the map pans to the
            // focus icon.
            if (latestMapIcon != null)
            {
                TweenSelectMapIcon(latestMapIcon);
                selectedMapIcon = latestMapIcon;
            }
        }

        // Sets every collider at the end: all are off while any icon waits to be revealed or
        // mission data downloads.
        this.SetStatusOfMapIcons();
        isMapIconPopulatedFirstTime = false;
    }

    /// <summary>
    /// Hidden when the server flag is false, during a tutorial other than its end cutscene, or when
    /// both ArnoldTrial costumes are owned. A changed server reset index is copied to the player,
    /// turns the show flag on and saves, so each reset offers the icon again; otherwise the saved
    /// show flag decides.
    /// </summary>
    bool ShouldShowArnoldTrialMapIcon()
    {
        // Check arnold was enabled by server configs
        bool arnoldEnabled = true;
        if(Main.Instance.Settings.GetBool("Arnold_enabled") != null )
        {
            arnoldEnabled = Main.Instance.Settings.GetBool("Arnold_enabled").Value;
        }
        if (!arnoldEnabled)
        {
            return false;
        }

        // Not in this restricted scenarios
        if (Tutorial.IsRunning() && !CutsceneScreen.isEndOfTutorial)
            return false;

        // Check arnold costume is not unlocked
        if (Main.Instance.PlayerInfo.costumes.HasCostume("Arnold_Level1") && Main.Instance.PlayerInfo.costumes.HasCostume("Arnold_Level2"))
        {
            return false;
        }

        // Checking reset index
        int serverResetIndex = Main.Instance.Settings.GetInt("arnoldTrialResetIndex").Value;
        int playerResetIndex = Main.Instance.PlayerInfo.stats.arnoldTrialResetIndex;
        if (serverResetIndex != playerResetIndex)
        {
            Main.Instance.PlayerInfo.stats.arnoldTrialResetIndex = serverResetIndex;
            Main.Instance.PlayerInfo.stats.show_arnoldTrialIcon = true;  
            Main.Instance.PlayerInfo.SaveImmediate();
        }

        return Main.Instance.PlayerInfo.stats.show_arnoldTrialIcon;
    }

	/// <summary>
	/// Adds nothing and leaves iconIndex unchanged when no event is running. The icon is shown
	/// unless the event ends within 24 hours and the trial is already completed: with 30 hours left
	/// it always shows, with 10 hours left only when not completed. A completed trial's icon is
	/// greyed, its text hidden and its click removed.
	/// </summary>
	private void AddWeaponTrialsIcon(ref int iconIndex, int tier)
	{
	    GlobalAssaultEventData _event = Singleton<MissionManager>.Instance.GetCurrentActiveGlobalAssaultEventData();
	    // The trial is the running event's; with none (e.g. offline, before one was adopted) there
	    // is no trial to show, as its panel hides itself then.
	    if (_event == null)
	    {
	        return;
	    }
	    
	    DateTime utcNow = Util.ReliableUtcNow;
	    
	    // Ticks are 100 nanosecond units, so a day is 864,000,000,000 ticks; an event that has
	    // already ended gives a negative difference, which counts as under a day.
	    long timeNow = utcNow.Ticks;
	    long timeEventEnd = _event.EndDate.Ticks;
	    long timeToEventEnd = timeEventEnd - timeNow;
	    long oneDayPeriod = TimeSpan.FromHours(24).Ticks;
        
	    bool isTimeToEventEndLessThanOneDay = timeToEventEnd < oneDayPeriod;

	    if ((isTimeToEventEndLessThanOneDay && Main.Instance.PlayerInfo.stats.WeaponTrialCompleted == false) || !isTimeToEventEndLessThanOneDay)
	    {
	        var weaponTrialsIconPos = GetWeaponTrialIconPos(tier);
	        
	        AddMapAndArrowIcon("WeaponTrial", string.Empty);
	        
	        this._mapIconList[iconIndex].gameObject.SetActive(true);
	        
	        this._mapIconList[iconIndex].tier = _currentTier;
	        this._mapIconList[iconIndex].missionId = "WeaponTrial";
	        this._mapIconList[iconIndex].missionClass = "WeaponTrial";
	        
	        this._mapIconList[iconIndex].transform.localPosition = new Vector3(weaponTrialsIconPos.x, weaponTrialsIconPos.y, -1.0f);
	        
	        this.SetMapIcon("WeaponTrial", string.Empty, this._mapIconList[iconIndex], null, false);
	        
	        if (Main.Instance.PlayerInfo.stats.WeaponTrialCompleted == false)
	        {
	            this._mapIconList[iconIndex].onClick = delegate(MapIcon mi)
	            {
	                if (!Tutorial.IsRunning())
	                    SelectWeaponTrialsMapIcon("WeaponTrial", true);					
	            };
	        }
	        else
	        {
	            UIUtil.SetActive(this._mapIconList[iconIndex].iconText, false);
	            this._mapIconList[iconIndex].GreyOut();
	            this._mapIconList[iconIndex].onClick = null;
	        }   
	        
	        iconIndex++;
	    }		
	}

    /// <summary>
    /// Always adds the icon. Unless IgnoreArnoldTrial is set it is also queued as
    /// walkThroughNextMissionToPlay, so updateWalkThrough can focus it after any reveals.
    /// </summary>
    private void AddArnoldTrialsIcon(ref int iconIndex, int tier)
    {
        var arnoldTrialsIconPos = GetArnoldTrialIconPos(tier);

        AddMapAndArrowIcon("ArnoldTrial", string.Empty);
        
        this._mapIconList[iconIndex].gameObject.SetActive(true);
        
        this._mapIconList[iconIndex].tier = _currentTier;
        this._mapIconList[iconIndex].missionId = "ArnoldTrial";
        this._mapIconList[iconIndex].missionClass = "ArnoldTrial";
        
        this._mapIconList[iconIndex].transform.localPosition = new Vector3(arnoldTrialsIconPos.x, arnoldTrialsIconPos.y, -1.0f);
        
        this.SetMapIcon("ArnoldTrial", string.Empty, this._mapIconList[iconIndex], null, false);

        this._mapIconList[iconIndex].onClick = delegate(MapIcon mi)
        {
            if (!Tutorial.IsRunning())
                SelectArnoldTrialsMapIcon("ArnoldTrial", false);
        };

        if (!IgnoreArnoldTrial)
            walkThroughNextMissionToPlay = this._mapIconList[iconIndex];

        iconIndex++;
    }
    #endregion

    /// <summary>
    /// Prepares the screen on each opening: hooks the weapon trial callback, reads max_tier_count,
    /// sets the back button outside tutorials, resizes the map and at once dismisses any zoom or
    /// panel left open. The first activation takes the player's story tier. A full Refresh runs
    /// now, or in Update when a popup is open. Tall screens get a clip height of 1270, and a flag
    /// asks Update for one invasion popup check.
    /// </summary>
    protected override void OnActivate()
    {
        base.OnActivate();

        Singleton<MissionManager>.Instance.OnWeaponTrialStatusChanged = UpdateWeaponTrialMapIconInMissionScreen;
        // Read before Refresh, because SetTier and SetTierButtons compare against it.
        maxTierCount = Main.Instance.Settings.GetInt("max_tier_count").Value;
        if(!Tutorial.IsRunning())
        {
            SetBackButtonAction(Main.Instance.Nui.OpenHomeScreen);
        }

        // Reset so no slide from an earlier tier change carries on when the screen reopens.
        this.mMapTweenPosition.Reset();
        Home.instance.SwitchView(Home.Views.Map);

        if (_currentTier == -1)
        {
            _currentTier = Main.Instance.PlayerInfo.missions.storyTier;
        }

        this.SetMapSizeAndScale();

        this._mapZoomController = _map.GetComponent<ControlStateController>();
        if (this._mapZoomController.State != ControlStateController.ControlState.NotActive)
        {
            this._mapZoomController.DismissImmediate();
        }

        if (mMissionInfoPanelController != null && mMissionInfoPanelController.State != ControlStateController.ControlState.NotActive)
            mMissionInfoPanelController.DismissImmediate();

        if (mLTMInfoPanelController.State != ControlStateController.ControlState.NotActive)
            mLTMInfoPanelController.DismissImmediate();

        if (Main.Instance.Nui.GetActivePopupsCount() > 0)
            this.postponeRefresh = true;
        else
            this.Refresh();

        SetTierBlink();

        // We need to turn anti-aliasing off on the missions screen because
        // it makes the alpha of the edge of the mission dash texture look wrong.
        QualitySettings.antiAliasing = 0;

        // For screens taller than 750 pixels only the clip height w changes; the other clip values
        // stay.
        if (Screen.height > 750)
        {
            UIPanel pan = mCenterNode.GetComponent<UIPanel>();
            Vector4 vec4 = pan.clipRange;
            vec4.w =  1270;
            pan.clipRange = vec4;
        }
        // Outside a tutorial the cover object starts inactive, which reads as opened.
        if ( !Tutorial.IsRunning() )
            tutorialBlindBoxes.SetActive(false);

        refreshBDPopups = true;

        Singleton<CacheManager>.Instance.ResumeDownload();
    }

    /// <summary>
    /// Resets IgnoreArnoldTrial so the next opening offers the ArnoldTrial again, unhooks the
    /// callback, removes all icons and closes every panel that is active or bringing in. Pending
    /// deferred selections are cleared so they cannot fire on the next activation, and the map
    /// texture is dropped.
    /// </summary>
    protected override void OnDeactivate()
    {
        IgnoreArnoldTrial = false;
        Singleton<MissionManager>.Instance.OnWeaponTrialStatusChanged = null;
        ClearAll();

        base.OnDeactivate();

        if (mMissionInfoPanelController.State == ControlStateController.ControlState.Active || mMissionInfoPanelController.State == ControlStateController.ControlState.BringIn)
            mMissionInfoPanelController.Dismiss();

        if (mLTMInfoPanelController.State == ControlStateController.ControlState.Active || mLTMInfoPanelController.State == ControlStateController.ControlState.BringIn)
            mLTMInfoPanelController.Dismiss();

        if (mWeaponTrialPanelController.State == ControlStateController.ControlState.Active || mWeaponTrialPanelController.State == ControlStateController.ControlState.BringIn)
            mWeaponTrialPanelController.Dismiss();

        if (mArnoldTrialPanelController.State == ControlStateController.ControlState.Active || mArnoldTrialPanelController.State == ControlStateController.ControlState.BringIn)
            mArnoldTrialPanelController.Dismiss();

        _infoPanelNexLTMtMission = string.Empty;
        _infoPanelNextMission = string.Empty;

        if (mCenterList != null)
            Destroy(mCenterList);
        mCenterList = null;

        UIUtil.SetTexture(mMapImage, (Texture)null);
        mSelectedMissionIcon.SetActive(false);
        mMapTweenPosition.Reset();
    }

    /// <summary>
    /// Set in OnActivate and cleared by Update after one check.
    /// </summary>
    bool refreshBDPopups = false;
    #region Mission Info Panel Callbacks
    /// <summary>
    /// Starts the level only when the mission has a non-empty scene name.
    /// </summary>
    void OnStartButtonClick()
    {
        MissionData mission = _selectedMission;
        if (mission.scene_name != string.Empty)
        {
            Main.Instance.AppGame.TryGoToGameLevel(mission, _selectedDifficulty);
        }
    }

    /// <summary>
    /// Fills the mission panel from _selectedMission, so that field must be set before this is
    /// called, as SelectMission does.
    /// </summary>
    public void SetMissionInfoForUI(bool isBundlePresent)
    {
        this.mMissionInfoPanelScript.SelectedMission = this._selectedMission;
        this.mMissionInfoPanelScript.SetStateForMissionInfo(isBundlePresent);
        this.mMissionInfoPanelScript.SetMissionTypeInfo(this._selectedMission.missionClass, this._selectedMission.missionType);
        this.mMissionInfoPanelScript.SetMissionTopInfo(this._selectedMission.Title1, this._selectedMission.Title2);
        this.mMissionInfoPanelScript.SetObjectiveInfo(Singleton<HdLocalizationManager>.Instance.Localize("loc_objectives"), this._selectedMission.Objective1, this._selectedMission.Objective2);
        this.mMissionInfoPanelScript.SetEnergyRequirement((int) this._selectedMission.energy);
        this.mMissionInfoPanelScript.SetReward();
        this.mMissionInfoPanelScript.SetEnemyTexture(this._selectedMission.enemyImagePath);
    }

    /// <summary>
    /// Shown when the mission's requirement is not met. Until the upgrade tutorial reaches its
    /// final state, the tutorial is started and, when it is in its upgrade state, told that the
    /// mission button was clicked.
    /// </summary>
    public void SetWeaponUpgradeInfoForUI()
    {
        this.mMissionInfoPanelScript.SelectedMission = this._selectedMission;
        this.mMissionInfoPanelScript.SetStateForWeaponInfo();
        this.mMissionInfoPanelScript.SetUpgradeInfo("loc_upgrade_required", "loc_skynet_controlled_area", this._selectedMission);

        if ( Main.Instance.PlayerInfo.stats.upgradeTutorialState != Tutorial.FinalStateName )
        {
            Main.Instance.Tutorial.StartUpgradeTutorial();
            if ( Main.Instance.Tutorial.state.name == Tutorial.UpgradeStateName )
            {
                Main.Instance.Tutorial.state.OnMissionButtonClicked();
            }
        }
    }

    public void SetWeaponTrialInfoForUI()
    {
        this.mMissionInfoPanelScript.SelectedMission = this._selectedMission;
        this.mMissionInfoPanelScript.SetStateForWeaponTrail();
        this.mMissionInfoPanelScript.SetWeaponTrialInfo("loc_weapon_trial", "loc_new_hardware", this._selectedMission);
    }
    #endregion Mission Into Panel Callbacks

    /// <summary>
    /// Picks the icon's missionTypeId from the class, or for classes not listed from the mission
    /// type, and sets mapLocked when a specified requirement is unmet. On the first Populate or for
    /// an icon queued for reveal, the lock look is set directly and stored on the mission data.
    /// Later, a mission whose stored flag was locked and is now unlocked plays the unlock animation
    /// once and clears the flag; every other case just sets the look.
    /// </summary>
    void SetMapIcon(string missionClass, string missionType, MapIcon mapIcon, MissionData missionData, bool isNewMission)
    {
        // Set the icon text
        string icon = string.Empty;
        bool mapLocked = false;

        if (missionClass.Equals("LTM"))
        {
            icon = "LTM Mission";
        }
        else if (missionClass.Equals("Grind"))
        {
            icon = "Grind Mission";
        }
        else if (missionClass.Equals("VIP"))
        {
            icon = "VIP Mission";
        }
        else if (missionClass.Equals("PvE"))
        {
            icon = "PvE Mission";
        }
        else if (missionClass.Equals("WeaponTrial"))
        {
            icon = "Weapon Trial";
        }
        else if (missionClass.Equals("Story"))
        {
            if (missionData.isBossMission == 1)
            {
                icon = "Boss";

                if (missionData != null && missionData.IsRequirementSpecified() && !missionData.IsRequirementFullfilled())
                {
                    mapLocked = true;
                }
            }
            else
            {
                icon = "Story Mission";

                if (missionData != null && missionData.IsRequirementSpecified() && !missionData.IsRequirementFullfilled())
                {
                    mapLocked = true;
                }
            }
        }
        else
        {
            if (missionData != null && missionData.IsRequirementSpecified() && !missionData.IsRequirementFullfilled())
            {
                mapLocked = true;
            }

            // Types other than these three leave the text empty.
            if (missionType.Equals("ShortRange"))
            {
                icon = "Walkthrough_ShortRange";
            }
            else if (missionType.Equals("MidRange"))
            {
                icon = "Walkthrough_MidRange";
            }
            else if (missionType.Equals("LongRange"))
            {
                icon = "Walkthrough_LongRange";
            }
        }

        mapIcon.missionTypeId = icon;

        mapIcon.MapLocked = mapLocked;
        if (isMapIconPopulatedFirstTime || isNewMission)
        {
            mapIcon.isAppearedOnMap = false;
            if (missionData != null)
            {
                missionData._mapLocked = mapLocked;
            }
            mapIcon.SetMapComponents(mapLocked);
        }
        else 
        {
            if (!mapLocked)
            {
                if (missionData != null)
                {
                    if (missionData._mapLocked == true)
                    {
                        missionData._mapLocked = false;
                        mapIcon.PlayLockToUnlock();
                    }
                    else
                    {
                        mapIcon.SetMapComponents(mapLocked);
                    }
                }
                else
                {
                    mapIcon.SetMapComponents(mapLocked);
                }
            }
            else
            {
                mapIcon.SetMapComponents(mapLocked);
            }
        }
	}

    /// <summary>
    /// Removes every map element, icon and arrow and resets the selection, then hides the download
    /// overlay, info and button. Arrows are destroyed through their parent object, and the loop
    /// indexes both lists with the icon count. SetTier runs it before Populate and on every blocked
    /// path.
    /// </summary>
    void ClearAll()
    {
        while (_mapElements.Count > 0)
        {
            _mapElements[_mapElements.Count - 1].Remove();
            _mapElements.RemoveAt(_mapElements.Count - 1);
        }

        this._mapIconsDict.Clear();

        for (int i = 0; i < this._mapIconList.Count; i++)
        {
            Destroy(this._mapIconList[i].gameObject);
            Destroy(this._arrowIconList[i].transform.parent.gameObject);
        }

        this._mapIconList.Clear();
        this._arrowIconList.Clear();

        this.selectedMapIcon = null;

        this.mDownloadOverlay.SetActive(false);

        if (mDownloadInfo != null)
            mDownloadInfo.SetActive(false);

        if (mDownloadButton != null)
            mDownloadButton.gameObject.SetActive(false);
    }

    /// <summary>
    /// Keyed by mission class; ClearAll empties it and GetMapIconWindowForClass reads it.
    /// </summary>
    private Dictionary<string, MapIcon> _mapIconsDict = new Dictionary<string, MapIcon>();

    /// <summary>
    /// Retrieves the map icon window for class, that belongs to the selected mission class.
    /// </summary>
    /// <returns>The map icon window for class result: 
    /// X - x coord of the top-left corner in normalized screen coords
    /// Y - y coord of the top-left corner in normalized screen coords
    /// Z - x coord of the bottom-right corner in normalized screen coords
    /// W - y coord of the bottom-right corner in normalized screen coords
    ///.</returns>
    /// <param name="missionClass">Mission class.</param>
    public Vector4 GetMapIconWindowForClass(string missionClass)
    {
        // A null class or one not in the dictionary gives all zeros.
        Transform selectionTransfrom = (missionClass != null && this._mapIconsDict.ContainsKey(missionClass)) ? this._mapIconsDict[missionClass].selectionTransfrom : null;
        Vector4 result = new Vector4(0.0f, 0.0f, 0.0f, 0.0f);
        if (selectionTransfrom != null)
        {
            Camera cam = Home.instance.mapView.mapCamera.camera;
            Vector3 normScreenCoords = cam.WorldToViewportPoint(selectionTransfrom.position);

            // The window is 400 by 200 pixels centred on the selection transform, in viewport
            // units. At viewport (0.5, 0.5) on 1920 by 1080: x = 0.5 - 400/3840 = 0.396, y = 0.5 -
            // 200/2160 = 0.407, z = 0.604, w = 0.593, so x and y are the lower corner in viewport
            // terms.
            result.x = normScreenCoords.x - 400f / (2.0f * UIUtil.ScreenWidth());
            result.y = normScreenCoords.y - 200f / (2.0f * UIUtil.ScreenHeight());

            result.z = result.x + 400f / UIUtil.ScreenWidth();
            result.w = result.y + 200f / UIUtil.ScreenHeight();
        }

        return result;
    }

    /// <summary>
    /// Uses Normal difficulty.
    /// </summary>
    public void SelectMission(string missionId)
    {
        SelectMission(Data.Mission(missionId), Mission.Difficulty.Normal);
    }

    /// <summary>
    /// Forces the given tier, which rebuilds icons and may queue reveals, then opens the LTM panel
    /// at once or, when reveals are pending, after they finish through walkThroughPostAction.
    /// </summary>
    public void PopulateAndSelectLTMMapIcon(int tier)
    {
        _currentTier = tier;
        this.SetTier(_currentTier, true);
        Main.Instance.PlayerInfo.missions.Refresh();

        if (_mapIconList.Count > 0)
        {
            if (this.IsWalkingThrough())
            {
                this.walkThroughPostAction = () =>
                {
                    this.SelectLTMMapIcon("LTM", true);
                };
            }
            else
            {
                this.SelectLTMMapIcon("LTM", true);
                _infoPanelNexLTMtMission = string.Empty;
            }
        }
    }

    /// <summary>
    /// Same as the overload above, but for the player's story tier through Refresh.
    /// </summary>
    public void PopulateAndSelectLTMMapIcon()
    {
        this.Refresh();

        if (_mapIconList.Count > 0)
        {
            if (this.IsWalkingThrough())
            {
                this.walkThroughPostAction = () =>
                {
                    this.SelectLTMMapIcon("LTM", true);
                };
            }
            else
            {
                    this.SelectLTMMapIcon("LTM", true);
            }
        }
    }

    /// <summary>
    /// Unlike GetRandomGrindMissionData, this picks the first uncompleted grind mission, or index 0
    /// when all are done.
    /// </summary>
    public void PopulateAndSelectGrindMapIcon()
    {
        this.Refresh();

        if (_mapIconList.Count > 0)
        {
            int currentGrindMissionNum = -1;
            for (int i = 0; i < Main.Instance.PlayerInfo.missions.GetCurrentGrindMissions(_currentTier).Count; i++)
            {
                if (!Main.Instance.PlayerInfo.missions.IsMissionCompleted(Main.Instance.PlayerInfo.missions.GetCurrentGrindMissions(_currentTier)[i].data.id))
                {
                    currentGrindMissionNum = i;
                    break;
                }
            }

            if (currentGrindMissionNum == -1)
                currentGrindMissionNum = 0;

            MissionData grindMissionData = Main.Instance.PlayerInfo.missions.GetCurrentGrindMissions(_currentTier)[currentGrindMissionNum].data;

            if (this.IsWalkingThrough())
            {
                this.walkThroughPostAction = () =>
                {
                    this.SelectMapIcon(grindMissionData.id, true);
                };
            }
            else
            {
                this.SelectMapIcon(grindMissionData.id, true);
            }
        }
    }

    /// <summary>
    /// Selects the mission. Used also when the mission is selected externally, e.g. by the home tutorial
    /// </summary>
    /// <param name="mission">Mission.</param>
    /// <param name="difficulty">Difficulty.</param>
    public void SelectMission(MissionData mission, Mission.Difficulty difficulty)
    {
        // Trials open their own panels and return before CurrentMissionData is set; other missions
        // show the info panel when the requirement is met, or the upgrade view otherwise, and
        // become the current mission.
        this._selectedMission = mission;

        if (this._selectedMission.IsWeaponTrial())
        {
            SelectWeaponTrialsMapIcon("WeaponTral", true);
            return;
        }
        if (this._selectedMission.IsArnoldTrial())
        {
            SelectArnoldTrialsMapIcon("ArnoldTrial", true);
            return;
        }
        else if (this._selectedMission.IsRequirementFullfilled())
        {
            bool isBundlePresent = true;

            this.SetMissionInfoForUI(isBundlePresent);
        }
        else
        {
            this.SetWeaponUpgradeInfoForUI();
        }

        Singleton<MissionManager>.Instance.CurrentMissionData = this._selectedMission;
    }

    /// <summary>
    /// Reloads the player's mission state before reading storyTier, so the tier reflects the latest
    /// progress, then forces a rebuild and redraws the progress bar.
    /// </summary>
    private void Refresh()
    {
        Main.Instance.PlayerInfo.missions.Refresh();
        _currentTier = Main.Instance.PlayerInfo.missions.storyTier;
        this.SetTier(_currentTier, true);

        this.CreateStoryMissionProgressIcons();
    }

    /// <summary>
    /// Does nothing during a tutorial or while icons wait to be revealed.
    /// </summary>
    public void RefreshCurrentTier()
    {
        if (!Tutorial.IsRunning() && !this.IsWalkingThrough())
            this.SetTier(_currentTier, true);
    }

    /// <summary>
    /// Re-selects the panel's mission only when it is a Grind mission, which redraws the panel for
    /// it.
    /// </summary>
    public void RefreshGrindInfo()
    {
        if (this.mMissionInfoPanelScript != null && this.mMissionInfoPanelScript.SelectedMission != null && this.mMissionInfoPanelScript.SelectedMission.GetMissionClass() == MissionData.MissionClass.Grind)
        {
            this.SelectMission(this.mMissionInfoPanelScript.SelectedMission.id);
        }
    }

    /// <summary>
    /// Shows only icons whose id matches, or every icon for a null or empty id, and hides the rest.
    /// Shown icons accept clicks only after the menu tutorial; the last match is returned.
    /// </summary>
    public MapIcon HideOtherMissionButons(string missionId)
    {
        MapIcon _thisIcon = null;
        for (int i = 0; i < this._mapIconList.Count; i++)
        {
            if (string.IsNullOrEmpty(missionId) || missionId.Equals(this._mapIconList[i].missionId))
            {
                this._mapIconList[i].gameObject.SetActive(true);
                _thisIcon = this._mapIconList[i];
                this._mapIconList[i].collider.enabled = Tutorial.IsMenuTutorialFinished();
            }
            else
            {
                this._mapIconList[i].gameObject.SetActive(false);
            }
        }

        return _thisIcon;
    }

    /// <summary>
    /// Leaves colliders unchanged during a tutorial.
    /// </summary>
    public void SetStatusOfMapIcons()
    {
        if (Tutorial.IsRunning())
        {
            return;
        }

        for (int i = 0; i < this._mapIconList.Count; i++)
        {
            this._mapIconList[i].collider.enabled = !MissionsScreen.IsDownloadingMissionData && !this.IsWalkingThrough();
        }
    }

    /// <summary>
    /// Pans so the icon lands at x -500 and y 0 in the map parent's space: the target is -500 -
    /// icon.x and -icon.y, with x clamped to the pan range; an icon at (800, 200) gives (-1300,
    /// -200). The marker tweens from its last target to the icon, and for an ArnoldTrial icon the
    /// panel opens when that tween ends.
    /// </summary>
    void TweenSelectMapIcon(MapIcon currentIcon)
    {
        float xPos = -500;
        float yPos = 0;
        float xDiff = _map.transform.localPosition.x + currentIcon.gameObject.transform.localPosition.x;
        float yDiff = _map.transform.localPosition.y + currentIcon.gameObject.transform.localPosition.y;
        float xAmount = xPos - xDiff;
        float yAmount = yPos - yDiff;
        Vector3 newPos = _map.transform.localPosition;
        newPos.x += xAmount;
        newPos.y += yAmount;

        newPos.x = Mathf.Clamp(newPos.x, _mapRestrictWidthRight, _mapRestrictWidthLeft);

        TweenObjectToPosition(_map.gameObject, 0.5f, newPos);

        if (!mSelectedMissionIcon.activeSelf)
        {
            mSelectedMissionIcon.SetActive(true);
        }
        mTweenPosition.Reset();
        // Starting from the previous target makes the marker glide from the last selected icon.
        mTweenPosition.from = mTweenPosition.to;
        mTweenPosition.to = currentIcon.gameObject.transform.localPosition;

        mTweenPosition.Play(true);

        if (currentIcon.missionClass == "ArnoldTrial")
        {
            // Added with +=; OnTweenPositionComplete and SelectArnoldTrialsMapIcon both clear
            // onFinished, so it fires once.
            mTweenPosition.onFinished += OnTweenPositionComplete;
        }

        //play sound 
        ISoundEffect missionCompleteZoomin = SoundManager.Instance.GetEffect("mission_complete_zoomin");
        if (missionCompleteZoomin != null)
        {
            missionCompleteZoomin.Play();
            missionCompleteZoomin.Dispose();
        }
    }

    /// <summary>
    /// Opens the ArnoldTrial panel as an automatic selection, then detaches every finish handler
    /// from the tween.
    /// </summary>
    private void OnTweenPositionComplete(UITweener tweener)
    {        
        SelectArnoldTrialsMapIcon("ArnoldTrial", true);
        tweener.onFinished = null;

    }

    /// <summary>
    /// Returns the button of the first icon with that id; asserts and returns null when none
    /// matches.
    /// </summary>
    public UIBaseButton GetMapButtonForTutorial(string missionId)
    {
        for (int i = 0; i < this._mapIconList.Count; i++)
        {
            if (missionId.Equals(this._mapIconList[i].missionId))
            {
                return this._mapIconList[i].GetComponent<UIBaseButton>();
            }
        }

        HdDebug.Assert(false, "not fournd");
        return null;
    }

    #region Map Icons Selectors
    public bool IsMissionInfoPanelVisible()
    {
        return mMissionInfoPanel.gameObject.activeSelf;
    }

    public bool IsLTMPanelVisible()
    {
        return mLTMInfoPanel.gameObject.activeSelf;
    }

    /// <summary>
    /// Checks each panel's active flag, not its controller state.
    /// </summary>
    public bool IsAnyPanelVisible()
    {
        return mWeaponTrialInfoPanel.gameObject.activeSelf || mLTMInfoPanel.gameObject.activeSelf || mMissionInfoPanel.gameObject.activeSelf || mArnoldTrialInfoPanel.gameObject.activeSelf;
    }

    /// <summary>
    /// For an open LTM panel the start is forwarded to it; then icon colliders are updated for the
    /// download.
    /// </summary>
    public void OnMissionDownloadStarted()
    {
        if (IsMissionInfoPanelVisible())
        {
        }
        else if (IsLTMPanelVisible())
        {
            mLTMInfoPanelScript.OnMissionDownloadStarted();
        }

        SetStatusOfMapIcons();
    }

    /// <summary>
    /// Refreshes whichever panel is open, then updates the colliders now that downloading may have
    /// ended.
    /// </summary>
    public void OnMissionDownloadFinished(bool isInterrupted)
    {
        if (IsMissionInfoPanelVisible())
        {
            SelectMission(Singleton<MissionManager>.Instance.CurrentMissionData.id);
        }
        else if (IsLTMPanelVisible())
        {
            mLTMInfoPanelScript.Init(false);
        }

        SetStatusOfMapIcons();
    }

    /// <summary>
    /// Pending ids for the deferred panel switch; empty means none. Set when a select call finds
    /// its panel open, cleared by Update once replayed, and by OnDeactivate.
    /// </summary>
    string _infoPanelNextMission = string.Empty;
    string _infoPanelNexLTMtMission = string.Empty;

    /// <summary>
    /// Ignored during reveals, on manual clicks while mission data downloads, or when the LTM panel
    /// is already active for a mission. Other panels are closed; an LTM panel still on screen is
    /// dismissed and the id stored for Update to replay. Otherwise the panel is brought in and
    /// initialised, the map panned to the "LTM" icon and the zoom brought in.
    /// </summary>
    void SelectLTMMapIcon(string missionId, bool autoSelect)
    {
        if (IsWalkingThrough() == true)
        {
            return;
        }

        if (!autoSelect && IsDownloadingMissionData)
        {
            return;
        }

        if (this.mLTMInfoPanelScript.SelectedMission != null)
        {
            if (this.mLTMInfoPanelController.State == ControlStateController.ControlState.Active)
            {
                return;
            }
        }

        this.mMissionInfoPanelController.Dismiss();
        this.mMissionInfoPanel.gameObject.SetActive(false);
        this._infoPanelNextMission = string.Empty;

        this.mMissionInfoPanel.gameObject.SetActive(false);
        this.mLTMInfoPanel.gameObject.SetActive(true);
        Main.Instance.Nui.CloseShopOverlay();

        this.mWeaponTrialPanelController.Dismiss();
        this.mWeaponTrialInfoPanel.gameObject.SetActive(false);

        this.mArnoldTrialPanelController.Dismiss();
        this.mArnoldTrialInfoPanel.gameObject.SetActive(false);

        // An active panel with a mission returned above, so this branch catches a panel still
        // bringing in, or active without a mission; it is dismissed and the id kept so Update
        // reopens it once fully closed.
        if (this.mLTMInfoPanelController.State == ControlStateController.ControlState.Active || this.mLTMInfoPanelController.State == ControlStateController.ControlState.BringIn)
        {
            this.mLTMInfoPanelController.Dismiss();
            this._infoPanelNexLTMtMission = missionId;
        }
        else
        {
            this.mLTMInfoPanelController.BringIn();

            if (this.mLTMInfoPanelScript == null)
            {
                this.mLTMInfoPanelScript = this.mLTMInfoPanel.GetComponent<LTMInfoPanel>();
            }

            this.mLTMInfoPanelScript.Reset();
            this.mLTMInfoPanelScript.Init(true);

            bool completedAllLTMMissions = true;

            for (int i = 0; i < Main.Instance.PlayerInfo.missions.GetCurrentLTMMissions(_currentTier).Count; i++)
            {
                if (!Main.Instance.PlayerInfo.missions.IsMissionCompleted(Main.Instance.PlayerInfo.missions.GetCurrentLTMMissions(_currentTier)[i].id))
                {
                    completedAllLTMMissions = false;
                    break;
                }
            }

            // All LTM missions done and the next one not yet due: the panel shows its no mission
            // view; otherwise the mission view.
            if (completedAllLTMMissions)
            {
                if (Main.Instance.PlayerInfo.missions.TimeToNextLTMMission(_currentTier).Ticks > 0)
                {
                    this.mLTMInfoPanelScript.ActivateNoMissionPanel();

                    this.mLTMInfoPanelScript.SetNoMissionAvailable();


                }
                else
                    this.mLTMInfoPanelScript.ActivateLTMMissionPanel();
            }
            else
                this.mLTMInfoPanelScript.ActivateLTMMissionPanel();

            this._tierNextButton.gameObject.SetActive(false);
            this._tierPrevButton.gameObject.SetActive(false);

            // So now perform the transformation
            for (int i = 0; i < this._mapIconList.Count; i++)
            {
                if (this._mapIconList[i].missionId == "LTM")
                {
                    this._selectedIcon = i;
                    this.selectedMapIcon = this._mapIconList[i];
                    break;
                }
            }

            float xPos = -500;
            float yPos = 0;
            // Same pan rule as TweenSelectMapIcon, without the x clamp: the icon lands at x -500
            // and y 0 in the parent's space.
            float xDiff = _map.transform.localPosition.x + this._mapIconList[this._selectedIcon].gameObject.transform.localPosition.x;
            float yDiff = _map.transform.localPosition.y + this._mapIconList[this._selectedIcon].gameObject.transform.localPosition.y;
            float xAmount = xPos - xDiff;
            float yAmount = yPos - yDiff;
            Vector3 newPos = _map.transform.localPosition;
            newPos.x += xAmount;
            newPos.y += yAmount;

            TweenObjectToPosition(_map.gameObject, 0.5f, newPos);

            if (this._mapZoomController.State == ControlStateController.ControlState.NotActive ||
                this._mapZoomController.State == ControlStateController.ControlState.Dismiss)
            {
                this._mapZoomController.BringIn();
            }

            if (!this.mSelectedMissionIcon.activeSelf)
            {
                this.mSelectedMissionIcon.SetActive(true);
            }
            this.mTweenPosition.Reset();
            this.mTweenPosition.from = this.mTweenPosition.to;
            this.mTweenPosition.to = this._mapIconList[this._selectedIcon].gameObject.transform.localPosition;

            this.mTweenPosition.Play(true);
        }
    }

    /// <summary>
    /// Like SelectLTMMapIcon, for story, grind and other missions: ignored during reveals, on
    /// manual clicks while downloading, or when the same mission's panel is already active. If the
    /// id matches no icon but the mission is Grind, the Grind icon is retagged with this id, so
    /// every grind mission shares that icon.
    /// </summary>
    void SelectMapIcon(string missionId, bool autoSelect)
    {
        if (IsWalkingThrough() == true)
        {
            return;
        }

        if (!autoSelect && IsDownloadingMissionData)
        {
            return;
        }

        if (this.mMissionInfoPanelScript.SelectedMission != null)
        {
            if (!string.IsNullOrEmpty(missionId) && this.mMissionInfoPanelScript.SelectedMission.id == missionId && this.mMissionInfoPanelController.State == ControlStateController.ControlState.Active)
            {
                return;
            }
        }


        this.mLTMInfoPanel.gameObject.SetActive(false);
        this.mLTMInfoPanelController.Dismiss();
        this._infoPanelNexLTMtMission = string.Empty;

        this.mMissionInfoPanel.gameObject.SetActive(true);
        this.mLTMInfoPanel.gameObject.SetActive(false);
        Main.Instance.Nui.CloseShopOverlay();

        this.mWeaponTrialPanelController.Dismiss();
        this.mWeaponTrialInfoPanel.gameObject.SetActive(false);

        this.mArnoldTrialPanelController.Dismiss();
        this.mArnoldTrialInfoPanel.gameObject.SetActive(false);

        // An active or arriving panel is dismissed and the id kept; Update selects it again once
        // the panel is NotActive, which gives the close then open switch between missions.
        if (this.mMissionInfoPanelController.State == ControlStateController.ControlState.Active || this.mMissionInfoPanelController.State == ControlStateController.ControlState.BringIn)
        {
            this.mMissionInfoPanelController.Dismiss();
            this._infoPanelNextMission = missionId;
        }
        else
        {
            this.mMissionInfoPanelController.BringIn();

            if (this.mMissionInfoPanelScript == null)
            {
                this.mMissionInfoPanelScript = this.mMissionInfoPanel.GetComponent<MissionInfoPanel>();
            }

            this.mMissionInfoPanelScript.Reset();

            bool completedAllLTMMissions = true;

            for (int i = 0; i < Main.Instance.PlayerInfo.missions.GetCurrentLTMMissions(_currentTier).Count; i++)
            {
                if (!Main.Instance.PlayerInfo.missions.IsMissionCompleted(Main.Instance.PlayerInfo.missions.GetCurrentLTMMissions(_currentTier)[i].id))
                {
                    completedAllLTMMissions = false;
                    break;
                }
            }

            if (completedAllLTMMissions)
            {
                if (Main.Instance.PlayerInfo.missions.TimeToNextLTMMission(_currentTier).Ticks > 0)
                {
                    this.mLTMInfoPanelScript.ActivateNoMissionPanel();

                    this.mLTMInfoPanelScript.SetNoMissionAvailable();


                }
                else
                    this.mLTMInfoPanelScript.ActivateLTMMissionPanel();
            }
            else
                this.mLTMInfoPanelScript.ActivateLTMMissionPanel();

            this._tierNextButton.gameObject.SetActive(false);
            this._tierPrevButton.gameObject.SetActive(false);

            bool hasMapIconFound = false;
            for (int i = 0; i < this._mapIconList.Count; i++)
            {
                if (missionId.Equals(this._mapIconList[i].missionId))
                {
                    hasMapIconFound = true;
                    this._selectedIcon = i;
                    this.selectedMapIcon = this._mapIconList[i];
                    break;
                }
            }

            if (hasMapIconFound != true)
            {
                MissionData data = Data.Mission(missionId);

                if (data != null && data.missionClass == "Grind")
                {
                    for (int i = 0; i < this._mapIconList.Count; i++)
                    {
                        if (this._mapIconList[i].missionClass == "Grind")
                        {
                            hasMapIconFound = true;
                            this._selectedIcon = i;
                            this.selectedMapIcon = this._mapIconList[i];
                            this._mapIconList[i].missionId = missionId;
                            break;
                        }
                    }
                }
            }

            // So now perform the transformation
            float xPos = -500;
            float yPos = 0;
            float xDiff = _map.transform.localPosition.x + this._mapIconList[this._selectedIcon].gameObject.transform.localPosition.x;
            float yDiff = _map.transform.localPosition.y + this._mapIconList[this._selectedIcon].gameObject.transform.localPosition.y;
            float xAmount = xPos - xDiff;
            float yAmount = yPos - yDiff;
            Vector3 newPos = _map.transform.localPosition;
            newPos.x += xAmount;
            newPos.y += yAmount;

         
            TweenObjectToPosition(_map.gameObject, 0.5f, newPos);

            if (this._mapZoomController.State == ControlStateController.ControlState.NotActive ||
                this._mapZoomController.State == ControlStateController.ControlState.Dismiss)
            {
                this._mapZoomController.BringIn();
            }

            if (!this.mSelectedMissionIcon.activeSelf)
            {
                this.mSelectedMissionIcon.SetActive(true);
            }
            this.mTweenPosition.Reset();
            this.mTweenPosition.from = this.mTweenPosition.to;
            this.mTweenPosition.to = this._mapIconList[this._selectedIcon].gameObject.transform.localPosition;

            this.mTweenPosition.Play(true);

            // Runs after the pan so the panel content matches the mission now in focus.
            this.SelectMission(missionId);

            // For Grind, when all of the tier's grind missions are done and the next is still
            // pending, the mission panel switches to its no mission view.
            if (_selectedMission.GetMissionClass() == MissionData.MissionClass.Grind)
            {
                bool completedAllGrindMissions = true;
                for (int i = 0; i < Main.Instance.PlayerInfo.missions.GetCurrentGrindMissions(_currentTier).Count; i++)
                {
                    if (!Main.Instance.PlayerInfo.missions.IsMissionCompleted(Main.Instance.PlayerInfo.missions.GetCurrentGrindMissions(_currentTier)[i].id))
                    {
                        completedAllGrindMissions = false;
                        break;
                    }
                }

                if (completedAllGrindMissions)
                {
                    if (Main.Instance.PlayerInfo.missions.TimeToNextGrindMission(_currentTier).Ticks > 0)
                    {
                        this.mMissionInfoPanelScript.ActivateNoMissionPanel();

                        this.mMissionInfoPanelScript.SetNoMissionAvailable();
                    }
                }
            }
        }
    }

    /// <summary>
    /// Receives the OnClick message for this object. It clears the current mission and, for each
    /// panel that is active while the zoom is active, closes both, pulls the map x back into the
    /// pan range, restores the tier buttons and reopens the shop overlay outside tutorials. A panel
    /// with a pending replay id is left open.
    /// </summary>
    void OnClick()
    {
        if (IsDownloadingMissionData)
            return;

        Singleton<MissionManager>.Instance.CurrentMissionData = null;

        if (this._infoPanelNextMission == string.Empty && this.mMissionInfoPanelController.State == ControlStateController.ControlState.Active && this._mapZoomController.State == ControlStateController.ControlState.Active)
        {
            this.mMissionInfoPanelController.Dismiss();
            this._mapZoomController.Dismiss();

            Vector3 newPos = _map.transform.localPosition;
            newPos.x = Mathf.Clamp(newPos.x, _mapRestrictWidthRight, _mapRestrictWidthLeft);
            TweenObjectToPosition(_map.gameObject, 0.5f, newPos);

            this.SetTierButtons();

            if (!Tutorial.IsRunning())
            {
                Main.Instance.Nui.OpenShopOverlay();

                //Hide mission button
                Main.Instance.Nui.ShopOverlayScreen.SetMissionButtonVisibleStatus(false);
            }
        }

        if (this._infoPanelNexLTMtMission == string.Empty && this.mLTMInfoPanelController.State == ControlStateController.ControlState.Active && this._mapZoomController.State == ControlStateController.ControlState.Active)
        {
            this.mLTMInfoPanelController.Dismiss();
            this._mapZoomController.Dismiss();

            Vector3 newPos = _map.transform.localPosition;
            newPos.x = Mathf.Clamp(newPos.x, _mapRestrictWidthRight, _mapRestrictWidthLeft);
            TweenObjectToPosition(_map.gameObject, 0.5f, newPos);

            this.SetTierButtons();

            if (!Tutorial.IsRunning())
            {
                Main.Instance.Nui.OpenShopOverlay();

                //Hide mission button
                Main.Instance.Nui.ShopOverlayScreen.SetMissionButtonVisibleStatus(false);
            }
        }

		if( mWeaponTrialPanelController.State == ControlStateController.ControlState.Active && this._mapZoomController.State == ControlStateController.ControlState.Active )
		{
			mWeaponTrialPanelController.Dismiss();
			this._mapZoomController.Dismiss();
			
			Vector3 newPos = _map.transform.localPosition;
			newPos.x = Mathf.Clamp(newPos.x, _mapRestrictWidthRight, _mapRestrictWidthLeft);
			TweenObjectToPosition(_map.gameObject, 0.5f, newPos);
			
			this.SetTierButtons();
			
            if (!Tutorial.IsRunning())
			{
				Main.Instance.Nui.OpenShopOverlay();
				
				//Hide mission button
				Main.Instance.Nui.ShopOverlayScreen.SetMissionButtonVisibleStatus(false);
			}
		}
        
        if( mArnoldTrialPanelController.State == ControlStateController.ControlState.Active && this._mapZoomController.State == ControlStateController.ControlState.Active )
        {
            mArnoldTrialPanelController.Dismiss();
            this._mapZoomController.Dismiss();
            
            Vector3 newPos = _map.transform.localPosition;
            newPos.x = Mathf.Clamp(newPos.x, _mapRestrictWidthRight, _mapRestrictWidthLeft);
            TweenObjectToPosition(_map.gameObject, 0.5f, newPos);
            
            this.SetTierButtons();
            
            if (!Tutorial.IsRunning())
            {
                Main.Instance.Nui.OpenShopOverlay();
                
                //Hide mission button
                Main.Instance.Nui.ShopOverlayScreen.SetMissionButtonVisibleStatus(false);
            }
        }        
    }

    /// <summary>
    /// Begins a position tween, then sets its start to the current position with ease-out;
    /// ignoreTimeScale keeps it running when the time scale is 0.
    /// </summary>
    void TweenObjectToPosition(GameObject obj, float duration, Vector3 toPos)
    {
        TweenPosition tp = TweenPosition.Begin(obj.gameObject, duration, toPos);
        tp.to = toPos;
        tp.from = obj.transform.localPosition;
        tp.method = UITweener.Method.EaseOut;
        tp.ignoreTimeScale = true;

    }
    #endregion
    
    /// <summary>
    /// Appends one arrow, hidden until UpdateDirectionIconForMapIcons shows it, and one map icon to
    /// the parallel lists. Prefabs are loaded from Resources by name; a boss type or flag wins over
    /// the class, and unlisted classes use the plain MapIcon prefab.
    /// </summary>
    void AddMapAndArrowIcon(string missionClass, string missionType, bool isBoss = false)
    {
        UnityEngine.Object mapIconPrefabObj = null;

        UnityEngine.Object arrowIconPrefabObj = Resources.Load("MissionArrow");

        if (missionClass == "LTM")
        {
            mapIconPrefabObj = Resources.Load("MapIcon_LTM");

        }

        if ((missionType == "Boss") || isBoss)
        {
            mapIconPrefabObj = Resources.Load("MapIcon_Boss");
        }
        else if (missionClass == "LTM")
        {
            mapIconPrefabObj = Resources.Load("MapIcon_LTM");

        }
        else
            if (missionClass == "Grind")
            {
                mapIconPrefabObj = Resources.Load("MapIcon_Grind");

            }
            else if (missionClass == "Story")
            {
                mapIconPrefabObj = Resources.Load("MapIcon_Story");
            }
            else if (missionClass == "VIP")
            {
                mapIconPrefabObj = Resources.Load("MapIcon_VIP");
            }
            else if (missionClass == "PvE")
            {
                mapIconPrefabObj = Resources.Load("MapIcon_PvE");
            }
            else if (missionClass == "WeaponTrial")
            {
                mapIconPrefabObj = Resources.Load("MapIcon_WT");
            }
            else if (missionClass == "ArnoldTrial")
            {
                mapIconPrefabObj = Resources.Load("MapIcon_ArnoldTrial");
            }
            else
            {
                mapIconPrefabObj = Resources.Load("MapIcon");
            }

        GameObject arrowIconObject = (Instantiate(arrowIconPrefabObj) as GameObject);
        // Arrows go under ArrowMarks and icons under Center/Map, so icons move and scale with the
        // map while arrows stay in screen space.
        Util.SetParent(arrowIconObject.gameObject, Util.FindChildInHierarchy(this, "ArrowMarks"));

        arrowIconObject.transform.localPosition = new Vector3 (0,0,-10);
        arrowIconObject.transform.localScale = Vector3.one;

        UISprite arrow = arrowIconObject.GetComponentInChildren<UISprite>();
        this._arrowIconList.Add(arrow);

        arrow.gameObject.SetActive(false);

        GameObject mapIconObject = (Instantiate(mapIconPrefabObj) as GameObject);
        Util.SetParent(mapIconObject.gameObject, Util.FindChildInHierarchy(this, "Center/Map"));

        this._mapIconList.Add(mapIconObject.GetComponent<MapIcon>());

        mapIconObject.transform.localScale = Vector3.one;
    }

    /// <summary>
    /// Groups the tier's missions by group and keeps those not completed whose listed parents,
    /// comma separated with empty entries ignored, are all completed. The search returns at the
    /// first Story mission added, so at most one Story mission is offered and nothing after it is
    /// searched.
    /// </summary>
    List<MissionData> GetAvailableMissions(int tier)
	{
        List<MissionData> availableMissions = new List<MissionData>();

        List<MissionData> missionList = Main.Instance.Data.MissionsOfTier(tier).ToList();

        var groups = missionList.GroupBy((m) => { return m.group; }).ToDictionary((g) => { return g.Key; }, (g) => { return g.ToList(); });

        foreach (KeyValuePair<string, List<MissionData>> group in groups)
        {
            //Find unlocked missions
            foreach (MissionData m in group.Value)
            {
                if (!Main.Instance.PlayerInfo.missions.IsMissionCompleted(m.id))
                {
                    //Search for non-completed parent mission
                    if (m.parentMissionUI != string.Empty)
                    {
                        String[] parentMissions = Util.Split(m.parentMissionUI, new string[] { "," });
                        // Counts unfinished parents; a mission listing "A,B" where B is unfinished
                        // is skipped.
                        if (parentMissions.Count((pm) => pm != string.Empty && !Main.Instance.PlayerInfo.missions.IsMissionCompleted(pm)) != 0)
                        {
                            continue;
                        }
                    }
                    availableMissions.Add(m);

                    if (m.IsStory())
                    {
                        return availableMissions;
                    }
                }
            }
        }

		return availableMissions;
	}

    /// <summary>
    /// Same guards, pan and zoom as the other select methods; the search always looks for the icon
    /// whose id is "WeaponTrial".
    /// </summary>
    public void SelectWeaponTrialsMapIcon(string missionId, bool autoSelect)
    {
        if (IsWalkingThrough() == true)
        {
            return;
        }

        if (!autoSelect && IsDownloadingMissionData)
        {
            return;
        }

        if (this.mWeaponTrialPanelController.State == ControlStateController.ControlState.Active)
        {
            return;
        }

        this.mWeaponTrialPanelController.Dismiss();
        this.mWeaponTrialInfoPanel.gameObject.SetActive(true);

        this.mLTMInfoPanelController.Dismiss();
        this.mLTMInfoPanel.gameObject.SetActive(false);

        this.mMissionInfoPanelController.Dismiss();
        this.mMissionInfoPanel.gameObject.SetActive(false);
        Main.Instance.Nui.CloseShopOverlay();

        if (this.mWeaponTrialPanelController.State == ControlStateController.ControlState.Active || this.mWeaponTrialPanelController.State == ControlStateController.ControlState.BringIn)
        {
            this.mWeaponTrialPanelController.Dismiss();
        }
        else
        {
            this.mWeaponTrialPanelController.BringIn();

            if (this.mWeaponTrialInfoPanelScript == null)
            {
                this.mWeaponTrialInfoPanelScript = this.mWeaponTrialInfoPanel.GetComponent<WeaponTrialInfoPanel>();
            }

            this._tierNextButton.gameObject.SetActive(false);
            this._tierPrevButton.gameObject.SetActive(false);

            for (int i = 0; i < this._mapIconList.Count; i++)
            {
                if (this._mapIconList[i].missionId == "WeaponTrial")
                {
                    this._selectedIcon = i;
                    this.selectedMapIcon = this._mapIconList[i];
                    break;
                }
            }

            // So now perform the transformation
            float xPos = -500;
            float yPos = 0;
            float xDiff = _map.transform.localPosition.x + this._mapIconList[this._selectedIcon].gameObject.transform.localPosition.x;
            float yDiff = _map.transform.localPosition.y + this._mapIconList[this._selectedIcon].gameObject.transform.localPosition.y;
            float xAmount = xPos - xDiff;
            float yAmount = yPos - yDiff;
            Vector3 newPos = _map.transform.localPosition;
            newPos.x += xAmount;
            newPos.y += yAmount;
            TweenObjectToPosition(_map.gameObject, 0.5f, newPos);

            if (this._mapZoomController.State == ControlStateController.ControlState.NotActive ||
                this._mapZoomController.State == ControlStateController.ControlState.Dismiss)
            {
                this._mapZoomController.BringIn();
            }

            if (!this.mSelectedMissionIcon.activeSelf)
            {
                this.mSelectedMissionIcon.SetActive(true);
            }
            this.mTweenPosition.Reset();
            this.mTweenPosition.from = this.mTweenPosition.to;
            this.mTweenPosition.to = this._mapIconList[this._selectedIcon].gameObject.transform.localPosition;

            this.mTweenPosition.Play(true);
        }
    }
    
    /// <summary>
    /// Same guards, pan and zoom as the other select methods, for the icon whose id is
    /// "ArnoldTrial".
    /// </summary>
    private void SelectArnoldTrialsMapIcon(string missionId, bool autoSelect)
    {
        if (IsWalkingThrough() == true)
        {
            return;
        }
        
        if (!autoSelect && IsDownloadingMissionData)
        {
            return;
        }
        
        if (this.mArnoldTrialPanelController.State == ControlStateController.ControlState.Active)
        {
            return;
        }
        
        this.mArnoldTrialPanelController.Dismiss();
        this.mArnoldTrialInfoPanel.gameObject.SetActive(true);
        
        this.mLTMInfoPanelController.Dismiss();
        this.mLTMInfoPanel.gameObject.SetActive(false);
        
        this.mMissionInfoPanelController.Dismiss();
        this.mMissionInfoPanel.gameObject.SetActive(false);
        Main.Instance.Nui.CloseShopOverlay();
        
        if (this.mArnoldTrialPanelController.State == ControlStateController.ControlState.Active || this.mArnoldTrialPanelController.State == ControlStateController.ControlState.BringIn)
        {
            this.mArnoldTrialPanelController.Dismiss();
        }
        else
        {
            this.mArnoldTrialPanelController.BringIn();

            if (this.mArnoldTrialInfoPanelScript == null)
            {
                this.mArnoldTrialInfoPanelScript = this.mArnoldTrialInfoPanel.GetComponent<ArnoldTrialInfoPanel>();
            }
            
            this._tierNextButton.gameObject.SetActive(false);
            this._tierPrevButton.gameObject.SetActive(false);
            
            for (int i = 0; i < this._mapIconList.Count; i++)
            {
                if (this._mapIconList[i].missionId == "ArnoldTrial")
                {
                    this._selectedIcon = i;
                    this.selectedMapIcon = this._mapIconList[i];
                    break;
                }
            }
            
            // So now perform the transformation
            float xPos = -500;
            float yPos = 0;
            float xDiff = _map.transform.localPosition.x + this._mapIconList[this._selectedIcon].gameObject.transform.localPosition.x;
            float yDiff = _map.transform.localPosition.y + this._mapIconList[this._selectedIcon].gameObject.transform.localPosition.y;
            float xAmount = xPos - xDiff;
            float yAmount = yPos - yDiff;
            Vector3 newPos = _map.transform.localPosition;
            newPos.x += xAmount;
            newPos.y += yAmount;

            TweenObjectToPosition(_map.gameObject, 0.5f, newPos);
            
            if (this._mapZoomController.State == ControlStateController.ControlState.NotActive ||
                this._mapZoomController.State == ControlStateController.ControlState.Dismiss)
            {
                this._mapZoomController.BringIn();
            }
            
            if (!this.mSelectedMissionIcon.activeSelf)
            {
                this.mSelectedMissionIcon.SetActive(true);
            }
            this.mTweenPosition.Reset();
            this.mTweenPosition.from = this.mTweenPosition.to;
            this.mTweenPosition.to = this._mapIconList[this._selectedIcon].gameObject.transform.localPosition;
            // Clearing onFinished before playing stops the handler added by TweenSelectMapIcon
            // from reopening this panel when the marker arrives.
            this.mTweenPosition.onFinished = null;
            this.mTweenPosition.Play(true);
        }
    }
}
