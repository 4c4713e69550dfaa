/*
 * Reads analytics settings from the plugin's XML node: a stream name, an app name, a test
 * environment and a geolocation URL. On Initialize it disables the plugin straight away, so
 * nothing here uses the parsed values except DebugPrint.
 */
using Zenmetor;
using System.Xml;
using System;

//sets up gluanalytics
public class PluginZenmetorAnalytics : PluginBase
{
    enum eState
    {
        WaitingForDelay,
        WaitingForAnalytics,
        None
    }

    const float mInitialDelay = 2.0f;

    string mAppName = null;
    string mStreamName = null;
    string mTestEnvironment = null;
    string mGeolocatinURL = null;

    eState mState = eState.None;
    float mTimer = 0;

    public PluginZenmetorAnalytics()
        : base(DebugLog.Type.Analytics, "ZenmetorAnalytics")
    {
    }

    ~PluginZenmetorAnalytics()
    {
    }

    public override void Parse(System.Xml.XmlNode node)
    {
        base.Parse(node);
        string prefix = "stream_";
        string prefixAppName = "appname_";
        string prefixTestEnvironment = "environment_";
        string geoLocationUrl = "geolocationURL";

        // Appending "test" fixes the lookups to the keys stream_test, appname_test and
        // environment_test, while the geolocation key is read as written.
        prefix += "test";
        prefixAppName += "test";
        prefixTestEnvironment += "test";

        mStreamName = HdXmlUtils.GetString(node, prefix);
        mAppName = HdXmlUtils.GetString(node, prefixAppName);
        mTestEnvironment = HdXmlUtils.GetString(node, prefixTestEnvironment);
        mGeolocatinURL = HdXmlUtils.GetString(node, geoLocationUrl);
    }

    public override void Initialize()
    {
        //no longer using
        Disable();
    }

    public override void DebugPrint()
    {
        if (Enabled == false)
            return;

        // Prints three of the four parsed settings; the geolocation URL is not included.
        AddMessage(string.Format("stream : {0} , appname : {1}, testenvironment : {2} ",
                                    mStreamName, mAppName, mTestEnvironment));
    }
}
