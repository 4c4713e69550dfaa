/*
 * Collects game-wide settings in one static class: voice distances, bundle folders, frame-rate
 * tiers, file names, locale codes and service identifiers, plus physics layer indices and masks
 * that only Init fills in. Until Init runs, every Layer and Mask field holds 0, so Init must be
 * called before any code reads them.
 */
using UnityEngine;


public class Const 
{
	// System
	public const float MinVoiceDistance = 5;
	public const float MaxVoiceDistance = 25;
	
	//Asset Bundle
	public const string PathWeapons = "Assets/Weapons/Models/Bundles";
	public const string PathCharacterMaterials = "Assets/Characters/Models/Materials/Bundles";
	public const string PathCharacterPrefabs = "Assets/Characters/Prefabs/Bundles";
	public const string PathShopIcons = "Assets/UI/Shop/Textures/Bundles";
	public const string PathEventLogos = "Assets/UI/Event/Textures/Bundles";
	

	/// <summary>
	/// Frame-rate tiers run downward: 30, 25, 20, 15. Unlike the const fields above, these are
	/// mutable statics and can be changed at run time.
	/// </summary>
	public static int TargetFPS = 30;
	public static int FullEffectsFPS = 25;
	public static int LiteEffectsFPS = 20;
	public static int MinEffectsFPS = 15;

	/// <summary>
	/// Save, data and settings file names share one prefix and differ only by extension.
	/// </summary>
	public static string SaveFileName = "rbc.savegame";
	public static string DataFileName = "rbc.gamedata";
	public static string SettingsFileName = "rbc.settings";

	public static int MaxDailyMissions = 3;
	
	/// <summary>
	/// The list holds both script-tagged Chinese codes and plain zh. It is a single mutable list
	/// shared by every reader.
	/// </summary>
	public static System.Collections.Generic.List<string> supportedLocales = new System.Collections.Generic.List<string>() {"en", "fr", "de", "it", "pt", "ru", "es", "ja", "th", "ko", "zh-Hans", "zh-Hant", "zh"};

	// Playhaven
	public const string RBC_PLAYHAVEN_TOKEN = "PLAYHAVEN_TOKEN_PLACEHOLDER";
	public const string RBC_PLAYHAVEN_SECRET = "PLAYHAVEN_SECRET_PLACEHOLDER";
	
	// Amazon Web Services
	public const string RBC_KONTAGENT_KEY = "KONTAGENT_KEY_PLACEHOLDER";
	public const string RBC_ASSET_BUNDLES_URL = "http://assets.studio.example/robocop-stage";
	
	public const string RBC_RATE_ME_URL = "market://details?id=com.studio.android.t5";
	
	// Bursty
	public const string RBC_BURSTLY_IPHONE_PUB = "BURSTLY_PUB_PLACEHOLDER";
	public const string RBC_BURSTLY_IPHONE_BANNER_ZONE = "BURSTLY_BANNER_ZONE_PLACEHOLDER";

	// Facebook	
	public const bool RBC_FACEBOOK_LOGIN_FEATURE_ENABLED = false;
	public const bool RBC_FACEBOOK_SHARE_FEATURE_ENABLED = false;
	public const string RBC_FACEBOOK_APP_ID = "FACEBOOK_APP_ID_PLACEHOLDER";
	public const string RBC_FACEBOOK_APP_SECRET = "FACEBOOK_APP_SECRET_PLACEHOLDER";
	public const string RBC_FACEBOOK_APP_LINK = "http://www.studio.example/";
	public const string RBC_FACEBOOK_APP_ICON_LINK = "https://cdn.studio.example/RBC_1.1_512icon.png";
	public const string RBC_FACEBOOK_CHAT_LINK = " http://social.studio.example/studiomobile";
	

	// AdColony	
	public const string RBC_ADCOLONY_APP_ID = "ADCOLONY_APP_ID_PLACEHOLDER";
	public const string RBC_ADCOLONY_SECRET_KEY = "ADCOLONY_SECRET_KEY_PLACEHOLDER";
	public const string RBC_ADCOLONY_ZONE_ID = "ADCOLONY_ZONE_ID_PLACEHOLDER";

	
	//ChartBoost
	public const string RBC_CHARTBOOST_APP_ID = "CHARTBOOST_APP_ID_PLACEHOLDER";
	public const string RBC_CHARTBOOST_APP_SIGNATURE = "CHARTBOOST_APP_SIGNATURE_PLACEHOLDER";

	//Mobile App Tracking
	public const string RBC_MAT_ADVERTISER_ID = "MAT_ADVERTISER_ID_PLACEHOLDER";
	public const string RBC_MAT_APP_KEY = "MAT_APP_KEY_PLACEHOLDER";

		
	//Mobile App Tracking - IDFA Submission
	public const string RBC_ADX_URL = "ADX_URL_PLACEHOLDER";
	public const string RBC_ADX_CLIENTID = "ADX_CLIENTID_PLACEHOLDER";
	public const string RBC_ADX_APPLEID = "ADX_APPLEID_PLACEHOLDER";

	//Android
	public const string ANDROID_MARKET_KEY = "ANDROID_MARKET_KEY_PLACEHOLDER";
	
	// Misc
	public const string RBC_PRIVACY_TERMS_URL = "http://www.studio.example/legal";
	public const string RBC_ATTRIBUTIONS_URL = "http://www.studio.example/attributions#terminatorgenisys";
	
	// Flurry
	public const string RBC_FLURRYADS_AD_SPACE_NAME = "Robocop (iOS) Ad Space 1";
	public const string RBC_FLURRYADS_API_KEY = "FLURRY_API_KEY_PLACEHOLDER";
	public const string RBC_FLURRYADS_REWARD_SECRET_KEY = "FLURRY_REWARD_SECRET_KEY_PLACEHOLDER";

	// Layer
	public static int LayerDefault;
	public static int LayerAntiHitable;
	public static int LayerDynamic;
	public static int LayerTransparentFX;
	public static int LayerHitable;
	public static int LayerSubHitable;
	public static int LayerRagdoll;
	public static int LayerDecal;
	public static int LayerGui;
    public static int LayerGui3d;
    public static int LayerEyeCandy;
	public static int LayerCamera;
	public static int LayerAntiProjectile;
    public static int LayerSpecial;
	public static int LayerVR;

    /// <summary>
    /// Bit masks with one bit per layer, built in Init from the indices above.
    /// </summary>
    public static int MaskObstacles;
    public static int MaskCover;
    public static int MaskAllHitable;
	public static int MaskHitByProjectile;
	public static int MaskHitByPlayerProjectile;
	public static int MaskAllAimToObjects;
	public static int MaskAllDestructiblesTobeTagged;	
	
	
	/// <summary>
	/// Layer lookups must run before the masks, because every mask is built from those indices.
	/// Calling Init again recomputes the same values. C# keeps only the low five bits of an int
	/// shift count, so an undefined layer (-1) makes 1 &lt;&lt; -1 set bit 31 rather than fail.
	/// </summary>
	public static void Init()
	{
		LayerDefault = LayerMask.NameToLayer("Default");
		LayerAntiHitable = LayerMask.NameToLayer("AntiHitable");
		LayerDynamic = LayerMask.NameToLayer("Dynamic");
		LayerTransparentFX = LayerMask.NameToLayer("TransparentFX");
		LayerHitable = LayerMask.NameToLayer("Hitable");
		LayerSubHitable = LayerMask.NameToLayer("SubHitable");
		LayerRagdoll = LayerMask.NameToLayer("Ragdoll");
		LayerDecal = LayerMask.NameToLayer("Decal");
		LayerGui = LayerMask.NameToLayer("Gui");
        LayerGui3d = LayerMask.NameToLayer("Gui3d");
        LayerEyeCandy = LayerMask.NameToLayer("EyeCandy");
		LayerCamera = LayerMask.NameToLayer("Camera");
		LayerAntiProjectile = LayerMask.NameToLayer("AntiProjectile");
        LayerSpecial = LayerMask.NameToLayer("Special");
		LayerVR = LayerMask.NameToLayer("VR");

		// With example indices Default 0, Dynamic 8, AntiHitable 9 and AntiProjectile 10, the mask
		// is 1 + 256 + 512 + 1024 = 1793.
		MaskObstacles = 1 << LayerDefault | 1 << LayerDynamic | 1 << LayerAntiHitable | 1 << LayerAntiProjectile;
		// Cover is a subset of obstacles: the Dynamic and AntiHitable bits only.
		MaskCover = 1 << LayerDynamic | 1 << LayerAntiHitable;
		MaskAllHitable = 1 << LayerSubHitable | 1 << LayerRagdoll;	// hitable but not projectile
		// The union lets a projectile cast stop at obstacles as well as at SubHitable and Ragdoll
		// layers.
		MaskHitByProjectile = (MaskObstacles | MaskAllHitable);
		// This copies the int value, so reassigning either field later leaves the other unchanged.
		MaskHitByPlayerProjectile = MaskHitByProjectile;
		// These are the same bits as MaskHitByProjectile, minus Dynamic.
		MaskAllAimToObjects = (1 << LayerDefault) | (1 << LayerAntiHitable) | (1 << LayerAntiProjectile) | (1 << LayerSubHitable) | (1 << LayerRagdoll);		
		// These are the obstacle bits minus Dynamic.
		MaskAllDestructiblesTobeTagged = (1 << LayerDefault) | (1 << LayerAntiHitable) | (1 << LayerAntiProjectile);
	}
}
