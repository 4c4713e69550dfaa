/*
 * Shows a diagnostic page, reached through the hidden close-button gesture in PausePopup. It lists
 * the build tag, bundle id, engine version and analytics user id, followed by fixed service
 * configuration strings.
 */
using UnityEngine;

public class SecretContainer : PausePopupContainerWithText
{
    public override void Init(PausePopup parentWindow, float width, float height)
    {
        // The text width grows by 250 only in the game scene.
        base.Init(parentWindow, width + (SceneLoader.IsGameScene() ? 250 : 0), height);
        
        // Turns the close button on even in the game scene, where PausePopup otherwise disables
        // it.
        parentWindow.closeButtonEnabled = true;

        string info = string.Empty;

        info += "\nBuild tag: " + Zenmetor.UnityBuildSystem.BuildInfo.buildTag;
        info += "\nBundle Id: " + Zenmetor.UnityBuildSystem.BuildInfo.bundleId;
        info += "\nUnity version: " + Application.unityVersion;

        info += "\nPH Token: YOUR_PLAYHAVEN_TOKEN";
        info += "\nPH Secret: YOUR_PLAYHAVEN_SECRET";
        info += "\nKontagent key: YOUR_KONTAGENT_KEY";
        info += "\nKontagent user ID: " + Zenmetor.Kontagent.Kontagent.GetUserID();
        info += "\nAssetBundles url: http://assets.example/game-stage";
        info += "\nAdColony AppID: YOUR_ADCOLONY_APP_ID";
        info += "\nAdColony Zone: YOUR_ADCOLONY_ZONE_ID";
        info += "\nChartBoost AppID: YOUR_CHARTBOOST_APP_ID";
        info += "\nChartBoost AppSign: YOUR_CHARTBOOST_APP_SIGNATURE";
        info += "\nMAT Advertiser ID: YOUR_MAT_ADVERTISER_ID";
        info += "\nMAT Conversion Key: YOUR_MAT_CONVERSION_KEY";
        info += "\nFacebook App ID: YOUR_FACEBOOK_APP_ID";
        info += "\nFacebook App Secret: YOUR_FACEBOOK_APP_SECRET";
        info += "\nRate me url: market://details?id=com.example.game";
        info += "\nAndroid market key: YOUR_ANDROID_MARKET_KEY";
        
        SetText(info);
        
        // Activation runs again here, after the text has been set.
        base.OnActivate();
    }

    /// <summary>
    /// This empty override means the base deactivation does not run for this page.
    /// </summary>
    protected override void OnDeactivate()
    {

    }
}
