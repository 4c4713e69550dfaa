/*
 * Drives the home screen. Awake publishes the instance in a static field and OnDestroy clears it.
 * SwitchView toggles the two child views. Start restores purchases, enables the UI camera's audio
 * listener and starts a coroutine. Update fires a one-time launch placement and requests menu
 * music once.
 */
using UnityEngine;



public class Home : MonoBehaviourExt 
{
	public static Home instance;
	public enum Views
	{
		Robocop,
		Map,
		OnlyBack,
		None,
	}

	public HomeRobocopView robocopView;
	public HomeMapView mapView;
	public static bool adColonyVideoIsPlaying = false;

	public static bool Exists()
	{
		return instance != null;
	}

	public void SwitchView(Views view)
	{
		// OnlyBack keeps the robocop view object active but passes false to ShowRobocop. Map and
		// None deactivate the object.
		robocopView.gameObject.SetActive(view == Views.Robocop || view == Views.OnlyBack);
		robocopView.ShowRobocop(view == Views.Robocop);
		mapView.gameObject.SetActive(view == Views.Map);
		// The back panel is refreshed only after the activation above, and only when the view is
		// active.
		if (robocopView.gameObject.activeSelf)
		{
			robocopView.backPanel.Refresh();
		}
	}

	void Awake()
	{
		instance = this;
		LogTo("Home");
		log.SetLevel(20);
		mapView.gameObject.SetActive(false); // because map view is active in the editor
	}
	
	void Start()
	{		
		PluginIap._iap.RestoreCompletedTransactions();

		StartCoroutine(DynamicContentCoroutine());

		AudioListener listener = Main.Instance.Nui.uiCamera.GetComponent<AudioListener>();
		if(listener != null)
		{
			listener.enabled = true;
		}
	}

	public bool _musicIsPlaying = false;
	public bool _playingCutSceneMusic = false;

	void Update()
	{	
		// The flag lives on App, not on Home, so the placement shows once per flag reset rather
		// than once per Home instance.
		if(!App.PlayHavenGameLaunch == true)
		{		
			Singleton<PluginManager>.Instance.PlayHaven.ShowPlacement("game_launch", true);
			App.PlayHavenGameLaunch = true;
		}		

		// The flag is set before the request, so BGM is asked for on a single frame. A cutscene
		// track blocks the request, and clearing both flags makes the next frame ask again.
		if(!_musicIsPlaying && !_playingCutSceneMusic)
		{
			_musicIsPlaying = true;
			Main.Instance.WaitForLoadingAndPlayBGM("T5_BGM_main_menu");
		}

		
		if (Util.DoRarely(this, "upgrades_notify", 1f))
		{			
		}

	}

	private System.Collections.IEnumerator DynamicContentCoroutine()
	{
		yield return null;
	}

	/// <summary>
	/// Credits the points as hard currency and logs the conversion (50 points logs hard_50). It
	/// then opens a localized popup whose one button passes a null action.
	/// </summary>
	void OnTapjoyPointsReceived(int points)
	{
		Main.Instance.PlayerInfo.stats.EarnMoney("hard", points, "Tapjoy", "Reward");
		
		GameAnalytics.LogAdConversion("Tapjoy", "hard_" + points);
		
		InfoPopup popup = InfoPopup.Open();
		popup.Init(Singleton<HdLocalizationManager>.Instance.Localize("loc_claim_reward_title"), Singleton<HdLocalizationManager>.Instance.LocalizeFormat("loc_claim_reward_message", UIUtil.FormatHcCurrencyString(points, true)));
		popup.AddButton(Singleton<HdLocalizationManager>.Instance.Localize("loc_claim_reward_button_text"), UIMainButton.Style.Normal, null);
	}

	void OnDestroy()
	{
		// Clearing the field makes Exists report false once this Home is gone.
		instance = null;
	}

}

/* EOF */
