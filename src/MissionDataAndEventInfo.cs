/*
 * Reads one mission's id, scene and type from an XML node, and hands the node's nested event list
 * to an HdEventManager while doing so. After that, the object only answers questions through
 * getters and one Is check per mission type.
 */
using System;
using System.Xml;

public class MissionDataAndEventInfo
{
    public enum Difficulty
    {
        Easy,
        Normal,
        Hard
    }

    public enum Type
    {
        Story,  // Warning!!! Don't rename this, it's referenced in MissionItem
        Escalation,
        Training,
        Daily,
        Onslaught,
        Hostage,
        Survival,
        Special,
        Event,
        Unknown,
        WeaponTrial,
        Count
    };

    private string mMissionId;
    private string mSceneName;
    private Type mType;
    private Difficulty mDifficulty;


    /// <summary>
    /// Id and scene fall back to an empty string when the attribute is absent. Loading events is a
    /// side effect of construction, so building this object also fills the given manager.
    /// </summary>
    public MissionDataAndEventInfo(XmlNode node, HdEventManager eventManager)
    {
        mMissionId = HdXmlUtils.GetString(node, "id", string.Empty);
        mSceneName = HdXmlUtils.GetString(node, "scene", string.Empty);
        // Unknown is the fallback when the type attribute is missing or doesn't name a Type
        // member; the parsed value is only kept when stringToEnum reports success.
        mType = Type.Unknown;

        string type = HdXmlUtils.GetString(node, "type", string.Empty);
        Type parsedType;
        if (HdUtils.stringToEnum<Type>(type, out parsedType))
            mType = parsedType;
        
        // The XmlNode indexer returns null for a missing child element. A node with no event child
        // therefore makes the second indexer throw NullReferenceException here.
        eventManager.LoadFromXml(node["event"]["events"]);
    }


    public bool IsStory() { return (mType == Type.Story); }
    public bool IsEscalation() { return (mType == Type.Escalation); }
    public bool IsTraining() { return (mType == Type.Training); }
    public bool IsDaily() { return (mType == Type.Daily); }
    public bool IsOnslaught() { return (mType == Type.Onslaught); }
    public bool IsHostage() { return (mType == Type.Hostage); }
    public bool IsSurvival() { return (mType == Type.Survival); }
    public bool IsSpecial() { return (mType == Type.Special); }
    public bool IsEvent() { return (mType == Type.Event); }

    /// <summary>
    /// Keeps the text before the first underscore: "alpha_2_b" gives "alpha". A string without
    /// underscores comes back whole, and null or empty gives null.
    /// </summary>
    public static string GetPureMissionClass(string missionClass)
    {
        return !string.IsNullOrEmpty(missionClass) ? missionClass.Split('_')[0] : null;
    }
    public string         MissionId         { get { return mMissionId; } }
    public string         SceneName         { get { return mSceneName; } }
    public Type           MissionType       { get { return mType; } }
    public Difficulty     MissionDifficulty { get { return mDifficulty; } }
};
