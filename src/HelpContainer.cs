/*
 * Fills a scrolling text page with localized help text, though PausePopup launches the help
 * service instead of attaching this page.
 */
using UnityEngine;

public class HelpContainer : PausePopupContainerWithText
{
    public override void Init(PausePopup parentWindow, float width, float height)
    {
        base.Init(parentWindow, width, height);

		SetText(Singleton<HdLocalizationManager>.Instance.Localize("loc_option_help_text"));
    }
}
