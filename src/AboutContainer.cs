/*
 * Fills a scrolling text page with localized About text that embeds the app version, the build tag
 * and the engine version.
 */
using UnityEngine;
using UnityEngine.SocialPlatforms;

public class AboutContainer : PausePopupContainerWithText
{
    public override void Init(PausePopup parentWindow, float width, float height)
    {
        base.Init(parentWindow, width, height);

		// The version name and the build tag go on separate lines.
		string version = AJavaTools.GameInfo.GetVersionName() + "\nTag:" + AJavaTools.Properties.GetBuildTag();

        SetText(Singleton<HdLocalizationManager>.Instance.LocalizeFormat("loc_option_about_text", version, Application.unityVersion));
    }
}
