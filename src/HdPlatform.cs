/*
 * Reads a device-types XML asset into per-device records grouped by generation, then picks
 * rendering quality for the running device. OnDataLoaded parses the document and passes the fixed
 * platform string "android" to ApplySettings, which sets texture limit, bone blend weights and
 * generation from the Android quality tier plus two model overrides. ApplySettings stores the
 * result in mDeviceInfo, which the query methods and properties read, so they need OnDataLoaded to
 * have run first.
 */
using UnityEngine;
using System;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using System.Xml;

public class HdPlatform : Singleton<HdPlatform> {
    /// <summary>
    /// One parsed device entry; its generation comes from the name of the enclosing XML element,
    /// not from the entry itself.
    /// </summary>
    private class DeviceInfo {
        public string DeviceId;
        public eGeneration Generation;
        public int BlendWeight;
        public int MasterTextureLimit;
    }

    public enum EffectType
    {
        Crowd,
        Violence,
        BGM,
        SFX,
        Bloom,
        FastBloom
    }

    public enum EffectState
    {
        On,
        Off,
        Default
    }

    /// <summary>
    /// Maps generation element names to eGeneration; the default comparer is case-sensitive, so
    /// only these exact lowercase names match.
    /// </summary>
    private static readonly Dictionary< string, eGeneration > msGenerationLookup = new Dictionary< string, eGeneration > {
		{ "low", eGeneration.Low }, { "medium", eGeneration.Medium }, { "high", eGeneration.High }
	};

    [DllImport("__Internal")]
    public extern static string GetDeviceData();

    /// <summary>
    /// Filled by OnDataLoaded and never cleared here, so a second load appends to the earlier
    /// entries.
    /// </summary>
    private List< DeviceInfo > mDeviceDetail = new List< DeviceInfo >();
    /// <summary>
    /// Stays null until ApplySettings runs; every accessor below dereferences it.
    /// </summary>
    private DeviceInfo mDeviceInfo;
    private string mIosDefaultDevice = "Unknown";

    public void OnDataLoaded( object assetData, string filePath )
    {
        TextAsset data = assetData as TextAsset;
        HdXmlReader reader = new HdXmlReader( data, filePath );

        // Content
        XmlDocument doc = reader.GetDoc();

        XmlNode lItems = HdXmlUtils.GetChild( doc, "device_types" );
        HdDebug.Assert( lItems != null, string.Format( "device_types tag in {0} not found.", filePath ) );
        for( XmlNode lItem = lItems.FirstChild; lItem != null; lItem = lItem.NextSibling )
        {
            string lName = lItem.Name;

            // Any child whose lowercased name contains "default" counts as the default-device
            // entry, and its value is read from the ios_default child of device_types, not from
            // this child.
            if( lName.ToLower().Contains( "default" ) )
            {
                mIosDefaultDevice = HdXmlUtils.GetString( doc[ "device_types" ], "ios_default", null );
            }
            else
            {
                HdDebug.Assert( msGenerationLookup.ContainsKey( lName ), string.Format( "Unknown generation {0}", lName ) );
                eGeneration lGeneration = msGenerationLookup[ lName ];

                // Each child of a generation group becomes one DeviceInfo; a missing device_id
                // gives an empty string, and missing blend_weight or master_texture_limit give 1.
                for( XmlNode lChild = lItem.FirstChild; lChild != null; lChild = lChild.NextSibling )
                {
                    DeviceInfo lDevice = new DeviceInfo();
                    lDevice.DeviceId = HdXmlUtils.GetString( lChild, "device_id", string.Empty );
                    lDevice.Generation = lGeneration;
                    lDevice.BlendWeight = HdXmlUtils.GetInt( lChild, "blend_weight", 1 );
                    lDevice.MasterTextureLimit = HdXmlUtils.GetInt( lChild, "master_texture_limit", 1 );
                    mDeviceDetail.Add( lDevice );
                }
            }
        }

        string lPlatform;
        lPlatform = "android";

        Debug.Log( "Device is :" + lPlatform );
        if( !ApplySettings( lPlatform.ToLower() ) )
        {
            ApplySettings( mIosDefaultDevice );
        }
    }

    public bool IsDevice( string deviceName )
    {
        // Comparison ignores case on both sides, so "ANDROID" matches a stored "Android".
        if( mDeviceInfo.DeviceId.ToLower() == deviceName.ToLower() )
            return true;

        return false;
    }

    public bool IsIos()
    {
        return Application.platform == RuntimePlatform.IPhonePlayer;
    }

    public bool IsEditor()
    {
        // Only the macOS and Windows editors count; other editor platforms return false.
        return (Application.platform == RuntimePlatform.OSXEditor || Application.platform == RuntimePlatform.WindowsEditor);
    }

    public bool IsLowGeneration()
    {
        return mDeviceInfo.Generation == eGeneration.Low;
    }

    public bool IsMidGeneration()
    {
        return mDeviceInfo.Generation == eGeneration.Medium;
    }

    public bool IsHighGeneration()
    {
        return mDeviceInfo.Generation == eGeneration.High;
    }

    public void DebugPrint()
    {
        DebugLog.Print( string.Format( "Device: {0}", mDeviceInfo.DeviceId ) );
    }

    public eGeneration DeviceGeneration
    {
        get
        {
            return mDeviceInfo.Generation;
        }
    }

    public string DeviceId
    {
        get
        {
            return mDeviceInfo.DeviceId;
        }
    }

    private bool ApplySettings( string deviceName )
    {
        // Tier 5 gives full-size textures (limit 0), four bones and High; tier 4 drops one mip
        // level (half size), two bones and Medium; any other tier, e.g. 3, gives limit 3 (one
        // eighth size), one bone and Low.
        AndroidQuality lAndroidQuality = AndroidQualitySettings.Quality;
        if (lAndroidQuality.Tier == 5)
        {
            QualitySettings.masterTextureLimit = 0;
            QualitySettings.blendWeights = BlendWeights.FourBones;
            Main.Instance.QualitySetter.DeviceGeneration = eGeneration.High;
        }
        else if(lAndroidQuality.Tier == 4)
        {
            QualitySettings.masterTextureLimit = 1;
            QualitySettings.blendWeights = BlendWeights.TwoBones;
            Main.Instance.QualitySetter.DeviceGeneration = eGeneration.Medium;
        }
        else
        {
            QualitySettings.masterTextureLimit = 3;
            QualitySettings.blendWeights = BlendWeights.OneBone;
            Main.Instance.QualitySetter.DeviceGeneration = eGeneration.Low;
        }

        // These model checks run after the tier choice so they win over it; the Nexus 7 match also
        // needs the GPU name, and both force the same Low settings.
        if (SystemInfo.deviceModel.Equals("asus Nexus 7") &&
            SystemInfo.graphicsDeviceName.Equals("NVIDIA Tegra 3"))
        {
            QualitySettings.masterTextureLimit = 3;
            QualitySettings.blendWeights = BlendWeights.OneBone;
            Main.Instance.QualitySetter.DeviceGeneration = eGeneration.Low;
        }
        else if (SystemInfo.deviceModel.Equals("samsung GT-I9300"))
        {
            QualitySettings.masterTextureLimit = 3;
            QualitySettings.blendWeights = BlendWeights.OneBone;
            Main.Instance.QualitySetter.DeviceGeneration = eGeneration.Low;
        }

        // The generation is read back from QualitySetter so IsLowGeneration and the others report
        // what was applied, and UpdateQualitySetup runs last so it sees the final values.
        mDeviceInfo = new DeviceInfo();
        mDeviceInfo.DeviceId = "Android";
        mDeviceInfo.Generation = Main.Instance.QualitySetter.DeviceGeneration;
        Main.Instance.QualitySetter.UpdateQualitySetup();

        return true;
    }
}
