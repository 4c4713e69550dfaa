/*
 * Warns before a mission starts and points the player at one recommended loadout change. Init
 * chooses the weapon recommendation when it is restricted; otherwise the suit when it is
 * restricted or not below power difficulty; otherwise power. It copies that recommendation's icon
 * and tip, runs its button and lets it configure the store button, which also closes the popup.
 * Play starts the level once, then closes the popup after the home overlay's energy animation
 * stops.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;

public class MissionRestrictionPopup : NUIPopup {
    #region Inspector

    public System.Action onClose;
    
    private UILabel _recommendedLabel;
    private Transform _powerButton;
    private Transform _suitButton;
    private UISprite _powerIcon;
    private UITexture _suitIcon;
    private UIMainButton _cancelButton;
    private UISimpleButton _closeButton;
    private UIMainButton _storeButton;
    private UIMainButton _playButton;
    private UILabel _titleLabel;
    private UILabel _textLabel;
    private HomeOverlay _homeOverlay;
    #endregion

    #region Logic

    /// <summary>
    /// Set when Play starts the level. It makes Play run once and turns cancel and close into
    /// no-ops.
    /// </summary>
    private bool _isStartedMission;

    public static MissionRestrictionPopup Open()
    {
        return NUIWindow.Open<MissionRestrictionPopup>();
    }

    #endregion

    #region Unity

    void Awake()
    {
        // Cached because WaitAndClose polls this overlay's energy animation after Play is pressed.
        _homeOverlay = Main.Instance.Nui.windowManager.FindActiveWindowOfType<HomeOverlay>();

        GetComponent(out _titleLabel, "Title/Label");
        GetComponent(out _textLabel, "TextLabel");
        GetComponent(out _recommendedLabel, "Recommendations/Label");
        GetComponent(out _powerButton, "Recommendations/Power");
        GetComponent(out _suitButton, "Recommendations/Suit");
        GetComponent(out _powerIcon, "Recommendations/Power/PowerIcon");
        GetComponent(out _suitIcon, "Recommendations/Suit/SuitIcon");
        GetComponent(out _closeButton, "CloseButton");
        GetComponent(out _cancelButton, "Buttons/CancelButton");
        GetComponent(out _storeButton, "Buttons/StoreButton");
        GetComponent(out _playButton, "Buttons/PlayButton");

        _cancelButton.onClick = () =>
        {
            if (!_isStartedMission)
                Close();
        };

        _closeButton.onClick = () =>
        {
            if (!_isStartedMission)
                Close();
        };
    }

    void Start()
    {
        _cancelButton.SetStyle(UIMainButton.Style.Normal);
        _storeButton.SetStyle(UIMainButton.Style.Positive);

        _cancelButton.PlayAppearAnimation(0.0f);
        _storeButton.PlayAppearAnimation(0.0f);
        _playButton.PlayAppearAnimation(0.0f);
    }

    #endregion

    #region Restriction

    public void Init(MissionData mission, Mission.Difficulty difficulty, MissionRecommendations recommendations)
    {
        // With any weapon or suit recommendation, the title reads ITEM RECOMMENDED, the body text
        // is hidden and Play is styled positive. Otherwise the popup uses the challenge wording
        // and a negative Play style.
        bool showAward = recommendations.isWeaponRecommended || recommendations.isSuitRecommended;

        _titleLabel.text = showAward == false ? HdLocalizationManager.Instance.Localize("THIS MISSION WILL BE CHALLENGING!") : HdLocalizationManager.Instance.Localize("ITEM RECOMMENDED");
        _textLabel.gameObject.SetActive(!showAward);

        _cancelButton.SetText(HdLocalizationManager.Instance.Localize("CANCEL"));
        _storeButton.SetText(HdLocalizationManager.Instance.Localize("EDIT LOADOUT"));
        _playButton.SetText(showAward == false ? HdLocalizationManager.Instance.Localize("ACCEPT THE CHALLENGE") : HdLocalizationManager.Instance.Localize("PROCEED"));
        _playButton.SetStyle(showAward == false ? UIMainButton.Style.Negative : UIMainButton.Style.Positive);

        _isStartedMission = false;

        _playButton.onClick = () =>
        {
            // A mission with an empty scene_name is ignored. The store handler is cleared so edit
            // loadout cannot run while the level starts.
            if (!_isStartedMission && mission.scene_name != string.Empty)
            {
                _isStartedMission = true;
                Main.Instance.AppGame.TryGoToGameLevel(mission, difficulty);
                StartCoroutine(WaitAndClose());
                _storeButton.onClick = null;
            }
        };

        // A weapon restriction wins over any suit or power setting. The next branch also picks the
        // suit when its difficulty value is at least the power difficulty.
        if (recommendations.difficultyWeapon == MissionRecommendations.Difficulty.Restricted)
        {
            _powerButton.gameObject.SetActive(true);
            _suitButton.gameObject.SetActive(false);

            _powerIcon.color = recommendations.weaponIcon.color;
            _powerIcon.spriteName = recommendations.weaponIcon.spriteName;
            _powerIcon.cachedTransform.localScale = recommendations.weaponIcon.cachedTransform.localScale;

            // Runs the chosen recommendation button's click handler before its resolver is
            // attached to the store button.
            recommendations.weaponButton.onClick();

            recommendations.SetupWeaponRecommendationResolver(_storeButton);

        }
        else if (recommendations.difficultySuit == MissionRecommendations.Difficulty.Restricted || recommendations.difficultySuit >= recommendations.difficultyPower)
        {
            _powerButton.gameObject.SetActive(false);
            _suitButton.gameObject.SetActive(true);

            _suitIcon.color = recommendations.suitIcon.color;
            _suitIcon.mainTexture = recommendations.suitIcon.mainTexture;
            _suitIcon.cachedTransform.localScale = recommendations.suitIcon.cachedTransform.localScale;

            recommendations.suitButton.onClick();

            recommendations.SetupSuitRecommendationResolver(_storeButton);
        }
        else
        {
            _powerButton.gameObject.SetActive(true);
            _suitButton.gameObject.SetActive(false);

            _powerIcon.color = recommendations.powerIcon.color;
            _powerIcon.spriteName = recommendations.powerIcon.spriteName;
            _powerIcon.cachedTransform.localScale = recommendations.powerIcon.cachedTransform.localScale;

            recommendations.powerButton.onClick();

            recommendations.SetupPowerRecommendationResolver(_storeButton);
        }
        

        // Stops animations on the source tip label before its color and text are copied, so the
        // copy takes its current values.
        UIAnimationUtil.StopAllUIAnimations(recommendations.tipLabel);
        _recommendedLabel.color = recommendations.tipLabel.color;
        _recommendedLabel.text = recommendations.tipLabel.text;

        // Appended after the resolver setup, so a plain assignment to onClick inside that setup
        // cannot drop the close.
        _storeButton.onClick += Close;
        _storeButton.SetStyle(UIMainButton.Style.Positive);
        

        _cancelButton.PlayAppearAnimation(0.0f);
        _storeButton.PlayAppearAnimation(0.0f);
        _playButton.PlayAppearAnimation(0.0f);
    }

    /// <summary>
    /// Polls once per frame until the home overlay's energy spend animation stops, then closes.
    /// </summary>
    private IEnumerator WaitAndClose()
    {
        while (_homeOverlay.energySpendAnim.isPlaying)
        {
            yield return null;
        }
        
        
        Close();
    }
    
    #endregion
}
