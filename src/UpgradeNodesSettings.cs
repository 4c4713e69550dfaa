/*
 * Holds inspector-set colors for upgrade buttons, connections and icons, plus a display setting
 * per upgrade type, which is found through a dictionary built from the settings array on the first
 * lookup.
 */
using System.Linq;
using UnityEngine;
using System.Collections.Generic;

public class UpgradeNodesSettings : MonoBehaviour
{
    [System.Serializable]
    public class UpgradeTypeSetting
    {
        public UpgradeTreeData.UpgradeType type;
        public string iconName = "HUDIconScan";
        public Color backColor = Color.red;
        public float scale = 1.0f;
        public float iconScale = 1.0f;

    };

	public UpgradeTypeSetting[] settings;
	
	public Color btLockedOutlineColor = Color.grey;
	public Color btUpgradedOutlineColor = Color.white;
	public Color btAvailableOutlineColor = Color.white;
	public Color btLockedColor = Color.grey;
	public Color btUpgradedColor = Color.blue;
	public Color btFailedColor = Color.red;
	
	public Color connectionActive = Color.cyan;
	public Color connectionLocked = Color.grey;
	
	public Color upgradeLockedBackColor = Color.grey;

    public Color iconTap2FireColor = Color.blue;
    public Color iconHealthColor = Color.red;

    private Dictionary<UpgradeTreeData.UpgradeType, UpgradeTypeSetting> _map;


    public UpgradeTypeSetting GetSetting(UpgradeTreeData.UpgradeType type)
    {
        if (_map == null)
        {
            // Built once, on the first call, so later changes to the settings array are not seen.
            // Two entries with the same type make ToDictionary throw.
            _map = settings.ToDictionary(s => s.type);
        }

        // A type with no entry in settings throws KeyNotFoundException.
        return _map[type];
    }

};
