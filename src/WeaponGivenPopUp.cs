/*
 * Popup announcing that the player earned a weapon. Each activation resets the title and body text
 * and plays a notification sound, SetTexture loads the weapon's image into the texture widget, and
 * the single button closes the popup.
 */
using Zenmetor.SoundManager;
using UnityEngine;

public class WeaponGivenPopUp : NUIPopup
{
    #region Data Fields

    public UILabel mTitle;
    public UILabel mTextLabel;
    public UIMainButton mButton;
    public UITexture  mWeaponImage;

    private BundleHandle mBundleHandle;

	#endregion

    //=========================================================================================================

	#region Initialization
	
	public static WeaponGivenPopUp Open()
	{
		WeaponGivenPopUp item = NUIWindow.Open<WeaponGivenPopUp>();

		return item;
	}

    public override bool IsCached()
    {
        return false;
    }

    public bool UseAnimation { get; set; }

	void Awake()
	{
	}

	void Start()
	{
        // The OK handler is attached in Start rather than Awake, so it is in place before the
        // popup's first frame runs.
        mButton.onClick = OnOkButtonPressed;
    }

    protected override void OnActivate()
    {
        base.OnActivate();
        mTitle.text = Singleton<HdLocalizationManager>.Instance.Localize("loc_weapon_earned");
        mTextLabel.text = string.Empty;

        // The sound is optional: if the sound manager or the effect is missing, playback is simply
        // skipped. The effect is disposed right after Play is called.
        if (SoundManager.Instance != null)
        {
            ISoundEffect sfx = SoundManager.Instance.GetEffect("notification");
            if (sfx != null)
            {
                sfx.Play();
                sfx.Dispose();
            }
        }
    }

    public void SetTexture(BaseShopItem item)
    {
        ItemTextureDownload.SetTexture(item, mWeaponImage, Util.GetParent(mWeaponImage.gameObject), true, string.Empty);
    }
    
    #endregion

    //=========================================================================================================
    
    #region Buttons event
    
    protected void OnOkButtonPressed()
    {
        Close();
    }
    
	#endregion

    //=========================================================================================================

    #region Public Interface
    #endregion
}
