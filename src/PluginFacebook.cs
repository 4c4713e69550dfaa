/*
 * Wraps the Facebook SDK for login, feed posts, app requests, the friend list and scores. Each
 * request method sends only when the plugin is enabled and the user is logged in, and returns that
 * same condition so callers know whether anything was sent. Dialog results are reduced by
 * CheckResult to a success flag that excludes cancellation. After SDK init, SetupDeepLinking reads
 * the launch link and may set m_redirectLocation, and RedirectToLocation then opens the matching
 * shop or event screen and clears the field.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;

public class PluginFacebook : PluginBase
{
    /// <summary>
    /// Compared with the text before "://" in a deep link to spot redirect links.
    /// </summary>
    private const string FacebookURlScheme = "fbYOUR_FACEBOOK_APP_ID";
    /// <summary>
    /// Public so other code can set a pending redirect; RedirectToLocation reads it once and resets
    /// it to None.
    /// </summary>
    public PluginPlayHaven.PlayHavenRedirectType m_redirectLocation = PluginPlayHaven.PlayHavenRedirectType.None;

    public delegate void FbLoginCallback(bool bError);

    public delegate void FbPostCallback(bool success);

    public delegate void FbInviteCallback(bool success);

    public delegate void FbFriendsCallback(object arrFriends);

    public delegate void OnScoresAvailable(object scores);

    /// <summary>
    /// Comma-separated permission names in the form Login's scope parameter takes.
    /// </summary>
    public static string DefaultScopes = "user_friends,publish_actions";

    public PluginFacebook() : base(DebugLog.Type.Analytics, "Facebook")
    {
    }

    ~PluginFacebook()
    {
    }

    public override void Parse(XmlNode node)
    {
        base.Parse(node);
    }

    public override void Initialize()
    {
        Disable();

        if (!Enabled)
        {
            return;
        }

        FB.Init(onInitComplete, null, null);
    }

    public void LogPurchase(string iapId)
    {
        if (!Enabled)
        {
            return;
        }

        // Price and currency come from the in-app purchase plugin's item for this id; the decimal
        // price is narrowed to float for the SDK call.
        IapItem item = Singleton<PluginManager>.Instance.Iap.GetItem(iapId);
        float price = (float)item.PriceAsDecimal;
        string currency = item.CurrencyCode;
        FB.AppEvents.LogPurchase(price, currency, null);
        AddMessage(string.Format("Logged purchase iap:{0} price:{1} currency:{2}.", iapId, price, currency));
    }

    public override void DebugPrint()
    {
        if (!Enabled)
        {
            return;
        }
    }

    public override void ApplicationEnteredForeground()
    {
        if (!Enabled)
        {
            return;
        }

        // Reported on each return to the foreground, and also once in onInitComplete.
        FB.ActivateApp();
        AddMessage(string.Format(" In PluginFacebook on ApplicationEnteredForeGround After calling activate app"));
    }

    /// <summary>
    /// Passed to FB.Init as its completion callback, so deep links are checked only after the SDK
    /// is ready.
    /// </summary>
    public void onInitComplete()
    {
        if (!Enabled)
        {
            return;
        }

        FB.ActivateApp();
        SetupDeepLinking();
        AddMessage(string.Format("Initialized."));
    }

    public bool IsLoggedIn
    {
        get { return FB.IsLoggedIn; }
    }

    public string UserId
    {
        get { return FB.UserId; }
    }

    public string UserAccessToken
    {
        get { return FB.AccessToken; }
    }

    /// <summary>
    /// If the user is already logged in, no login call is made and userLoginCallback is never
    /// invoked.
    /// </summary>
    public void Login(string scope, FbLoginCallback userLoginCallback)
    {
        if (!Enabled)
        {
            return;
        }

        Facebook.FacebookDelegate callback = (FBResult result) =>
        {
            bool bError = false;
            bool bCancelled = false;

            // Login state is checked first: a logged-in user is success whatever the result holds.
            if (FB.IsLoggedIn)
            {
                AddMessage("Facebook login successful.");
            }
            else
            {
                // A cancelled dialog counts as an error here, because CheckResult returns false
                // for it; a null result, for example, gives bError = true.
                bError = !CheckResult(result, ref bCancelled);
            }

            if (userLoginCallback != null)
            {
                userLoginCallback(bError);
            }
        };

        if (!FB.IsLoggedIn)
        {
            FB.Login(scope, callback);
        }
    }

    public void Logout()
    {
        if (FB.IsLoggedIn)
        {
            FB.Logout();
        }
    }

    /// <summary>
    /// Posts a fixed link and picture with the given name, caption and description. The callback
    /// gets true only when CheckResult succeeds and the user did not cancel.
    /// </summary>
    public bool PostMessageToWall(string name, string caption, string description, FbPostCallback userCallback = null)
    {
        if (Enabled && FB.IsLoggedIn)
        {
            Facebook.FacebookDelegate callback = (FBResult result) =>
            {
                bool bCancelled = false;
                bool bSuccess = CheckResult(result, ref bCancelled);
                if (userCallback != null)
                {
                    userCallback(bSuccess && !bCancelled);
                }
            };

            FB.Feed(string.Empty, "http://www.studio.example/", name, caption, description,
                    "https://media.studio.example/icon_512.png",
                    string.Empty, string.Empty, string.Empty, string.Empty, null, callback);
        }

        return Enabled && FB.IsLoggedIn;
    }

    public bool PostMissionResultMessageToWall(int score, string mission, FbPostCallback userCallback = null)
    {
        // Only the mission name goes into the localized text; the title key is shared with the
        // other posts.
        return PostMessageToWall(Singleton<HdLocalizationManager>.Instance.Localize("Terminator"),
                                 string.Empty,
                                 Singleton<HdLocalizationManager>.Instance.LocalizeFormat("loc_fb_post_mission_result_text", mission),
                                 userCallback);
    }

    public bool PostLevelUpMessageToWall(int level, FbPostCallback userCallback = null)
    {
        return PostMessageToWall(Singleton<HdLocalizationManager>.Instance.Localize("Terminator"),
                                 string.Empty,
                                 Singleton<HdLocalizationManager>.Instance.LocalizeFormat("loc_fb_post_mission_result_text", "level"),
                                 userCallback);
    }

    public bool PostWeaponUnlockedMessageToWall(string weaponName, string weaponDesc, FbPostCallback userCallback = null)
    {
        return PostMessageToWall(Singleton<HdLocalizationManager>.Instance.Localize("Terminator"),
                                 string.Empty,
                                 Singleton<HdLocalizationManager>.Instance.LocalizeFormat("loc_fb_post_weapon_unlock_text", weaponName),
                                 userCallback);
    }

    public bool PostChallengeMessageToWall(string challengeDesc, FbPostCallback userCallback = null)
    {
        return PostMessageToWall(Singleton<HdLocalizationManager>.Instance.Localize("Challenge.Name"),
                                 Singleton<HdLocalizationManager>.Instance.Localize("Challenge.Caption"),
                                 challengeDesc,
                                 userCallback);
    }

    public bool PostPVEEventsLeaderboardRankToWall(string pveEventType, long rank, double score, FbPostCallback userCallback = null)
    {
        // The format arguments are event type, score and rank, in that order, so the localized
        // string's placeholders must follow that order.
        return PostMessageToWall(Singleton<HdLocalizationManager>.Instance.Localize("Terminator"),
                                 string.Empty,
                                 Singleton<HdLocalizationManager>.Instance.LocalizeFormat("loc_fb_post_leaderboard_text", pveEventType, score, rank),
                                 userCallback);
    }

    /// <summary>
    /// Sends an app request whose data argument is the literal "invite", and reports success the
    /// same way as PostMessageToWall.
    /// </summary>
    public bool InviteFriends(string strMessage, FbInviteCallback userCallback)
    {
        if (Enabled && FB.IsLoggedIn)
        {
            Facebook.FacebookDelegate callback = (FBResult result) =>
            {
                bool bCancelled = false;
                bool bSuccess = CheckResult(result, ref bCancelled);
                if (userCallback != null)
                {
                    userCallback(bSuccess && !bCancelled);
                }
            };

            FB.AppRequest(strMessage, null, null, null, null, "invite",
                          Singleton<HdLocalizationManager>.Instance.Localize("loc_fb_invite_game_title"), callback);
        }

        return Enabled && FB.IsLoggedIn;
    }

    public bool ChallengeFriends(string request, string notification, string dataFirst, string dataSecond, FbInviteCallback userCallback)
    {
        if (Enabled && FB.IsLoggedIn)
        {
            // The parts are joined with no separator, so "ch" + "A" + "B" gives "chAB"; the result
            // goes in the slot InviteFriends fills with "invite".
            notification = notification + dataFirst + dataSecond;

            Facebook.FacebookDelegate callback = (FBResult result) =>
            {
                bool bCancelled = false;
                bool bSuccess = CheckResult(result, ref bCancelled);
                if (userCallback != null)
                {
                    userCallback(bSuccess && !bCancelled);
                }
            };

            FB.AppRequest(request, null, null, null, null, notification,
                          Singleton<HdLocalizationManager>.Instance.Localize("loc_fb_invite_pve_title"), callback);
        }

        return Enabled && FB.IsLoggedIn;
    }

    /// <summary>
    /// Requests the user's friends filtered with installed=true, which asks only for friends who
    /// have the app. The callback is invoked even on error, with an ArrayList of FbFriend that is
    /// empty when the response is missing or cannot be parsed.
    /// </summary>
    public bool GetAppFriends(FbFriendsCallback userCallback)
    {
        if (Enabled && FB.IsLoggedIn)
        {
            Facebook.FacebookDelegate callback = (FBResult result) =>
            {
                // Errors are only logged; the text is still parsed in case it holds data.
                if (result != null && result.Error != null)
                {
                    AddMessage("GetAppFriends failed with error: " + result.Error);
                }

                ArrayList friends = new ArrayList();

                if (result != null && result.Text != null)
                {
                    object parsed = Facebook.MiniJSON.Json.Deserialize(result.Text);
                    // Needs the exact Dictionary<string, object> type; any subclass or other map
                    // type is rejected.
                    if (parsed != null && parsed.GetType() == typeof(Dictionary<string, object>))
                    {
                        Dictionary<string, object> dict = parsed as Dictionary<string, object>;
                        object data = null;
                        if (dict.TryGetValue("data", out data) && data != null)
                        {
                            IEnumerable entries = data as IEnumerable;
                            if (entries != null)
                            {
                                // The foreach casts each element, so every item in "data" must be
                                // a string-keyed dictionary.
                                foreach (Dictionary<string, object> entry in entries)
                                {
                                    FbFriend friend = new FbFriend();
                                    object value = null;
                                    // TryGetValue sets value to null when a key is missing, so no
                                    // field takes a value left over from the previous key.
                                    entry.TryGetValue("name", out value);
                                    friend.name = value as string;
                                    entry.TryGetValue("id", out value);
                                    friend.id = value as string;
                                    entry.TryGetValue("email", out value);
                                    friend.email = value as string;
                                    friends.Add(friend);
                                }
                            }
                            else
                            {
                                AddMessage("data is not a valid array.");
                            }
                        }
                    }
                    else
                    {
                        AddMessage("Result is not a valid dictionary.");
                    }
                }

                if (userCallback != null)
                {
                    userCallback(friends);
                }
            };

            Dictionary<string, string> formData = new Dictionary<string, string>();
            formData["installed"] = "true";
            FB.API("/me/friends", Facebook.HttpMethod.GET, callback, formData);
        }

        return Enabled && FB.IsLoggedIn;
    }

    public void OpenStore()
    {
        Main.Instance.Nui.OpenShopScreenWeapons();
    }

    public void OpenLTMInfoPanel()
    {
        Main.Instance.Nui.OpenMissionsScreenSelectLTM();
    }

    public void OpenArnoldTrial()
    {
    }

    public void OpenSpecialsPacks()
    {
        // Lists only packs visible at the player's current story tier and opens the shop on the
        // first one whose item is a PackShopItem; if there is none, nothing opens.
        int currentTier = Main.Instance.PlayerInfo.missions.storyTier;
        List<StoreConfigGroupItem> packs = Main.Instance.ShopData.storeConfig.FindGroupItems("packs")
            .Where(m => m.VisibleForCurrentTier(currentTier))
            .ToList();

        if (packs != null)
        {
            for (int i = 0; i < packs.Count; i++)
            {
                BaseShopItem item = packs[i].item;
                if (item is PackShopItem)
                {
                    Main.Instance.Nui.OpenShopScreenAndSelectItem("packs", item.id, Main.Instance.Nui.OpenHomeScreen);
                    break;
                }
            }
        }
    }

    public void MysteryBox()
    {
        // A null id opens the mystery box screen without picking a specific box.
        Main.Instance.Nui.OpenShopScreenMysteryBoxAndPickItem(null, Main.Instance.Nui.OpenHomeScreen);
    }

    public void VIPMysteryBox(string vipboxid)
    {
        Main.Instance.Nui.OpenShopScreenMysteryBoxAndPickItem(vipboxid, Main.Instance.Nui.OpenHomeScreen);
    }

    public void WeaponTypes(string weaponType)
    {
        Main.Instance.Nui.OpenShopScreenAndSelectItem(weaponType, string.Empty, Main.Instance.Nui.OpenHomeScreen);
    }

    public void GoldIAPs()
    {
        // The bank popup is not opened while the tutorial runs.
        if (!Tutorial.IsRunning())
        {
            BankPopup.Open(0);
        }
    }

    public void VIPEventScreen()
    {
        Main.Instance.Nui.OpenTierSpenderScreen(Main.Instance.Nui.OpenHomeScreen);
    }

    public void PvEEventScreen()
    {
        GlobalAssaultEventData eventData = Singleton<MissionManager>.Instance.GetSavedPVEEventData();
        // The PvE screen opens only when saved event data exists and passes IsValidEvent.
        if (eventData != null && eventData.IsValidEvent())
        {
            Main.Instance.Nui.OpenPvEScreen(Main.Instance.Nui.OpenHomeScreen);
        }
    }

    public void OpenWeaponsTabConsumables()
    {
        Main.Instance.Nui.OpenShopScreenItems();
    }

    public void OpenEventWeapon(string shopItemId)
    {
        Main.Instance.Nui.OpenShopScreen(shopItemId, Main.Instance.Nui.OpenHomeScreen);
    }

    /// <summary>
    /// Dispatches on the pending redirect type; arg is used only by VIPMysteryBox, WeaponTypes and
    /// EventWeapon. None and any unlisted value do nothing.
    /// </summary>
    public void RedirectToLocation(string arg)
    {
        switch (m_redirectLocation)
        {
            case PluginPlayHaven.PlayHavenRedirectType.Store:
                OpenStore();
                break;
            case PluginPlayHaven.PlayHavenRedirectType.LtmInfoPanel:
                OpenLTMInfoPanel();
                break;
            case PluginPlayHaven.PlayHavenRedirectType.ArnoldTrial:
                OpenArnoldTrial();
                break;
            case PluginPlayHaven.PlayHavenRedirectType.SpecialPacks:
                OpenSpecialsPacks();
                break;
            case PluginPlayHaven.PlayHavenRedirectType.MysteryBox:
                MysteryBox();
                break;
            case PluginPlayHaven.PlayHavenRedirectType.VIPMysteryBox:
                VIPMysteryBox(arg);
                break;
            case PluginPlayHaven.PlayHavenRedirectType.WeaponsTabConsumable:
                OpenWeaponsTabConsumables();
                break;
            case PluginPlayHaven.PlayHavenRedirectType.WeaponTypes:
                WeaponTypes(arg);
                break;
            case PluginPlayHaven.PlayHavenRedirectType.GoldIAPs:
                GoldIAPs();
                break;
            case PluginPlayHaven.PlayHavenRedirectType.VIPEventScreen:
                VIPEventScreen();
                break;
            case PluginPlayHaven.PlayHavenRedirectType.PvEEventScreen:
                PvEEventScreen();
                break;
            case PluginPlayHaven.PlayHavenRedirectType.EventWeapon:
                OpenEventWeapon(arg);
                break;
        }

        // Clearing the field after dispatch makes each redirect run once.
        m_redirectLocation = PluginPlayHaven.PlayHavenRedirectType.None;
    }

    /// <summary>
    /// Posts the score to the current user's scores; failures are only logged and the caller gets
    /// no callback.
    /// </summary>
    public bool PostScore(int score)
    {
        if (Enabled && FB.IsLoggedIn)
        {
            Facebook.FacebookDelegate callback = (FBResult result) =>
            {
                if (result != null && result.Error != null)
                {
                    AddMessage("Update score failed with error: " + result.Error);
                }
            };

            Dictionary<string, string> formData = new Dictionary<string, string>(1);
            formData["score"] = score.ToString();
            FB.API("/me/scores", Facebook.HttpMethod.POST, callback, formData);
        }

        return Enabled && FB.IsLoggedIn;
    }

    /// <summary>
    /// Reads the scores list for this app id; the delegate receives the deserialized JSON, or null
    /// when there is no text.
    /// </summary>
    public bool GetScores(OnScoresAvailable scoredDelegate)
    {
        if (Enabled && FB.IsLoggedIn)
        {
            Facebook.FacebookDelegate callback = (FBResult result) =>
            {
                if (result != null && result.Error != null)
                {
                    AddMessage("GetScores failed with error: " + result.Error);
                }

                object scores = null;
                if (result != null && result.Text != null)
                {
                    scores = Facebook.MiniJSON.Json.Deserialize(result.Text);
                }

                if (scoredDelegate != null)
                {
                    scoredDelegate(scores);
                }
            };

            Dictionary<string, string> formData = new Dictionary<string, string>(1);
            FB.API("/" + FB.AppId + "/scores", Facebook.HttpMethod.GET, callback, formData);
        }

        return Enabled && FB.IsLoggedIn;
    }

    /// <summary>
    /// Returns true for a null-free result with no error, empty text, or JSON with no cancel or
    /// error fields. For example, {"cancelled":true} sets bCancelled and returns false, and
    /// {"error_code":190} returns false. A null result also sets bCancelled. Parsed JSON that is
    /// not a dictionary returns false without a log line.
    /// </summary>
    private bool CheckResult(FBResult result, ref bool bCancelled)
    {
        bCancelled = false;
        bool bSuccess = false;

        if (result == null)
        {
            AddMessage("result = null. Cancelled.");
            bCancelled = true;
        }
        else if (result.Error != null)
        {
            AddMessage("Error occured: " + result.Error);
        }
        else if (result.Text == null || result.Text.Length == 0)
        {
            AddMessage("Empty result text.");
            // Empty text is treated as success, since there is nothing to report an error or a
            // cancel.
            bSuccess = true;
        }
        else if (result.Text != null)
        {
            AddMessage("result.Text = " + result.Text);
            object parsed = Facebook.MiniJSON.Json.Deserialize(result.Text);
            if (parsed != null)
            {
                Dictionary<string, object> dict = parsed as Dictionary<string, object>;
                if (dict != null)
                {
                    object cancelled = null;
                    if (dict.TryGetValue("cancelled", out cancelled) && cancelled is bool && (bool)cancelled)
                    {
                        AddMessage("User cancelled dialog.");
                        bCancelled = true;
                    }
                    else
                    {
                        object errorCode = null;
                        // A missing or null "error_code" falls back to the "error" key, so either
                        // form marks the result as failed.
                        if (!dict.TryGetValue("error_code", out errorCode) || errorCode == null)
                        {
                            dict.TryGetValue("error", out errorCode);
                        }

                        if (errorCode == null)
                        {
                            AddMessage("CheckResult succeeded. ");
                            bSuccess = true;
                        }
                        else
                        {
                            AddMessage("Error occured: Code = " + errorCode.ToString());
                            object errorMessage = null;
                            // The message likewise falls back from "error_message" to "error_msg";
                            // it is only logged.
                            if (!dict.TryGetValue("error_message", out errorMessage) || errorMessage == null)
                            {
                                dict.TryGetValue("error_msg", out errorMessage);
                            }

                            if (errorMessage != null)
                            {
                                AddMessage("Error Message = " + errorMessage.ToString());
                            }
                        }
                    }
                }
            }
        }

        return bSuccess;
    }

    private Dictionary<string, string> ParseFbAppLinkURL(string strURL)
    {
        string scheme = "fb" + FBSettings.AppId;
        strURL = UnityEngine.WWW.UnEscapeURL(strURL, Encoding.UTF8);

        int index = strURL.IndexOf(scheme);
        if (index < 0)
        {
            return null;
        }

        index = strURL.IndexOf("target_url");
        if (index < 0)
        {
            return null;
        }

        strURL = strURL.Substring(index);
        // The first "=" after "target_url" starts its value, and the first "?" inside that value
        // starts the query.
        index = strURL.IndexOf("=");
        if (index < 0)
        {
            return null;
        }

        strURL = strURL.Substring(index + 1);
        index = strURL.IndexOf("?");
        if (index < 0)
        {
            return null;
        }

        string query = strURL.Substring(index + 1);
        string[] pairs = query.Split(new string[] { "&" }, StringSplitOptions.RemoveEmptyEntries);
        if (pairs != null)
        {
            Dictionary<string, string> parameters = new Dictionary<string, string>();
            string[] separator = new string[] { "=" };
            foreach (string pair in pairs)
            {
                string[] keyValue = Util.Split(pair, separator);
                // A pair needs at least two pieces from Util.Split; only the first two are kept as
                // key and value.
                if (keyValue != null && keyValue.Length >= 2)
                {
                    // Dictionary.Add throws on a repeated key, so a query naming the same key
                    // twice fails here.
                    parameters.Add(keyValue[0], keyValue[1]);
                }
            }
            return parameters;
        }

        return null;
    }

    private void SetupDeepLinking()
    {
        FB.GetDeepLink((FBResult result) =>
        {
            if (result != null)
            {
                bool bHandled = false;

                // When the plugin is disabled, app-link parsing is skipped and the scheme form is
                // still tried.
                if (Enabled)
                {
                    AddMessage("DeepLink URL: " + result.Text);
                    Dictionary<string, string> parameters = ParseFbAppLinkURL(result.Text);
                    AddMessage("Target URL params:");
                    if (parameters != null)
                    {
                        foreach (KeyValuePair<string, string> parameter in parameters)
                        {
                            HdDebug.Log(string.Format("{0} = {1}", parameter.Key, parameter.Value));
                        }
                        bHandled = true;
                    }
                }

                if (!bHandled)
                {
                    string[] parts = result.Text.Split(new string[] { "://" }, StringSplitOptions.None);
                    if (parts != null && parts.Length >= 2 && parts[0] == FacebookURlScheme)
                    {
                        // Only the first piece after the type name is passed on, so
                        // "MysteryBox:a:b" gives "a".
                        string[] location = parts[1].Split(new char[] { ':' });
                        PluginPlayHaven.PlayHavenRedirectType redirectType;
                        EnumUtils.stringToEnum<PluginPlayHaven.PlayHavenRedirectType>(location[0], out redirectType);
                        m_redirectLocation = redirectType;
                        if (location.Length > 1)
                        {
                            RedirectToLocation(location[1]);
                        }
                        else
                        {
                            RedirectToLocation(string.Empty);
                        }
                    }
                }
            }
        });
    }

    private static bool CheckNetworkConnection()
    {
        // Only NotReachable counts as offline; any other reachability value is treated as
        // connected.
        bool connected = App.Instance.GetNetworkReachability() != UnityEngine.NetworkReachability.NotReachable;
        return connected;
    }
}

/// <summary>
/// Filled by GetAppFriends; a field is null when the response lacks that key or its value is not a
/// string.
/// </summary>
public class FbFriend
{
    public string name;
    public string id;
    public string email;
}
