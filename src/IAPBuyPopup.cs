/*
 * Shows a waiting label while a store purchase runs, and closes itself when the store reports
 * completion, failure or cancellation for the item it started. Init picks the purchase path, and
 * the handlers match the reported product id against the item's product or subscription id.
 * Handlers are attached on activation and removed on deactivation. Init must be called before any
 * event arrives, because each handler reads _item.
 */
using UnityEngine;
using Zenmetor.Localization;

public class IAPBuyPopup : NUIPopup
{
    IAPShopItem _item = null;

    public static IAPBuyPopup Open()
    {
        return NUIWindow.Open<IAPBuyPopup>((string)null);
    }

    protected override void OnActivate()
    {
        // Completion and failure come from the plugin manager's store when it is using GVS, and
        // from the static PluginIap instance otherwise; cancellation always comes from the static
        // instance, and OnDeactivate removes each handler from the same source.
        if (Singleton<PluginManager>.Instance.Iap.IsUsingGVS)
        {
            Singleton<PluginManager>.Instance.Iap.onTransactionCompleted += OnTransactionCompleted;
            Singleton<PluginManager>.Instance.Iap.onTransactionFailed += OnTransactionFailed;
        }
        else
        {
            PluginIap._iap.onTransactionCompleted += OnTransactionCompleted;
            PluginIap._iap.onTransactionFailed += OnTransactionFailed;
        }
        PluginIap._iap.onTransactionCancelled += OnTransactionCancelled;

        // Waiting label
        UILabel label = AttachLabel(80);
        label.text = Singleton<HdLocalizationManager>.Instance.Localize("loc_wait");
        LayoutAbsolute(label, UIAnchorCustom.Side.Center, 0f, 0, null);
        SetZOrder(label, -1);

        base.OnActivate();
    }

    protected override void OnDeactivate()
    {
        if (Singleton<PluginManager>.Instance.Iap.IsUsingGVS)
        {
            Singleton<PluginManager>.Instance.Iap.onTransactionCompleted -= OnTransactionCompleted;
            Singleton<PluginManager>.Instance.Iap.onTransactionFailed -= OnTransactionFailed;
        }
        else
        {
            PluginIap._iap.onTransactionCompleted -= OnTransactionCompleted;
            PluginIap._iap.onTransactionFailed -= OnTransactionFailed;
        }
        PluginIap._iap.onTransactionCancelled -= OnTransactionCancelled;
    }

    public void Init(IAPShopItem item)
    {
        _item = item;

        // A non-empty subscription id takes priority and starts a transaction on the static
        // instance; otherwise the product id is bought through the plugin manager.
        if (_item.subId != null && _item.subId.Length > 0)
        {
            PluginIap._iap.StartTransaction(_item.subId);
        }
        else
        {
            Singleton<PluginManager>.Instance.Iap.Purchase(_item.productId, null);
        }
    }


    #region IAP Events

    void OnTransactionCompleted(string productId, int quantity, string transactionId, string receipt)
    {
        if (_item.productId == productId || _item.subId == productId)
        {
            Close();
        }
    }

    void OnTransactionFailed(string productId, string error, int errorCode)
    {
        if (_item.productId == productId || _item.subId == productId)
        {
            // Popup: Failed transaction
            Main.Instance.Nui.ShowIAPFailedPopup();
            _item.OnPurchaseFailed();

            Close();
        }
        else if (errorCode == 0)
        {
            Main.Instance.Nui.ShowIAPFailedPopup();
            _item.OnPurchaseFailed();

            Close();
        }

        // Analytics
        if (Singleton<PluginManager>.Instance.IsInitialized)
        {
            Singleton<PluginManager>.Instance.PlayHaven.SendIapTrackingRequest(productId, PluginIap.Result.Fail);
        }
        // Logged for every failure event, matched or not; the price is sent in hundredths, so a
        // defaultPrice of 4.99 becomes 499, and any further fraction is dropped by the int cast.
        GameAnalytics.LogIAPPurchaseFailed(productId, (int)(_item.defaultPrice * 100m), error, productId, _item.currency);
    }

    void OnTransactionCancelled(string productId)
    {
        if (_item.productId == productId || _item.subId == productId)
        {
            // Popup: Cancelled transaction
            Main.Instance.Nui.ShowIAPCanceledPopup();
            _item.OnPurchaseCanceled();

            Close();
        }

        // Analytics
        if (Singleton<PluginManager>.Instance.IsInitialized)
        {
            Singleton<PluginManager>.Instance.PlayHaven.SendIapTrackingRequest(productId, PluginIap.Result.Cancel);
        }
        // Like the failure log, this runs for every cancellation, whether or not the product
        // matches.
        GameAnalytics.LogIAPCancelClicked(productId, (int)(_item.defaultPrice * 100m), productId, _item.currency);
    }

    #endregion
}
