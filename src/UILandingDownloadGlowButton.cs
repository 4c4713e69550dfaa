/*
 * Turns a landing button into a mission content downloader. On press, or in InitMission when a
 * download is already flagged, StartDownload collects the package's bundle files missing from the
 * local manifest, starts async loads and sums their server sizes. Each frame, Update shows the bar
 * container only while downloading and scales the foreground bar by the share of bytes already
 * fetched. OnDownloadCompleted counts finished files and, at the total, clears the static
 * MissionsScreen.IsDownloadingMissionData flag and notifies the active MissionsScreen.
 */
using System.Collections.Generic;
using UnityEngine;
public class UILandingDownloadGlowButton : UILandingGlowButton
{
    public UISprite foregroundBar;

    public UISprite backgroundBar;

    public UILabel progressBarlabel;

    private MissionData mMissionData;

    private bool mIsDownloading;

    private float mTotalSizeMb;

    private int mTotalFileDownloadCount;

    private int mDownloadedFileCount;

    private List<string> mFilesToDownload = new List<string>();

    private float mTimer;

    private string mPackageName;

    protected override void Awake()
    {
        base.Awake();
        // The bar is emptied only when no mission download is flagged, so an ongoing download's
        // display survives waking or re-enabling.
        if (!MissionsScreen.IsDownloadingMissionData)
        {
            SetProgress(0f);
        }
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        if (!MissionsScreen.IsDownloadingMissionData)
        {
            SetProgress(0f);
        }
    }

    private void Update()
    {
        if (!mIsDownloading)
        {
            if (backgroundBar.transform.parent.gameObject.activeSelf)
            {
                backgroundBar.transform.parent.gameObject.SetActive(false);
            }
            return;
        }
        if (!backgroundBar.transform.parent.gameObject.activeSelf)
        {
            backgroundBar.transform.parent.gameObject.SetActive(true);
        }
        float progress = 0f;
        if (CacheManager.Instance.OfflineMode)
        {
            // -1 tells SetProgress to show the no-internet text with an empty bar.
            SetProgress(-1f);
        }
        else
        {
            int num = CacheManager.Instance.GetDownloadSizeRemainingBytesForUrls(mFilesToDownload.ToArray());
            // Zero bytes remaining while not every file has reported completion makes
            // StartDownload rebuild the list from the manifest and requery the remaining size.
            if (num == 0f && mTotalFileDownloadCount != mDownloadedFileCount)
            {
                StartDownload();
                num = CacheManager.Instance.GetDownloadSizeRemainingBytesForUrls(mFilesToDownload.ToArray());
            }
            // Bytes become megabytes via 1048576 (1024 × 1024). A 20 MB total with 5 MB left gives
            // progress (20 − 5) / 20 = 0.75.
            float num2 = (float)num / 1048576f;
            progress = (mTotalSizeMb - num2) / mTotalSizeMb;
            SetProgress(progress);
        }
        // mTimer restarts whenever StartDownload launches a load. Once 10 seconds pass, any frame
        // that is offline or below 5% progress stops the download.
        mTimer += Time.deltaTime;
        if (mTimer > 10f && (CacheManager.Instance.OfflineMode || (double)progress < 0.05))
        {
            StopDownloads();
        }
    }

    public void InitMission(MissionData mission)
    {
        mMissionData = mission;
        textLabel.text = HdLocalizationManager.Instance.Localize("loc_download");
        if (MissionsScreen.IsDownloadingMissionData)
        {
            StartDownload();
        }
    }

    private void SetProgress(float progress)
    {
        string txt = string.Empty;
        if (progress == -1f)
        {
            progress = 0f;
            txt = HdLocalizationManager.Instance.Localize("loc_no_internet");
        }
        else if (mIsDownloading && !CacheManager.Instance.OfflineMode)
        {
            txt = HdLocalizationManager.Instance.Localize("receiving_intel");
        }
        textLabel.text = txt;
        Vector3 localScale = foregroundBar.transform.localScale;
        // The foreground's x scale is the progress share of the background's, so 0.75 of a
        // background scale of 400 gives 300.
        localScale.x = progress * backgroundBar.transform.localScale.x;
        foregroundBar.transform.localScale = localScale;
    }

    private void StopDownloads()
    {
        mTimer = 0f;
        CacheManager.Instance.InterruptDownloads();
        base.isDisabled = false;
        mIsDownloading = false;
        MissionsScreen.IsDownloadingMissionData = false;
        MissionsScreen missionsScreen = Main.Instance.Nui.windowManager.FindActiveWindowOfType<MissionsScreen>();
        if (missionsScreen != null)
        {
            missionsScreen.OnMissionDownloadFinished(isInterrupted: true);
        }
    }

    private void StartDownload()
    {
        // The flags are cleared first and set again only when the file list is not empty.
        mIsDownloading = false;
        MissionsScreen.IsDownloadingMissionData = false;
        if (!CacheManager.Instance.OfflineMode && CacheManager.Instance.State == CacheManager.eState.Ready)
        {
            mFilesToDownload.Clear();
            mDownloadedFileCount = 0;
            mPackageName = PackageDataManager.Instance.GetPackageForScene(mMissionData.scene_name);
            GameAnalytics.LogDLCStarted(mPackageName);
            List<string> packageFileList = PackageDataManager.Instance.GetPackageFileList(mPackageName);
            for (int i = 0; i < packageFileList.Count; i++)
            {
                string bundleFile = packageFileList[i];
                // Each package entry becomes ServerBundleFolder/bundle path plus extension, and
                // only paths absent from the local manifest are queued.
                string f = string.Format("{0}{1}", BundleManager.Instance.GetBundlePath(bundleFile), HdBundleConfigData.BundleFileExtension);
                string text2 = string.Format("{0}/{1}", HdBundleConfigData.ServerBundleFolder, f);
                if (!CacheManager.Instance.IsFilePresentInLocalManifest(text2))
                {
                    mFilesToDownload.Add(text2);
                }
            }
        }
        mTotalFileDownloadCount = mFilesToDownload.Count;
        if (mTotalFileDownloadCount > 0)
        {
            int num = 0;
            foreach (string item in mFilesToDownload)
            {
                // Every queued file's size counts toward the total, but LoadFileAsync starts only
                // for files not already downloading, so repeated calls don't launch duplicate
                // loads.
                num += CacheManager.Instance.GetFileSizeFromServer(item);
                if (!CacheManager.Instance.IsDownloading(item))
                {
                    CacheManager.Instance.LoadFileAsync(item, OnDownloadCompleted, true, true);
                    mTimer = 0f;
                }
            }
            mTotalSizeMb = (float)num / 1048576f;
            mIsDownloading = true;
            MissionsScreen.IsDownloadingMissionData = true;
            MissionsScreen missionsScreen = Main.Instance.Nui.windowManager.FindActiveWindowOfType<MissionsScreen>();
            if (missionsScreen != null)
            {
                missionsScreen.OnMissionDownloadStarted();
            }
        }
    }

    private void OnDownloadCompleted(string path)
    {
        mFilesToDownload.Remove(path);
        mDownloadedFileCount++;
        // Finished means the callback count equals the total taken at the last StartDownload,
        // which also reset the count to 0.
        if (mTotalFileDownloadCount == mDownloadedFileCount)
        {
            mIsDownloading = false;
            MissionsScreen.IsDownloadingMissionData = false;
            Debug.Log("Finished Downloading");
            MissionsScreen missionsScreen = Main.Instance.Nui.windowManager.FindActiveWindowOfType<MissionsScreen>();
            if (missionsScreen != null)
            {
                missionsScreen.OnMissionDownloadFinished(isInterrupted: false);
            }
            GameAnalytics.LogDLCCompleted(mPackageName);
        }
    }

    protected override void OnPress(bool isPressed)
    {
        base.OnPress(isPressed);
        // Only the press-down acts. When offline, a popup opens whose text depends on whether the
        // internet is reachable now. Otherwise the button is disabled while StartDownload runs and
        // re-enabled if nothing started.
        if (isPressed)
        {
            if (CacheManager.Instance.OfflineMode)
            {
                string title = "popupNoInternetConnectionText";
                if (InternetReachability.Instance.Reachable)
                {
                    title = "restart_with_internet";
                }
                Main.Instance.ShowNetworkPopup(HdLocalizationManager.Instance.Localize("network_error"), HdLocalizationManager.Instance.Localize(title), null);
            }
            else
            {
                base.isDisabled = true;
                StartDownload();
                if (!mIsDownloading)
                {
                    base.isDisabled = false;
                }
            }
        }
    }
}
