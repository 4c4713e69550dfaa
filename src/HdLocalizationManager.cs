using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Xml;

using UnityEngine;
using Object=UnityEngine.Object;

[Serializable]
public class HdLocalizedString
{
    [SerializeField]
    private string mId;

    [SerializeField]
    private string mValue;

    /// <summary>
    /// On this path mId is still unset when the check runs, so mValue is not filled in here.
    /// </summary>
    public HdLocalizedString()
    {
        if ( !string.IsNullOrEmpty( mId ) )
        {
            mValue = Singleton<HdLocalizationManager>.Instance.Localize( mId );
        }
    }

    public HdLocalizedString( string id )
    {
        mId = id;
        mValue = Singleton<HdLocalizationManager>.Instance.Localize( mId );
    }

    public string Id
    {
        get { return mId; }
    }

    /// <summary>
    /// Gives the value localized at construction time; a later language change does not update it.
    /// </summary>
    public static implicit operator string( HdLocalizedString locStr )
    {
        return locStr.mValue;
    }
}

public class HdLocalizationManager : Singleton<HdLocalizationManager>
{
    public delegate void LoadedDelegate();

    public delegate void ApplyForEachStringDelegate( string text );
    public delegate void OnLocalizationChanged();

    private event LoadedDelegate mLoadedEvents;

    public HdLocalizationManager()
    {
        mData = new Dictionary<string, string>();
        mIsLoaded = false;
    }

    ~HdLocalizationManager()
    {
    }

    public void InitFromSettings()
    {
        HdDebug.Assert( Main.Instance.Settings != null );

        // Find Supported Locales and split into array of IDs.
        HdSettingsString locString = Main.Instance.Settings.GetString( "supported_languages" );
        if ( locString != null )
        {
            // Create Array of supported records.
            string value = locString.Value;
            // Entries are compared as they are written, without trimming or lower-casing, so the
            // setting should hold lower-case ids without spaces.
            mSupportedLanguages = value.Split( new char[] { ',' } );
            foreach ( string supportedLanguage in mSupportedLanguages )
            {
                AddMessage( string.Format( "Supported Language: '{0}'", supportedLanguage ) );
            }
        }
        else
        {
            mSupportedLanguages = new string[] { kDefaultLanguage };
        }
    }

    /// <summary>
    /// Attempts to find the highest prioritized supported locale in a comma-seperated prioritized list 
    /// </summary>
    /// <param name="preferredLanguages">
    /// A comma-seperate string of preferred locales.
    /// </param>
    /// <returns>
    /// The highest priority preferred locale that is supported or English by default. 
    /// </returns>
    public string GetSupportedLanguage( string preferredLanguages )
    {
        // Preferred languages are lower-cased but not trimmed, so "en, fr" yields " fr", which
        // never matches a supported id.
        string[] userLocales = preferredLanguages.ToLower().Split( new char[] { ',' } );

        string chosenLocale = kDefaultLanguage;

        foreach ( string preferredlanguage in userLocales )
        {
            if ( IsLanguageSupported( preferredlanguage ) )
            {
                chosenLocale = preferredlanguage;
                break;
            }
        }

        return chosenLocale;
    }

    public void StartLoad( bool force )
    {
        // Get the user's preferred language.
        string preferredLanguages = HdNativeUtils.PreferredLanguages();
        StartLoad( preferredLanguages, force );
    }

    public void StartLoad( string preferredLanguages, bool force )
    {
        AddMessage( string.Format( "Preferred languages: '{0}'.", preferredLanguages ) );

        string language = GetSupportedLanguage( preferredLanguages );

        // Have we already loaded this locale?
        if ( !force && language == mLanguage )
        {
            return;
        }
        mLanguage = language;

        string asianLangs = Main.Instance.Settings.GetString( "asian_languages" ).Value.ToLower();
        // Substring test: a language id that appears anywhere inside the setting counts as Asian.
        mIsAsian = asianLangs.Contains( mLanguage.ToLower() ) == true;

        // Build the locale filename.
        AddMessage( string.Format( "Set language to: '{0}'.", mLanguage ) );

        BundleManager bm = BundleManager.Instance;
        string assetPath = string.Format( "BundleData/Config/ConfigLocalization/Loc_{0}.xml", mLanguage );

        // Cleared before the async load; AddOnLoadedEvent queues callbacks until OnDataLoaded
        // finishes.
        mIsLoaded = false;
        bm.LoadTextAsync( assetPath, OnDataLoaded, BundleJob.AssetType.Config );
    }

    public void LoadUsingData( string language, object data, string assetPath, bool force )
    {
        // Have we already loaded this locale?
        if ( !force && language == mLanguage )
        {
            return;
        }
        mLanguage = language;

        AddMessage( string.Format( "Set language to: '{0}'.", mLanguage ) );

        OnDataLoaded( data, assetPath );
    }


    /// <summary>
    /// OnData Loaded:  callback for bundle load.
    /// </summary>
    /// <param name="data">
    /// Loaded Loaded (most of the time it is a TextAsset)
    /// </param>
    /// <param name="assetPath">
    /// Asset path for debugging
    /// </param>
    void OnDataLoaded( object data, string assetPath )
    {
        HdDebug.Assert( data != null );
        if ( data == null )
        {
            return;
        }

        TextAsset textAsset = data as TextAsset;
        if ( textAsset == null )
        {
            return;
        }

        HdXmlReader reader = new HdXmlReader( textAsset, assetPath );
        HdDebug.Assert( reader.IsOkay == true, string.Format( "Error in file {0}.", assetPath ) );
        if ( !reader.IsOkay )
        {
            return;
        }

        // Locale file loaded, do something with the conents.
        mData.Clear();

        XmlDocument doc = reader.GetDoc();

        XmlNode locNode = HdXmlUtils.GetChild( doc, "localization" );
        HdDebug.Assert( locNode != null, string.Format( "localization tag in {0} not found.", assetPath ) );

        for ( XmlNode keyNode = locNode.FirstChild; keyNode != null; keyNode = keyNode.NextSibling )
        {
            if ( keyNode.Name != "key" )
            {
                continue;
            }

            XmlAttributeCollection attributeCollection = keyNode.Attributes;
            string keyName = attributeCollection[ "name" ].InnerText;
            // Names are stored with their exact case; lookups lower-case the key, so only
            // lower-case names can be found.
            keyName = keyName.Replace( "&#xA;", "\n" );

            if ( keyName.ToLower().Contains( "quit" ) )
            {
                HdDebug.Log( string.Format( "QUIT: {0}", keyName ) );
            }

            string keyValue = keyNode.InnerText;

            // Store in the dictionary
            HdDebug.Assert( !mData.ContainsKey( keyName ), string.Format( "Found duplicate key '{0}'.", keyName ) );


            // Add throws on a duplicate name after the assert.
            mData.Add( keyName, keyValue );
        }

        // Loaded callbacks fire once and are then dropped; mIsLoaded is still false while they
        // run.
        if ( mLoadedEvents != null )
        {
            mLoadedEvents();

            mLoadedEvents = null;
        }

        mIsLoaded = true;
    }

    /// <summary>
    /// Runs the callback at once if already loaded, otherwise queues it for the next load.
    /// </summary>
    public void AddOnLoadedEvent( LoadedDelegate loadedDelegate )
    {
        if ( mIsLoaded == true )
        {
            loadedDelegate();
            return;
        }
        mLoadedEvents += loadedDelegate;
    }

    public string Localize( string key )
    {
        // Look up the localized version.
        string localizedText;
        if ( TryToLocalize( key, out localizedText ) == false )
        {
            return GetKeyNotFoundText( key );
        }

        // Are we trying to localize with the name of the Player's Guardian?
        if ( Main.Exists && Main.Instance.PlayerInfo != null && Main.Instance.PlayerInfo.costumes != null && Main.Instance.PlayerInfo.costumes.GetEquippedCostumeData().CostumeType != CostumeData.eCostumeType.Player && ( localizedText.ToLower() != "lopez" ) && localizedText.ToLower().Contains( "lopez" ) )
        {
            // The whole text is lower-cased by this replace, not just the swapped part.
            localizedText = localizedText.ToLower().Replace( "lopez", LocalizePlayerName( "loc_guardian" ) );
        }

        return localizedText;
    }

    // Used to Localize Player name without risk of infinite loop.
    private string LocalizePlayerName( string key )
    {
        // Look up the localized version.
        string localizedText;
        if ( TryToLocalize( key, out localizedText ) == false )
        {
            return GetKeyNotFoundText( key );
        }

        return localizedText;
    }

    /// <summary>
    /// String.Format throws if the localized text has placeholders beyond args; a missing key
    /// formats the key itself.
    /// </summary>
    public string LocalizeFormat( string key, params object[] args )
    {
        // Lookup original string
        string localizedText = Localize( key );

        // Join with parameters
        return String.Format( localizedText, args );
    }

    /// <summary>
    /// Gets the current language.
    /// </summary>
    /// <returns>
    /// A System.String containing the language setting.
    /// </returns>
    public string GetLanguage()
    {
        return mLanguage;
    }

    public bool IsAsian()
    {
        return mIsAsian;
    }

    public void ApplyForEachString( ApplyForEachStringDelegate del )
    {
        foreach ( KeyValuePair<string, string> pair in mData )
        {
            del( pair.Value );
        }
    }

    // Private methods
    private bool TryToLocalize( string key, out string localizedText )
    {
        // Localization is case insensitive...
        string lcKey = key.ToLower();

        // Look up the localized version.
        if ( !mData.TryGetValue( lcKey, out localizedText ) )
        {
            return false;
        }

        return true;
    }

    private string LocalizeOrPassThrough( string key )
    {
        // Localization is case insensitive...
        string localizedText;
        if ( !TryToLocalize( key, out localizedText ) )
        {
            return key;
        }

        return localizedText;
    }

    private bool IsLanguageSupported( string languageId )
    {
        // case insensitive ('English' and 'english' are equal )
        string lcLanguageId = languageId.ToLower();

        // Is the language in our supported list.
        foreach ( string locale in mSupportedLanguages )
        {
            if ( locale == lcLanguageId )
            {
                return true;
            }
        }
        return false;
    }

    private void AddMessage( string text )
    {
        DebugLog.Print( DebugLog.Type.Localization, "Localization: " + text );
    }

    /// <summary>
    /// A missing key shows up as the key itself instead of blank text.
    /// </summary>
    private string GetKeyNotFoundText( string key )
    {
        return key;
    }

    static readonly string kDefaultLanguage = "en";

    private Dictionary<string, string> mData;

    private string mLanguage;

    private string[] mSupportedLanguages;

    private bool mIsLoaded = false;

    private bool mIsAsian = false;
}
