/*
 * Fills a scrolling text page with localized privacy text; PausePopup's privacy menu item opens a
 * web page instead of this page.
 */
using UnityEngine;

public class PrivacyContainer : PausePopupContainerWithText
{
    public override void Init(PausePopup parentWindow, float width, float height)
    {
        base.Init(parentWindow, width, height);

		SetText(Singleton<HdLocalizationManager>.Instance.Localize("IDS_PRIVACY_DIALOG_TEXT"));
    }
}
