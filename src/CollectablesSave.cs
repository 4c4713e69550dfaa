/*
 * Persists how many of each collectable item the player holds, keyed by item id, plus a second
 * id-to-count table saved alongside it. The controller checks ids against the collectable catalog
 * in Main.Instance.Data. CheckPersistence drops saved ids the catalog no longer has. Adds and
 * deducts report to GameAnalytics only for catalog items whose type is squadmate, recruit or
 * scrapmetal, and each add or deduct sets the flush flag.
 */
using System.Collections.Generic;
using System.Linq;

public class CollectablesSave : BaseSave<CollectablesSave, CollectablesSave.Controller>
{
    public XmlDictionary<string, int> collectables = new XmlDictionary<string, int>();
    public XmlDictionary<string, int> collectablePartsData = new XmlDictionary<string, int>();

    public class Controller : BaseController
    {
        public void CheckPersistence()
        {
            var data = Main.Instance.Data;
            
            // Update collectables (remove all deprecated)
            foreach (var key in new List<string>(_save.collectables.Keys))
            {
                // The keys were copied into a new list first, so entries can be removed from
                // _save.collectables inside this loop.
                if (!data.collectables.ContainsKey(key))
                {
                    _save.collectables.Remove(key);
                }
            }
        }

        /// <summary>
        /// Returns the amount of collectables of the specified item type.
        /// </summary>
        /// <returns>The collectable count.</returns>
        public int GetCollectableCount(string item)
        {
            if (_save.collectables.ContainsKey(item))
            {
                return _save.collectables[item];
            }
            // An unknown item counts as zero rather than failing.
            return 0;
        }

        /// <summary>
        /// Add the collectable of the specified item.
        /// </summary>
        /// <param name="item">Item.</param>
        public void AddCollectable(string item, string sourceType, string sourceName, int count = 1)
        {
            // Items absent from the catalog are still counted; only the analytics below depend on
            // the catalog entry. Adding 2 to an item held 3 times gives 5.
            if (_save.collectables.ContainsKey(item))
            {
                _save.collectables[item] += count;
            }
            else
            {
                _save.collectables.Add(item, count);
            }
            CollectableData collectableData;
            if ( Main.Instance.Data.collectables.TryGetValue ( item, out collectableData ) )
            {
                // Recruit specific analytics data
                if ( collectableData.type.ToLower () == "squadmate" )
                {
                    // Types are compared lower-cased, so Squadmate and SQUADMATE both match;
                    // squadmate and recruit go through the same recruit event, each passing its
                    // own type string.
                    GameAnalytics.LogRecruitReceived ( collectableData.type, "Collectable", sourceType , sourceName , count );
                }
                else if ( collectableData.type.ToLower () == "recruit" )
                {
                    GameAnalytics.LogRecruitReceived ( collectableData.type , "Collectable" , sourceType , sourceName , count );
                }
                else if (collectableData.type.ToLower() == "scrapmetal")
                {
                    GameAnalytics.LogScrapMetalReceived(collectableData.type, "Collectable", sourceType, sourceName, count);
                }
            }
            flush = true;
        }

        public void DeductCollectable(string item, string sourceType, string sourceName, int count = 1)
        {
            if (_save.collectables.ContainsKey(item))
            {
                // The check expects the held amount to cover the deduction before subtracting. A
                // count that reaches 0 keeps its key, so the item still appears in
                // EnumerateCollectables.
                HdDebug.Assert(_save.collectables[item] >= count);
                _save.collectables[item] -= count;
                CollectableData collectableData;
                if (Main.Instance.Data.collectables.TryGetValue(item, out collectableData))
                {
                    // Recruit specific analytics data
                    if (collectableData.type.ToLower() == "squadmate")
                    {
                        GameAnalytics.LogRecruitUsed(collectableData.type, "Collectable", sourceType, sourceName, count);
                    }
                    else if (collectableData.type.ToLower() == "recruit")
                    {
                        GameAnalytics.LogRecruitUsed(collectableData.type, "Collectable", sourceType, sourceName, count);
                    }
                    else if (collectableData.type.ToLower() == "scrapmetal")
                    {
                        GameAnalytics.LogScrapMetalUsed(collectableData.type, "Collectable", sourceType, sourceName, count);
                    }
                }
                
            }
            else
            {
                // Deducting an item never added changes no counts, though flush is still set
                // below.
                HdDebug.Assert(false);
            }
            flush = true;
        }



        public string[] EnumerateCollectables()
        {
            // Returns a new array of the keys, including items whose count has dropped to 0; later
            // changes to the save do not show up in it.
            return _save.collectables.Keys.ToArray();
        }
    }
}
