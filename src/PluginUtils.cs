/// <summary>
/// Static helpers that forward game events to plugins taken from the PluginManager singleton, and
/// filter placement names before they reach the placement queue. They go through the manager's
/// typed accessors, several of which assert that initialisation has finished, so these calls belong
/// after the configuration load.
/// </summary>
public static class PluginUtils
{
	static PluginUtils()
	{
	}

    public static void TrackPurchase(string productId,
                                     string transactionId,
                                     string receipt,
                                     PluginIap.Result result)
    {
        // Retrieve needed plugins
        PluginManager pluginMan = Singleton<PluginManager>.Instance;

        // Track purchases
        if (result == PluginIap.Result.Success)
        {
            // Only a successful purchase reaches these three trackers, while the tracking request
            // below is sent for every result, cancel and failure included.
            pluginMan.Facebook.LogPurchase(productId);
            pluginMan.Adjust.TrackSuccessfulPurchase(productId);
            pluginMan.Kontagent.RevenueTracking(productId);
        }
        pluginMan.PlayHaven.SendIapTrackingRequest(productId, result);
    }

    public static void TrackTutorialStart()
    {
    }

    public static void TrackTutorialComplete()
    {
        PluginManager pluginMan = Singleton<PluginManager>.Instance;

        pluginMan.Adjust.TrackTutorialComplete();
    }

    public static void ShowPlacement(string placementName)
    {
        const string kMissionPrefix = "mission";

        // Retrieve needed plugins
        PluginManager pluginMan = Singleton<PluginManager>.Instance;

        // While suppression is on, tutorial_end clears it and is then shown itself. The prefix
        // test is case-sensitive, so mission_fail is dropped but Mission_fail is not.
        if (sSuppressMissionPlacement == true)
        {
            // Always cancel suppression once tutorial ends
            if (placementName == "tutorial_end")
            {
                sSuppressMissionPlacement = false;
            }
            else
            {
                // Suppress all mission placements
                int prefixCount = kMissionPrefix.Length;
                // A name shorter than the prefix, for example "end" (3 characters against 7),
                // is not a mission placement.
                if (placementName.Length >= prefixCount &&
                    placementName.Substring(0, prefixCount) == kMissionPrefix)
                {
                    return;
                }
            }
        }

        pluginMan.PlayHaven.ShowPlacement(placementName);
    }

    public static void TrackInsufficientFundsHc()
    {
        ShowPlacement("insufficient_funds_hc");
    }

    public static void TrackMissionFailed()
    {
        
    }

    public static void TrackMissionCompleted()
    {
        
    }

    /// <summary>
    /// Static bool, so it starts false and suppression begins switched off.
    /// </summary>
    private static bool sSuppressMissionPlacement;
}
