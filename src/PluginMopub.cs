#define USE_MOPUB

using System;

public class PluginMopub : PluginBase
{
    public enum PrefetchType
    {
        StoreClose,
        MainScreenToMissions,
        UpgradeScreenToMissions,
        TypeCount
    }

    public PluginMopub() : base(DebugLog.Type.Advertizing, "Mopub")
    {
    }

    ~PluginMopub()
    {

    }

    public void SetTutorialState()
    {
        if (!Tutorial.IsRunning())
        {
            m_launchCount = UnityEngine.PlayerPrefs.GetInt(KEY_LAUNCH_COUNT, 0);

            m_launchCount++;
            UnityEngine.PlayerPrefs.SetInt(KEY_LAUNCH_COUNT, m_launchCount);
            UnityEngine.PlayerPrefs.Save();

            if (UnityEngine.Debug.isDebugBuild)
            {
                UnityEngine.Debug.Log("Launch count: " + m_launchCount);
            }

        }

        CheckTutorialTime();
    }

    public override void Parse(System.Xml.XmlNode node)
    {
        base.Parse(node);
    }

    public override void Initialize()
    {
        if (!Enabled)
        {
            return;
        }

#if USE_MOPUB

        Zenmetor.AsyncOperations.Coroutines.CoroutineStarter  starter = new Zenmetor.AsyncOperations.Coroutines.CoroutineStarter();
        m_moPubObject = new Zenmetor.MoPub.MoPub_Dummy(starter) as Zenmetor.MoPub.IMoPub;

        AddMessage(string.Format("Initialized.", new object[0]));
#endif

        PrefetchInterstitials();
    }

    private void PrefetchInterstitials()
    {
    }

    private bool prefetchInProgress = false;

    private void onFinish(Zenmetor.MoPub.IMoPubInterstitialPrefetch moPubInterstitialPrefetch)
    {
        prefetchInProgress = false;
        PrefetchInterstitials();
    }

    private void onFinishShow(Zenmetor.MoPub.IMoPubInterstitialShow interstitialShow)
    {
        EnableSounds();
        m_LastShowTime = System.DateTime.Now;

        if (prefetchInProgress == false)
        {
            PrefetchInterstitials();
        }
    }

    private void DisableSounds()
    {
        Zenmetor.SoundManager.SoundManager.Instance.PauseSoundSystem(0.25f);
    }

    private void EnableSounds()
    {
        Zenmetor.SoundManager.SoundManager.Instance.ResumeSoundSystem(0.25f);
    }

    public bool ShowInterstitial(PrefetchType type)
    {
        string placementStr = null;

        switch (type)
        {
            case PrefetchType.StoreClose:
                placementStr = "store close";
                break;
            case PrefetchType.MainScreenToMissions:
                placementStr = "main screen to missions";
                break;
            case PrefetchType.UpgradeScreenToMissions:
                placementStr = "upgrade screen to mission";
                break;

        }

        if (placementStr != null && CanShowInterstitial())
        {
            Zenmetor.Plugins.AAds.Advertising.ShowInterstitial(placementStr);
        }
        else
        {
            return false;
        }

        return true;
    }

    private bool CanShowInterstitial()
    {
        if (m_timeGapAfterTutorialEnd != true)
        {
            CheckTutorialTime();
        }

        bool isTutorial = Tutorial.IsRunning();
        bool isPayer = GameAnalytics.paymentGroup == GameAnalytics.PaymentGroup.Payers;

        TimeSpan diffTimespan = System.DateTime.Now - m_LastShowTime;

        AddMessage(string.Format("CanShowInterstitial tutorial:{0} payer:{1} launches after tutorial:{2} timediff:{3} gap:{4}  time passed after tutorial {5} ", isTutorial, isPayer, m_launchCount, diffTimespan.TotalMinutes, Main.Instance.Data.mopubSuppresionData.timeGapInMinutes, m_timeGapAfterTutorialEnd));

        if (isTutorial == true)
        {
            return false;
        }
        if (isPayer == true)
        {
            return false;
        }
        if (m_launchCount < Main.Instance.Data.mopubSuppresionData.launchCount)
        {
            return false;
        }
        if (diffTimespan.TotalMinutes < Main.Instance.Data.mopubSuppresionData.timeGapInMinutes)
        {
            return false;
        }
        if (m_timeGapAfterTutorialEnd == false)
        {
            return false;
        }

        return true;
    }

    private void CheckTutorialTime()
    {
        string finishTimeStr = Main.Instance.PlayerInfo.stats.tutorialEndTime;

        if (string.IsNullOrEmpty(finishTimeStr) == false)
        {
            System.DateTime finishTimeFromTutorial = System.DateTime.Parse(finishTimeStr);
            TimeSpan ts = System.DateTime.Now - finishTimeFromTutorial;


            if (ts.TotalMinutes > Main.Instance.Data.mopubSuppresionData.tutorialtimeGapInMinutes)
            {
                m_timeGapAfterTutorialEnd = true;
            }
        }
        else
        {
            AddMessage("tutorialEndTime is not set.");
        }
    }

    public override void DebugPrint()
    {
        if (!Enabled)
        {
            return;
        }
    }

    private Zenmetor.MoPub.IMoPub m_moPubObject;
    private Zenmetor.MoPub.IMoPubInterstitialPrefetch[] m_moPubInterstitialPrefetch = new Zenmetor.MoPub.IMoPubInterstitialPrefetch[3];
    private string m_moPubAdUnitId;

    private System.DateTime m_LastShowTime;
    private string KEY_LAUNCH_COUNT = "mopub-launch-count";
    private int m_launchCount;
    private bool m_timeGapAfterTutorialEnd = false;
}
