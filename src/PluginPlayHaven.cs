/*
 * Queues placement names and shows at most one per Update, sending one reserved name to the
 * more-games launcher and every other name to interstitial display. ShowPlacement applies the
 * enabled and tutorial checks, then ContentRequest appends the name unless it matches the current
 * request or the last queued one. Push-notification handlers park content or a URL in the delayed
 * fields, which Update discards before the queue is served. Purchases started from a placement go
 * through OnVirtualGoodsPurchaseInitiated, which records the product id that OnVgpPurchased later
 * clears.
 */
using System.Collections.Generic;

public class PluginPlayHaven : PluginBase
{
    public PluginPlayHaven() : base(DebugLog.Type.Advertizing, "PlayHaven")
    {
        // An empty queue and a null currentRequest mean nothing is waiting or being shown.
        requestList = new List<string>();
        currentRequest = null;

        mInitialized = false;
    }

    ~PluginPlayHaven()
    {
    }

    public override void Destroy()
    {
        if (mInitialized == true)
        {
        }

        base.Destroy();
    }

    public override void Parse(System.Xml.XmlNode node)
    {
        base.Parse(node);

        mTokenKey = HdXmlUtils.GetString(node, "token", null);
        mSecretKey = HdXmlUtils.GetString(node, "secret", null);
    }

    /// <summary>
    /// Only Store is given a value and the rest count up from it, so LtmInfoPanel is 1 and None is
    /// 12.
    /// </summary>
    public enum PlayHavenRedirectType
    {
        Store = 0,
        LtmInfoPanel,
        ArnoldTrial,
        SpecialPacks,
        MysteryBox,
        VIPMysteryBox,
		WeaponsTabConsumable,
        WeaponTypes,
        GoldIAPs,
        VIPEventScreen,
        PvEEventScreen,
        EventWeapon,
        None
    }

    public override void Initialize()
    {
        // A disabled plugin returns before the assertion, so mInitialized stays false; an enabled
        // plugin asserts if it is initialised twice.
        if (!Enabled)
        {
            return;
        }

        HdDebug.Assert(mInitialized == false);

        AddMessage(string.Format("Initialized.", new object[0]));

        mInitialized = true;
    }

    public override void Update(float deltaTime)
    {
        if (!Enabled)
        {
            return;
        }

        // A delayed URL takes precedence over delayed content and clears both. Either case uses up
        // the whole frame, so no placement is dequeued in that frame.
        if (mDelayedUrl != null)
        {
            mDelayedUrl = null;
            mDelayedContent = null;
            return;
        }

        if (mDelayedContent != null)
        {
            mDelayedContent = null;
            return;
        }

        // Served first in, first out, one per frame, so a queue of three placements takes three
        // Updates.
        if (currentRequest == null && requestList.Count > 0)
        {
            currentRequest = requestList[0];
            requestList.RemoveAt(0);
            AddMessage(string.Format("Displaying placement: {0}", currentRequest));

            if (currentRequest == kMoreGamesPlacement)
            {
            }
            
            if (currentRequest == kMoreGamesPlacement)
            {               
                Zenmetor.Plugins.AInAppPurchase.Marketplace.LaunchGetMoreGames();
            }
            else
            {               
                Zenmetor.Plugins.AAds.Advertising.ShowInterstitial(currentRequest);
            }

            // Cleared in the same frame, so the next Update can take the following entry.
            currentRequest = null;

            // Counted for each dequeued placement, the more-games one included.
            Main.Instance.PlayerInfo.statistics.globalStatistics.AddAdCountByType(PlayerStats.eAdType.interstitial.ToString(), 1);
        }
    }

    public override void ApplicationEnteredForeground()
    {
        AddMessage("Calling open as entered foreground.");

        // The game_launch placement still has to pass the enabled and tutorial checks in
        // ShowPlacement.
        if (App.PlayHavenGameLaunch == true)
        {
            ShowPlacement("game_launch");
        }
    }

    public void ShowPlacement(string placementName, bool checkTutorialRunning = true)
    {
        if (!Enabled)
        {
            return;
        }

        // Passing false lets a placement be queued while the tutorial runs.
        if (checkTutorialRunning == true)
        {
            if (Tutorial.IsRunning() == true)
            {
                return;
            }
        }

        ContentRequest(placementName);
    }

    public int GetNumberOfNewGames()
    {
        if (!Enabled)
        {
            return 0;
        }

        // GetBool is only called when Settings exists. A missing setting (null) skips the badge
        // test, and only an explicit false returns 0 here.
        if (Main.Instance.Settings != null && Main.Instance.Settings.GetBool("more_games_badge") != null && Main.Instance.Settings.GetBool("more_games_badge").Value == false)
        {
            return 0;
        }

        int badgeCount = 0;
        return badgeCount;
    }

    public void SendIapTrackingRequest(string productId, PluginIap.Result result)
    {
        Zenmetor.PlayHavenInterface.PurchaseResult completion = Zenmetor.PlayHavenInterface.PurchaseResult.Error;
        string resolution = string.Empty;

        // A Cancel result, for example, reports "cancel". An unmatched value asserts and keeps the
        // Error completion with an empty resolution string.
        switch (result)
        {
            case PluginIap.Result.Success:
                completion = Zenmetor.PlayHavenInterface.PurchaseResult.Buy;
                resolution = "buy";
                break;
            case PluginIap.Result.Cancel:
                completion = Zenmetor.PlayHavenInterface.PurchaseResult.Cancel;
                resolution = "cancel";
                break;
            case PluginIap.Result.Fail:
                completion = Zenmetor.PlayHavenInterface.PurchaseResult.Error;
                resolution = "error";
                break;
            default:
                HdDebug.Assert(false, string.Format("Unhandled purchase result {0}.", result));
                break;
        };

        AAds.PlayHaven.ReportResolution(productId, 1, resolution);

        AddMessage(string.Format("Sent IAP tracking request product id:{0} result:{1}.", productId, completion));
    }

    public override void DebugPrint()
    {
    }

    public void DebugVgpTest(string productId)
    {
        OnVirtualGoodsPurchaseInitiated(productId);
    }

    private bool OnPushNotificationContent(string content)
    {
        AddMessage(string.Format("Received push notification content '{0}'.", content));

        // When in game, stores the content for Update and returns false; otherwise it returns
        // true.
        if (IsInGame() == true)
        {
            mDelayedContent = content;

            return false;
        }
        else
        {
            return true;
        }
    }

    private bool OnPushNotificationUrl(string url)
    {
        AddMessage(string.Format("Received push notification url '{0}'.", url));

        // Follows the same rule as the content handler, using mDelayedUrl.
        if (IsInGame() == true)
        {
            mDelayedUrl = url;

            return false;
        }
        else
        {
            return true;
        }
    }

    private void OnContentDidDismiss(string placement)
    {
        HdDebug.Assert(currentRequest == placement, string.Format("Expected placement {0} but got {1}.", currentRequest, placement));

        if (placement == kMoreGamesPlacement)
        {
        }

        // Clearing currentRequest lets ContentRequest accept the same placement name again.
        currentRequest = null;

        AddMessage(string.Format("Dismissed placement {0}.", placement));
    }

    private void OnRequestFailedWithError(string placement, string error)
    {
        HdDebug.Assert(currentRequest == placement, string.Format("Expected placement {0} but got {1}.", currentRequest, placement));

        currentRequest = null;

        AddMessage(string.Format("Placement {0} failed with error '{1}'.", placement, error));
    }

    private void OnVirtualGoodsPurchaseInitiated(string productId)
    {
        mVgpItemId = productId;

        AddMessage(string.Format("VGP Purchase Initiated: {0}.", productId));

        PluginIap iap = Singleton<PluginManager>.Instance.Iap;

        IapItem iapItem = iap.GetItem(productId);
        // An unknown id is reported as Fail. Because OnVgpPurchased receives the id just stored in
        // mVgpItemId, it clears that id again.
        if (iapItem == null)
        {
            AddMessage(string.Format("PlayHaven VGP IAP product ID '{0}' not recognized, cancelled.", productId));
            OnVgpPurchased(productId, PluginIap.Result.Fail);
            return;
        }

        // Only the first item in the iaps group with a matching productId is bought.
        foreach (StoreConfigGroupItem groupItem in Main.Instance.ShopData.storeConfig.FindGroupItems("iaps"))
        {
            IAPShopItem iapShopItem = groupItem.item as IAPShopItem;
            if (iapShopItem.productId == productId)
            {
                iapShopItem.Buy(true);
                break;
            }
        }
    }

    private void OnVgpPurchased(string productId, PluginIap.Result result)
    {
        AddMessage(string.Format("OnVgpPurchased called. Product ID:{0} result:{1}.", productId, result));

        // Results for other products leave the pending id in place.
        if (productId != mVgpItemId)
        {
            return;
        }

        mVgpItemId = null;
    }

    private void OnPopupOk(object userData)
    {
    }

    private void ContentRequest(string content)
    {
        // Duplicates are caught only against the current name and the last queued name. With a
        // then b queued, a further a is appended, giving a, b, a.
        if (content == currentRequest)
        {
            AddMessage(string.Format("Ignoring '{0}' as already being shown.", content));
            return;
        }

        if (requestList.Count > 0)
        {
            string lastRequest = requestList[requestList.Count - 1];
            if (content == lastRequest)
            {
                AddMessage(string.Format("Ignoring '{0}' as already queued.", content));
                return;
            }
        }

        AddMessage(string.Format("Requesting placement '{0}'...", content));
        requestList.Add(content);
    }
	
	private bool IsInGame()
	{
		return false;
	}

    public void PlayHavenVGPPurchaseInitiated(string id)
    {
        OnVirtualGoodsPurchaseInitiated(id);
    }

    public void PlayHavenRewardGiven(string name, int quantity)
    {
    }

    /// <summary>
    /// Placement name that Update routes to the more-games launcher instead of an interstitial.
    /// </summary>
    private static readonly string kMoreGamesPlacement = "more_games";

    /// <summary>
    /// Placement names waiting for Update, oldest first; currentRequest holds the one being
    /// handled, or null.
    /// </summary>
    List<string> requestList;
    string currentRequest;

    string mTokenKey;
    string mSecretKey;

    string mVgpItemId;

    string mDelayedContent;                         // pending request temporarily stored when in game
    string mDelayedUrl;                             // pending request temporarily stored when in game

    bool mInitialized;                              // state
}
