/*
 * Wraps the Appirater rating prompt. Parse reads the rating URL and Initialize passes it to
 * Appirater.SetSettings. Significant events are counted until SetReady supplies the prompt
 * strings, then replayed, so events reported early are not lost.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Zenmetor.Appirater;

public class PluginAppirater : PluginBase
{
    public PluginAppirater()
        : base(DebugLog.Type.Advertizing, "Appirater")
    {
        mIsReady = false;
    }

    ~PluginAppirater()
    {
    }

    public override void Parse(XmlNode node)
    {
        mRateMeUrl = HdXmlUtils.GetString(node, "url");
    }

    public override void Initialize()
    {
        Disable();
        if (!Enabled)
            return;

        HdDebug.Assert(!string.IsNullOrEmpty(mRateMeUrl));
        Appirater.SetSettings(0.0f, 0, 1, 2.0f, mRateMeUrl);

        AddMessage(string.Format("Initialized."));
    }

    public override void ApplicationEnteredForeground()
    {
        if (!Enabled)
            return;

        Appirater.EnteredForeground();
    }

    public override void DebugPrint()
    {
        if (!Enabled)
            return;

        AddMessage("URL: " + mRateMeUrl);
    }

    public void DebugShow()
    {
        if (!Enabled)
            return;

        Appirater.RateApp();
        AddMessage("Showing.");
    }

    /// <summary>
    /// Meant to be called once: it sets the prompt text, marks Appirater ready and replays the
    /// queued count, so three early events give three calls here.
    /// </summary>
    public void SetReady(string title, string messageBody, string yes, string no, string later)
    {
        HdDebug.Assert(!mIsReady);

        Appirater.SetStrings(title, messageBody, yes, no, later);
        Appirater.SetReady();
        mIsReady = true;

        for (int i = 0; i < mQueuedSignificantEventCount; ++i)
        {
            Appirater.UserDidSignificantEvent();
        }
    }

    /// <summary>
    /// Before SetReady the event is only counted; after it, the event goes straight to Appirater.
    /// </summary>
    public void UserDidSignificantEvent()
    {
        if (!Enabled)
            return;

        // Things get stuck waiting for the ads to timeout when the feature is
        // delayed. Queue it up.
        if (!mIsReady)
        {
            ++mQueuedSignificantEventCount;
            return;
        }
        Appirater.UserDidSignificantEvent();
        AddMessage("User did significant event.");
    }

    private string mRateMeUrl;
    /// <summary>
    /// Raised only while not ready; SetReady reads it but does not reset it.
    /// </summary>
    private int mQueuedSignificantEventCount = 0;
    private bool mIsReady;
}
