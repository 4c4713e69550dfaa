/*
 * Shows a details popup for either the VIP event or the PVE event. Open sets a static flag and
 * opens the "PVEHowtoPlay" variant for PVE. OnActivate plays a sound and, for PVE, stops there.
 * Otherwise it sets both titles and shows a weapon texture, falling back to the configured default
 * VIP weapon.
 */
using System;

public class VIPEventDetailPopUp : NUIPopup
{
    /// <summary>
    /// The flag is set by Open and read in OnActivate, so it must be set before activation.
    /// </summary>
    public static bool _isPVEDetailsPopup = false;
    public UILabel mTitle1;
    public UILabel mTitle5;
    public UITexture weaponTexture;
    public UIMainButton mButton;
    [UnityEngine.SerializeField]
    private UnityEngine.Transform weaponTextureTransform;
  
    public static VIPEventDetailPopUp Open(bool isPVEDetailsPopup = false)
    {
        _isPVEDetailsPopup = isPVEDetailsPopup;
        if (_isPVEDetailsPopup)
        {
            return NUIWindow.Open<VIPEventDetailPopUp>("PVEHowtoPlay");
        }

        return NUIWindow.Open<VIPEventDetailPopUp>();
    }

    void Awake()
    {
        
    }

    /// <summary>
    /// With no caching, each Open sets up a fresh popup.
    /// </summary>
    public override bool IsCached()
    {
        return false;
    }
    
    public bool UseAnimation
    {
        get;
        set;
    }

    void Start()
    {
        mButton.onClick = OnOkButtonPressed;
    }

    protected override void OnActivate()
    {
        base.OnActivate();

		if (Zenmetor.SoundManager.SoundManager.Instance != null)
		{
			Zenmetor.SoundManager.ISoundEffect notification = Zenmetor.SoundManager.SoundManager.Instance.GetEffect("notification");
			if (notification != null){
				notification.Play();
				notification.Dispose();
			}
		}

        if (_isPVEDetailsPopup)
        {
            // The PVE variant keeps the content it was opened with and skips the VIP titles and
            // weapon image.
            return;
        }

        mTitle1.text = HdLocalizationManager.Instance.Localize("loc_vip_event_details");

        mTitle5.text = HdLocalizationManager.Instance.LocalizeFormat("loc_earn_exclusive_prizes",
                    UIUtil.FormatCurrencyIconFromFont("hard"));

        Init(String.Empty);
    }

    public void Init(string weaponModelId = "")
    {
        if (string.IsNullOrEmpty(weaponModelId))
        {
            // An empty id falls back to the common default VIP weapon.
            weaponModelId = Main.Instance.Data.common.defaultVipWeapon;
        }
        WeaponShopItem item = GetDummyWeaponShopItem(weaponModelId);
        // An id not found in the store config, or one that is not a weapon, leaves the texture
        // unchanged.
        if (item != null)
        {
            ItemTextureDownload itemTexture = ItemTextureDownload.SetTexture(item, weaponTexture, Util.GetParent(weaponTexture.gameObject), true, string.Empty);
        }
    }

    public WeaponShopItem GetDummyWeaponShopItem(string modelId)
    {
        WeaponShopItem item = Main.Instance.ShopData.storeConfig.FindItemById(modelId) as WeaponShopItem;
        return item;
    }

    protected void OnOkButtonPressed()
    {
        Close ();
    }
}
