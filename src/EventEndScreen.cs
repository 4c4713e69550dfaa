/*
 * Event-finished window. Init grants the mission event's reward and shows the event logo, a title
 * and a message chosen by whether the reward is real, adding a reward plate below when it is.
 * Activation switches Home to the map view and locks map dragging, deactivation unlocks dragging
 * again, and the OK button returns to the home screen.
 */
using UnityEngine;

public class EventEndScreen : BaseHomeScreen
{
    [SerializeField] UILabel _title;
    [SerializeField] UILabel _info;
    [SerializeField] UITexture _eventLogo;
    [SerializeField] UIMainButton _okButton;

    public static EventEndScreen Open()
    {
        return NUIWindow.Open<EventEndScreen>();
    }

    protected override bool IsWithHomeOverlay()
    {
        return false;
    }

    void Awake()
    {

    }

    void Start()
    {
        _okButton.onClick = (() => { Main.Instance.Nui.OpenHomeScreen(); });
        _okButton.SetText(Singleton<HdLocalizationManager>.Instance.Localize("generic_ok"));
    }

    public void Init()
    {
        var missionEvent = Main.Instance.Data.missionEvent;
        // The flag is read before Reward() runs, so the message and the plate follow its value
        // from before that call. Each call to Init invokes Reward() again.
        var isRewardReal = missionEvent.isRewardReal;
        missionEvent.Reward();
        UIUtil.SetTexture(_eventLogo, Main.Instance.Data.missionEvent.logoImageTexture);
        _title.text = Singleton<HdLocalizationManager>.Instance.Localize("loc_event_finished_title");
        _info.text = isRewardReal ? Singleton<HdLocalizationManager>.Instance.Localize("loc_event_finished_message") : Singleton<HdLocalizationManager>.Instance.Localize("loc_event_finished_reward");
        if(isRewardReal)
        {
            var plate = AttachElement<EventMissionRewardPlate>(cachedTransform);
            // The plate sits at local y -158 and shows the event's reward value and currency, with
            // no item.
            Util.SetLocal(plate.cachedTransform, 0, -158, 0);
            var reward = new MissionReward(missionEvent.rewardValue, missionEvent.rewardCurrency, null);
            plate.Init(reward, true);
        }
    }

    protected override void OnActivate()
    {
        base.OnActivate();
        // Map dragging stays locked while this window is up. OnDeactivate restores it only when
        // Home.instance is not null.
        Home.instance.SwitchView(Home.Views.Map);
        Home.instance.mapView.mapCamera.dragEnabled = false;
    }

    protected override void OnDeactivate()
    {
        base.OnDeactivate();
        
        if(Home.instance != null)
        {
            Home.instance.mapView.mapCamera.dragEnabled = true;
        }
    }
}
