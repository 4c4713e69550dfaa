/*
 * Shows a yes/no confirmation dialog built from an attached "PurchasePopup" prefab in place of the
 * base popup's own background. OnActivate attaches and centers the prefab and plays a sound. Init
 * depends on OnActivate having run first, because it looks up the buttons, labels and icon inside
 * that prefab. Both buttons close the popup and then run OnDeactivate, which restores the
 * background and fill that OnActivate hid.
 */
using UnityEngine;

public class ConfirmationPopup : BasePopup
{
    private UIPanel mPurchasePopup = null;

    private UILabel mTitle;
    private UILabel mPrice;
    private UISprite mCurrencyIcon;
    private UIMainButton mConfirmButton = null;
    private UIMainButton mCancelButton = null;

    public static ConfirmationPopup Open()
    {
        return NUIWindow.Open<ConfirmationPopup> (null);
    }

    protected override void OnActivate()
    {
        base.OnActivate ();
        closeButtonEnabled = false;
        // The base background and inner fill are hidden so only the prefab's panel shows;
        // OnDeactivate turns them back on.
        UIUtil.SetActive (_background, false);
        UIUtil.SetActive (mInnerFill, false);

        mPurchasePopup = AttachPrefab<UIPanel> ("PurchasePopup", transform);
        SetZOrder (mPurchasePopup, -1);
        LayoutAbsolute (mPurchasePopup, UIAnchorCustom.Side.Center, 0f, 0f, _background);

        Zenmetor.SoundManager.ISoundEffect popupSound = Zenmetor.SoundManager.SoundManager.Instance.GetEffect ("notification");
        if (popupSound != null) {
            popupSound.Play ();
            (popupSound as System.IDisposable).Dispose ();
        }
    }

    protected override void OnDeactivate()
    {
        UIUtil.SetActive (mCurrencyIcon, false);
        UIUtil.SetActive (_background, true);
        UIUtil.SetActive (mInnerFill, true);
    }

    public virtual void Init(string currency, int price, System.Action confirmAction, System.Action cancelAction, string msgBody)
    {
        // These lookups search inside mPurchasePopup, which is set only in OnActivate.
        Util.GetComponent<UIMainButton> (mPurchasePopup, ref mCancelButton, "CancelButton");
        Util.GetComponent<UIMainButton> (mPurchasePopup, ref mConfirmButton, "ConfirmButton");
        Util.GetComponent<UILabel> (mPurchasePopup, ref mTitle, "ConfirmMsg");
        Util.GetComponent<UILabel> (mPurchasePopup, ref mPrice, "PriceBlock/Price");
        Util.GetComponent<UISprite> (mPurchasePopup, ref mCurrencyIcon, "PriceBlock/CurrencyIcon");

        UIUtil.SetActive (mCurrencyIcon, false);

        // AddButton replaces each button's handlers, so the caller's actions below are appended
        // afterwards and run after Close and OnDeactivate.
        AddButton (mConfirmButton, Singleton<HdLocalizationManager>.Instance.Localize ("loc_yes"), UIMainButton.Style.Positive, () => Close());
        AddButton (mCancelButton, Singleton<HdLocalizationManager>.Instance.Localize ("loc_no"), UIMainButton.Style.Negative, () => Close());

        if(confirmAction != null)
        {
            mConfirmButton.onClick += confirmAction;
        }

        if(cancelAction != null)
        {
            mCancelButton.onClick += cancelAction;
        }

        // The literal "none" marks a confirmation with no cost, so the price label is blanked
        // instead of formatted.
        if(currency != "none")
            mPrice.text = UIUtil.FormatCurrencyString(price, currency, true);
        else
            mPrice.text = string.Empty;

        mTitle.text = Singleton<HdLocalizationManager>.Instance.Localize (msgBody);
    }

    private void AddButton(UIMainButton button, string text, UIMainButton.Style style, System.Action action)
    {
        button.SetText(text);
        // Clearing onClick drops handlers from an earlier Init, so repeated Init calls do not
        // stack actions; the list is rebuilt as Close followed by OnDeactivate.
        button.onClick = null;
        button.SetStyle(style);
        button.FitSizeToText();
        button.onClick = () => Close();
        button.onClick += OnDeactivate;
        button.PlayAppearAnimation(0.2f);
        button.pressSound = "generic_button_tap";
    }
}
