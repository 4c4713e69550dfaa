/*
 * Locks the shop screen to its upgrade button and points the tip at it. Start disables dragging,
 * the back action and the secondary-ammo button. Throttled Update calls wait for loading to finish
 * and the weapon to load, then enable and target the button once. The button's wrapped click runs
 * the original handler, restores it, disables the button again and advances to Part4.
 */
using System;

public class TutorialScript_HowToUseMenuNew_ShopScreenPressBuy : TutorialScript
{
    private bool _buttonSelected;
    private ShopScreen _shopScreen;

    private void Awake()
    {
        _buttonSelected = false;
    }

    private void Start()
    {
        // Start expects a ShopScreen to be active already; the previous step only advances once
        // one is found.
        _shopScreen = Main.Instance.Nui.windowManager.FindActiveWindowOfType<ShopScreen>();
        _shopScreen.EnableDragList(false);
        _shopScreen.SetBackButtonAction(null);
        _shopScreen.GetSecondaryAmmoButton().collider.enabled = false;
    }

    private void Update()
    {
        if (Util.DoRarely(this, "WaitForHomeScreen", ScreenScanTimeout))
        {
            // IsReadyAfterLoading and IsWeaponLoaded must both hold; otherwise the tip could
            // target an upgrade button that is not ready yet.
            if (IsReadyAfterLoading() && _shopScreen && ! _buttonSelected && _shopScreen.IsWeaponLoaded())
            {
                UIBaseButton buyButton = _shopScreen.GetUpgradeButton();
                Main.Instance.Tutorial.tip.SetTarget(buyButton.transform, TutorialTip.Side.Left);
                buyButton.isDisabled = false;

                GameAnalytics.LogTutorialStepCompleted(Tutorial.Step.BuySniper);

                Action previousOnClick = buyButton.onClick;
                buyButton.onClick = delegate()
                {
                    if (previousOnClick != null)
                    {
                        previousOnClick();
                    }
                    buyButton.onClick = previousOnClick;

                    // The button is disabled right after the purchase, so repeated taps cannot buy
                    // again before Part4 takes over.
                    buyButton.isDisabled = true;

                    Main.Instance.Tutorial.tip.Hide();
                    this.Next<TutorialScript_HowToUseMenuNew_ShopScreenPart4>();
                };

                _buttonSelected = true;
            }
        }
    }
}
