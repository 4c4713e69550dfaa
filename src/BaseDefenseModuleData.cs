/*
 * Describes one base defense module and finds the upgrade nodes that belong to it by scanning the
 * global upgrade table in Main.Instance.Data for nodes whose moduleId equals this module's module
 * string. Default nodes are gathered fresh on every call. Purchasable nodes are cached for a
 * single base level, and the lookup, level and count methods all refill that cache first and then
 * read it. The module type is parsed lazily from its string form.
 */
using System.Collections.Generic;

public class BaseDefenseModuleData : BaseDataWithDLC
{
    public enum eModuleType
    {
        INVALID = 0,
        BARRACKS,
        FORTIFICATION,
        VAULT
    }

    public string module = string.Empty; //match the module node and the module
    /// <summary>
    /// Cache for the parsed moduleType string; INVALID means it is not parsed yet or the string was
    /// not recognized.
    /// </summary>
    private eModuleType m_moduleType = eModuleType.INVALID;

    public string moduleType = "INVALID";//"BARRACKS","FORTIFICATION","VAULT"
    public string moduleName = string.Empty;
    public string prefabPath = string.Empty;
    public int basePower;

    public eModuleType ModuleType
    {
        get
        {
            // Parsing is case-sensitive, so "barracks" stays INVALID and is checked again on every
            // access.
            if (m_moduleType == eModuleType.INVALID)
            {
                if (moduleType == "BARRACKS")
                {
                    m_moduleType = eModuleType.BARRACKS;
                }
                else if (moduleType == "FORTIFICATION")
                {
                    m_moduleType = eModuleType.FORTIFICATION;
                }
                else if (moduleType == "VAULT")
                {
                    m_moduleType = eModuleType.VAULT;
                }
            }
            return m_moduleType;
        }
    }


    /// <summary>
    /// the node that is pre-unlocked
    /// </summary>
    public List<BaseDefenseUpgradeNode> GetDefaultNodes()
    {
        HdDebug.Assert(module != null || Main.Instance.Data.baseDefenseModuleUpgrades != null);

        List<BaseDefenseUpgradeNode> nodes = new List<BaseDefenseUpgradeNode>();
        BaseDefenseUpgradeNode node = null;
        // Not cached: each call walks the whole upgrade table.
        foreach (string id in Main.Instance.Data.baseDefenseModuleUpgrades.Keys)
        {
            node = Main.Instance.Data.baseDefenseModuleUpgrades[id] as BaseDefenseUpgradeNode;
            if(node.IsDefaultNode && node.moduleId == module)
            {
                nodes.Add(Main.Instance.Data.baseDefenseModuleUpgrades[id]);
            }
        }

        return nodes;

    }

    /// <summary>
    /// find all the nodes that the player can spend money to upgrade.
    /// the result is not sorted.
    /// </summary>
    /// <param name="baseLevel"></param>
    public List<BaseDefenseUpgradeNode> GetUpgradeNodes(int baseLevel)
    {
        // One-entry cache: asking for another base level rebuilds the list and replaces the cached
        // one, and all callers share the returned list instance.
        if(m_upgradeNodes != null && m_upgradeNodesForBaseLevel == baseLevel)
        {
            return m_upgradeNodes;
        }

        HdDebug.Assert(module != null || Main.Instance.Data.baseDefenseModuleUpgrades != null);

        
        List<BaseDefenseUpgradeNode> nodes = new List<BaseDefenseUpgradeNode>();
        BaseDefenseUpgradeNode node = null;
        foreach (string id in Main.Instance.Data.baseDefenseModuleUpgrades.Keys)
        {
            node = Main.Instance.Data.baseDefenseModuleUpgrades[id] as BaseDefenseUpgradeNode;
            if (!node.IsDefaultNode && node.moduleId == module && node.baseLevel == baseLevel)
            {
                nodes.Add(Main.Instance.Data.baseDefenseModuleUpgrades[id]);
            }
        }
        m_upgradeNodes = nodes;
        m_upgradeNodesForBaseLevel = baseLevel;
        return m_upgradeNodes;

    }

    private List<BaseDefenseUpgradeNode> m_upgradeNodes = null;
    private int m_upgradeNodesForBaseLevel = -1;

    public BaseDefenseUpgradeNode GetUpgradeNode(string id, int baseLevel)
    {
        // Called for its side effect of filling m_upgradeNodes for this base level before the
        // search.
        GetUpgradeNodes(baseLevel);
        foreach (BaseDefenseUpgradeNode node in m_upgradeNodes)
        {
            if (node.id == id && node.baseLevel == baseLevel)
            {
                return node;
            }
        }
        return null;
    }

    /// <summary>
    /// Returns the index of the first node not yet owned, or the count when all are owned; with
    /// three nodes where only the first two are owned, the result is 2. The index follows table
    /// enumeration order, since the list is not sorted.
    /// </summary>
    public int GetCurrentUpgradeLevel(int baseLevel)
    {
        GetUpgradeNodes(baseLevel);
        for (int i = 0; i < m_upgradeNodes.Count; ++i )
        {
            if (!m_upgradeNodes[i].IsOwned() && m_upgradeNodes[i].baseLevel == baseLevel)
            {
                return i;
            }
        }

        return m_upgradeNodes.Count;
    }

    public int GetNodeCount(int baseLevel)
    {
        return GetUpgradeNodes(baseLevel).Count;
    }


    public UnityEngine.GameObject GetModelObject()
    {
        // Only the front end holds store resources, so in any other game mode, or with no mode,
        // this returns null.
        if (Main.Instance.CurrentGameMode != null
            && Main.Instance.CurrentGameMode is FrontEnd)
        {
            FrontEnd frontend = Main.Instance.CurrentGameMode as FrontEnd;
            var loadedModel = frontend.GetStoreResource(prefabPath);
            HdDebug.Assert(loadedModel != null, "the base defense model is not loaded yet");
            return loadedModel;
        }
        return null;
    }
}
