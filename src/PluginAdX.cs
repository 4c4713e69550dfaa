/*
 * Configures the AdX analytics plugin from XML and reports purchases and tutorial completion to
 * it. Parse runs before Initialize, which hands the stored identifiers to AdX.Init. The track
 * methods and DebugPrint return at once unless the plugin is enabled.
 */
using System;
using System.Xml;
using Zenmetor.AdX;

public class PluginAdX : PluginBase
{
    public PluginAdX()
        : base(DebugLog.Type.Analytics, "AdX")
    {
    }

    ~PluginAdX()
    {
    }

    public override void Parse(XmlNode node)
    {
        base.Parse(node);

        // Each value is read by name from the plugin's XML node; DebugPrint echoes all three.
        mAppleId = HdXmlUtils.GetString(node, "apple_id");
        mUrlScheme = HdXmlUtils.GetString(node, "url_scheme");
        mClientId = HdXmlUtils.GetString(node, "client_id");
    }

    public override void Initialize()
    {
        Disable();
        if (!Enabled)
            return;

        AdX.Init(mUrlScheme, mClientId, mAppleId);

        AddMessage(string.Format("Initialized."));
    }

    /// <summary>
    /// Sends the decimal price and currency code of the item the IAP plugin returns for this id;
    /// these hold store values only once that item's SetProductInfo has run.
    /// </summary>
    public void TrackSuccessfulPurchase(string iapId)
    {
        if (!Enabled)
            return;

        //Look up the price of the item
        IapItem storeItem = PluginManager.Instance.Iap.GetItem(iapId);
        decimal price = storeItem.PriceAsDecimal;
        string currencyCode = storeItem.CurrencyCode;

        AdX.TrackSuccessfulPurchase(price, currencyCode);

        AddMessage(string.Format("Tracked purchase iap:{0} price:{1} currency:{2}.", iapId, price, currencyCode));
    }

    public void TrackTutorialComplete()
    {
        if (!Enabled)
            return;

        AddMessage("Tracked tutorial complete.");
        AdX.TrackAction("tutorial_complete");
    }

    public override void DebugPrint()
    {
        if (!Enabled)
            return;

        AddMessage("Apple ID: " + mAppleId);
        AddMessage("Client ID: " + mClientId);
        AddMessage("URL Scheme: " + mUrlScheme);
    }

    private string mAppleId;
    private string mUrlScheme;
    private string mClientId;
}
