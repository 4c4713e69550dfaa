/*
 * Opens the home screen if needed and marks a special tutorial as running. Every frame it finds
 * the home screen, it hides three buttons and disables Settings. After more than 0.2 seconds of
 * such frames, it moves on to the base-button step.
 */
using UnityEngine;

public class TutorialScript_HowToUseMenuPartBase_HomeScreenStart : TutorialScript
{
    private HomeScreen _homeScreen;
    private float _timer = 0;

    private void Start()
	{
	    if (Main.Instance.Nui.windowManager.FindActiveWindowOfType<HomeScreen>() == null)
		{
			Main.Instance.Nui.OpenHomeScreen();
		}
		
		Tutorial.IsRunningSpecialTutorial = true;
    }

    private void Update()
    {
        _homeScreen = Main.Instance.Nui.windowManager.FindActiveWindowOfType<HomeScreen>();

        if (_homeScreen != null)
        {            
            _homeScreen.ArnoldPackButton.gameObject.SetActive(false);
            _homeScreen.GlobalAssaultEventButton.gameObject.SetActive(false);
            _homeScreen.tierSpenderButton.gameObject.SetActive(false);
            _homeScreen.SettingsButton.isDisabled = true;

            // The timer advances only on frames where a HomeScreen is found, so time spent before
            // the screen appears does not count towards the 0.2 seconds.
            _timer += Time.deltaTime;

            if (_timer > 0.2f)
            {
                Next<TutorialScript_HowToUseMenuPartBase_BaseButtonClick>();
            }
        }
    }
}
