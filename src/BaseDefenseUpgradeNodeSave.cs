/*
 * Keeps the saved base-defense progress: the current base level, a set of upgrade node ids, and
 * running upgrade timers keyed by node id. Starting a timer records a start time and saves the
 * player at once. Update, unless forced, runs only when Util.DoRarely allows; it completes each
 * timer whose remaining time is zero or less and moves it into an in-memory queue. That queue is
 * drained, one popup per entry, only while the game mode is FrontEnd, so completions found in
 * other modes wait until Update runs in the front end.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

public class BaseDefenseUpgradeNodeSave : BaseSave<BaseDefenseUpgradeNodeSave, BaseDefenseUpgradeNodeSave.Controller>
{
    public int currentBaseLevel = 0;
    public XmlDictionary<string, int> UpgradeNodes = new XmlDictionary<string, int>() ; 
    public XmlDictionary<string, UpgradeInProgress> UpgradeTimers = new XmlDictionary<string, UpgradeInProgress>();

    /// <summary>
    /// One running upgrade as written to the save; id and startTime are all the remaining-time
    /// calculation reads, and the node data is looked up from game data rather than serialized.
    /// </summary>
    public class UpgradeInProgress
    {
        public string id;
        public DateTime startTime;
        public bool informedCompletionToUser;
        /// <summary>
        /// Get the upgrade node object. Do not save this.
        /// </summary>
        [XmlIgnore]
        private BaseDefenseUpgradeNode _upgradeNode;
        [XmlIgnore]
        public BaseDefenseUpgradeNode upgradeNode
        {
            get
            {
                // Looked up by id on first access and cached; if the lookup yields null, it is
                // repeated on every access.
                if(_upgradeNode == null )
                {
                    _upgradeNode = Main.Instance.Data.GetBaseDefenseUpgradeNode( id );
                }
                return _upgradeNode;
            }
        }
    }

    public class Controller : BaseController
    {
        [XmlIgnore]
        protected int mBaseDefenseMaxBaseLevel = 0;
        /// <summary>
        /// Upper bound read by the check in SetCurrentBaseLevel; it lives on the controller, not in
        /// the saved data, and starts at 0 on each new controller, so every level fails that check
        /// until it is assigned.
        /// </summary>
        public int BaseDefenseMaxBaseLevel
        {
            get
            {
                return mBaseDefenseMaxBaseLevel;
            }
            set
            {
                mBaseDefenseMaxBaseLevel = value;
            }
        }
        /// <summary>
        /// Completed upgrades waiting to be shown to the player, filled by CompleteUpgrade and
        /// emptied by InformUserOfTheUpgradeCompletion; it exists only in memory, not in the save.
        /// </summary>
        [XmlIgnore]
        private XmlDictionary<string, UpgradeInProgress> UpgradesToInforToUser = new XmlDictionary<string, UpgradeInProgress>();

        public System.Action <string > onHelmetEquipped = ( string helmet ) => {};

        public void CheckPersistence()
        {
            // A fresh save or one holding 0 or a negative level is raised to level 1.
            if(_save.currentBaseLevel <= 0 )
            {
                _save.currentBaseLevel = 1;
            }
        }
        
        public bool HasUpgradeNodeID(string item)
        {
            return _save.UpgradeNodes.ContainsKey(item);
        }
        
        public void AddUpgradeNode(string item)
        {
            // A duplicate id keeps its existing value, yet flush is still set so the save gets
            // written.
            if (!_save.UpgradeNodes.ContainsKey(item))
            {
                _save.UpgradeNodes.Add(item, 1);
            }
            flush = true;
        }

        public int GetCurrentBaseLevel()
        {
            return _save.currentBaseLevel;
        }
        public void SetCurrentBaseLevel( int baseLevel )
        {
            // Accepts levels from 2 up to BaseDefenseMaxBaseLevel; with a maximum of 5, values of
            // 1 or 6 trip the check.
            HdDebug.Assert ( baseLevel <= BaseDefenseMaxBaseLevel && baseLevel > 1 , "Base level value is improper :"+baseLevel.ToString() );
            _save.currentBaseLevel = baseLevel;
        }

        public void Update( bool force )
        {
            if (!force && !Util.DoRarely(this, "updating_upgrades", 1f))
                return;
            if(_save.UpgradeTimers.Count > 0 )
            {
                // Ids are gathered first because CompleteUpgrade removes entries from
                // _save.UpgradeTimers, which must not change while the loop above enumerates it.
                List <string> upgradesToCompleted = new List<string>();
                foreach ( var i in _save.UpgradeTimers)
                {
                    if ( GetUpgradeTimeRemaining ( i.Key) <= 0 )
                    {
                        upgradesToCompleted.Add ( i.Key );
                    }
                }
                foreach ( var i in upgradesToCompleted )
                {
                    CompleteUpgrade ( i );
                }
            }
            // Main.Exists is tested before Main.Instance is touched.
            if ( Main.Exists && 
                Main.Instance.CurrentGameMode != null && 
                Main.Instance.CurrentGameMode.Mode == GameMode.eMode.FrontEnd )
            {
                InformUserOfTheUpgradeCompletion ();
            }
            
        }
        public bool IsUpdating(string item )
        {
            return _save.UpgradeTimers.ContainsKey ( item );
        }
        public double GetUpgradeTimeRemaining(string item)
        {
            return GetUpgradeTimeSpanRemaining( item ).TotalSeconds;
        }

        public TimeSpan GetUpgradeTimeSpanRemaining ( string item )
        {
            UpgradeInProgress u = null;
            _save.UpgradeTimers.TryGetValue( item , out u );
            if( u != null )
            {
                // Duration minus elapsed time: with upgradeTimer 300 seconds and a start 120
                // seconds ago the result is 180 seconds; it goes negative once the upgrade is
                // overdue.
                return new TimeSpan ( 0 , 0 , u.upgradeNode.upgradeTimer ) - ( Util.UnReliableUtcNow - u.startTime );
            }
            // An id with no running timer yields TimeSpan.MinValue, whose TotalSeconds lies far
            // below zero.
            return TimeSpan.MinValue;
        }

        public void StartUpgradeTimerOnItem(string item)
        {
            // A running timer is not restarted; a repeated call keeps the original start time.
            if (_save.UpgradeTimers.ContainsKey(item))
            {
                return ;
            }

            UpgradeInProgress upgradeInProgress = new UpgradeInProgress();
            upgradeInProgress.id = item;
            upgradeInProgress.startTime = Util.UnReliableUtcNow;
            upgradeInProgress.informedCompletionToUser = false;
            _save.UpgradeTimers.Add(item, upgradeInProgress);
            // Saves the player immediately rather than only setting flush.
            Main.Instance.PlayerInfo.Save();
        }
        
        public void CompleteUpgrade(string id)
        {
            UpgradeInProgress u = null;
            _save.UpgradeTimers.TryGetValue ( id , out u );           
            if( u != null )
            {
                // The entry is moved, not copied: it joins the notification queue and leaves the
                // saved timers. An id with no timer changes nothing.
                UpgradesToInforToUser.Add ( id , _save.UpgradeTimers[id] );
                _save.UpgradeTimers.Remove ( id );
                Main.Instance.PlayerInfo.Save();
            }
        }

        public void InformUserOfTheUpgradeCompletion()
        {
            if ( UpgradesToInforToUser.Count > 0 )
            {
                foreach ( var p in UpgradesToInforToUser )
                {
                    BaseDefenseNodeUpgradeInfoPopup popup = BaseDefenseNodeUpgradeInfoPopup.Open();                
                    // The callback reads p.Value when it runs, after the queue has been cleared
                    // below; the closure still holds the UpgradeInProgress object, so the Clear
                    // call does not affect it.
                    popup.Init( p.Value.upgradeNode , () => { 
                        Main.Instance.Events.onBaseDefenceUpgradeCompleted.Invoke( p.Value.upgradeNode.id , p.Value.upgradeNode );
                    });
                }
                UpgradesToInforToUser.Clear ();
            }
        }
    }
}
