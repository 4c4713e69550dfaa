/*
 * Represents a real-money store product and carries its fallback price data and what a purchase
 * grants. RefreshState sets the purchase state from the validated product list. Buy proceeds only
 * when that state is AvailableForPurchase and opens the purchase popup. Deliver then credits soft,
 * hard or rp currency, or grants a shop item for free, and saves the player. Price, currency and
 * sale queries prefer the validated product and fall back to the configured defaults when it is
 * absent.
 */
using System;
using System.Xml.Serialization;
using UnityEngine;

using Zenmetor.IAP;

[XmlType("iapShopItem")]
public class IAPShopItem : StoreConfigItem
{
    const bool IsIAPTrackingEnabled = true;
    public string productId;
    public string iTunesHash;
    public decimal defaultPrice;
    public string defaultCurrencySymbol;
    public int amount;
    public string currency;
    public int bonusPercent;
    public int discountPercent;
    public bool mostPopular;
    public bool availableOnlyIfFirst;
    public string missionDependsOn;
    public string itemId;
    /// <summary>
    /// Set by Buy and read by Deliver to decide whether a VGP resolution request is sent.
    /// </summary>
    private bool _isVGPBuy = false;
    public string subId;
    public bool visibleInBank = true;

    public IAPShopItem()
    {
        // The state stays Undefined until RefreshState runs.
        state = State.Undefined;
    }

    public enum State
    {
        Undefined = 0,
        AvailableForPurchase,
        UnavailableForPurchase
    }

    public override string GetShopPrefabPath()
    {
        return "IAPShopItemPlate";
    }

    public override void Override(StoreConfigItem other)
    {
        base.Override(other);
        // Product, price, reward and visibility rule fields are copied from this item into the
        // target.
        var o = other as IAPShopItem;
        o.productId = productId;
        o.iTunesHash = iTunesHash;
        o.defaultPrice = defaultPrice;
        o.defaultCurrencySymbol = defaultCurrencySymbol;
        o.amount = amount;
        o.currency = currency;
        o.bonusPercent = bonusPercent;
        o.mostPopular = mostPopular;
        o.availableOnlyIfFirst = availableOnlyIfFirst;
        o.missionDependsOn = missionDependsOn;
        o.itemId = itemId;
    }

    public override StoreConfigItem Clone()
    {
        var clone = new IAPShopItem();
        Override(clone);
        return clone;
    }

    public State state
    {
        get;
        private set;
    }

    public override void RefreshState()
    {
        // An empty validated list gives Undefined, which readyToShow still shows. A non-empty list
        // that lacks this productId gives UnavailableForPurchase.
        state = Singleton<PluginManager>.Instance.Iap.validatedProducts.Count > 0 ? (Singleton<PluginManager>.Instance.Iap.validatedProducts.Exists(p => p.productIdentifier == productId) ? State.AvailableForPurchase : State.UnavailableForPurchase) : State.Undefined;
    }

    public override bool readyToShow
    {
        get
        {
            // Checks run in order: store state, bank visibility, first-purchase-only (hidden once
            // this id is in the purchase statistics), then the required mission.
            bool show = state != State.UnavailableForPurchase;
            show = show && visibleInBank;
            if (show && availableOnlyIfFirst)
            {
                show = !Main.Instance.Statistics.globalStatistics.iapsPurchasedById.ContainsKey(id);
            }
            if (show && !string.IsNullOrEmpty(missionDependsOn))
            {
                show = Main.Instance.PlayerInfo.missions.IsMissionCompleted(missionDependsOn);
            }
            return show;
        }
    }

    public void Buy(bool isVGPBuy)
    {
        // Undefined and UnavailableForPurchase both end the buy with no message.
        if (state != State.AvailableForPurchase)
        {
            return;
        }

        _isVGPBuy = isVGPBuy;

        // The price is logged in hundredths: a default price of 4.99 logs 499, and the cast
        // truncates any finer fraction.
        GameAnalytics.LogIAPPurchaseClicked(productId, (int)(defaultPrice * 100), productId, currency);
        IAPBuyPopup iap = IAPBuyPopup.Open() as IAPBuyPopup;
        iap.Init(this);
    }

    public override void Purchase()
    {
        Buy(false);
    }

    public void Deliver(bool bShowDeliveredPoup)
    {

        if (QualitySetter.PlayHavenEnabled)
        {
            Zenmetor.PlayHavenInterface.CancelCurrentContentRequest();
            if (_isVGPBuy)
                Zenmetor.PlayHavenInterface.SendVgpResolutionRequest(PlayHaven.PurchaseResolution.Bought);
        }

        // Entries with a non-empty subId stop here after the content-request calls, granting
        // nothing and not saving.
        if (subId != null && subId.Length > 0)
            return;

        // Only the soft, hard, rp and item currency values grant anything; other values grant
        // nothing, but the player is still saved.
        if (currency.Equals("soft"))
        {
            Main.Instance.PlayerInfo.stats.EarnMoney("soft", amount, "Shop", "IAP");
        }
        else if (currency.Equals("hard"))
        {
            Main.Instance.PlayerInfo.stats.EarnMoney("hard", amount, "Shop", "IAP");
            // Hard-currency amounts above the configured minimum also play a voice line.
            if (amount > Main.Instance.Data.common.minValueHCForArnoldVO)
                App.Instance.PlayArnoldUIVoice("BuySpencHC", App.VOPlayMethod.Normal);
        }
        else if (currency.Equals("rp"))
        {
            Main.Instance.PlayerInfo.stats.EarnMoney("rp", amount, "Shop", "IAP");
        }
        else if (currency.Equals("item"))
        {
            var item = Main.Instance.ShopData.GetStoreItem(itemId) as CommonShopItem;
            if (item != null)
            {
                // Item rewards go through PurchaseFree; an id that does not resolve to a
                // CommonShopItem grants nothing.
                item.PurchaseFree();
            }
        }

        Main.Instance.PlayerInfo.Save();

        if (bShowDeliveredPoup && !AJavaTools.Properties.IsBuildAmazon())//condition has been added to avoid iap purchased popup twice because from CustomizeStoreManager.cs iap purchased popup will be shown in amazon
            Main.Instance.Nui.ShowIAPBoughtPopup(this);
    }

    public string GetPurchaseResultString()
    {
        // Currency rewards format the amount; item rewards use the item's name, or an empty string
        // when it is not found.
        if (!currency.Equals("item"))
        {
            return UIUtil.FormatCurrencyString(amount, currency, true);
        }
        var item = Main.Instance.ShopData.GetStoreItem(itemId) as CommonShopItem;
        if (item != null)
        {
            return item.name;
        }
        return string.Empty;
    }

    public void OnPurchaseCanceled()
    {
        Singleton<PluginManager>.Instance.PlayHaven.ShowPlacement("iap_cancelled_in_store", true);
    }

    public void OnPurchaseFailed()
    {
    }

    private Product GetProduct()
    {
        // casting IIAPProduct to Product.
        return (Product)Singleton<PluginManager>.Instance.Iap.validatedProducts.Find(p => p.productIdentifier == productId);
    }

    public string GetCurrencySymbol()
    {
        Product product = GetProduct();
        return (product == null) ? defaultCurrencySymbol : product.currencySymbol;
    }

    public string GetCurrencyCode()
    {
        Product product = GetProduct();
        return (product == null) ? string.Empty : product.currencyCode;
    }

    public decimal GetPrice()
    {
        Product product = GetProduct();
        return (product == null) ? defaultPrice : product.price;
    }

    public string GetPriceAsString()
    {
        Product product = GetProduct();
        return (product == null) ? string.Empty : product.priceAsString;
    }

    public override bool IsOnSale()
    {
        Product product = GetProduct();
        if(product != null)
        {
            //sale check only works for US store now. USD.
            if (defaultCurrencySymbol.Equals(product.currencySymbol) && product.price < defaultPrice)
            {
                return true;
            }
        }

            return false;
        

    }

    public bool CheckVGPAvailability()
    {
        // Item rewards are offered only while the item exists and can still be bought; every other
        // currency is always offered.
        if (currency.Equals("item"))
        {
            var item = Main.Instance.ShopData.GetStoreItem(itemId) as CommonShopItem;
            return (item != null) && (item.CanBeBought());
        }

        return true;
    }
}
