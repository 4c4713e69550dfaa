/*
 * Points the tip at the home overlay's back button. On the shop screen it replaces the back action
 * with a handler that undoes the shop locks. That handler opens the missions screen, re-enables
 * the upgrade button and moves to the Play step.
 */
using UnityEngine;

public class TutorialScript_HowToUseMenuNew_ShopScreenPart5 : TutorialScript
{
	private bool _backButtonActionRestored;

    private void Awake()
    {
    }

    private void Start()
	{
        HomeOverlay homeOverlay = Main.Instance.Nui.windowManager.FindActiveWindowOfType<HomeOverlay>();
		if (homeOverlay)
		{
			// The back button is looked up by the child path "TopLeft/BackButton"; if that path
			// does not exist, Find returns null.
			Transform button = homeOverlay.transform.Find("TopLeft/BackButton");
			Main.Instance.Tutorial.tip.SetTarget(button, TutorialTip.Side.Bottom);
		}
		
		ShopScreen shopScreen = Main.Instance.Nui.windowManager.FindActiveWindowOfType<ShopScreen>();
		if (shopScreen && !_backButtonActionRestored)
		{
			_backButtonActionRestored = true;
            GameAnalytics.LogTutorialStepCompleted(Tutorial.Step.SniperBack);

			shopScreen.SetBackButtonAction(delegate()
			{
                // The drag list and secondary-ammo collider were disabled in the PressBuy step;
                // this is where they are restored.
                shopScreen.EnableDragList(true);
                shopScreen.GetSecondaryAmmoButton().collider.enabled = true;
                Main.Instance.Tutorial.tip.Hide();
                
				Main.Instance.Nui.OpenMissionsScreen();
                UIBaseButton buyButton = shopScreen.GetUpgradeButton();
                buyButton.isDisabled = false;

                this.Next<TutorialScript_HowToUseMenuNew_MissionSelection_Play>();
			});
		}
	}
}
