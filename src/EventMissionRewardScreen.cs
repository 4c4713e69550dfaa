/*
 * Event mission reward window. Init reads the last mission reward from AppGame, sets both titles,
 * picks a tip by reward kind and attaches a reward plate. Activation and deactivation lock and
 * unlock map dragging, as EventEndScreen does, and OK returns to the home screen.
 */
using UnityEngine;

public class EventMissionRewardScreen : BaseHomeScreen
{
    [SerializeField] UILabel _title2;
    [SerializeField] UILabel _title;
    [SerializeField] UILabel _info;
    [SerializeField] UIMainButton _okButton;

    public static EventMissionRewardScreen Open()
    {
        return NUIWindow.Open<EventMissionRewardScreen>();
    }

    protected override bool IsWithHomeOverlay()
    {
        return false;
    }

    void Start()
    {
        _okButton.onClick = () => { Main.Instance.Nui.OpenHomeScreen(); };
        _okButton.SetText(Singleton<HdLocalizationManager>.Instance.Localize("generic_ok"));
    }

    public void Init()
    {
        MissionReward reward = Main.Instance.AppGame.lastMissionReward;

        _title.text = Singleton<HdLocalizationManager>.Instance.Localize("loc_event_reward_title");
        _title2.text = Singleton<HdLocalizationManager>.Instance.Localize("loc_event_reward_won");

        // Weapons get message1 and consumables get upgrade_tip1. Every other case, including
        // currency rewards with no item, gets upgrade_tip2.
        if(reward.item != null && reward.item is WeaponShopItem)
        {
            _info.text = Singleton<HdLocalizationManager>.Instance.Localize("loc_event_reward_message1");
        }
        else if (reward.item != null && reward.item is ConsumableShopItem)
        {
            _info.text = Singleton<HdLocalizationManager>.Instance.Localize("loc_event_reward_upgrade_tip1");
        }
        else
        {
            _info.text = Singleton<HdLocalizationManager>.Instance.Localize("loc_event_reward_title_upgrade_tip2");
        }

        var plate = AttachElement<EventMissionRewardPlate>(cachedTransform);
        // This plate is placed at local y 80, whereas EventEndScreen places its plate at -158.
        Util.SetLocal(plate.cachedTransform, 0, 80, 0);
        plate.Init(reward, true);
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
       
        // The drag reset is skipped when Home.instance is null, so OnDeactivate still completes in
        // that case.
        if(Home.instance != null)
        {
            Home.instance.mapView.mapCamera.dragEnabled = true;
        }
    }
}
