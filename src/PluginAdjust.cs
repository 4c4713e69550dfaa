/*
 * Starts the Adjust analytics plugin once and reports purchases and tutorial completion through
 * ZenmetorAdjust. Each call is skipped while the plugin is disabled.
 */
using System;
using System.Xml;
using Zenmetor;

public class PluginAdjust : PluginBase
{
    public PluginAdjust()
        : base(DebugLog.Type.Analytics, "Adjust")
    {
    }

    ~PluginAdjust()
    {
    }

    public override void Parse(XmlNode node)
    {
        base.Parse(node);
    }

    public override void Initialize()
    {
        // Once m_Initialized is set, later calls return at once, so Init runs at most once per
        // instance.
        if (!Enabled || m_Initialized) // Re-Init is harmless on iOS, but crashes on Android
        {
            return;
        }
        bool deviceIsRooted = false;

        m_apptoken = "ADJUST_APP_TOKEN";

        ZenmetorAdjust.Init(m_apptoken, deviceIsRooted);
        AddMessage(string.Format("Initialized."));

        m_Initialized = true;
    }

    /// <summary>
    /// Reports the item's price in cents, cast to an integer, rather than the decimal store price.
    /// </summary>
    public void TrackSuccessfulPurchase(string iapId)
    {
        if (!Enabled)
            return;

        //Look up the price of the item
        IapItem storeItem = PluginManager.Instance.Iap.GetItem(iapId);
        decimal price = storeItem.PriceInCents;

        ZenmetorAdjust.TrackSuccessfulPurchase((int)price, "ADJUST_PURCHASE_EVENT_TOKEN");

        AddMessage(string.Format("Tracked purchase iap:{0} price:{1} ", iapId, price));
    }

    public void TrackTutorialComplete()
    {
        if (!Enabled)
            return;

        AddMessage("Tracked tutorial complete.");
        ZenmetorAdjust.TrackAction("ADJUST_TUTORIAL_EVENT_TOKEN");
    }

    public override void DebugPrint()
    {
        if (!Enabled)
            return;

        AddMessage(string.Format("App token =  {0}", m_apptoken));
    }

    /// <summary>
    /// Set only after ZenmetorAdjust.Init has been called.
    /// </summary>
    private bool m_Initialized = false;
    private string m_apptoken;
}
