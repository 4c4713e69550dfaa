/*
 * Holds a player's persistent statistics. The nested Controller is how the rest of the game reads
 * and changes them. StatsSave is a plain field bag written through XML serialization, with most
 * counters wrapped in Encrypted<T>. Controller wraps most fields in properties that clamp values,
 * raise change events and set flush when the change should be persisted. Money moves through
 * SpendMoney and EarnMoney, which dispatch on the strings "hard", "soft" and "rp" and log
 * analytics; XP, levels and reward grants are built on them. Update must be called every frame so
 * that energy, fury, chassis health and the third supply regenerate from stored tick timestamps.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using UnityEngine;
using ZenmetorAnalytic = Zenmetor.ZenmetorAnalytic;
using Zenmetor.Plugins.AStats;
using Zenmetor.RuntimeDataProtection;
using System.Linq;

/// <summary>
/// The serialized record. BaseSave pairs it with its Controller type, and the Controller below
/// reaches these fields through _save.
/// </summary>
public class StatsSave : BaseSave<StatsSave, StatsSave.Controller>
{
    /// <summary>
    /// These reward flags, together with weaponName and partsCount, are cleared and then refilled
    /// by each reward-granting method in the Controller, so they only describe the most recent
    /// grant.
    /// </summary>
    public bool consumableGiven;
    public bool weaponGiven;
    public bool weaponPartsGiven;
    public bool allPartsCollected;
    public string weaponName;
    public int partsCount;
    public string tutorialEndTime;
    public string lastInvasionWonTime;
    public string lastVisitTime;
    public string invasionSystemStartTime;
    /// <summary>
    /// This stamp and the last*UpdateTime attributes hold DateTime ticks taken from ReliableUtcNow
    /// whenever the matching value is written while server time is available. Update measures
    /// elapsed minutes from them, so 0 means the value was never stamped.
    /// </summary>
    public long lastCurrency3UpdateTime;
    [XmlAttribute] public float energy;
    /// <summary>
    /// A stored 0 is read by the Controller as the configured maxPossibleEnergy, so a fresh save
    /// needs no starting value here.
    /// </summary>
    [XmlAttribute] public float maxEnergy;
    [XmlAttribute] public long lastEnergyUpdateTime;
    [XmlAttribute] public long lastFuryEnergyUpdateTime;
    [XmlAttribute] public long lastChasisHealthUpdateTime;
    [XmlAttribute] public float playingTime;
    [XmlAttribute] public float matEventTime;
    [XmlAttribute] public float levelTime;
    [XmlAttribute] public bool rateMeAccepted;
    [XmlAttribute] public bool facebookLoggedInOnce;
    [XmlAttribute] public bool facebookMessagePostedOnce;
    [XmlAttribute] public bool facebookPVEResultPostedOnce;
    [XmlAttribute] public bool facebookFriendInvitedOnce;
    [XmlAttribute] public bool meleeTutorialShown;
    [XmlAttribute] public bool thirdCurrecyToSpecOpsTutorialShown;
    [XmlAttribute] public bool ammoUpgradeTutorialShown;
    [XmlAttribute] public bool ltmFirstClickPopopShown;
    [XmlAttribute] public bool grindFirstClickPopopShown;
    [XmlAttribute] public bool noSCTutorialShown;
    [XmlAttribute] public bool pveFirstClickPopopShown;
    [XmlAttribute] public bool isStarterPackPopupShown;
    [XmlAttribute] public float furyEnergy;
    [XmlAttribute] public float chasisHealth;
    [XmlAttribute] public float currency3SupplyValue;
    [XmlAttribute] public bool iapItemsRestored;
    [XmlAttribute] public int BDPopupsShown;
    /// <summary>
    /// Encrypted&lt;T&gt; fields are read and written by the Controller through implicit
    /// conversions to and from plain int, double, bool, long, float and string values.
    /// </summary>
    public Encrypted<int> hardCurrency = new Encrypted<int> (0);
    public Encrypted<int> hardCurrencySpend = new Encrypted<int> (0);
    public Encrypted<int> softCurrency = new Encrypted<int> (0);
    public Encrypted<double> victoryPointPerEvent = new Encrypted<double>(0); // to keep track of victory points EARNED per main assault scenario.. this value is reset per event
    public Encrypted<double> victoryPointCumulative = new Encrypted<double>(0); // keeps track of the total victoriy points EARNED for all scenario.. this value is not reset
    public Encrypted<int> xp = new Encrypted<int> (0);
    public Encrypted<int> rp = new Encrypted<int> (0); // Rp is resurrection points
    public Encrypted<int> levelUpState = new Encrypted<int> (0);
    public Encrypted<int> currentTierSpenderLevel = new Encrypted<int>(0);
    public Encrypted<int> prevTierSpenderLevel = new Encrypted<int>(0);
    public Encrypted<int> earnedVPLevel = new Encrypted<int>(0); // set value to be zero after doing garbage collection.. value[ 0 - ? ]
    public Encrypted<int> earnedVPLevel_prev = new Encrypted<int>(0);
    public Encrypted<int> pveRankQueryState = new Encrypted<int>(0);
    public Encrypted<string> pveEventName = new Encrypted<string>(String.Empty);
    public Encrypted<int> pveMissionDifficulty = new Encrypted<int>(0);
    public Encrypted<bool> weaponTrialCompleted = new Encrypted<bool>(false);
    public Encrypted<bool> weaponTrialPopupShown = new Encrypted<bool>(false);
    public Encrypted<long> weaponTrialNextResetTime = new Encrypted<long>(0);
    public Encrypted<int> arnoldTrialResetIndex = new Encrypted<int>(0);
    public Encrypted<bool> show_arnoldTrialIcon = new Encrypted<bool>(false);
    public Encrypted<bool> show_arnoldTrialPurcasePopup = new Encrypted<bool>(false);
    public Encrypted<int> freeMysteryBoxSpin = new Encrypted<int>(0);
    public string tutorialState = string.Empty;
    public string upgradeTutorialState = string.Empty;
    public string resistanceBaseTutorialState = string.Empty;
    public Encrypted<int> tutorialSCReward = new Encrypted<int>(0);
    /// <summary>
    /// When numberOfPVEMissionsPlayed is set to 0, its setter resets this pair to losing 1 and
    /// winning 0, which are not these starting values.
    /// </summary>
    public Encrypted<int> pveWinningStreak = new Encrypted<int>(1); // If you have LOST a battle at least once, you will gain the difficulty modifier twice.
    public Encrypted<int> pveLoosingStreak = new Encrypted<int>(0); // Change this only when the player WINS or LOSES a PVE Mission.
    public Encrypted<int> numberOfPVEMissionsPlayed = new Encrypted<int>(0);
    public Encrypted<int> pveWinningCount = new Encrypted<int>(0); // The number of times the player has won. Wins and loss are calculated seperately.
    public Encrypted<int> pveLoosingCount = new Encrypted<int>(0);
    public Encrypted<int> invasionWinningCount = new Encrypted<int>(0);
    public Encrypted<int> invasionLoosingCount = new Encrypted<int>(0);
    /// <summary>
    /// Stored as a plain float; the Controller setter keeps it between 0 and 8.
    /// </summary>
    public float victoryPointMultiplier = 1.0f;
    public Encrypted<float> attackRecommendedPrev = new Encrypted<float>(0.0f); // Attack recomended in the previous pve event.
    public Encrypted<bool> pveLastMatchWon = new Encrypted<bool>(false);
    public List<string> vipEventsRewardsCollected = new List<string>();
    public List<string> pveEventsRewardsCollected = new List<string>();
    public string pveEventsNickName = string.Empty;
    /// <summary>
    /// -1 is the starting rank, and pveEventBucketID below also starts at -1; both keep their value
    /// until the Controller's rank and bucket setters replace them.
    /// </summary>
    public long pveEventRank = -1;
    public long pveEventBucketID = -1; // Do not store this bucket Id in playertable. This is used to be queried from server.
    public Encrypted<float> hpFromBTNodes = new Encrypted<float>(0.0f);
    public Encrypted<float> difficultyRating = new Encrypted<float>(1.0f);
    /// <summary>
    /// All three dictionaries are keyed by mystery box id. A missing key reads as 0 through the
    /// Controller getters because TryGetValue leaves its out value at default.
    /// </summary>
    public XmlDictionary<string, int> mysteryBoxSpinCount = new XmlDictionary<string, int>();
    public XmlDictionary<string, int> mysteryBoxSpinSeeds = new XmlDictionary<string, int>();
    public XmlDictionary<string, int> mysteryBoxFreeSpin = new XmlDictionary<string, int>();
    /// <summary>
    /// CompleteSideTutorial checks membership before adding, so each feature appears at most once.
    /// </summary>
    public List<Events.GameFeature> completedSideTutorials = new List<Events.GameFeature>();
    /// <summary>
    /// Starts at -1 until tutorialAnalyticsStep is set through the Controller, which also flags the
    /// save.
    /// </summary>
    [XmlAttribute] public int tutorialAnalyticsStep = -1;
    /// <summary>
    /// Defaults to DateTime.MaxValue until staterPackBeginTime is assigned.
    /// </summary>
    [XmlAttribute] public DateTime starterPackBeginTime = DateTime.MaxValue;
    /// <summary>
    /// Initialised from plain literals through Encrypted's implicit conversion. A
    /// lastDailyBonusGiveDateTime of 0 is shown by the Controller as DateTime.MinValue.
    /// </summary>
    public Encrypted<int> dailyBonusRewardCount = 1;
    public Encrypted<long> lastDailyBonusGiveDateTime = 0;
    /// <summary>
    /// Maps a day number to a saved reward string; IsSavedDailyBonusValid treats an empty
    /// dictionary as having no saved week.
    /// </summary>
    public XmlDictionary<int, string> dailyBonusWeekRewards = new XmlDictionary<int, string>();
    /// <summary>
    /// One tracking record per CVA placement id. CheckPersistence drops entries whose id is missing
    /// from the configured placements.
    /// </summary>
    public XmlDictionary<string, CVAPlacementInfo> cvaPlacementInfos = new XmlDictionary<string, CVAPlacementInfo>();
    
    public StatsSave()
    {
    }

    /// <summary>
    /// Counters updated by RegisterCVA: shown counts show calls and lastTime stamps the latest one,
    /// while triggered latches true and stays true.
    /// </summary>
    public class CVAPlacementInfo
    {
        public int shown;
        public bool triggered;
        public long lastTime;
        public long firsttime;
        public int resultCountAtVideoShown;
    }
    
    /// <summary>
    /// Logic layer over the save. Setters that assign flush = true mark changes to be written;
    /// several plain pass-through setters below leave flush alone.
    /// </summary>
    public class Controller : BaseController
    {
        /// <summary>
        /// Starts as an empty lambda so the xp setter can invoke it without a null check.
        /// Subscribers receive the old value and then the new one.
        /// </summary>
        public Action<int, int> onXPChanged = (a, b) => {}; // (oldValue, newValue)

        /// <summary>
        /// Cached result of GetLevel, where -1 means not yet computed. The xp setter refreshes it
        /// and the level getter fills it lazily.
        /// </summary>
        private int currLevel = -1;
        /// <summary>
        /// Cached levelProgress, where a negative value means stale; the xp setter resets it to -1.
        /// </summary>
        private float _cachedLevelProgress = -1;
        
        public Controller()
        {
        }

        /// <summary>
        /// Removes CVA tracking for ids no longer present in the configured data. The keys are
        /// first copied into a new list, because removing entries from a dictionary while
        /// enumerating its own Keys collection throws InvalidOperationException.
        /// </summary>
        public void CheckPersistence()
        {
            Data data = Main.Instance.Data;
            foreach (string key in new List<string>(_save.cvaPlacementInfos.Keys))
            {
                if (!data.cvaPlacements.ContainsKey(key))
                {
                    _save.cvaPlacementInfos.Remove(key);
                }
            }
        }
        
        // Gets the current amount of hard currency earned.
        public int hardCurrency
        {
            // Reads go straight to the save. The setter is private, so outside code changes this
            // balance only through SpendMoney and EarnMoney.
            get
            {
                return _save.hardCurrency;
            }

            // Negative results are floored at 0; for example, subtracting 30 from 20 stores 0.
            // onHardCurrencyChanged receives the previously stored value and the clamped new one,
            // and then the save is flagged.
            private set
            {
                var oldHC = _save.hardCurrency;
                _save.hardCurrency = Mathf.Max(0, value);
                Main.Instance.Events.onHardCurrencyChanged(oldHC, _save.hardCurrency);
                flush = true;
            }
        }

        /// <summary>
        /// Returns the Encrypted&lt;long&gt; wrapper itself rather than a plain long, unlike the
        /// neighbouring properties.
        /// </summary>
        public Encrypted<long> weaponTrialNextResetTime
        {
            get
            {
                return _save.weaponTrialNextResetTime;
            }
            set
            {
                _save.weaponTrialNextResetTime = value;
            }
        }

        public float difficultyRating
        {
            get
            {
                return _save.difficultyRating;
            }
            set
            {
                _save.difficultyRating = value;
            }
        }

        /// <summary>
        /// This and the other PvE and invasion counters through attackRecommendedPrev store values
        /// straight into the save, with no clamping and no flush.
        /// </summary>
        public int pveWinningStreak
        {
            get
            {
                return _save.pveWinningStreak;
            }
            set
            {
                _save.pveWinningStreak = value;

            }

        }

        public int pveLoosingStreak
        {
            get
            {
                return _save.pveLoosingStreak;
            }
            set
            {
                _save.pveLoosingStreak = value;
            }
        }

        public int numberOfPVEMissionsPlayed
        {
            get
            {
                return _save.numberOfPVEMissionsPlayed;
            }
            // Setting the count to 0 is the reset path. Through their setters it also sets the
            // losing streak to 1, the winning streak to 0, both win and loss counts to 0, and the
            // per-event victory points to 0.
            set
            {
                _save.numberOfPVEMissionsPlayed = value;

                if (_save.numberOfPVEMissionsPlayed == 0)
                {
                    pveLoosingStreak = 1;
                    pveWinningStreak = 0;
                    pveLoosingCount = pveWinningCount = 0;
                    victoryPointPerEvent = 0;
                }
            }
        }

        public int pveWinningCount
        {
            get
            {
                return _save.pveWinningCount;
            }
            set
            {
                _save.pveWinningCount = value;
            }
        }

        public int pveLoosingCount
        {
            get
            {
                return _save.pveLoosingCount;
            }
            set
            {
                _save.pveLoosingCount = value;
            }
        }

        public int invasionWinningCount
        {
            get
            {
                return _save.invasionWinningCount;
            }
            set
            {
                _save.invasionWinningCount = value;
            }
        }

        public int invasionLoosingCount
        {
            get
            {
                return _save.invasionLoosingCount;
            }
            set
            {
                _save.invasionLoosingCount = value;
            }
        }

        public float attackRecommendedPrev
        {
            get
            {
                return _save.attackRecommendedPrev;
            }
            set
            {
                _save.attackRecommendedPrev = value;
            }
        }

        // Get Last Match won by player !!!
        public bool pveLastMatchWon
        {
            get
            {
                return _save.pveLastMatchWon;
            }
            set
            {
                _save.pveLastMatchWon = value;
            }
        }

        public float victoryPointMultiplier
        {
            get
            {
                return _save.victoryPointMultiplier;
            }
            // Clamped to the range 0 to 8; for example, 10 becomes 8 and -1 becomes 0.
            set
            {
                _save.victoryPointMultiplier = Mathf.Clamp(value, 0f, 8f);
            }
        }

        public double victoryPointPerEvent
        {
            get
            {
                // A negative value or exactly Double.MaxValue is replaced by 0 on read as well as
                // on write, so an out-of-range value loaded from the save corrects itself the
                // first time it is read.
                if (_save.victoryPointPerEvent < 0 || _save.victoryPointPerEvent == Double.MaxValue)
                    _save.victoryPointPerEvent = 0;

                return _save.victoryPointPerEvent;
            }
            set
            {
                _save.victoryPointPerEvent = value;
                if (_save.victoryPointPerEvent < 0 || _save.victoryPointPerEvent == Double.MaxValue)
                    _save.victoryPointPerEvent = 0;
            }
        }

        public double victoryPointCumulative
        {
            get
            {
                return _save.victoryPointCumulative;
            }
            set
            {
                _save.victoryPointCumulative = value;
            }
        }

        /// <summary>
        /// Adds only when the id is absent, so each VIP reward id is held at most once.
        /// </summary>
        public void AddToVIPEventRewardList(string rewardId)
        {
            if (!_save.vipEventsRewardsCollected.Contains(rewardId))
                _save.vipEventsRewardsCollected.Add(rewardId);
        }

        public void RemoveFromVIPEventRewardList(string rewardId)
        {
            _save.vipEventsRewardsCollected.RemoveAll(m => { return m == rewardId; });
        }

        public void ClearVIPEventRewardList()
        {
            _save.vipEventsRewardsCollected.Clear();
        }

        public bool ExistsInVIPEventRewardList(string rewardId)
        {
            return _save.vipEventsRewardsCollected.Contains(rewardId);
        }

        /// <summary>
        /// There is no presence check here, so the same id can be stored more than once;
        /// RemoveFromPVEEventRewardList's RemoveAll removes every copy.
        /// </summary>
        public void AddToPVEEventRewardList(string rewardId)
        {
            _save.pveEventsRewardsCollected.Add(rewardId);
        }

        public void RemoveFromPVEEventRewardList(string rewardId)
        {
            _save.pveEventsRewardsCollected.RemoveAll(m => { return m == rewardId; });
        }

        public void ClearPVEEventRewardList()
        {
            _save.pveEventsRewardsCollected.Clear();
        }

        public bool ExistsInPVEEventRewardList(string rewardId)
        {
            return _save.pveEventsRewardsCollected.Contains(rewardId);
        }

        public string GetGlobalAssaultNickName()
        {
            return _save.pveEventsNickName;
        }

        public void SetGlobalAssaultNickName(string nick)
        {
            _save.pveEventsNickName = nick;
        }

        public long GetGlobalAssaultRank()
        {
            return _save.pveEventRank;
        }

        public void SetGlobalAssaultRank(long rank)
        {
            _save.pveEventRank = rank;
        }

        public void AddToMaxEnergy(float amount)
        {
            // Goes through the maxEnergy property, so the stored 0 case first reads as
            // maxPossibleEnergy. The sum is then clamped to the range 0 to maxPossibleEnergy,
            // which means a positive amount cannot raise the maximum past that ceiling.
            maxEnergy += amount;
        }

        public void ResetMaxEnergy()
        {
            // The setter still clamps this configured default to maxPossibleEnergy.
            maxEnergy = Main.Instance.Data.common.maxEnergy;
        }
        public long GlobalAssaultBucketId
        {
            get
            {
                return _save.pveEventBucketID;
            }
            set
            {
                _save.pveEventBucketID = value;
            }
        }

        /// <summary>
        /// These stored tier levels are written by the hardCurrencySpend setter. The computed
        /// currentTierSpenderLevel further down reads live table data instead.
        /// </summary>
        public int savedCurrentTierSpenderLevel
        {
            get
            {
                return _save.currentTierSpenderLevel;
            }
            set
            {
                _save.currentTierSpenderLevel = value;
            }
        }
        public int savedPrevTierSpenderLevel
        {
            get
            {
                return _save.prevTierSpenderLevel;
            }
            set
            {
                _save.prevTierSpenderLevel = value;
            }
        }

        /// <summary>
        /// EarnVictoryPoints advances this, and records the level it leaves in earnedVPLevel_Prev,
        /// when the per-event total reaches a higher reward tier.
        /// </summary>
        public int earnedVPLevel
        {
            get
            {
                return _save.earnedVPLevel;
            }
            set
            {
                _save.earnedVPLevel = value;
            }
        }

        public int earnedVPLevel_Prev
        {
            get
            {
                return _save.earnedVPLevel_prev;
            }
            set
            {
                _save.earnedVPLevel_prev = value;
            }
        }
        public int pveRankQueryState
        {
            get
            {
                return _save.pveRankQueryState;
            }
            set
            {
                _save.pveRankQueryState = value;
            }
        }

        public int arnoldTrialResetIndex
        {
            get
            {
                return _save.arnoldTrialResetIndex;
            }
            set
            {
                _save.arnoldTrialResetIndex = value;
            }
        }

        /// <summary>
        /// GiveLeaderboardRewards passes this name to the MissionManager lookup that chooses the
        /// reward table.
        /// </summary>
        public string PveEventName
        {
            get
            {
                return _save.pveEventName;
            }
            set
            {
                _save.pveEventName = value;
            }
        }

        public int PvEDifficulty
        {
            get
            {
                return _save.pveMissionDifficulty;
            }
            set
            {
                _save.pveMissionDifficulty = value;
            }
        }

        // weapon trial is Completed
        public bool WeaponTrialCompleted
        {
            get
            {
                return _save.weaponTrialCompleted;
            }
            set
            {
                // Only a real change is stored and announced. Assigning the current value does
                // nothing, and the MissionManager callback runs only if one is attached.
                if (_save.weaponTrialCompleted != value)
                {
                    _save.weaponTrialCompleted = value;
                    if (Singleton<MissionManager>.Instance.OnWeaponTrialStatusChanged != null)
                        Singleton<MissionManager>.Instance.OnWeaponTrialStatusChanged();
                }
            }
        }
        
        public bool weaponTrialPopupShown
        {
            get
            {
                return _save.weaponTrialPopupShown;
            }
            set
            {
                _save.weaponTrialPopupShown = value;
            }
        }

        // Trial mission of the week, select weapon for mission ... will be removed after 7 days ( 1 week )
        public bool show_arnoldTrialIcon
        {
            get
            {
                return _save.show_arnoldTrialIcon;
            }
            set
            {
                _save.show_arnoldTrialIcon = value;
            }
        }

        /// <summary>
        /// Shows a purchase popup that gives 1 free mission vehicle to any new user for guaranteeing a Win on Mission.
        /// </summary>
        public bool show_arnoldTrialPurcasePopup
        {
            get
            {
                return _save.show_arnoldTrialPurcasePopup;
            }
            set
            {
                _save.show_arnoldTrialPurcasePopup = value;
            }
        }

        public int hardCurrencySpend
        {
            get
            {
                return _save.hardCurrencySpend;
            }
            set
            {
                // Tracks the total hard currency spent against the active VIP event's tier table.
                // With no active event the value is only stored, floored at 0, and not flagged.
                // Otherwise the old and new totals are each mapped to tier data, and their
                // modified levels are compared.
                int oldTierSpent = _save.hardCurrencySpend;
                _save.hardCurrencySpend = Mathf.Max(0, value);

                if (Singleton<MissionManager>.Instance.GetCurrentActiveVIPEventData() != null)
                {
                    Singleton<MissionManager>.Instance.GetCurrentActiveVIPEventData().CheckChangeInTable(oldTierSpent, _save.hardCurrencySpend);
                    TierSpenderData currentTierData = Singleton<MissionManager>.Instance.GetCurrentTierSpenderInfo(oldTierSpent);
                    TierSpenderData NextTierData = Singleton<MissionManager>.Instance.GetCurrentTierSpenderInfo(_save.hardCurrencySpend);

                    if (currentTierData != null && NextTierData != null)
                    {
                        // int.Parse throws FormatException if a tier's rewardID is not numeric.
                        int currentLevel = Singleton<MissionManager>.Instance.GetCurrentActiveVIPEventData().GetModifiedLevel(currentTierData.level, int.Parse(currentTierData.rewardID));
                        int nextLevel = Singleton<MissionManager>.Instance.GetCurrentActiveVIPEventData().GetModifiedLevel(NextTierData.level, int.Parse( NextTierData.rewardID));
                        // The saved tier level only moves upward. For example, old modified level
                        // 1 and new level 3 store 3, while equal or lower levels leave it
                        // unchanged.
                        if (currentLevel < nextLevel)
                        {
                            _save.currentTierSpenderLevel = nextLevel;
                            if (_save.prevTierSpenderLevel > _save.currentTierSpenderLevel)
                            {
                                HdDebug.Assert(false, "Warning. the previous Tier spender level " + _save.prevTierSpenderLevel.ToString() + " is greater than current tier spender level " + _save.currentTierSpenderLevel.ToString());
                            }
                        }

                        // When the old total sat at modified level 0, the saved previous level is
                        // zeroed. The save is flagged only when both tiers resolve.
                        if (currentLevel == 0 && _save.prevTierSpenderLevel != 0)
                        {
                            _save.prevTierSpenderLevel = 0;
                        }

                        flush = true;
                    }
                }
            }

        }

        // Gets the amount of soft currency earned.
        public int softCurrency
        {
            // Reads go straight to the save. The private setter below keeps changes inside
            // SpendMoney and EarnMoney.
            get
            {
                return _save.softCurrency;
            }

            private set
            {
                // Floors at 0, raises onSoftCurrencyChanged with the previous stored value and the
                // clamped value, and then flags the save.
                var oldSC = _save.softCurrency;
                _save.softCurrency = Mathf.Max(0, value);
                Main.Instance.Events.onSoftCurrencyChanged(oldSC, _save.softCurrency);
                flush = true;
            }
        }
        
        // Gets or sets the tutorial reward ( refund of SC ) that can be given.
        public int tutorialSCReward
        {
            // The reward amount is stored without clamping, and each write flags the save.
            get { return _save.tutorialSCReward; }
            set { _save.tutorialSCReward = value; flush = true; }
        }

        /// <summary>
        /// These time values are stored as the caller's strings, with no parsing here; each setter
        /// flags the save.
        /// </summary>
        public string tutorialEndTime
        {
            get
            {
                return _save.tutorialEndTime;
            }
            set
            {
                _save.tutorialEndTime = value;
                flush = true;
            }
        }

        public string lastInvasionWonTime
        {
            get
            {
                return _save.lastInvasionWonTime;
            }
            set
            {
                _save.lastInvasionWonTime = value;
                flush = true;
            }
        }

        public string LastVisitTime
        {
            get
            {
                return _save.lastVisitTime;
            }
            set
            {
                _save.lastVisitTime = value;
                flush = true;
            }
        }

        public int BDPopupsShown
        {
            get { return _save.BDPopupsShown; }
            set { _save.BDPopupsShown = value; flush = true; }
        }


        // Gets or sets the start of the invasion system.
        public string InvasionSystemStartTime
        {
            get
            {
                return _save.invasionSystemStartTime;
            }
            set
            {
                _save.invasionSystemStartTime = value;
                flush = true;
            }
        }

        /// <summary>
        /// FindIndex returns -1 when the feature is absent, so any index above -1 means the feature
        /// is completed.
        /// </summary>
        public bool IsSideTutorialCompleted(Events.GameFeature gameFeature)
        {
            return _save.completedSideTutorials.FindIndex(x => x == gameFeature) > -1;
        }

        public void CompleteSideTutorial(Events.GameFeature gameFeature)
        {
            if (!IsSideTutorialCompleted(gameFeature))
            {
                _save.completedSideTutorials.Add(gameFeature);
                flush = true;
            }
        }

        public void CompleteAllSideTutorials()
        {
            // Each value of the GameFeature enum is unboxed as int in the loop and cast back.
            // CompleteSideTutorial adds only features not yet present and flags the save only
            // then.
            var allGameFeatures = Enum.GetValues(typeof(Events.GameFeature));

            foreach (int gameFeature in allGameFeatures)
            {
                if (!IsSideTutorialCompleted((Events.GameFeature)gameFeature))
                    CompleteSideTutorial((Events.GameFeature)gameFeature);
            }
        }

        /**
         * Returns how much of a given currency the player has more than the given value.
         */
        public int MoneyDelta(string currency, int money)
        {
            // Returns the balance minus the asked amount. For example, with 50 hard currency,
            // ("hard", 30) gives 20 and ("hard", 80) gives -30. Any currency name other than hard,
            // soft or rp returns -1 whatever the amount, so IsEnoughMoney reports false for it.
            if (currency == "hard")
                return hardCurrency - money;

            if (currency == "soft")
                return softCurrency - money;

            if (currency == "rp")
                return rp - money;

            return -1;
        }

        /**
         * Returns whether the player has enough of a given currency.
         */
        public bool IsEnoughMoney(string currency, int money)
        {
            // Zero counts as enough, so an exact balance passes.
            return MoneyDelta(currency, money) >= 0;
        }

        /**
         * Spends a given amount of currency.
         */
        public bool SpendMoney(string currency, int money, string itemName, string itemCategory)
        {
            // Returns whether the balance covered the cost. When it does not, nothing is deducted
            // and no balance goes negative. An unknown currency name returns false at once, with
            // no logging. For hard currency the spend total grows before the balance check, so it
            // also counts amounts whose spend then fails, and the voice lines below play either
            // way.
            ZenmetorAnalytic.CurrencySinkType ctype = ZenmetorAnalytic.CurrencySinkType.HC_SINK;
            string currencySinkTypeForAnalytics = string.Empty;
            bool bHasEnoughMoney = false;

            if (currency == "hard")
            {
                hardCurrencySpend += money;
                ctype = ZenmetorAnalytic.CurrencySinkType.HC_SINK;
                currencySinkTypeForAnalytics = "HC_SINK";
                if (hardCurrency - money >= 0)
                {
                    hardCurrency -= money;
                    bHasEnoughMoney = true;

                    if (money > 0)
                    {
                        GameAnalytics.LogHCSpent(money, itemName, itemCategory);
                    }
                }


                // Consumables always get their line. Other items need to be non-weapons and cost
                // more than the configured minValueHCForArnoldVO.
                if (itemCategory == "Consumable")
                {
                    App.Instance.PlayArnoldUIVoice("PurchasedConsumable");
                }
                else if (itemCategory != "Weapon" && money > Main.Instance.Data.common.minValueHCForArnoldVO)
                {
                    App.Instance.PlayArnoldUIVoice("BuySpencHC");
                }
            }
            else if (currency == "soft")
            {
                ctype = ZenmetorAnalytic.CurrencySinkType.SC_SINK;
                currencySinkTypeForAnalytics = "SC_SINK";
                if (softCurrency - money >= 0)
                {
                    softCurrency -= money;
                    bHasEnoughMoney = true;

                    if (money > 0)
                    {
                        GameAnalytics.LogSCSpent(money, itemName, itemCategory);
                    }
                }
            }
            else if (currency == "rp")
            {
                currencySinkTypeForAnalytics = "RP_SINK";
                ctype = ZenmetorAnalytic.CurrencySinkType.TC_SINK;
                // SpendRP does its own balance check and analytics, so this branch only records
                // the result.
                bHasEnoughMoney = SpendRP(money, itemName, itemCategory);
            }
            else
            {
                return false;
            }

            // Runs for any positive amount, whether or not the spend succeeded. The mission fields
            // stay empty strings when no last mission is recorded. The balances passed to the
            // currency sink logger are read after any deduction.
            if (money > 0)
            {
                string missionId = string.Empty;
                string missionClass = string.Empty;
                string missionTier = string.Empty;
                MissionData missionData = GameAnalytics.GetLastMission();

                if (missionData != null)
                {
                    missionTier = missionData.tier.ToString();
                    missionId = GameAnalytics.GetMID(missionData);
                    missionClass = missionData.missionClass;
                }

                int gameTimeInSec = (int)TimeControl.gameTime;
                var buf = GameAnalytics.GetBufferForString(currencySinkTypeForAnalytics);
                Kontagent.LogCurrencySink(money, currency, itemName, itemCategory, missionId, missionClass, missionTier, hardCurrency, softCurrency, gameTimeInSec, buf);
            }


            return bHasEnoughMoney;
        }

        /**
         * Receives a given amount of money.
         */
        public void EarnMoney(string currency, int money, string sourceType, string sourceName)
        {
            // Credits a balance through the clamping setters and logs the source. Both kinds of
            // logging need a positive amount and non-empty sourceType and sourceName, whose Length
            // is read only after the positive check. A currency name other than hard, soft or rp
            // credits nothing. Negative amounts are applied as well and are floored at 0 by the
            // setters.
            string currencySourceTypeForAnalytics = string.Empty;
            var ctype = ZenmetorAnalytic.CurrencySourceType.HC_SOURCE;
            if (currency == "hard")
            {
                ctype = ZenmetorAnalytic.CurrencySourceType.HC_SOURCE;

                hardCurrency += money;

                if (money > 0 && sourceType.Length > 0 && sourceName.Length > 0)
                {
                    GameAnalytics.LogHCReceived(money, sourceType, sourceName);
                }

                currencySourceTypeForAnalytics = "HC_SOURCE";
            }
            else if (currency == "soft")
            {
                ctype = ZenmetorAnalytic.CurrencySourceType.SC_SOURCE;
                softCurrency += money;

                if (money > 0 && sourceType.Length > 0 && sourceName.Length > 0)
                {
                    GameAnalytics.LogSCReceived(money, sourceType, sourceName);
                }

                currencySourceTypeForAnalytics = "SC_SOURCE";
            }
            else if (currency == "rp")
            {
                // Goes through EarnRP, so the perk cap in the rp setter applies and the stored
                // gain can be smaller than money.
                EarnRP(money, sourceType, sourceName);
                ctype = ZenmetorAnalytic.CurrencySourceType.TC_SOURCE;
                currencySourceTypeForAnalytics = "RP_SOURCE";
            }

            // The mission fields are gathered as in SpendMoney. The source record is written only
            // under the same positive, non-empty-string condition used for the per-currency log.
            if (money > 0)
            {
                string missionId = string.Empty;
                string missionClass = string.Empty;
                string missionTier = string.Empty;
                MissionData missionData = GameAnalytics.GetLastMission();

                if (missionData != null)
                {
                    missionTier = missionData.tier.ToString();
                    missionId = GameAnalytics.GetMID(missionData);
                    missionClass = missionData.missionClass;
                }

                int gameTimeInSec = (int)TimeControl.gameTime;

                if (money > 0 && sourceType.Length > 0 && sourceName.Length > 0)
                {
                    var buf = GameAnalytics.GetBufferForString(currencySourceTypeForAnalytics);
                    Kontagent.LogCurrencySource(money, currency, sourceName, sourceType, missionId, missionClass, missionTier, hardCurrency, softCurrency, gameTimeInSec, buf);

                }

            }
        }

        /**
         * Convert other currencies to hard currencies.
         */
        public int GetConvertCurrencyToHC(string currencyName, int reqAmount, int tier)
        {
            // Converts reqAmount into hard currency as amount × rate × 20 ÷ tier, rounded half up
            // and never below 1. Soft currency uses the rate 0.0004 and any other name uses 0.001.
            // For example, 1000 soft at tier 2 gives 1000 × 0.0004 × 20 ÷ 2 = 4. 30 soft at tier 1
            // gives 0.24, which rounds to 0 and is raised to 1.
            float currencyrate;
            if (currencyName == "soft")
            {
                currencyrate = (0.0004f);
            }
            else
                currencyrate = (0.001f);

            const int bonus = 20;
            float hAmount = reqAmount * currencyrate * bonus / tier;

            return Mathf.Max(1, (int)(hAmount + 0.5f));
        }

        /**
         * Get the number of purchases the player have made from a given mystery box.
         */
        public int GetMysteryBoxSpinCount(string mysteryBoxId)
        {
            // TryGetValue leaves count at 0 for an unknown id, so a box that is not stored reads
            // as zero. The free-spin and seed getters below behave the same way.
            int count;
            _save.mysteryBoxSpinCount.TryGetValue(mysteryBoxId, out count);

            return count;
        }

        public int GetMysteryBoxFreeSpinCount(string mysteryBoxId)
        {
            int count;
            _save.mysteryBoxFreeSpin.TryGetValue(mysteryBoxId, out count);

            return count;
        }

        public int GetMysteryBoxSpinSeed(string mysteryBoxId)
        {
            int count;
            _save.mysteryBoxSpinSeeds.TryGetValue(mysteryBoxId, out count);

            return count;
        }

        /// <summary>
        /// Inserts or overwrites the entry and then flags the save. The free-spin and seed setters
        /// follow the same pattern.
        /// </summary>
        public void SetMysteryBoxSpinCount(string mysteryBoxId, int count)
        {
            if (_save.mysteryBoxSpinCount.ContainsKey(mysteryBoxId))
            {
                _save.mysteryBoxSpinCount[mysteryBoxId] = count;
            }
            else
            {
                _save.mysteryBoxSpinCount.Add(mysteryBoxId, count);
            }

            flush = true;
        }

        public void SetMysteryBoxFreeSpinCount(string mysteryBoxId, int count)
        {
            if (_save.mysteryBoxFreeSpin.ContainsKey(mysteryBoxId))
            {
                _save.mysteryBoxFreeSpin[mysteryBoxId] = count;
            }
            else
            {
                _save.mysteryBoxFreeSpin.Add(mysteryBoxId, count);
            }

            flush = true;
        }

        public void SetMysteryBoxSpinSeed(string mysteryBoxId, int seed)
        {
            if (_save.mysteryBoxSpinSeeds.ContainsKey(mysteryBoxId))
            {
                _save.mysteryBoxSpinSeeds[mysteryBoxId] = seed;
            }
            else
            {
                _save.mysteryBoxSpinSeeds.Add(mysteryBoxId, seed);
            }

            flush = true;
        }

        public void AddMysteryBoxSpinCount(string mysteryBoxId, int count)
        {
            // Adds to the stored count (a negative count subtracts) and then replaces the box's
            // seed with a new random int, so every count change also changes the seed.
            // UnityEngine.Random.Range with int bounds never returns the upper bound,
            // int.MaxValue.
            SetMysteryBoxSpinCount(mysteryBoxId, GetMysteryBoxSpinCount(mysteryBoxId) + count);
            SetMysteryBoxSpinSeed(mysteryBoxId, UnityEngine.Random.Range(int.MinValue, int.MaxValue));
        }

        public void SubMysteryBoxSpinCount(string mysteryBoxId, int count)
        {
            // AddMysteryBoxSpinCount already reseeds, so the seed set here is the one that
            // remains. Counts are not floored, so subtracting more than is stored leaves a
            // negative count.
            AddMysteryBoxSpinCount(mysteryBoxId, -count);
            SetMysteryBoxSpinSeed(mysteryBoxId, UnityEngine.Random.Range(int.MinValue, int.MaxValue));
        }

        public int rp
        {
            get { return _save.rp; }
            
            // When a perk manager exists, its rpMax is the cap. Starting at or below the cap, the
            // value is clamped to 0..rpMax and a vault-full popup appears if the asked value went
            // over; for example, cap 100, old 90, set 130 stores 100 and shows the popup. Starting
            // above the cap, an increase keeps the old value and a decrease is accepted, floored
            // at 0. Without a perk manager only the floor at 0 applies.
            private set 
            { 
                int oldRp = _save.rp;
                if (Main.Instance.perkManager != null)
                {
                    if (oldRp <= Main.Instance.perkManager.rpMax)
                    {
                        _save.rp = Mathf.Clamp(value, 0, Main.Instance.perkManager.rpMax);
                        if (value > Main.Instance.perkManager.rpMax)
                        {
                            Main.Instance.Nui.ShowInfoPopup(Singleton<HdLocalizationManager>.Instance.Localize("loc_3c_bank_vault_full_title"),
                                                            Singleton<HdLocalizationManager>.Instance.Localize("loc_3c_bank_vault_full_text"),
                                                            false);

                        }
                    }
                    else if (oldRp <= value)
                    {
                        _save.rp = Mathf.Max(0, oldRp);
                    }
                    else
                    {
                        _save.rp = Math.Max(0, value);
                    }
                }
                else
                {
                    _save.rp = Mathf.Max(0, value); 
                }
                // The event and the flush run in every branch, even when the stored value did not
                // change.
                Main.Instance.Events.onRpChanged(oldRp, _save.rp); 
                flush = true; 
            }
        }

        public bool IsEnoughRP(int val) { return rp >= val; }

        /// <summary>
        /// Deducts only when the balance covers val. A negative val always passes the check and
        /// then raises rp through the setter's cap logic. Only positive amounts are logged.
        /// </summary>
        public bool SpendRP(int val,string itemName,string itemCategory)
        {
            if (IsEnoughRP(val))
            {
                rp -= val;
                if (val > 0)
                {
                    GameAnalytics.LogRPSpent(val, itemName, itemCategory);
                }
                return true;
            }
            else
                return false;
        }

        public void EarnRP(int val, string sourceType, string sourceName)
        {
            // The capped rp setter can store less than val, but the log below still records val.
            rp += val;

            if (val > 0 && sourceType.Length > 0 && sourceName.Length > 0)
            {
                GameAnalytics.LogRPReceived(val, sourceType, sourceName);
            }
        }

        /// <summary>
        /// Adds val to both the per-event and the cumulative victory points, sends the new
        /// per-event total and the player's loadout to the leaderboard service, and then advances
        /// the earned VP tier. eventData.id is read directly, so an active global assault event is
        /// expected when this runs.
        /// </summary>
        public void EarnVictoryPoints(double val, string sourceType, string sourceName)
        {
            try
            {
                victoryPointPerEvent += val; //victoryPointPerEvent is the number of VP that have been earned per event instance. It is reset per event.
            }
            catch (OverflowException)
            {
                victoryPointPerEvent = Double.MaxValue;
            }

            try
            {
                victoryPointCumulative += val; //victoryPointCumulative holds the number of VP earned from all assaults. It is cumulative and thus is not reset.
            }

            catch (OverflowException)
            {
                victoryPointCumulative = Double.MaxValue;
            }

            // update leaderboard score to server
            GlobalAssaultEventData eventData = Singleton<MissionManager>.Instance.GetCurrentActiveGlobalAssaultEventData();
            // The bucket id and nickname are read through Main.Instance.PlayerInfo.stats, not
            // through this instance's own fields.
            long bucketId = Main.Instance.PlayerInfo.stats.GlobalAssaultBucketId;
            string nickname = Main.Instance.PlayerInfo.stats.GetGlobalAssaultNickName();
            // The score sent is the per-event total after this call's addition, not val on its
            // own.
            Singleton<RDSWrapper>.Instance.SetScore(eventData.id, bucketId, nickname, victoryPointPerEvent);
            
            // Send analytics - weapons list + CS name equipped by player
            var costumeData = Main.Instance.PlayerInfo.costumes.GetEquippedCostumeData();
            // Records the equipped weapon name for the short, medium and long ranges under the
            // equipped costume's type.
            Dictionary<string, string> playerInfo = new Dictionary<string, string> ();
            playerInfo.Add("ShortRangeWeapon", Main.Instance.PlayerInfo.weapons.GetWeaponNameAccordingToRange(WeaponData.RangeType.Short, costumeData.CostumeType));
            playerInfo.Add("MidRangeWeapon", Main.Instance.PlayerInfo.weapons.GetWeaponNameAccordingToRange(WeaponData.RangeType.Medium, costumeData.CostumeType));
            playerInfo.Add("LongRangeWeapon", Main.Instance.PlayerInfo.weapons.GetWeaponNameAccordingToRange(WeaponData.RangeType.Long, costumeData.CostumeType));
            Singleton<RDSWrapper>.Instance.SetPlayerInfo(nickname, playerInfo, null);
            
            if (val > 0 && sourceType.Length > 0 && sourceName.Length > 0)
            {
                GameAnalytics.LogVPReceived(val, sourceType, sourceName);
            }

            if (Singleton<MissionManager>.Instance.GetCurrentActiveGlobalAssaultEventData() != null)
            {
                Dictionary<string, PVERewardData> tiers = Singleton<MissionManager>.Instance.GetCurrentActiveGlobalAssaultEventData().GetRewards();
                // A stored level of 0 is looked up under key "1". The dictionary indexer throws
                // KeyNotFoundException if the reward table has no such key.
                int prevTier = (this._save.earnedVPLevel.Get() != 0 ? this._save.earnedVPLevel.Get() : 1);

                PVERewardData currentTierData = tiers[prevTier.ToString()];
                PVERewardData NextTierData = Singleton<MissionManager>.Instance.GetCurrentPVERewardInfo(this._save.victoryPointPerEvent);

                if (currentTierData != null && NextTierData != null)
                {
                    int currentLevel = currentTierData.level;
                    int nextLevel = NextTierData.level;
                    // The earned tier only advances. For example, a stored tier 2 and a new total
                    // that maps to tier 4 record previous 2 and current 4, while a total still in
                    // tier 2 changes nothing. The save is flagged whenever both tier lookups
                    // resolve.
                    if (currentLevel < nextLevel)
                    {
                        this._save.earnedVPLevel_prev = (int)currentLevel;
                        this._save.earnedVPLevel = (int)nextLevel;
                    }
                    flush = true;
                }
            }
            // HasPlayedPvE defaults to 1, so the first call on a device schedules PvE
            // notifications and writes 0, and later calls skip this block.
            if(PlayerPrefs.GetInt("HasPlayedPvE", 1) == 1)
            {
               Main.Instance.schedulePvENotifications = true;
               PlayerPrefs.SetInt("HasPlayedPvE", 0);
            }
        }

        // Gets or sets your current experience points.
        public int xp
        {
            get
            {
                return _save.xp;
            }

            // level is read before _save.xp changes, so the old cached level is compared with the
            // new one. XP is clamped to 0..maxXP. A gain of one or more levels triggers the block
            // below, which refills energy but leaves level rewards to ResolveLevelUp. The progress
            // cache is cleared before onXPChanged fires, so listeners read fresh progress.
            set
            {
                var oldXP = _save.xp;
                var oldLevel = this.level;
                _save.xp = Mathf.Clamp(value, 0, Main.Instance.Data.maxXP);
                this.currLevel = this.GetLevel(this._save.xp);

                if (oldLevel < this.currLevel)
                {
                    _save.levelUpState = 2; // Level up achieved but still has not resolved, if user exits now, switch to resolve state.
                    // Starting levelTime so to make sure Player has level for specified time, to display level up screen
                    // This is special condition applied after social permissions.
                    _save.levelTime = 0f;
                    FulfillEnergy();
                }

                flush = true;
                _cachedLevelProgress = -1;

                onXPChanged(oldXP, _save.xp);
            }
        }

        // Gets your current level. this isn't correct with debug menu.
        public int level
        {
            // Returns the cached level and computes it from xp once, on first access. Within this
            // controller only the xp setter refreshes the cache, so a change to _save.xp made
            // elsewhere is not reflected here.
            get
            {
                int value;
                if (this.currLevel != -1)
                    value = this.currLevel;
                else
                    value = this.currLevel = this.GetLevel(this.xp);

                return value;
            }
        }

        /**
         * Gets the current Tier Spender Level Data
         */
        public TierSpenderData currentTierSpenderLevelData
        {
            // Resolved fresh on every read from hardCurrencySpend, independent of the saved tier
            // level fields.
            get
            {
                return Singleton<MissionManager>.Instance.GetCurrentTierSpenderInfo(hardCurrencySpend);
            }
        }

        /**
         * Gets the current Earned VP Level Data
         */
        public PVERewardData currentEarnedVPLevelData
        {
            // Looked up on every read from the per-event victory points.
            get
            {
                return Singleton<MissionManager>.Instance.GetCurrentPVERewardInfo(victoryPointPerEvent);
            }
        }

        /**
         * Gets the current Tier Spender Level
         */
        public int currentTierSpenderLevel
        {
            get
            {
                // .level is read from the lookup result directly, so a spend total with no
                // matching tier throws NullReferenceException.
                return Singleton<MissionManager>.Instance.GetCurrentTierSpenderInfo(hardCurrencySpend).level;
            }
        }

        public int nextTierSpenderLevel
        {
            get
            {
                // Simply one above the current level; it is not checked against the tier table.
                // nextVPLevel below works the same way.
                return currentTierSpenderLevel + 1;
            }
        }

        /**
         * Gets the current Earned VP Level
         */
        public int currentVPLevel
        {
            get
            {
                // Like currentTierSpenderLevel, this reads .level from the lookup without a null
                // check.
                return Singleton<MissionManager>.Instance.GetCurrentPVERewardInfo(this.victoryPointPerEvent).level;
            }
        }

        /**
         * Gets the next Earned VP Level
         */
        public int nextVPLevel
        {
            get { return currentVPLevel + 1; }
        }

        // Gets the amount of XP required for the next level.
        public int nextLevelXP
        {
            get
            {
                // At the top level this asks for maxLevel + 1, and GetLevelXP returns
                // int.MaxValue.
                return this.GetLevelXP(this.level + 1);
            }
        }

        // Gets the amount of XP required for the level that comes before the current one.
        public int prevLevelXP
        {
            get
            {
                return this.GetLevelXP(this.level - 1);
            }
        }

        // Gets the amount of XP required for the current level.
        public int currLevelXP
        {
            get
            {
                return this.GetLevelXP(this.level);
            }
        }
        // amount of xp need for each level; value got by accumulating xp from level zero to given level.
        public int GetLevelXP(int level)
        {
            // Returns the sum of nextLevelXP for levels 1 through level - 1, so levels 0 and 1
            // both return 0. For example, if levels 1 and 2 have nextLevelXP 100 and 200,
            // GetLevelXP(3) is 300. Any level above maxLevel returns int.MaxValue. The parameter
            // is reused as the loop counter.
            if(level > Main.Instance.Data.maxLevel)
            {
                return int.MaxValue;
            }

            int totalXP = 0;

            for (level = level - 1; level > 0; level--)
                totalXP += Main.Instance.Data.GetLevelData(level).nextLevelXP;

            return totalXP;
        }

        // Gets the level that corresponds to an amount of experience points.
        public int GetLevel(int xp)
        {
            // Walks the levels from 0, adding each level's nextLevelXP to a running threshold, and
            // returns the last level whose threshold xp reaches. Level 0's nextLevelXP counts
            // toward the threshold here. For example, with nextLevelXP 100 for level 0 and 200 for
            // level 1, xp 150 passes the thresholds 0 and 100 but not 300, giving level 1. XP
            // beyond every threshold returns maxLevel.
            int maxLevel = Main.Instance.Data.maxLevel;
            int levelXP = 0;

            for (int i = 0; i <= maxLevel; i += 1)
            {
                LevelData levelData = Main.Instance.Data.GetLevelData(i);

                if (xp >= levelXP)
                {
                    levelXP += levelData.nextLevelXP;
                }
                else
                {
                    // A negative xp fails at i = 0 and returns -1. The xp setter never stores a
                    // negative value.
                    return i - 1;
                }
            }

            return maxLevel;
        }

        // Gets the amount of progress you have in the current level.
        public float levelProgress
        {
            get
            {
                // Fraction of the way from the current level's XP to the next level's, clamped to
                // 0..1 and cached until xp changes. For example, currLevelXP 300, nextLevelXP 700
                // and xp 400 give 100 ÷ 400 = 0.25. At the top level nextLevelXP is int.MaxValue,
                // so the fraction is near 0.
                if (_cachedLevelProgress < 0)
                    _cachedLevelProgress = Mathf.Clamp01((float)(this.xp - this.currLevelXP) / (this.nextLevelXP - this.currLevelXP));

                return _cachedLevelProgress;
            }
        }
        
        // Gets or sets the current state of the level up.
        public int levelUpState
        {
            // ResolveLevelUp treats 0 as nothing pending, and the xp setter writes 2 when a level
            // is gained.
            get
            {
                return _save.levelUpState;
            }

            set
            {
                _save.levelUpState = value;
                flush = true;
            }
        }
        

        // Consumable given as a rank reward
        public bool consumableGiven
        {
            // This flag and the four reward properties after it do not set flush. Every
            // reward-granting method below clears and rewrites all of them.
            get { return _save.consumableGiven; }
            set { _save.consumableGiven = value; }
        }

        // Weapon given as a rank reward
        public bool weaponGiven
        {
            get { return _save.weaponGiven; }
            set { _save.weaponGiven = value; }
        }

        // Weapon part given as a rank reward
        public bool weaponPartsGiven
        {
            get { return _save.weaponPartsGiven; }
            set { _save.weaponPartsGiven = value; }
        }

        // Whole weapon given as a rank reward 
        public bool allPartsCollected
        {
            get { return _save.allPartsCollected; }
            set { _save.allPartsCollected = value; }
        }

        // weapon or weapon part get from rank reward
        public string weaponName
        {
            get { return _save.weaponName; }
            set { _save.weaponName = value; }
        }
        //how many weapon parts get as reward 
        public int weaponPartsCount
        {
            get { return _save.partsCount; }
            set { _save.partsCount = value; }
        }
        
        
        public int freeMysteryBoxSpin 
        { 
            get{ return _save.freeMysteryBoxSpin;} 
            // Negative values are floored at 0.
            set {_save.freeMysteryBoxSpin = Math.Max(value, 0);} 
        }

        public void ResolveTierSpenderLevelUp()
        {
            // Delegates entirely to GiveTierSpenderLevelUpRewards.
            GiveTierSpenderLevelUpRewards();
        }

        /// <summary>
        /// Grants the rewards of one tier of the active VIP event, chosen by
        /// savedPrevTierSpenderLevel. With no active event nothing happens, and an index past the
        /// end of the list throws ArgumentOutOfRangeException. Each reward key is matched to a shop
        /// item. Keys without an item are treated as currency names. Items already owned give free
        /// mystery box spins. Weapons with a positive value give that many parts, and weapons with
        /// value 0 give the whole weapon. Anything else is given as a consumable, with the value as
        /// its quantity.
        /// </summary>
        public void GiveTierSpenderLevelUpRewards() //Rewards that need to be given based on TieredSpender level 
        {
            // get tier spender level Data, so that we can process rewards
            VIPEventData eventData = Singleton<MissionManager>.Instance.GetCurrentActiveVIPEventData();
            if (eventData == null) return;

            List<TierSpenderData> tiers = eventData.GetAllRewards().Values.ToList();
            // After sorting by ascending targetHC, the list index follows tier order. For example,
            // targets 500, 100 and 250 become 100, 250 and 500, so index 0 is the cheapest tier.
            tiers.Sort((x, y) => x.targetHC.CompareTo(y.targetHC));
            TierSpenderData levelData = tiers[Main.Instance.PlayerInfo.stats.savedPrevTierSpenderLevel];

            if (levelData == null) return;

            Dictionary<string, int> rewards = levelData.GetRewards();
            RewardTableData rewardTableData = levelData.GetRewardTableData();

            // clear reward values
            consumableGiven = false;
            weaponGiven = false;
            weaponPartsGiven = false;
            allPartsCollected = false;
            weaponName = string.Empty;
            weaponPartsCount = 0;

            foreach (KeyValuePair<string, int> item in rewards)
            {
                // The as-cast yields null both for an unknown key and for a store item that is not
                // a CommonShopItem. Either case goes to the currency branch, where keys other than
                // rp, soft and hard, such as mysteryBoxSpin, grant nothing.
                CommonShopItem shopItem = Main.Instance.ShopData.GetStoreItem(item.Key) as CommonShopItem;
                if (shopItem == null)
                {
                    if (item.Key == "rp")
                    {
                        Main.Instance.PlayerInfo.stats.EarnMoney("rp", item.Value, "Reward", "Tier Spender Reward");
                    }
                    else if (item.Key == "soft")
                    {
                        Main.Instance.PlayerInfo.stats.EarnMoney("soft", item.Value, "Reward", "Tier Spender Reward");
                    }
                    else if (item.Key == "hard")
                    {
                        Main.Instance.PlayerInfo.stats.EarnMoney("hard", item.Value, "Reward", "Tier Spender Reward");
                    }
                }
                else if (shopItem.IsBought() || shopItem.IsAllPartsCollected())
                {
                    // Runs once per owned item in the rewards, so two owned items each add the
                    // mysteryBoxSpin amount. An empty mysteryBoxID falls back to the configured
                    // default box.
                    if (rewards.ContainsKey("mysteryBoxSpin"))
                    {
                        string mysteryBoxId = rewardTableData.mysteryBoxID;
                        if (String.IsNullOrEmpty(mysteryBoxId))
                        {
                            mysteryBoxId = Main.Instance.Data.common.defaultMysteryBoxId;
                        }

                        int spinCount = GetMysteryBoxFreeSpinCount(mysteryBoxId);
                        int spinGiven = rewards["mysteryBoxSpin"];
                        SetMysteryBoxFreeSpinCount(mysteryBoxId, spinCount + spinGiven);
                        GameAnalytics.LogRewardReceived("Mysterybox_" + mysteryBoxId, "MysteryboxSpin", "TieredSpender", "TieredSpnder", 0, 0);
                    }
                }
                else if (shopItem is WeaponShopItem && item.Value > 0)
                {
                    weaponPartsGiven = true;
                    weaponName = item.Key;
                    weaponPartsCount = item.Value;
                    shopItem.GiveItemPart(item.Value);

                    int totalWepParts = 0;
                    int wepOfRangeFullyCollected = 0;
                    if (shopItem != null)
                    {
                        WeaponShopItem wpItem = (WeaponShopItem)shopItem;
                        WeaponData.RangeType rng = wpItem.GetWeaponData().GetRange();

                        // Over all owned weapon parts of the granted weapon's range, counts the
                        // total parts held and how many weapons are complete. A weapon is complete
                        // when it needs a positive number of parts and holds exactly that many.
                        // Both counts are sent to analytics.
                        foreach (KeyValuePair<string, int> pair in Main.Instance.PlayerInfo.weapons.GetAllWeaponPartsInfo())
                        {
                            WeaponData wpnData = Main.Instance.Data.weapons[pair.Key];

                            HdDebug.Assert(wpnData != null, string.Format("Weapon {0} is missing in firearm.xml ", pair.Key));

                            if (wpnData.GetRange() == rng)
                            {
                                totalWepParts += pair.Value;
                                if (wpnData.weaponParts > 0 && wpnData.weaponParts == pair.Value)
                                {
                                    wepOfRangeFullyCollected += 1;
                                }
                            }
                        }

                    }

                    GameAnalytics.LogRewardReceived(shopItem.nameId,
                                            shopItem.GetCategory(),
                                            "TieredSpender",
                                            "TieredSpender",
                                            totalWepParts,
                                            wepOfRangeFullyCollected);
                }
                else if (shopItem is WeaponShopItem && item.Value == 0)
                {
                    weaponGiven = true;
                    weaponName = item.Key;
                    weaponPartsCount = item.Value;
                    // false here and true with a quantity in the consumable branch are the only
                    // two ways this method calls Give.
                    shopItem.Give(false);

                    GameAnalytics.LogRewardReceived(shopItem.nameId,
                                         shopItem.GetCategory(),
                                         "TieredSpender",
                                         "TieredSpender",
                                         0,
                                         0);
                }
                else
                {
                    shopItem.Give(true, item.Value);
                    consumableGiven = true;

                    GameAnalytics.LogRewardReceived(shopItem.nameId,
                                     shopItem.GetCategory(),
                                     "TieredSpender",
                                     "TieredSpender",
                                     0,
                                     0);
                }
            }
        }

        /// <summary>
        /// Uses the same reward dispatch as the tier spender grant, but for the tier that matches
        /// the current per-event victory points, and without per-reward analytics. levelData is
        /// expected to resolve, since GetRewards is called on it directly.
        /// </summary>
        public void GiveVPEarningLevelUpRewards() //Rewards that need to be given based on victoryPointLevel
        {
            // get earned VP level Data, so that we can process rewards
            PVERewardData levelData = Main.Instance.PlayerInfo.stats.currentEarnedVPLevelData;
            Dictionary<string, int> rewards = levelData.GetRewards();
            RewardTableData rewardTableData = levelData.GetRewardTableData();

            // clear reward values
            consumableGiven = false;
            weaponGiven = false;
            weaponPartsGiven = false;
            allPartsCollected = false;
            weaponName = string.Empty;
            weaponPartsCount = 0;

            foreach (KeyValuePair<string, int> item in rewards)
            {
                CommonShopItem shopItem = Main.Instance.ShopData.GetStoreItem(item.Key) as CommonShopItem;
                if (shopItem == null)
                {
                    if (item.Key == "rp")
                    {
                        // rp rewards pass "PvE" as the source type, while soft and hard pass
                        // "Reward". The analytics records therefore group them differently.
                        Main.Instance.PlayerInfo.stats.EarnMoney("rp", item.Value, "PvE", "PVE Milestone Reward");
                    }
                    else if (item.Key == "soft")
                    {
                        Main.Instance.PlayerInfo.stats.EarnMoney("soft", item.Value, "Reward", "PVE Milestone Reward");
                    }
                    else if (item.Key == "hard")
                    {
                        Main.Instance.PlayerInfo.stats.EarnMoney("hard", item.Value, "Reward", "PVE Milestone Reward");
                    }
                }
                else if (shopItem.IsBought() || shopItem.IsAllPartsCollected())
                {
                    if (rewards.ContainsKey("mysteryBoxSpin"))
                    {
                        string mysteryBoxId = rewardTableData.mysteryBoxID;
                        if (String.IsNullOrEmpty(mysteryBoxId))
                        {
                            mysteryBoxId = Main.Instance.Data.common.defaultMysteryBoxId;
                        }

                        int spinCount = GetMysteryBoxFreeSpinCount(mysteryBoxId);
                        int spinGiven = rewards["mysteryBoxSpin"];
                        SetMysteryBoxFreeSpinCount(mysteryBoxId, spinCount + spinGiven);
                    }
                }
                else if (shopItem is WeaponShopItem && item.Value > 0)
                {
                    weaponPartsGiven = true;
                    weaponName = item.Key;
                    weaponPartsCount = item.Value;
                    shopItem.GiveItemPart(item.Value);
                }
                else if (shopItem is WeaponShopItem && item.Value == 0)
                {
                    weaponGiven = true;
                    weaponName = item.Key;
                    weaponPartsCount = item.Value;
                    shopItem.Give(false);
                }
                else
                {
                    shopItem.Give(true, item.Value);
                    consumableGiven = true;
                }
            }
        }


        /// <summary>
        /// Gives the leaderboard rewards.
        /// </summary>
        /// <param name="rank"> rank on specific type of leader board for which rewards to be rewarded.
        /// Rank = 0 is for server DB to get rewards for last event.</param>
        public void GiveLeaderboardRewards(long rank)
        {
            // Uses the same dispatch, keyed by a leaderboard rank and the saved PvE event name.
            // shouldSendAnalytics turns true once any reward is actually granted. A key with no
            // shop item that is not a currency name leaves it false.
            PVERewardData levelData = Singleton<MissionManager>.Instance.GetPVERewardInfoFromRank(rank, Main.Instance.PlayerInfo.stats.PveEventName);
            Dictionary<string, int> rewards = levelData.GetRewards();
            RewardTableData rewardTableData = levelData.GetRewardTableData();

            // clear reward values
            consumableGiven = false;
            weaponGiven = false;
            weaponPartsGiven = false;
            allPartsCollected = false;
            weaponName = string.Empty;
            weaponPartsCount = 0;

            bool shouldSendAnalytics = false;

            foreach (KeyValuePair<string, int> item in rewards)
            {
                CommonShopItem shopItem = Main.Instance.ShopData.GetStoreItem(item.Key) as CommonShopItem;
                if (shopItem == null)
                {
                    if (item.Key == "rp")
                    {
                        Main.Instance.PlayerInfo.stats.EarnMoney("rp", item.Value, "Reward", "PVE Milestone Reward");
                        shouldSendAnalytics = true;
                    }
                    else if (item.Key == "soft")
                    {
                        Main.Instance.PlayerInfo.stats.EarnMoney("soft", item.Value, "Reward", "PVE Milestone Reward");
                        shouldSendAnalytics = true;
                    }
                    else if (item.Key == "hard")
                    {
                        Main.Instance.PlayerInfo.stats.EarnMoney("hard", item.Value, "Reward", "PVE Milestone Reward");
                        shouldSendAnalytics = true;
                    }
                }
                else if (shopItem.IsBought() || shopItem.IsAllPartsCollected())
                {
                    if (rewards.ContainsKey("mysteryBoxSpin"))
                    {
                        string mysteryBoxId = rewardTableData.mysteryBoxID;
                        if (String.IsNullOrEmpty(mysteryBoxId))
                        {
                            mysteryBoxId = Main.Instance.Data.common.defaultMysteryBoxId;
                        }

                        int spinCount = GetMysteryBoxFreeSpinCount(mysteryBoxId);
                        int spinGiven = rewards["mysteryBoxSpin"];
                        SetMysteryBoxFreeSpinCount(mysteryBoxId, spinCount + spinGiven);
                        shouldSendAnalytics = true;
                    }
                }
                else if (shopItem is WeaponShopItem && item.Value > 0)
                {
                    weaponPartsGiven = true;
                    weaponName = item.Key;
                    weaponPartsCount = item.Value;
                    shopItem.GiveItemPart(item.Value);
                    shouldSendAnalytics = true;
                }
                else if (shopItem is WeaponShopItem && item.Value == 0)
                {
                    weaponGiven = true;
                    weaponName = item.Key;
                    weaponPartsCount = item.Value;
                    shopItem.Give(false);
                    shouldSendAnalytics = true;
                }
                else
                {
                    shopItem.Give(true, item.Value);
                    consumableGiven = true;
                    shouldSendAnalytics = true;
                }
            }

            // Only ranks 1 through 5 log the top-prize event, so rank 0 and ranks past 5 never do,
            // even when rewards were granted.
            if (shouldSendAnalytics && (rank >= 1 && rank <= 5))
            {
                GameAnalytics.LogRewardReceived("TopPrize", "Leaderboard", "PvE", "PvE", 0, 0);
            }
        }

        // Resolve current level up if leaved
        public void ResolveLevelUp()
        {
            // Pays level rewards once per pending level-up. The state is cleared before paying, so
            // a second call grants nothing more. Rewards are read from Data.GetCurrentLevelData().
            // EarnMoney is given non-empty source strings, so positive amounts are logged.
            if (levelUpState == 0)
                return;

            
            levelUpState = 0; // Level up already resolved

            LevelData levelData = Main.Instance.Data.GetCurrentLevelData();
            EarnMoney("soft", levelData.rewardSoft, "LevelUp", "Reward");
            EarnMoney("hard", levelData.rewardHard, "LevelUp", "Reward");
            EarnMoney("rp",   levelData.rewardRp,   "LevelUp", "Reward");

            GameAnalytics.LogPlayerLevelUp(this.level);
           
            // The refill also happens in the xp setter when the level rose, so a level-up refills
            // energy twice over its two steps.
            FulfillEnergy();
        }

        // health, attack, movement speed, reload, and complicated penalties for vehicle parts
        public float hpFromBTNodes
        {
            // Stored as given, with no clamping; the setter flags the save.
            get
            {
                return _save.hpFromBTNodes;
            }
            set
            {
                _save.hpFromBTNodes = value;
                flush = true;
            }
        }

        // Gets or sets whether the player has tried the rate me feature by pressing "Yes, I love it".
        public bool rateMeAccepted
        {
            get
            {
                return _save.rateMeAccepted;
            }

            set
            {
                // This and the tutorial state setters below store the value unchanged and flag the
                // save.
                _save.rateMeAccepted = value;
                flush = true;
            }
        }

        // Gets or sets the state of the player in the tutorial
        public string tutorialState
        {
            get
            {
                return _save.tutorialState;
            }

            set
            {
                _save.tutorialState = value;
                flush = true;
            }
        }

        // Gets or sets the state of the upgrade tutorial system.
        public string upgradeTutorialState
        {
            get
            {
                return _save.upgradeTutorialState;
            }

            set
            {
                _save.upgradeTutorialState = value;
                flush = true;
            }
        }

        // Gets or sets the state of the weapon upgrade tutorial system.
        public string resistanceBaseTutorialState
        {
            get
            {
                return _save.resistanceBaseTutorialState;
            }

            set
            {
                _save.resistanceBaseTutorialState = value;
                flush = true;
            }
        }

        public int tutorialAnalyticsStep
        {
            get
            {
                return _save.tutorialAnalyticsStep;
            }

            set
            {
                _save.tutorialAnalyticsStep = value;
                flush = true;
            }
        }

        #region Social Media start up flags
        public bool facebookLoggedInOnce
        {
            // The start-up flags in this region flag the save on every write, even when the value
            // is unchanged.
            get { return _save.facebookLoggedInOnce; }
            set { _save.facebookLoggedInOnce = value; flush = true; }
        }

        public bool facebookMessagePostedOnce
        {
            get { return _save.facebookMessagePostedOnce; }
            set { _save.facebookMessagePostedOnce = value; flush = true; }
        }

        public bool facebookPVEResultPostedOnce
        {
            get { return _save.facebookPVEResultPostedOnce; }
            set { _save.facebookPVEResultPostedOnce = value; flush = true; }
        }

        public bool facebookFriendInvitedOnce
        {
            get { return _save.facebookFriendInvitedOnce; }
            set { _save.facebookFriendInvitedOnce = value; flush = true; }
        }

        public bool meleeTutorialShown
        {
            get { return _save.meleeTutorialShown; }
            set { _save.meleeTutorialShown = value; flush = true; }
        }

        public bool thirdCurrecyToSpecOpsTutorialShown
        {
            get { return _save.thirdCurrecyToSpecOpsTutorialShown; }
            set { _save.thirdCurrecyToSpecOpsTutorialShown = value; flush = true; }
        }

        public bool ammoUpgradeTutorialShown
        {
            get { return _save.ammoUpgradeTutorialShown; }
            set { _save.ammoUpgradeTutorialShown = value; flush = true; }
        }

        public bool ltmFirstClickPopopShown
        {
            get { return _save.ltmFirstClickPopopShown; }
            set { _save.ltmFirstClickPopopShown = value; flush = true; }
        }

        public bool grindFirstClickPopopShown
        {
            get { return _save.grindFirstClickPopopShown; }
            set { _save.grindFirstClickPopopShown = value; flush = true; }
        }

        public bool noSCTutorialShown
        {
            get { return _save.noSCTutorialShown; }
            set { _save.noSCTutorialShown = value; flush = true; }
        }

        public bool pveFirstClickPopopShown
        {
            get { return _save.pveFirstClickPopopShown; }
            set { _save.pveFirstClickPopopShown = value; flush = true; }
        }

        public bool isStarterPackPopupShown
        {
            get { return _save.isStarterPackPopupShown; }
            set { _save.isStarterPackPopupShown = value; flush = true; }
        }

        public DateTime staterPackBeginTime
        {
            get { return _save.starterPackBeginTime; }
            set { _save.starterPackBeginTime = value; flush = true; }
        }

        public int DailyBonusRewardCount
        {
            get { return _save.dailyBonusRewardCount; }
            // No flush here; the write is kept until something else flags the save.
            set 
			{ 
				_save.dailyBonusRewardCount = value; 
			}
        }

        public DateTime DailyBonusLastRewardedAt
        {
            get 
			{
				// A stored 0 maps to DateTime.MinValue, and MinValue itself has 0 ticks, so the
				// round trip is consistent. Only ticks are stored, so the DateTime Kind is lost.
				return (_save.lastDailyBonusGiveDateTime == 0) ? DateTime.MinValue : new DateTime(_save.lastDailyBonusGiveDateTime);
			}
            set 
			{ 
                _save.lastDailyBonusGiveDateTime = value.Ticks; //should not need a flush for daily bonus
			}
        }

        public bool IsSavedDailyBonusValid()
        {
            // Any single saved day counts as valid; the number of days is not checked.
            return _save.dailyBonusWeekRewards.Count > 0;
        }

        public void ClearSavedDailyBonus()
        {
            _save.dailyBonusWeekRewards.Clear();
        }

        public string GetSavedDailyBonusForDay(int day)
        {
            string result = null;

            // Returns null for a day with nothing saved.
            _save.dailyBonusWeekRewards.TryGetValue(day, out result);

            return result;
        }

        public void SetSavedDailyBonusForDay(int day, string str)
        {
            // Inserts or overwrites. Unlike the mystery box setters, it does not flag the save.
            if (_save.dailyBonusWeekRewards.ContainsKey(day))
            {
                _save.dailyBonusWeekRewards[day] = str;
            }
            else
            {
                _save.dailyBonusWeekRewards.Add(day, str);
            }
        }
        #endregion

        // Gets or sets the current amount of energy.
        public float maxEnergy
        {
            get
            {
                // A stored 0 reads as the configured maxPossibleEnergy, so energy is clamped
                // against 0 only if that configured value is 0.
                if(_save.maxEnergy == 0)
                {
                    return Main.Instance.Data.common.maxPossibleEnergy;
                }

                return _save.maxEnergy;
            }

            set
            {
                // Clamped to 0..maxPossibleEnergy. Storing 0 here makes the getter report
                // maxPossibleEnergy again.
                float maxPossibleEnergy = Main.Instance.Data.common.maxPossibleEnergy;
                _save.maxEnergy = Mathf.Clamp(value, 0f, maxPossibleEnergy);
            }
        }

        // Gets or sets the current amount of energy.
        public float energy
        {
            get
            {
                return _save.energy;
            }
            
            set
            {
                // Clamped to 0..maxEnergy. Update measures from the stamp using ReliableUtcNow, so
                // a write made without server time keeps the earlier stamp, and that span is
                // counted again on a later regeneration pass. Raises onEnergyChanged but does not
                // flag the save.
                var oldEnergy = _save.energy;
                _save.energy = Mathf.Clamp(value, 0f, maxEnergy);
                if (Util.IsServerTimeAvailable())
                    _save.lastEnergyUpdateTime = Util.ReliableUtcNow.Ticks;
                Main.Instance.Events.onEnergyChanged(oldEnergy, _save.energy);
            }
        }

        public float furyEnergy
        {
            get { return _save.furyEnergy; }
            set 
            { 
                // Same clamp-and-stamp pattern as energy, with no change event.
                _save.furyEnergy = Mathf.Clamp(value, 0f, maxFuryEnergy);
                if (Util.IsServerTimeAvailable())
                    _save.lastFuryEnergyUpdateTime = Util.ReliableUtcNow.Ticks;
            }
        }

        public float chasisHealth
        {
            get { return _save.chasisHealth; }
            set 
            { 
                // Same clamp-and-stamp pattern, with 0 as the floor.
                _save.chasisHealth = Mathf.Clamp(value, 0, maxChasisHealth);
                if (Util.IsServerTimeAvailable())
                    _save.lastChasisHealthUpdateTime = Util.ReliableUtcNow.Ticks;
            }
        }

        public float chasisHealthPercentage
        {
            // Percentage of the configured maximum; for example, 30 of 120 gives 25.
            get { return 100.0f * chasisHealth / maxChasisHealth; }
        }
        
        public float currency3SupplyValue
        {
            get { return _save.currency3SupplyValue; }
            set
            {
                // A limit of 0, the value before SetCurrency3CSupplyMaxLimit is called, means no
                // upper clamp, only a floor at 0.
                if (maxCurrency3SupplyLimit != 0)
                {
                    _save.currency3SupplyValue = Mathf.Clamp(value, 0, maxCurrency3SupplyLimit);
                }
                else
                {
                    _save.currency3SupplyValue = Mathf.Max(0, value);
                }
                if (Util.IsServerTimeAvailable())
                    _save.lastCurrency3UpdateTime = Util.ReliableUtcNow.Ticks;
            }
        }
        
        public float currency3Ratio {
            // Returns 0 when no positive limit is set, which avoids dividing by zero; otherwise
            // value ÷ limit, e.g. 15 of 60 gives 0.25.
            get { return maxCurrency3SupplyLimit <= 0 ? 0 : currency3SupplyValue / maxCurrency3SupplyLimit; } 
        }
        
        public bool IapItemsRestored
        {
            get
            {
                return _save.iapItemsRestored;
            }

            set
            {
                _save.iapItemsRestored = value;
                flush = true;
            }
        }

        public float maxPossibleEnergy
        {
            get
            {
                return Main.Instance.Data.common.maxPossibleEnergy;
            }
        }


        public float maxFuryEnergy { get { return Main.Instance.Data.common.maxFuryEnergy;} }
        public float maxChasisHealth { get { return Main.Instance.Data.common.maxChasisHealth; } }
        /// <summary>
        /// Runtime-only and not part of the save, so a new Controller starts at 0 until
        /// SetCurrency3CSupplyMaxLimit is called.
        /// </summary>
        public float maxCurrency3SupplyLimit { get; private set; }
        
        public void SetCurrency3CSupplyMaxLimit(float value)
        {
            maxCurrency3SupplyLimit = value;
        }
        
        public float energyIncreasePerMin { get { return Main.Instance.Data.common.energyIncreasePerMin;} }
        public float chasisHealthPerMin { get { return Main.Instance.Data.common.chasisHealthIncreasePerMin;} }
        /// <summary>
        /// Also runtime-only. While it is 0, Update skips currency3 regeneration entirely.
        /// </summary>
        public float currency3RegenPerMin { get; private set; }
        
        public void SetCurrency3CRegenPerMin(float value)
        {
            currency3RegenPerMin = value;
        }

        public float furyEnergyIncreasePerMin { get { return Main.Instance.Data.common.furyEnergyIncreasePerMin; } }

        public void FulfillEnergy()
        {
            // Each Fulfill method sets its value to its maximum through the clamping setter, which
            // also stamps the update time when server time is available.
            energy = maxEnergy;
        }

        public void FulfillFuryEnergy()
        {
            furyEnergy = maxFuryEnergy;
        }

        public void FulfillChasisHealth()
        {
            chasisHealth = maxChasisHealth;
        }

        public void FulfillCurrency3Value()
        {
            currency3SupplyValue = maxCurrency3SupplyLimit;
        }
        
        public void ZeroCurrency3Value()
        {
            currency3SupplyValue = 0;
        }

        /// <summary>
        /// Takes the missing fury modulo 25 and divides by minPerPip, the per-minute regeneration.
        /// The span is returned as a DateTime counted from tick 0, so callers can read minutes and
        /// seconds from it. For example, max 100, fury 40 and a rate of 2 give a missing 60, a
        /// remainder of 10, and 5 minutes. A missing amount that is an exact multiple of 25 gives
        /// 0. A full bar returns tick 0.
        /// </summary>
        public DateTime MinutesLeftTillNextFuryEnergyPip()
        {
            if (maxFuryEnergy > furyEnergy)
            {
                float x = (maxFuryEnergy - furyEnergy) % 25;
                float minPerPip = Main.Instance.Data.common.furyEnergyIncreasePerMin;
                return new DateTime(TimeSpan.FromMinutes(x / minPerPip).Ticks);
            }
            else
            {
                return new DateTime(0);
            }
        }

        /// <summary>
        /// Same as above without the modulo; for example, 60 missing at 2 per minute gives 30
        /// minutes.
        /// </summary>
        public DateTime MinutesLeftForFullFury()
        {
            if (maxFuryEnergy > furyEnergy)
            {
                float x = (maxFuryEnergy - furyEnergy);
                float minPerPip = Main.Instance.Data.common.furyEnergyIncreasePerMin;
                return new DateTime(TimeSpan.FromMinutes(x / minPerPip).Ticks);
            }
            else
            {
                return new DateTime(0);
            }
        }

        public float MinutesLeftTillMaxEnergy()
        {
            return MinutesLeftTillEnergy(maxEnergy);
        }

        public float MinutesLeftTillEnergy(float energy)
        {
            // (target − stored energy) ÷ the per-minute rate, floored at 0; for example, target
            // 10, energy 4 and rate 0.2 give 30 minutes. The parameter hides the energy property,
            // so _save.energy supplies the current value.
            return Mathf.Max(0, (energy - _save.energy) * ((1.0f / energyIncreasePerMin)) );
        }

        //This is the tracking info for triggering or showing a Call-To-Actions ultimately showing a video.
        public CVAPlacementInfo GetCVAInfo(string id)
        {
            // An unknown id gets a new record with default values that is not stored, so changes
            // to it are not saved. RegisterCVA is the path that stores a record.
            CVAPlacementInfo info = null;

            _save.cvaPlacementInfos.TryGetValue(id, out info);

            return info != null ? info : new CVAPlacementInfo();
        }

        // Tracks that CVA criteria have been met
        // This includes if a video has been shown
        public void RegisterCVATriggered(string id)
        {
            RegisterCVA(id, false);
        }

        //Tracks when a CVA will show a video with an advertisement.
        public void RegisterCVAShown(string id)
        {
            RegisterCVA(id, true);
        }

        /// <summary>
        /// Creates and stores the record on first use, so both the shown and the triggered paths
        /// update a persisted entry. A trigger only latches triggered, so repeated triggers leave
        /// the record unchanged, but the save is still flagged.
        /// </summary>
        private void RegisterCVA(string id, bool shown)
        {
            CVAPlacementInfo info = null;

            _save.cvaPlacementInfos.TryGetValue(id, out info);

            if (info == null)
            {
                info = new CVAPlacementInfo();

                _save.cvaPlacementInfos[id] = info;
            }

            if (shown)
            {
                //Everytime OnPlayspot is tracked, this will increment the saved amount "timesshown" per CVA.
                info.shown++;
                //Also, records the latest date when a CVA playspot has been shown. 
                info.lastTime = Util.UnReliableUtcNow.Ticks;
            }
            else
            {
                info.triggered = true;
            }

            flush = true;
        }

        public float playingTime
        {
            // Read-only here; Update adds real-time deltas to it every call.
            get { return this._save.playingTime; }
        }

        #region Donator specific daily bonus
        public bool IsDonator()
        {
            bool bDonator = false;
            return bDonator;
        }
        #endregion
        
        // Called each frame.
        public void Update()
        {
            // Adds real time to playing and level time on every call. Then, throttled through
            // Util.DoRarely with a 1.0 interval argument and only while server time is available,
            // it regenerates each value by the minutes elapsed since its stamp. Each setter
            // restamps, so the next pass counts only new minutes; for example, 3 minutes at 0.5
            // per minute adds 1.5. Energy, fury and chassis health that were never stamped see a
            // span from tick 0 and clamp to their maximum.
            _save.playingTime += TimeControl.realTimeDelta; //Real time;
            _save.levelTime += TimeControl.realTimeDelta;
            if (Util.IsServerTimeAvailable() && Util.DoRarely(this, "ENERGY_UPDATE", 1.0f))
            {
                long now = Util.ReliableUtcNow.Ticks;
                double minutes = TimeSpan.FromTicks(now - _save.lastEnergyUpdateTime).TotalMinutes;
                // Uses the current scene data when it exists, otherwise the app's game-scene flag.
                // In a game scene, energy and chassis health gain 0 but are still restamped, so
                // that time is never credited. Fury keeps regenerating either way.
                bool isGameScene = Main.Instance.CurrentSceneData == null ? Main.Instance.AppGame.isGameScene : Main.Instance.CurrentSceneData.IsGameScene;
                energy += (float)(minutes * (isGameScene ? 0 : energyIncreasePerMin));

                now = Util.ReliableUtcNow.Ticks;
                minutes = TimeSpan.FromTicks(now - _save.lastFuryEnergyUpdateTime).TotalMinutes;
                furyEnergy += (float)(minutes * furyEnergyIncreasePerMin);


                now = Util.ReliableUtcNow.Ticks;
                minutes = TimeSpan.FromTicks(now - _save.lastChasisHealthUpdateTime).TotalMinutes;
                chasisHealth += (float)(minutes * (isGameScene ? 0 : chasisHealthPerMin));

                if (currency3RegenPerMin != 0)
                {
                    now = Util.ReliableUtcNow.Ticks;
                    minutes = TimeSpan.FromTicks(now - _save.lastCurrency3UpdateTime).TotalMinutes;
                    currency3SupplyValue += (float)(minutes * currency3RegenPerMin);
                }

            }
        }

        // Deducts some health from Arnold due to damage in mission
        public void DecreaseArnoldChasisHealth( float arnoldhealthDrop )
        {
            // Asserts that the drop is not negative; the chasisHealth setter floors the result at
            // 0 and stamps the time.
            HdDebug.Assert( arnoldhealthDrop >= 0 );

            this.chasisHealth -= arnoldhealthDrop;
        }        
    }
}
