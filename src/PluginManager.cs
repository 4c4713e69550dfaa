/// <summary>
/// Owns one plugin object per Type value, stored in an array indexed by the enum, and drives them
/// through configuration, initialisation and per-frame calls. The constructor only builds the
/// objects. OnDataLoaded then hands each config element of an XML asset to the plugin named by its
/// type attribute, initialises the plugins that do not defer, sets mInitialised and fires the
/// registered delegates. InitPostConfigLoadPlugins initialises the deferred plugins later.
/// Foreground, background and Update calls do nothing until mInitialised is set, then reach the
/// plugins in index order.
/// </summary>
public class PluginManager : Singleton<PluginManager>
{
    public PluginManager()
    {
        mInitialised = false;

        const int count = (int)Type.Count;
        // The array length is Type.Count (14), and each of the 14 slots is assigned below by enum
        // index, so statement order does not matter. A new Type value needs its own assignment
        // here, because every loop in this class calls into each slot without a null check.
        mPlugins = new PluginBase[count];

        // Construction of the plugin manager object initialses the individual plugins -
        // there should be nothing initialised which would trigger assets or process data.
        mPlugins[(int)Type.Iap] = new PluginIap();
        mPlugins[(int)Type.Kontagent] = new PluginKontagent();
        mPlugins[(int)Type.PlayHaven] = new PluginPlayHaven();
        mPlugins[(int)Type.Appirater] = new PluginAppirater();
        mPlugins[(int)Type.Facebook] = new PluginFacebook();
		mPlugins[(int)Type.VideoAds] = new PluginVideoAds();
        mPlugins[(int)Type.ZenmetorAnalytics] = new PluginZenmetorAnalytics();
        mPlugins[(int)Type.HelpShift] = new PluginHelpShift();
        mPlugins[(int)Type.UnitySocial] = new PluginSocial();
        mPlugins[(int)Type.AttributeManager] = new PluginAttributeManager();
        mPlugins[(int)Type.Mopub] = new PluginMopub();
        mPlugins[(int)Type.GLURDS] = new PluginZenmetorRDS();
        mPlugins[(int)Type.Fyber] = new PluginFyber();
        mPlugins[(int)Type.Adjust] = new PluginAdjust();
    }

    ~PluginManager()
    {
    }

    public void OnDataLoaded(object assetData, string assetPath)
    {
        // Must run once, before initialisation. assetData is cast with as, so an asset that is not
        // a TextAsset reaches the reader as null.
        HdDebug.Assert(mInitialised == false);
        HdDebug.Assert(assetData != null);

        UnityEngine.TextAsset textAsset = assetData as UnityEngine.TextAsset;
        HdXmlReader reader = new HdXmlReader(textAsset, assetPath);
        System.Xml.XmlDocument doc = reader.GetDoc();

        System.Xml.XmlNode node = doc["xml"]["configs"];
        // Without a configs element no plugin parses anything, but the initialisation pass below
        // still runs for all of them.
        if (node != null)
        {
            // Walks only the direct children of configs; comments and elements with other names
            // fail the name test and are skipped.
            for (System.Xml.XmlNode childNode = node.FirstChild; childNode != null; childNode = childNode.NextSibling)
            {
                if (childNode.Name == "config")
                {
                    string configTypeString = HdXmlUtils.GetString(childNode, "type", null);
                    HdDebug.Assert(string.IsNullOrEmpty(configTypeString) == false);

                    Type configType = Type.Appirater;
                    bool found = HdUtils.stringToEnum<Type>(configTypeString, out configType);
                    // An unknown type name is logged and skipped rather than stopping the load.
                    if (found == false)
                    {
                        AddMessage(string.Format("Ignoring unknown plugin '{0}'.", configTypeString));
                        continue;
                    }

                    // Get the corresponding plugin
                    PluginBase plugin = GetPlugin(configType);
                    HdDebug.Assert(plugin != null);

                    // Tell the plugin to parse it's data
                    plugin.Parse(childNode);
                }
            }
        }

        // Plugins are initialised whether or not they had a config element; those with
        // InitPostConfigLoad set wait for InitPostConfigLoadPlugins.
        foreach (PluginBase plugin in mPlugins)
        {
            //initialise the plugins that do not need to wait for post config load
            if (plugin.InitPostConfigLoad == false)
                plugin.Initialize();
        }

        // Set after the first initialisation pass, so accessors and the delegates below already
        // see the manager as initialised while deferred plugins are still uninitialised.
        mInitialised = true;

        //
        // Notify anyone waiting for initialisation to complete
        //
        if (null != mInitialisedEvent)
        {
            // Handlers run synchronously here; a handler added after this call is not invoked for
            // this load.
            mInitialisedEvent();
        }
    }

    /// <summary>
    /// Has no guard of its own, so it should follow OnDataLoaded; a second call initialises the
    /// deferred plugins again.
    /// </summary>
    public void InitPostConfigLoadPlugins()
    {
        foreach (PluginBase plugin in mPlugins)
        {
            if (plugin.InitPostConfigLoad == true)
                plugin.Initialize();
        }
    }

    public void ApplicationEnteredForeground()
    {
        // Plugins get no foreground events from here until OnDataLoaded has completed.
        if (mInitialised == false)
        {
            return;
        }

        // first tapjoy as other connections cause the app to wake/sleep
        AAds.Tapjoy.GetPoints();

        // The reward query runs only when the build check passes and that service already reports
        // itself initialised.
        if (AJavaTools.Properties.IsBuildGoogle())
        {
            if (Zenmetor.Plugins.AAds.SponsorPay.Initialized == true)
            {
                Zenmetor.Plugins.AAds.SponsorPay.QueryRewards();
            }
        }

        //
        // Notify all plugins we've entered the foreground
        //
        foreach (PluginBase plugin in mPlugins)
        {
            // Each plugin call is wrapped, so an exception from one plugin is discarded and the
            // later plugins are still notified. The background and Update loops have no such
            // wrapper, so a throw there stops the loop.
            try
            {
                plugin.ApplicationEnteredForeground();
            }

            catch (System.Exception)
            {
            }
        }
    }

    public void ApplicationEnteredBackground()
    {
        if (mInitialised == false)
        {
            return;
        }

        //
        // Notify all plugins we've entered the background
        //
        foreach (PluginBase plugin in mPlugins)
        {
            plugin.ApplicationEnteredBackground();
        }
    }

    public void Update(float deltaTime)
    {
        if (mInitialised == false)
        {
            return;
        }

        //
        // Update all plugins
        //
        foreach (PluginBase plugin in mPlugins)
        {
            plugin.Update(deltaTime);
        }

        // The server interface is updated only while one of these plugins waits on a request.
        // Because || stops at the first true result, the later checks are skipped once one returns
        // true.
        bool needsUpdate = AttributeManager.WaitingOnServerRequest()
                            || Iap.WaitingOnServerRequest()
                            || (ZenmetorRDS != null && ZenmetorRDS.WaitingOnServerRequest());

        if (needsUpdate == true)
        {
            HdServerInterface.Update(deltaTime);
        }
    }

    public PluginBase GetPlugin(Type type)
    {
        // No range check: an int cast outside 0 to 13, Type.Count included, throws
        // IndexOutOfRangeException.
        PluginBase plugin = mPlugins[(int)type];
        return plugin;
    }

    public delegate void InitialisedDelegate();

    /// <summary>
    /// Adding the same delegate twice makes it run twice; each RemoveInitialisedDelegate call
    /// removes one occurrence.
    /// </summary>
    public void AddInitialisedDelegate(InitialisedDelegate onInitialised)
    {
        mInitialisedEvent += onInitialised;
    }

    public void RemoveInitialisedDelegate(InitialisedDelegate onInitialised)
    {
        mInitialisedEvent -= onInitialised;
    }

    public void Destroy()
    {
        //
        // Notify all plugins we're shutting down
        //
        for (int i = 0; i < (int)Type.Count; i++)
        {
            mPlugins[i].Destroy();
        }
    }

    public bool IsInitialized
    {
        get
        {
            return mInitialised;
        }
    }

    /// <summary>
    /// Most accessors assert initialisation; Kontagent, ZenmetorAnalytics and Adjust do not, so
    /// they can be reached before config load.
    /// </summary>
    public PluginIap Iap
    {
        get
        {
            // Wait for all plugins to be initialised
            HdDebug.Assert(mInitialised == true);

            return this.GetPlugin(Type.Iap) as PluginIap;
        }
    }

    public PluginKontagent Kontagent
    {
        get
        {
            return this.GetPlugin(Type.Kontagent) as PluginKontagent;
        }
    }

    public PluginFacebook Facebook
    {
        get
        {
            // Wait for all plugins to be initialised
            HdDebug.Assert(mInitialised == true);

            return this.GetPlugin(Type.Facebook) as PluginFacebook;
        }
    }

    public PluginPlayHaven PlayHaven
    {
        get
        {
            HdDebug.Assert(mInitialised == true);

            return this.GetPlugin(Type.PlayHaven) as PluginPlayHaven;
        }
    }

	public PluginVideoAds VideoAds
	{
		get
		{
			HdDebug.Assert(mInitialised == true);
			
			return this.GetPlugin(Type.VideoAds) as PluginVideoAds;
		}
	}

    public PluginAppirater Appirater
    {
        get
        {
            // Wait for all plugins to be initialised
            HdDebug.Assert(mInitialised == true);

            return this.GetPlugin(Type.Appirater) as PluginAppirater;
        }
    }

    public PluginZenmetorAnalytics ZenmetorAnalytics
    {
        get
        {
            return this.GetPlugin(Type.ZenmetorAnalytics) as PluginZenmetorAnalytics;
        }
    }

    public PluginHelpShift HelpShift
    {
        get
        {
            HdDebug.Assert(mInitialised == true);

            return this.GetPlugin(Type.HelpShift) as PluginHelpShift;
        }
    }

    public PluginSocial UnitySocial
    {
        get
        {
            HdDebug.Assert(mInitialised == true);

            return this.GetPlugin(Type.UnitySocial) as PluginSocial;
        }
    }

    public PluginAttributeManager AttributeManager
    {
        get
        {
            HdDebug.Assert(mInitialised == true);

            return this.GetPlugin(Type.AttributeManager) as PluginAttributeManager;
        }
    }

    public PluginMopub Mopub
    {
        get
        {
            HdDebug.Assert(mInitialised == true);
            return this.GetPlugin(Type.Mopub) as PluginMopub;
        }
    }

    public PluginZenmetorRDS ZenmetorRDS
    {
        get
        {
            HdDebug.Assert(mInitialised == true);

            return this.GetPlugin(Type.GLURDS) as PluginZenmetorRDS;
        }
    }

    public PluginFyber Fyber
    {
        get
        {
            HdDebug.Assert(mInitialised == true);

            return this.GetPlugin(Type.Fyber) as PluginFyber;
        }
    }

    public PluginAdjust Adjust
    {
        get
        {
            return this.GetPlugin(Type.Adjust) as PluginAdjust;
        }
    }

    /// <summary>
    /// Values are indexes into mPlugins and must run from 0 without gaps, with Count equal to the
    /// number of plugins. Config type attributes are matched against these names.
    /// </summary>
    public enum Type
    {
        Appirater = 0,
        Facebook = 1,
        Iap = 2,
        Kontagent = 3,
        PlayHaven = 4,
        VideoAds = 5,
        ZenmetorAnalytics = 6,
        HelpShift = 7,
        UnitySocial = 8,
        AttributeManager = 9,
        Mopub = 10,
        GLURDS = 11,
        Fyber = 12,
        Adjust = 13,

        Count = 14,
    };

    private void SetPlugin(Type type, PluginBase plugin)
    {
        mPlugins[(int)type] = plugin;
    }

    private PluginBase[] mPlugins;                  // plugin instances for each type
    /// <summary>
    /// False until the first pass of OnDataLoaded finishes; no shown code resets it.
    /// </summary>
    private bool mInitialised;                      // flag

    private event InitialisedDelegate mInitialisedEvent;  // onInitialised callback

    private void AddMessage(string text)
    {
        DebugLog.Print(DebugLog.Type.System, string.Format("PluginMan: {0}", text));
    }
};
