/*
 * Holds the game's shared events as public delegate fields, one per kind of occurrence, which
 * publishers invoke and listeners add handlers to. Each field starts as an empty anonymous
 * delegate, so a publisher can invoke it with no null check and no listener attached. Parameters
 * carry the participants of the event, such as attacker, victim and damage for combat events.
 */
using System;

public class Events
{
	public Action onAppSuspended = delegate
	{
	};

	public Action onAppRestored = delegate
	{
	};

	public Action<float> onZoomSliderChanged = delegate
	{
	};

	public Action<Character, Weapon> onWeaponShot = delegate
	{
	};

	public Action<Character, Consumable> onConsumed = delegate
	{
	};

	public Action<Character, Character, DamageInfo> onDamage = delegate
	{
	};

	public Action<Character, Character, DamageInfo> onKill = delegate
	{
	};

	public Action<Character, Destructible, DamageInfo> onDestroy = delegate
	{
	};

	public Action<Character> onSpawn = delegate
	{
	};

	public Action<Destructible> onSpawnDestructible = delegate
	{
	};

	public Action<Task> onTaskChanged = delegate
	{
	};

	public Action<Task> onTaskCompleted = delegate
	{
	};

	public Action<int> onStageStarted = delegate
	{
	};

	public Action<int> onStageCompleted = delegate
	{
	};

	public Action<MissionDataAndEventInfo> onMissionInitiated = delegate
	{
	};

	/// <summary>
	/// Unlike onMissionFinished below, this one takes MissionDataAndEventInfo and its own nested
	/// Difficulty type.
	/// </summary>
	public Action<Mission1.ExitReason, MissionDataAndEventInfo, MissionDataAndEventInfo.Difficulty> onMissionCompleted = delegate
	{
	};

	public Action<MissionData> onMissionStarted = delegate
	{
	};

	public Action<Mission1.ExitReason, MissionData, Mission.Difficulty> onMissionFinished = delegate
	{
	};

	public Action<bool, int, decimal> onIapPurchased = delegate
	{
	};

	public Action<string> onItemPurchased = delegate
	{
	};

	public Action<float> onScanModeStarted = delegate
	{
	};

	public Action<float> onScanModeStopped = delegate
	{
	};

	public Action<int> onFpsDecreased = delegate
	{
	};

	public Action<int> onFpsIncreased = delegate
	{
	};

	/// <summary>
	/// The two int arguments are passed to listeners as they are; their meaning is fixed by whoever
	/// invokes the event.
	/// </summary>
	public Action<int, int> onHardCurrencyChanged = delegate
	{
	};

	public Action<int, int> onSoftCurrencyChanged = delegate
	{
	};

	public Action<int, int> onRpChanged = delegate
	{
	};

	public Action<float, float> onEnergyChanged = delegate
	{
	};

	public Action onVideoDone = delegate
	{
	};

	public Action onCameraLateUpdate = delegate
	{
	};

	public Action<string, UpgradesSave.Upgrade> onUpgradeCompleted = delegate
	{
	};

	public Action<string, BaseDefenseUpgradeNode> onBaseDefenceUpgradeCompleted = delegate
	{
	};

	public Action OnGameStarted = delegate
	{
	};

	public Action<GameFeature> onGameFeatureAppeared = delegate
	{
	};

	public Action onFinishTutorial = delegate
	{
	};

	public Action onFinishUpgradeTutorial = delegate
	{
	};

	public Action onFinishResistanceBaseTutorial = delegate
	{
	};

	/// <summary>
	/// Values passed to onGameFeatureAppeared to say which feature became available.
	/// </summary>
	public enum GameFeature
	{
		BreakthroughPopup,
		EasyChallengeMission,
		MediumChallengeMission,
		HardChallengeMission,
		DailyMission,
		HostageMission,
		OnslaughtMission,
		SurvivalMission
	}
}
