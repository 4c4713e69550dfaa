/*
 * Shows a reminder for the mission event with the event logo or a fallback icon, a reward plate
 * for the last event mission, and a countdown. Init fills the view and calls Update at once, so
 * the timer is set before the first frame. While the screen is active, Home shows the map view
 * with map dragging turned off.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class EventReminderScreen : BaseHomeScreen
{
	[SerializeField]
	private UISprite _icon;

	[SerializeField]
	private UITexture _eventLogo;

	[SerializeField]
	private UILabel _title;

	[SerializeField]
	private UILabel _info;

	[SerializeField]
	private UILabel _bottomText;

	[SerializeField]
	private UILabel _timerLabel;

	[SerializeField]
	private UIMainButton _yesButton;

	[SerializeField]
	private UIMainButton _noButton;

	public static EventReminderScreen Open()
	{
		return NUIWindow.Open<EventReminderScreen>();
	}

	protected override bool IsWithHomeOverlay()
	{
		return false;
	}

	private void Start()
	{
	}

	public void Init()
	{
		UIUtil.SetTexture(_eventLogo, Main.Instance.Data.missionEvent.logoImageTexture);
		// The icon is only a fallback, shown when the event gives no logo texture.
		UIUtil.SetActive(_icon, !_eventLogo.mainTexture);
		// Last throws when no mission is an event, so Init needs at least one event mission.
		MissionData missionData = Main.Instance.Data.missions.Where((KeyValuePair<string, MissionData> p) => p.Value.IsEvent()).Select((KeyValuePair<string, MissionData> p) => p.Value).Last();
		EventMissionRewardPlate eventMissionRewardPlate = AttachElement<EventMissionRewardPlate>(cachedTransform);
		Util.SetLocal(eventMissionRewardPlate.cachedTransform, -300f, -130f, 0f);
		MissionReward missionReward = new MissionReward(Mission1.ExitReason.Success, missionData, Mission.Difficulty.Easy);
		eventMissionRewardPlate.Init(missionReward, true);
		Update();
	}

	protected override void OnActivate()
	{
		base.OnActivate();
		Home.instance.SwitchView(Home.Views.Map);
		Home.instance.mapView.mapCamera.dragEnabled = false;
	}

	protected override void OnDeactivate()
	{
		base.OnDeactivate();
		if ((bool)Home.instance)
		{
			Home.instance.mapView.mapCamera.dragEnabled = true;
		}
	}

	private void Update()
	{
		EventData missionEvent = Main.Instance.Data.missionEvent;
		// Before the event starts, the timer counts down to its start; once it runs, it counts
		// down to its end.
		TimeSpan timeSpan = ((!missionEvent.IsRunning()) ? missionEvent.timeTillStart : missionEvent.timeLeft);
		_timerLabel.text = Util.ToRBCStyleString(timeSpan, true) + " " + HdLocalizationManager.Instance.Localize("LEFT");
	}
}
