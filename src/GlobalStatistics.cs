/*
 * Keeps lifetime player statistics and updates them from mission start, mission finish and upgrade
 * events. Statistics.Init hooks three handlers onto the shared Events object. A mission start
 * creates a fresh MissionStatistics and starts its tracking. A mission finish bumps the success or
 * failure counters, builds a placement id from them, stops the per-mission tracking and merges it
 * into the player's statistics. GlobalStatistics is not stored here; it is read from the player
 * info on each access, so every handler writes into the instance the player info currently holds.
 */
using UnityEngine;

public class GlobalStatistics : MissionStatistics
{
	public string lastMissionId;
	public int missionsCompleted;
	public int missionsFailed;
	/// <summary>
	/// Keyed by mission type name. These per-class maps, and the per-id map below, add an entry
	/// with 1 the first time a key is seen and increment it afterwards.
	/// </summary>
	public XmlDictionary<string, int> missionsCompletedByClass = new XmlDictionary<string, int>();
	public XmlDictionary<string, int> missionsFailedByClass = new XmlDictionary<string, int>();
	public XmlDictionary<string, int> missionsFailedById = new XmlDictionary<string, int>();
	public int missionsPlayed;
	public int dailyMissionWeapon;
	public int iapsPurchased;
	public XmlDictionary<string, int> iapsPurchasedById = new XmlDictionary<string, int>();
	public int sessionId;	
	public int lastTutorialStepId = -1;
	public XmlDictionary<string, string> lastUpgrade = new XmlDictionary<string, string>();
	public int numRateMePrompts;
	public int numRateMeAcceptances;
	public int accumulatedTotalScore;
	public int previousMaximumTotalScore;
	public XmlDictionary<string, int> adCount = new XmlDictionary<string, int>();

	public GlobalStatistics()
	{
	}

	public void ReportIAPPurchased( IAPShopItem iapShopItem )
	{
		iapsPurchased++;

		// The first purchase of an id adds it with 1, and later purchases increment it;
		// iapsPurchased counts all ids together.
		if( iapsPurchasedById.ContainsKey( iapShopItem.id ) ) iapsPurchasedById[iapShopItem.id] = iapsPurchasedById[iapShopItem.id] + 1;
		else iapsPurchasedById.Add( iapShopItem.id, 1 );
	}
	
	public int GetAdCountByType(string adType) {
		int val = 0;
		// An unknown ad type reads as 0 instead of throwing.
		if( adCount.TryGetValue(adType, out val) )
		{
			return val;
		}

		return 0;
	}

	public int GetAdFreqByType(string adType) {
		int val = GetAdCountByType(adType);
		// Gives hours played per ad shown: playingTime is divided by 3600 to get hours, then by
		// the count, and truncated to int. With 7200 seconds and 4 ads that is 2 / 4 = 0.5, which
		// becomes 0. A zero count returns 0 instead of dividing by zero.
		return val == 0 ? 0 : (int)(Main.Instance.PlayerInfo.stats.playingTime / 3600.0f / val);
	}

	public void SetAdCountByType(string adType, int val) {
		adCount[adType] = val;
	}
	
	public void AddAdCountByType(string adType, int val) {
		// A missing type starts from 0, so adding 2 to an unseen type stores 2.
		adCount[adType] = GetAdCountByType(adType) + val;
	}
}

public class Statistics
{
	public Statistics()
	{
		HdDebug.Log( "App.Statistics" );
	}

	public GlobalStatistics globalStatistics
	{
		// Not cached, so a replaced statistics object on the player info is picked up on the next
		// access.
		get { return Main.Instance.PlayerInfo.statistics.globalStatistics; }
	}

	/// <summary>
	/// Replaced by a new instance at every mission start, and null until the first one, which
	/// OnMissionFinished relies on having happened.
	/// </summary>
	public MissionStatistics missionStatistics { get; private set; }

	public void Init( Events events )
	{
		events.onMissionInitiated += OnMissionStarted;
		events.onMissionCompleted += OnMissionFinished;
		events.onUpgradeCompleted += OnUpgradeCompleted;
	}

	private void OnDestroy()
	{
		if( Main.Exists )
		{
			Main.Instance.Events.onMissionInitiated -= OnMissionStarted;
			Main.Instance.Events.onMissionCompleted -= OnMissionFinished;
			Main.Instance.Events.onUpgradeCompleted -= OnUpgradeCompleted;
		}
	}

	private void OnUpgradeCompleted( string entityId, UpgradesSave.Upgrade upgradeData )
	{
		globalStatistics.lastUpgrade[entityId] = upgradeData.GetNodeData().GetUpgradeType().ToString();
	}

	private void OnMissionStarted( MissionDataAndEventInfo mission )
	{
		missionStatistics = new MissionStatistics();
		missionStatistics.OnMissionStarted();

		globalStatistics.lastMissionId = mission.MissionId;
		globalStatistics.missionsPlayed++;
	}

	private void OnMissionFinished( Mission1.ExitReason reason, MissionDataAndEventInfo mission, MissionDataAndEventInfo.Difficulty difficulty )
	{

		// Cleared first so the previous mission's id does not linger; it is set again once the
		// counters below are updated.
		Main.Instance.PlayerInfo.missions.lastMissionPlayhavenPlacement = string.Empty;

		if( Mission1.IsSuccess( reason ) )
		{
			globalStatistics.missionsCompleted++;

			// Counters are incremented before GetPlayhavenPlacementId runs, so the id counts the
			// mission just finished. A reason that is neither success nor failure changes no
			// counter.
			if( globalStatistics.missionsCompletedByClass.ContainsKey( mission.MissionType.ToString() ) ) globalStatistics.missionsCompletedByClass[mission.MissionType.ToString()] = globalStatistics.missionsCompletedByClass[mission.MissionType.ToString()] + 1;
			else globalStatistics.missionsCompletedByClass.Add( mission.MissionType.ToString(), 1 );
		}
		else if( Mission1.IsFailure( reason ) )
		{
			globalStatistics.missionsFailed++;

			if( globalStatistics.missionsFailedByClass.ContainsKey( mission.MissionType.ToString() ) ) globalStatistics.missionsFailedByClass[mission.MissionType.ToString()] = globalStatistics.missionsFailedByClass[mission.MissionType.ToString()] + 1;
			else globalStatistics.missionsFailedByClass.Add( mission.MissionType.ToString(), 1 );

			if( globalStatistics.missionsFailedById.ContainsKey( mission.MissionId ) ) globalStatistics.missionsFailedById[mission.MissionId] = globalStatistics.missionsFailedById[mission.MissionId] + 1;
			else globalStatistics.missionsFailedById.Add( mission.MissionId, 1 );
		}

		Main.Instance.PlayerInfo.missions.lastMissionPlayhavenPlacement = GetPlayhavenPlacementId( mission, reason );

		// Stops event tracking and the timer before the merge; OnMissionExit also zeroes
		// robotsDismembered and headShots, so those two reach the merge as 0.
		missionStatistics.OnMissionExit();

		Main.Instance.PlayerInfo.statistics.Merge( missionStatistics );
	}

	private string GetPlayhavenPlacementId(MissionDataAndEventInfo mission, Mission1.ExitReason reason) {

		int numPreviousSuccessesOfThisClass = 0;
		int numPreviousFailuresOfThisClass = 0;
		int numPreviousFailuresOfThisMission = 0;
		Main.Instance.PlayerInfo.statistics.globalStatistics.missionsCompletedByClass.TryGetValue( mission.MissionType.ToString(), out numPreviousSuccessesOfThisClass );
		Main.Instance.PlayerInfo.statistics.globalStatistics.missionsFailedByClass.TryGetValue( mission.MissionType.ToString(), out numPreviousFailuresOfThisClass );
		Main.Instance.PlayerInfo.statistics.globalStatistics.missionsFailedById.TryGetValue( mission.MissionId, out numPreviousFailuresOfThisMission );

		// Clamped, so a fourth or later failure is treated as the third and still matches the
		// failure branch below.
		if( numPreviousFailuresOfThisMission > 3 ) numPreviousFailuresOfThisMission = 3;

		// The attempt is the number of successes of this mission type, plus one on failure. With 2
		// recorded successes a failure gives _03; any value above 11 becomes _11plus.
		int missionNumberAttempt = numPreviousSuccessesOfThisClass;
		if( Mission1.IsFailure( reason ) ) missionNumberAttempt++;
		string missionAttempt = "_" + Mathf.Min(missionNumberAttempt, 11).ToString("00");
		
		if (missionNumberAttempt > 11)
			missionAttempt += "plus";

		// Not Tracking the training or daily missions.

		if( mission.MissionType.ToString() == "training" || mission.MissionType.ToString() == "daily" ) {
			// Training and daily ids get no attempt part, e.g. Mission_<type>_success_1.
			missionAttempt = string.Empty;
		}
		string placementId = string.Empty;

		string missionPureType = MissionDataAndEventInfo.GetPureMissionClass( mission.MissionType.ToString() );

		// Failures produce an id only at a clamped count of 1 or 3, for example
		// Mission_<type>_03_failure_1. A count of 2, or a reason that is neither success nor
		// failure, returns an empty string.
		if( Mission1.IsSuccess( reason ) ) {
			placementId = "Mission_" + missionPureType  +missionAttempt + "_success_1";
		} else if( Mission1.IsFailure( reason ) ) {
			// Only concerned with the first and third failure of each mission
			if( numPreviousFailuresOfThisMission == 1 || numPreviousFailuresOfThisMission == 3 ) {
				placementId = "Mission_" + missionPureType + missionAttempt + "_failure_" + numPreviousFailuresOfThisMission.ToString();
			}
		}
		Debug.Log("PlayhavenPlacementId = " + placementId);
		return placementId ;
	}
}
