/*
 * Fills a scrolling text page with the localized credits text after the base Init has built the
 * label.
 */
using UnityEngine;

public class CreditsContainer : PausePopupContainerWithText
{
    public override void Init(PausePopup parentWindow, float width, float height)
    {
        base.Init(parentWindow, width, height);

        SetText(Singleton<HdLocalizationManager>.Instance.Localize("loc_option_credits_text"));
    }
}
