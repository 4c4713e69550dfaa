/*
 * Sets up the customer-support SDK from an API key, app id and domain read from XML, and
 * identifies the user by the device's unique identifier. It also keeps a cached count of support
 * notifications. Initialize seeds the count from the SDK. After that, the count holds whichever
 * value arrived last: from the NotificationReceived event, NotificationsAsyncCount or the property
 * setter.
 */
using UnityEngine;
using Zenmetor;
using System.Xml;
using Zenmetor.Plugins.ACustomerSupport;

//sets up customer support
public class PluginHelpShift : PluginBase
{
    private string m_apiKey;
    private string m_appId;
    private string m_domain;

    private int m_notificationCount = 0;

    public PluginHelpShift()
        : base(DebugLog.Type.Message, "HelpShift")
    { }

    ~PluginHelpShift()
    { }

    public override void Parse(XmlNode node)
    {
        base.Parse(node);

        m_apiKey = HdXmlUtils.GetString(node, "apikey");
        m_appId = HdXmlUtils.GetString(node, "appid");
        m_domain = HdXmlUtils.GetString(node, "domain");
    }

    public override void Initialize()
    {
        CustomerSupport.Init(m_apiKey, m_appId, m_domain);
        // The support user id is the Unity device identifier, so support threads are tied to the
        // device.
        CustomerSupport.SetUserId(SystemInfo.deviceUniqueIdentifier);
        CustomerSupport.NotificationReceived += OnCustomerSupportNotificationReceived;

        // Reads the SDK's current count once so NotificationCount has a value before any
        // notification event fires.
        m_notificationCount = CustomerSupport.NotificationCount;
    }

    private void OnCustomerSupportNotificationReceived(object sender, NotificationReceivedEventArgs e)
    {
        // Replaces the cached count with the total carried by the event rather than adding to it.
        m_notificationCount = e.NotificationCount;
    }

    public override void DebugPrint()
    {
        if (Enabled == false)
            return;
    }

    public override void Update(float deltaTime)
    {
        if (Enabled == false)
            return;
    }


    public void LaunchHelp()
    {
        CustomerSupport.Launch();
    }

    public void TrackRevenueInUSD(double price)
    {
    }
    
    public void NotificationsAsyncCount(int count)
    {
        m_notificationCount = count;
        Debug.Log("Async notification count: " + count);
    }

    public void PauseInappNotification(bool isPaused)
    {
    }

    public int NotificationCount
    {
        get
        {
            return m_notificationCount;
        }
        set
        {
            m_notificationCount = value;
        }
    }
}
