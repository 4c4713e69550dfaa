/*
 * Helmet definition whose type and costumeType strings are parsed into enums through
 * HdUtils.stringToEnum on each property read; eHelmetType has a none value alongside the three
 * helmet kinds.
 */
using System;

public class HelmetData : BaseDataWithDLC
{
    public enum eHelmetType
    {
        none,
        Normal,
        Cap,
        Glasses
    }

    public string modelPath;
    public string costumeType;
    public string type;
    public int helmetParts;
    public float baseHealth;
    public int stars;

    private HelmetData.eHelmetType Type
    {
        get
        {
            return HdUtils.stringToEnum<HelmetData.eHelmetType>( this.type );
        }
    }

    public CostumeData.eCostumeType CostumeType
    {
        get
        {
            return HdUtils.stringToEnum<CostumeData.eCostumeType>( this.costumeType );
        }
    }
}
