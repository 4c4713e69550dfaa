/*
 * Connects the game to the Fyber offer wall and credits its rewards. Parse reads the app id, user
 * id, security token and server-callback flag from the plugin's XML node. If the plugin is
 * enabled, Initialize passes these to the SDK and subscribes to its reward and close events.
 * OpenOfferWall shows the wall and pauses sound, and the close handler resumes sound and clears
 * the open flag that OpenOfferWall set. Rewards arrive through OnReward, which credits hard
 * currency and shows the player a popup.
 */
using UnityEngine;
using Zenmetor;
using System.Xml;
using Zenmetor.SoundManager;

//sets up and manages Fyber SDK for getting rewards.

public class PluginFyber : PluginBase
{
    private string mAppId;
    private string mUserId;
    private string mSecurityToken;
    private bool mUseServerSideCallback;


    /// <summary>
    /// Set true by OpenOfferWall and back to false only by OnOfferwallClosed, so it reflects
    /// whether the SDK has reported the wall closed since it was last opened.
    /// </summary>
    public bool mOfferWallOpen
    {
        get;
        set;
    }

    public PluginFyber()
        : base(DebugLog.Type.Advertizing, "Fyber")
    {
    }

    ~PluginFyber()
    {
    }

    public override void Parse(System.Xml.XmlNode node)
    {
        base.Parse(node);

        mAppId = HdXmlUtils.GetString(node, "app_id");
        mUserId = HdXmlUtils.GetString(node, "user_id");
        mSecurityToken = HdXmlUtils.GetString(node, "security_token");
        mUseServerSideCallback = HdXmlUtils.GetBool(node, "use_server_callback");
    }

    public override void Initialize()
    {
        if (!Enabled)
        {
            return;
        }

        // The SDK handlers are attached only when the plugin is enabled, so a disabled plugin
        // never grants rewards or resumes sound through these callbacks.
        Zenmetor.Fyber.Init(mAppId, mUserId, mSecurityToken, mUseServerSideCallback);
        Zenmetor.Fyber.onReward += OnReward;
        Zenmetor.Fyber.onOfferwallClosed += OnOfferwallClosed;
    }

    public override void DebugPrint()
    {
        if (!Enabled)
        {
            return;
        }

        AddMessage(string.Format("app id: {0}", mAppId));
        AddMessage(string.Format("user id: {0}", mUserId));
        AddMessage(string.Format("security token: {0}", mSecurityToken));
        AddMessage(string.Format("user server side callback: {0}", mUseServerSideCallback));
    }

    public void OpenOfferWall()
    {
        Zenmetor.Fyber.ShowOfferwall();
        mOfferWallOpen = true;

        // Sound stays paused until OnOfferwallClosed calls ResumeSoundSystem with the same 0.25
        // argument.
        SoundManager.Instance.PauseSoundSystem(0.25f);
        Main.Instance.PlayerInfo.statistics.globalStatistics.AddAdCountByType("Offerwall", 1);

        AddMessage("Opened offer wall.");
    }

    private void OnReward(uint reward)
    {
        //grant reward to user account
        AddMessage(string.Format("Received reward {0}.", reward));
        // The amount from the SDK is credited as hard currency with source and reason strings
        // before the popup shows the same amount to the player.
        Main.Instance.PlayerInfo.stats.EarnMoney("hard", (int)reward, "TrialPay", "Reward");
        GameAnalytics.LogAdConversion("Fyber", "HC");

        AddMessage(string.Format("Received reward: {0} HC.", reward));

        //inform the player that they have been awarded hard currency
        InfoPopup popup = InfoPopup.Open();
        popup.Init(Singleton<HdLocalizationManager>.Instance.Localize("loc_reward"), Singleton<HdLocalizationManager>.Instance.LocalizeFormat("loc_you_have_received_x", UIUtil.FormatHcCurrencyString((int)reward, true)));
        popup.AddButton(Singleton<HdLocalizationManager>.Instance.Localize("loc_ok"));
    }

    private void OnOfferwallClosed()
    {
        mOfferWallOpen = false;
        AddMessage("Closed offer wall.");

        SoundManager.Instance.ResumeSoundSystem(0.25f);

        // After the wall closes, the plugin manager is asked to show a PlayHaven placement named
        // offerwall_closed.
        Singleton<PluginManager>.Instance.PlayHaven.ShowPlacement("offerwall_closed", true);
    }
}
