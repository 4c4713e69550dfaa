/*
 * Inspector-filled list of per-mission-type icon looks, searched by mission type name.
 */
using System.Collections.Generic;
using UnityEngine;

public class MapIconsSetting  : MonoBehaviour  {

    [System.Serializable]
    public class IconSetting
    {
        public string missionTypeName;

        public Color backColor;
        public string backSpriteName;
        public string iconSpriteName;

        public float backScale = 1;
        public float iconScale = 1.5f;
    }

	public List<IconSetting> settingsList = new List<IconSetting>();

    public IconSetting GetSettingForType(string missionTypeName)
    {
        string typeName = MissionData.GetPureMissionClass(missionTypeName).ToLower();
        // The query is reduced to its pure mission class and both sides are lowercased, so the
        // match ignores case; returns the first match, or null when none matches.
        return settingsList.Find(s => s.missionTypeName.ToLower() == typeName);
    }

}
