/*
 * Loads per-difficulty enemy health values from an XML text asset and serves them by difficulty id
 * and enemy id. OnDataLoaded reads the document and hands its enemy_difficulty element to
 * ParseObjects. ParseObjects builds one DifficultyData per difficulty entry, with a health value
 * for every loaded enemy whose id lacks "player". Lookups assert and return null when a difficulty
 * or enemy id is unknown, so callers must handle null.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

public class EnemyDifficultyData : BaseData
{
    public class EnemyDifficultyStats
    {
        public float health;

        public EnemyDifficultyStats(float health)
        {
            this.health = health;
        }
    }

    public class DifficultyData
    {
        public string enemyId;
        public string level;

        private Dictionary<string, EnemyDifficultyData.EnemyDifficultyStats> mEnemyStatDict;

        public DifficultyData()
        {
            this.mEnemyStatDict = new Dictionary<string, EnemyDifficultyData.EnemyDifficultyStats>();
        }

        /// <summary>
        /// Dictionary.Add throws on a repeated enemy id; ParseObjects adds each enemy id only once
        /// per difficulty.
        /// </summary>
        public void Add(string enemyId, float health)
        {
            this.mEnemyStatDict.Add(enemyId, new EnemyDifficultyData.EnemyDifficultyStats(health));
        }

        public EnemyDifficultyData.EnemyDifficultyStats GetDifficultyStatsById(string id)
        {
            EnemyDifficultyData.EnemyDifficultyStats result;
            if (!this.mEnemyStatDict.TryGetValue(id, out result))
            {
                HdDebug.Assert(false, " cannot find diffulty data for id" + id);
                return null;
            }
            return result;
        }
    }

    private Dictionary<string, EnemyDifficultyData.DifficultyData> mDataDict;

    public EnemyDifficultyData()
    {
        this.mDataDict = new Dictionary<string, EnemyDifficultyData.DifficultyData>();
    }

    /// <summary>
    /// The lookup has two levels: the difficulty id selects a DifficultyData, then the enemy id
    /// selects its stats. A failure at either level yields null.
    /// </summary>
    public EnemyDifficultyData.EnemyDifficultyStats GetDifficultyStats(string difficulty, string enemyId)
    {
        EnemyDifficultyData.DifficultyData value;
        if (!this.mDataDict.TryGetValue(difficulty, out value))
        {
            HdDebug.Assert(false, " cannot find diffulty data for id" + difficulty);
            return null;
        }
        return value.GetDifficultyStatsById(enemyId);
    }

    public EnemyDifficultyData.DifficultyData GetDifficultyData(string difficulty)
    {
        EnemyDifficultyData.DifficultyData result;
        if (!this.mDataDict.TryGetValue(difficulty, out result))
        {
            HdDebug.Assert(false, " cannot find diffulty data for id" + difficulty);
            return null;
        }
        return result;
    }

    public void OnDataLoaded(object assetData, string assetPath)
    {
        HdDebug.Assert(assetData != null, "Cannot load file from " + assetPath);
        // The asset is expected to be a TextAsset; any other type converts to null here.
        TextAsset textAsset = assetData as TextAsset;
        HdXmlReader hdXmlReader = new HdXmlReader(textAsset, assetPath);
        XmlDocument doc = hdXmlReader.GetDoc();
        // ParseObjects reads the enemy ids from Main.Instance.Data.enemies, so enemy data has to
        // be loaded before this call.
        this.ParseObjects(doc["enemy_difficulty"]);
    }

    public int GetMaxDiffId()
    {
        // Count minus one: three difficulties give 2, and an empty table gives -1.
        return this.mDataDict.Count - 1;
    }

    private void ParseObjects(XmlNode node)
    {
        // Clearing first makes a reload replace every earlier difficulty rather than merge with
        // it.
        this.mDataDict.Clear();
        for (XmlNode xmlNode = node.FirstChild; xmlNode != null; xmlNode = xmlNode.NextSibling)
        {
            if (xmlNode.Name == "difficulty")
            {
                string @string = HdXmlUtils.GetString(xmlNode, "diffID", string.Empty);
                string string2 = HdXmlUtils.GetString(xmlNode, "Level", string.Empty);
                EnemyDifficultyData.DifficultyData difficultyData = new EnemyDifficultyData.DifficultyData();
                difficultyData.level = string2;
                List<string> list = new List<string>(Main.Instance.Data.enemies.Keys);
                foreach (string current in list)
                {
                    if (!current.Contains("player"))
                    {
                        // Each enemy's health is read from a value named after the enemy id
                        // itself. -1 marks a missing value, which is asserted but still stored.
                        float @float = HdXmlUtils.GetFloat(xmlNode, current, -1f);
                        HdDebug.Assert(@float != -1f, string.Format("Cannot find enemy difficulty for {0} in diffclty {1}", current, @string));
                        difficultyData.Add(current, @float);
                    }
                }
                // For a repeated diffID the first entry is kept, and later copies only raise an
                // assertion.
                if (!this.mDataDict.ContainsKey(@string))
                {
                    this.mDataDict.Add(@string, difficultyData);
                }
                else
                {
                    HdDebug.Assert(false, string.Format("Multiples copies of diff {0} in EnemyDiffulty.xml", @string));
                }
            }
        }
    }
}
