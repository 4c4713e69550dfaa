/*
 * Keeps a count for each perk id in an XML-serializable dictionary. The nested controller reads
 * the counts and increments them, and sets the flush flag after each add.
 */
using System;
using System.Xml;
using System.Xml.Serialization;

using UnityEngine;

public class PerksSave : BaseSave<PerksSave, PerksSave.Controller>
{
    public XmlDictionary<String, int> perks = new XmlDictionary<String, int>();

    public new class Controller : BaseController
    {
        public void CheckPersistence()
        {
        }

        public bool HasPerk(String item)
        {
            return _save.perks.ContainsKey(item);
        }

        /// <summary>
        /// An unknown id gives 0, so an absent perk and a count of zero look the same to callers.
        /// </summary>
        public int GetPerkCount(String item)
        {
            if(_save.perks.ContainsKey(item) == true)
            {
                return _save.perks[item];
            }

            return 0;
        }

        public void AddPerk(String item)
        {
            if(_save.perks.ContainsKey(item) == true)
            {
                _save.perks[item]++;
            }
            else
            {
                _save.perks[item] = 1;
            }

            flush = true;
        }
    };
}
