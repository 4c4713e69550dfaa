/*
 * Displays one shop or home-screen item (a weapon, a costume with helmet and weapon, or a costume
 * pack) in front of this camera and lets the player turn it by dragging. Each SetModel overload
 * first clears the previous model, bundle handles and download UI, then records the item in a
 * ModelData and either loads its asset bundle asynchronously or calls StartDownload. StartDownload
 * fetches a missing bundle through CacheManager and shows a progress panel; OnDownloadCompleted
 * then sends control back to the Instantiate method for the item's type. Each load callback drops
 * results that no longer match the current ModelData and places the model under `place` and a
 * pivot transform. Update refreshes download progress every frame and applies sway or damped drag
 * rotation, driven by NGUI press and drag events.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Needs a Camera on the same GameObject, because Awake reads it into `camera`, and optionally a
/// BoxCollider, which EnableCollider reshapes for weapons and costumes.
/// </summary>
public class ShopModelCamera : MonoBehaviour
{
    /// <summary>
    /// Multiplies Time.deltaTime when Update eases the pivot back to identity rotation while
    /// nothing is pressed, so larger values return the model to the front faster.
    /// </summary>
    public float rotationDamping = 1.0f;
    /// <summary>
    /// Upper limit, in degrees, on the rotation one drag event can apply in OnDragFunc.
    /// </summary>
    public float maxDragAngleForDeltaTime = 10.0f;
    /// <summary>
    /// Degrees of yaw per unit of horizontal drag before clamping. For example, drag.x = 30 at 0.5
    /// gives 15, which is clamped to 10 and then negated, so the pivot turns -10 degrees.
    /// </summary>
    public float dragSpeed = 0.5f;
    public float maxLeftAngle = 55.0f;
    public float maxRightAngle = 165.0f;
    /// <summary>
    /// Peak yaw offset, in degrees, that Update adds to a model's stored local rotation while it is
    /// idle.
    /// </summary>
    public float swayRotationAmplitude = 15.0f;
    /// <summary>
    /// Passed to Mathf.Sin with Time.time, so it is in radians per second. At 0.6 one sway cycle
    /// lasts about 2π / 0.6 ≈ 10.5 seconds.
    /// </summary>
    public float swayRotationFrequency = 0.6f;
    /// <summary>
    /// Field-of-view values that OnWeaponAssetLoaded picks by screen aspect ratio for plain
    /// weapons. fovForRatio_1 is also the shop FOV for costumes and packs. A 1920x1080 screen
    /// (ratio ≈ 1.78) uses fovForRatio_1_7.
    /// </summary>
    public float fovForRatio_1 = 45;
    public float fovForRatio_1_5 = 40;
    public float fovForRatio_1_7 = 40;
    /// <summary>
    /// Assigned in Awake. `new` hides the inherited Component.camera member.
    /// </summary>
    public new Camera camera { get; private set;}
    /// <summary>
    /// Parent of every displayed model. It must carry a TweenPosition, because every load callback
    /// and TweenPlaceFromTo read that component without a fallback.
    /// </summary>
    public Transform place;
    /// <summary>
    /// Turned on after a load when the quality setter allows smoke in the main menu.
    /// </summary>
    public GameObject smokeEffect;
    /// <summary>
    /// When true, Update skips sway and drag rotation, weapon loads leave `place` where it is, and
    /// costume loads take position, angle and FOV from the costume's home-screen fields.
    /// </summary>
    public bool isHomeScreen { get; set; }

    /// <summary>
    /// True only while the model is pressed outside the landing screen. It switches Update between
    /// sway with return-to-front and holding the dragged pose.
    /// </summary>
    private bool _inRotation = false;
    private bool _sideStopper = false;

    /// <summary>
    /// The weapon1 and weapon2 children taken from a weapon prefab, or the single instance created
    /// by SetModelFromResource. Costume loads never set these, so IsModelLoaded reports false for
    /// costumes.
    /// </summary>
    private GameObject _model1;
    private GameObject _model2;

    /// <summary>
    /// One BundleHandle per asset path including its extension, so repeated loads of a path reuse
    /// one handle. Handles are released by Clear, or by a load callback that finds its result no
    /// longer current.
    /// </summary>
    private Dictionary<string, BundleHandle> mBundleHandleDict;

    /// <summary>
    /// Describes the item that should be on screen now. Load callbacks compare their file path
    /// against its paths to discard results from earlier requests.
    /// </summary>
    private ModelData mCurrentModelData;

    /// <summary>
    /// The item whose bundle is being fetched. Its runtime type decides the path and extension in
    /// StartDownload and the Instantiate method chosen in OnDownloadCompleted.
    /// </summary>
    private BaseData mLoadingItemData;

    /// <summary>
    /// Progress panel created lazily by ShowDownloadBarForItem and set back to null by
    /// DestroyDownloadUI, so the next call recreates it.
    /// </summary>
    private GameObject mDownloadInfoUI;

    private UILabel mDownloadInfoLabel;
    private UILabel mDownloadInfoTipLabel;

    private Transform mDownloadInfoBg;

    private Transform mDownloadInfoRotateCircle;

    private BoxCollider boxCollider;
    /// <summary>
    /// Captured in Awake from the scene collider and restored by EnableCollider(true, true) for
    /// weapons.
    /// </summary>
    private  Vector3 defaultColliderCenter;
    private Vector3 defaultColliderSize;

    /// <summary>
    /// Collider shape used for single costumes via EnableCollider(true, false).
    /// </summary>
    private Vector3 costumeColliderCenter = new Vector3(1.4f, 3.3f, -0.05f);
    private Vector3 costumeColliderSize = new Vector3(1.16f, 1.2f, 0.0f);

    /// <summary>
    /// Local rotations recorded right after each weapon model is placed. Update sways around these
    /// and eases back to them.
    /// </summary>
    Quaternion _model1LR;
    Quaternion _model2LR;

    Transform _modelsC;
    /// <summary>
    /// Lazily creates a child named "WeaponsCenter" under this camera the first time it is read, so
    /// the getter never returns null. Load callbacks move it under `place` and use it as the pivot
    /// that drags rotate.
    /// </summary>
    private Transform _modelsCenter
    {
        get
        {
            if (_modelsC == null)
            {
                _modelsC = new GameObject("WeaponsCenter").transform;
                Util.SetParentAndReset(_modelsC, transform);
            }
            return _modelsC;
        }
    }

    List<Material> _glowMaterials = new List<Material>();
    float _glowTime = 0f;
    /// <summary>
    /// Set true only by SetModelForShopLandingScreen and reset by SetModel(WeaponData). While true,
    /// the weapon gets a fixed rotation and FOV, and press and sway are disabled.
    /// </summary>
    bool isShopLandingScreen = false;

    /// <summary>
    /// Supplies the weapon position on the landing screen. It is read only when isShopLandingScreen
    /// is set.
    /// </summary>
    SpecialGunData specialGunData;

    /// <summary>
    /// Subscribes to NGUI press and drag events on this GameObject. These events reach it through
    /// its collider, which EnableCollider turns on or off.
    /// </summary>
    void Awake()
    {
        camera = GetComponent<Camera>();
        mBundleHandleDict = new Dictionary<string, BundleHandle>();
        UIEventListener.Get(this.gameObject).onPress += OnPressFunc;
        UIEventListener.Get(this.gameObject).onDrag += OnDragFunc;

        // Stays null when the collider is missing or is not a box, and EnableCollider then does
        // nothing.
        boxCollider = collider as BoxCollider;
        if(boxCollider != null)
        {
            defaultColliderCenter  = boxCollider.center;
            defaultColliderSize     = boxCollider.size;
        }
    }

    void OnEnable()
    {
    }

    //use this from running game hud store model
    public void SetModelFromResource( string resourcePath, Vector3 pos, Vector3 rot, Color color)
    {
        // Clears first so a previous model, handles and pending download UI do not remain
        // alongside the resource model.
        Clear();

        // With an empty path the view is only cleared. A path that fails to instantiate returns
        // before the collider is re-enabled.
        if ( resourcePath != string.Empty )
        {
            GameObject instance = Util.CreateGameObject(resourcePath);
            if ( instance == null )
            {
                return;
            }

            _model1 = instance;
            _model2 = null;

            Vector3 p = pos;
            Vector3 r = rot;

            // SetParentAndReset zeroes the local transform, so the angle and position must be
            // applied after reparenting.
            Util.SetParentAndReset(_model1.transform, place );
            Util.SetAngle(_model1.transform, r.x, r.y, r.z);
            Util.SetLocalX(_model1.transform, p.x );
            Util.SetLocalY(_model1.transform, p.y );
            Util.SetLocalZ(_model1.transform, p.z );
            // Stored so Update's sway oscillates around the placed orientation rather than
            // identity.
            _model1LR = _model1.transform.localRotation;
        }
        EnableCollider(true,true);
    }

    /// <summary>
    /// Resolves the model path from the item type: costumes use homeModelPath with ".prefab",
    /// weapons and helmets use modelPath with ".fbx". It then checks the local cache manifest for
    /// the bundle key. If the file is missing, the download panel is shown whether or not a
    /// download can start. If the file is present, InstantiateWeaponModel loads
    /// mCurrentModelData.weaponModelPath directly.
    /// </summary>
    private void StartDownload()
    {
        if (mLoadingItemData == null)
        {
            return;
        }

        string modelPath = string.Empty;
        string modelFileExtension = ".fbx";

        if (mLoadingItemData is CostumeData)
        {
            modelPath = (mLoadingItemData as CostumeData).homeModelPath;
            modelFileExtension = ".prefab";
        }
        else if (mLoadingItemData is WeaponData)
        {
            modelPath = (mLoadingItemData as WeaponData).modelPath;
        }
        else if (mLoadingItemData is HelmetData)
        {
            modelPath = (mLoadingItemData as HelmetData).modelPath;
        }
        else
        {
            // For any other type the assert fires and modelPath stays empty before the bundle key
            // lookup.
            HdDebug.Assert(false, " what item are you loading");
        }

        string modelBundleKey = BundleManager.Instance.GetBundleKeyForAssetPath(modelPath, modelFileExtension);

        bool modelFilePresent = Singleton<CacheManager>.Instance.IsFilePresentInLocalManifest(modelBundleKey);

        if (!modelFilePresent)
        {
            // Online there are three cases. An item not yet tracked starts a download and is
            // registered under its id. A tracked item whose key the cache is not downloading has
            // its download restarted without re-registering. A tracked item already downloading is
            // left alone.
            if (!Singleton<CacheManager>.Instance.OfflineMode)
            {
                if (!Singleton<PackageDataManager>.Instance.IsDownloadingItem(mLoadingItemData.id))
                {
                    Singleton<CacheManager>.Instance.LoadFileAsync(modelBundleKey, OnDownloadCompleted, true, true);
                    Singleton<PackageDataManager>.Instance.AddToStoreDownloadingItem(mLoadingItemData.id, modelBundleKey);
                }
                else if (!Singleton<CacheManager>.Instance.IsDownloading(modelBundleKey))
                {
                    Singleton<CacheManager>.Instance.LoadFileAsync(modelBundleKey, OnDownloadCompleted, true, true);
                }
            }
            ShowDownloadBarForItem();
        }
        else
        {
            InstantiateWeaponModel();
        }
    }

    /// <summary>
    /// Callback for NeedToUpdateCacheAsync. It ignores the reported size and retries StartDownload
    /// once the cache has refreshed.
    /// </summary>
    private void HasCacheBeenUpdated(int downloadSize)
    {
        StartDownload();
    }

    /// <summary>
    /// Builds the panel only while the Shop or Upgrade screen is showing. Weapons sit at x = -500
    /// in the shop and x = -800 on the upgrade screen at full scale. Other items appear at 0.75
    /// scale at (-170, -220). On any other screen the panel is not created, and
    /// UpdateItemDownloadInfo returns early.
    /// </summary>
    private void ShowDownloadBarForItem()
    {
        bool isUpgradingWeapon = Main.Instance.Nui.screen is UpgradeScreen;
        bool isInShop = Main.Instance.Nui.screen is ShopScreen;
        
        if (mDownloadInfoUI == null)
        {
            if(isInShop  || isUpgradingWeapon )
            {
                mDownloadInfoUI = Instantiate(HdResources.Load("Prefabs/Misc/LoadBundle", null)) as GameObject;
                Util.SetParentAndReset(mDownloadInfoUI.transform, Main.Instance.GetUIAnchorBySide(UIAnchor.Side.Center).transform);

                if (mLoadingItemData is WeaponData)
                {
                    if (isInShop)
                    {
                        mDownloadInfoUI.transform.localPosition = new Vector3(-500, 0, -1);
                    }
                    else
                    {
                        mDownloadInfoUI.transform.localPosition = new Vector3(-800, 0, -1);
                    }
                    mDownloadInfoUI.transform.localScale = Vector3.one;
                }
                else
                {
                    mDownloadInfoUI.transform.localScale = Vector3.one * 0.75f;
                    mDownloadInfoUI.transform.localPosition = new Vector3(-170, -220, -1);
                }
                // The Background, loading_circle, Text and Tip children must exist, because
                // UpdateItemDownloadInfo uses the background, circle and text label without null
                // checks.
                Util.GetComponent<Transform>(mDownloadInfoUI.transform, ref mDownloadInfoBg, "Background");
                Util.GetComponent<Transform>(mDownloadInfoBg.transform, ref mDownloadInfoRotateCircle, "loading_circle");
                mDownloadInfoLabel = mDownloadInfoUI.transform.Find("Text").GetComponent<UILabel>();
                mDownloadInfoTipLabel = mDownloadInfoUI.transform.Find("Tip").GetComponent<UILabel>();
            }
        }

        if (mDownloadInfoUI != null)
        {
            mDownloadInfoUI.SetActive(true);
        }

        UpdateItemDownloadInfo();
    }

    private void DestroyDownloadUI()
    {
        if (mDownloadInfoUI != null)
        {
            UnityEngine.Object.Destroy(mDownloadInfoUI);
            mDownloadInfoUI = null;
        }
    }

    /// <summary>
    /// Runs every frame from Update as well as from ShowDownloadBarForItem, and does nothing unless
    /// a model is current and the panel exists. Online with a ready cache, it shows progress for
    /// the bundle key tracked for the item, or calls StartDownload when no key is tracked yet.
    /// Otherwise it shows the no-internet message and, once the network is reachable again, asks
    /// the cache to update.
    /// </summary>
    private void UpdateItemDownloadInfo()
    {
        if (mCurrentModelData == null || mDownloadInfoUI == null)
        {
            return;
        }

        if (!Singleton<CacheManager>.Instance.OfflineMode && Singleton<CacheManager>.Instance.State == CacheManager.eState.Ready)
        {
            string downloadingBundleKey = Singleton<PackageDataManager>.Instance.GetStoreItemBundleKey(mLoadingItemData.id);

            if (!string.IsNullOrEmpty(downloadingBundleKey))
            {
                // Hidden labels mean the offline branch ran earlier. On coming back online, the
                // download is restarted if it stopped and the labels are shown again.
                if (!mDownloadInfoLabel.gameObject.activeSelf || !mDownloadInfoBg.gameObject.activeSelf)
                {
                    if (!Singleton<CacheManager>.Instance.IsDownloading(downloadingBundleKey))
                    {
                        Singleton<CacheManager>.Instance.LoadFileAsync(downloadingBundleKey, OnDownloadCompleted, true, true);
                    }
                    mDownloadInfoBg.gameObject.SetActive(true);
                    mDownloadInfoLabel.gameObject.SetActive(true);
                }

                int fileSizeFromServer = Singleton<CacheManager>.Instance.GetFileSizeFromServer(downloadingBundleKey);
                // Sizes use decimal megabytes. For example, a 25,000,000-byte file with 10,000,000
                // bytes remaining gives 15.0 and 25.0, which fill the two placeholders of the
                // localized "download_size" text.
                float MBfileSizeFromServer = fileSizeFromServer / 1000000.0f;

                int downloadRemainingBytes = Singleton<CacheManager>.Instance.GetDownloadSizeRemainingBytesForUrls(new string[] { downloadingBundleKey });
                int actualDownloadedBytes = fileSizeFromServer - downloadRemainingBytes;
                float MBActualDownloadedBytes = (float)actualDownloadedBytes / 1000000.0f;
                string downloadSize = string.Format(Singleton<HdLocalizationManager>.Instance.Localize("download_size"), MBActualDownloadedBytes, MBfileSizeFromServer);
                mDownloadInfoLabel.text = mDownloadInfoLabel.text = string.Format("{0}\n{1}", Singleton<HdLocalizationManager>.Instance.Localize("downloading"), downloadSize);
                // Spins the loading circle at 100 degrees per second clockwise around z,
                // independent of frame rate.
                mDownloadInfoRotateCircle.Rotate(0, 0, -100.0f * Time.deltaTime);
            }
            else
            {
                StartDownload();
            }
        }
        else
        {
            //if the device does not have internet. start downloading when internet gets connected again
            if (Singleton<CacheManager>.Instance.OfflineMode &&
                Singleton<InternetReachability>.Instance.Reachable  //internet is connected and cache manager is still in offline mode
                && Singleton<CacheManager>.Instance.State == CacheManager.eState.Ready)
            {
                // The cache can still be in offline mode after the network returns. Requesting an
                // update lets HasCacheBeenUpdated call StartDownload again.
                Singleton<CacheManager>.Instance.NeedToUpdateCacheAsync(HasCacheBeenUpdated);
            }


            bool inShop = Main.Instance.Nui.screen is ShopScreen;
            // Hides the background, which holds the spinner, and shows only the label. The online
            // branch checks this hidden state to know it must restart the download.
            mDownloadInfoBg.gameObject.SetActive(false);
            mDownloadInfoLabel.gameObject.SetActive(true);
            mDownloadInfoLabel.text = Singleton<HdLocalizationManager>.Instance.Localize("loc_no_internet");
            // Grey of 164/255 on each colour channel, fully opaque.
            mDownloadInfoLabel.color = new Color(0.64313725f, 0.64313725f, 0.64313725f, 1.0f);
            if (inShop)
            {
                // The "go online" tip is shown only on the Shop screen.
                string gotoOnlineText = Singleton<HdLocalizationManager>.Instance.Localize("loc_go_online");
                if (mDownloadInfoTipLabel != null)
                {
                    UIUtil.SetActive(mDownloadInfoTipLabel, true);
                    mDownloadInfoTipLabel.text = gotoOnlineText;
                }
            }
        }
    }

    /// <summary>
    /// Removes the finished path from the tracked downloads to get its item id. The result is
    /// ignored if nothing is being shown. In the front end on the Shop or Upgrade screen, a
    /// matching id instantiates the model by the item's type. A different id keeps the panel only
    /// while the current item is still downloading. On any other screen or game mode, the panel is
    /// simply removed.
    /// </summary>
    private void OnDownloadCompleted(string path)
    {
        string itemId = Singleton<PackageDataManager>.Instance.RemoveStoreItemFromDownloadingList(path);

        if (string.IsNullOrEmpty(itemId) || mCurrentModelData == null || mLoadingItemData == null)
        {
            return;
        }

        if (Main.Instance.CurrentGameMode.Mode == GameMode.eMode.FrontEnd)
        {
            if (Main.Instance.Nui.screen is UpgradeScreen || Main.Instance.Nui.screen is ShopScreen)
            {
                if (mLoadingItemData.id == itemId)
                {
                    DestroyDownloadUI();

                    if (mLoadingItemData is CostumeData)
                    {
                        InstantiateCostumeModel();
                    }
                    else if (mLoadingItemData is WeaponData)
                    {
                        InstantiateWeaponModel();
                    }
                    else if (mLoadingItemData is HelmetData)
                    {
                        InstantiateHelmetModel();
                    }
                }
                else
                {
                    if (!Singleton<PackageDataManager>.Instance.IsDownloadingItem(mLoadingItemData.id))
                    {
                        DestroyDownloadUI();
                    }
                }
            }
            else
            {
                DestroyDownloadUI();
            }
        }
        else
        {
            DestroyDownloadUI();
        }
    }

    /// <summary>
    /// Records the weapon's id and model path as the weapon fields of ModelData; the constructor's
    /// parameters run costume, helmet, then weapon. It checks the bundle for modelPath + ".fbx" and
    /// either starts the fetch or loads the bundle directly.
    /// </summary>
    public void SetModel(WeaponData data)
    {
        Clear();
        isShopLandingScreen = false;
        if (data != null)
        {
            if (mDownloadInfoUI != null)
            {
                mDownloadInfoUI.SetActive(false);
            }

            mCurrentModelData = new ModelData(data, null, null, null, null, data.id, data.modelPath);
            mLoadingItemData = data;

            if (!BundleManager.Instance.IsBundlePresentForAsset(data.modelPath + ".fbx"))
            {
                StartDownload();
            }
            else
            {
                InstantiateWeaponModel();
            }
        }
    }

    /// <summary>
    /// Landing-screen variant. The flag and special gun data must be set before loading, because
    /// OnWeaponAssetLoaded reads them. `data` is dereferenced without a check, so it must not be
    /// null.
    /// </summary>
    public void SetModelForShopLandingScreen(WeaponData data, SpecialGunData weaponData)
    {
        Clear();
        isShopLandingScreen = true;
        specialGunData = weaponData;
        mCurrentModelData = new ModelData(data, null, null, null, null, data.id, data.modelPath);
        mLoadingItemData = data;
        if (mDownloadInfoUI != null)
        {
            mDownloadInfoUI.SetActive(false);
        }

        if (!BundleManager.Instance.IsBundlePresentForAsset(data.modelPath + ".fbx"))
        {
            StartDownload();
        }
        else
        {
            InstantiateWeaponModel();
        }
    }

    /// <summary>
    /// The path is built as weaponModelPath + ".fbx", which is the same form OnWeaponAssetLoaded
    /// compares against. The handle is reused from the dictionary when this path was loaded before.
    /// </summary>
    private void InstantiateWeaponModel()
    {
        DestroyDownloadUI();

        if (mCurrentModelData == null)
        {
            return;
        }

        BundleHandle bundleHandle;
        string modelPath = mCurrentModelData.weaponModelPath + ".fbx";
        if (mBundleHandleDict.ContainsKey(modelPath))
        {
            bundleHandle = mBundleHandleDict[modelPath];
        }
        else
        {
            bundleHandle = new BundleHandle(modelPath);
            mBundleHandleDict.Add(modelPath, bundleHandle);
        }
        BundleManager.Instance.LoadAssetAsync(modelPath, OnWeaponAssetLoaded, bundleHandle, BundleJob.AssetType.Item);
    }

    /// <summary>
    /// Discards the result when this component has been destroyed or deactivated, when nothing is
    /// current, or when the path differs case-insensitively from the current weapon. For example,
    /// if weapon A is chosen and weapon B before A finishes, A's callback finds B's path and
    /// releases A's handle.
    /// </summary>
    public void OnWeaponAssetLoaded(UnityEngine.Object asset, string filePath)
    {
        HdDebug.Assert(asset != null, String.Format("Cannot load object {0}", filePath));

        //in a case where the object that load the weapon asset  gets disabled all the references get cleaned up.
        //so if the object is called to load tata we can just do nothing
        if (this == null ||
            gameObject.activeSelf == false ||
            mCurrentModelData == null ||
            string.IsNullOrEmpty(mCurrentModelData.weaponModelPath) ||
            filePath.ToLower() != (mCurrentModelData.weaponModelPath.ToLower() + ".fbx"))
        {
            if (mBundleHandleDict.ContainsKey(filePath))
            {
                mBundleHandleDict[filePath].Release();
                mBundleHandleDict.Remove(filePath);
            }
            return;
        }

        // Removes any earlier weapon, since a later load for the same item can arrive after a
        // model is already shown.
        ClearModel();
        EnableCollider(true,true);
        _sideStopper = true;
        // The instantiated root is only a container. The weapon1 and weapon2 children are moved
        // under `place`, and the root is destroyed further down.
        GameObject go = Instantiate(asset) as GameObject;

        HdDebug.Assert(Util.FindChildInHierarchy(go, "barrel1") != null, "Cannot	find	barrel1");
        HdDebug.Assert(Util.FindChildInHierarchy(go, "magazine1") != null, "Cannot	find	magazine1");
        HdDebug.Assert(Util.FindChildInHierarchy(go, "weapon1") != null, "Cannot	find	weapon1");
        WeaponData weaponData = mCurrentModelData.data as WeaponData;

        HdDebug.Assert( weaponData != null ,  " cannot find weaponData" );

        // Passing true also reaches renderers on inactive children.
        foreach ( MeshRenderer render in go.GetComponentsInChildren<MeshRenderer>(true))
            render.useLightProbes = true;

        Singleton<HdShaderManager>.Instance.ApplyShaders_r(go);

        _model1 = Util.FindChildInHierarchy(go, "weapon1");
        _model2 = Util.FindChildInHierarchy(go, "weapon2");

        Vector3 modelPos = Vector3.zero;
        Vector3 modelRot = Vector3.zero;
        TweenPosition tween = place.GetComponent<TweenPosition>();
        HdDebug.Assert(tween != null , " Tween should be there " );
        // On the landing screen the rotation is fixed, the position comes from specialGunData, the
        // tween starts from a fixed offset and the FOV is 45. The aspect-ratio FOV further down is
        // skipped.
        if (isShopLandingScreen)
        {
            modelRot        = new Vector3(270, 117.06f, 0);

            modelPos = new Vector3(-0.26f, -0.03f, 1.10f);

            HdDebug.Assert(specialGunData != null, "what ");

            modelPos = specialGunData.GetModelPosition();

            tween.from      = new Vector3(-1.2f, 0.12f, 1.68f);
            camera.fieldOfView = 45f;
        }
        else
        {
            // The Upgrade screen uses the second pair of position and angle strings, and the Shop
            // screen the first; an empty string means zero. The matching screen is notified that
            // the model arrived. With neither screen active, position and rotation stay zero.
            if (Main.Instance.Nui.windowManager.FindActiveWindowOfType<UpgradeScreen>() != null)
            {
                modelPos    = weaponData.shopScreenPos2 == string.Empty   ? Vector3.zero   : Util.StringToVector(weaponData.shopScreenPos2);
                modelRot    = weaponData.shopScreenAngle2 == string.Empty ? Vector3.zero   : Util.StringToVector(weaponData.shopScreenAngle2);
                Main.Instance.Nui.windowManager.FindActiveWindowOfType<UpgradeScreen>().OnWeaponModelDownloaded();
            }
            else if (Main.Instance.Nui.windowManager.FindActiveWindowOfType<ShopScreen>() != null)
            {
                modelPos    = weaponData.shopScreenPos1 == string.Empty   ? Vector3.zero   : Util.StringToVector(weaponData.shopScreenPos1);
                modelRot    = weaponData.shopScreenAngle1 == string.Empty ? Vector3.zero   : Util.StringToVector(weaponData.shopScreenAngle1);
                Main.Instance.Nui.windowManager.FindActiveWindowOfType<ShopScreen>().OnWeaponModelDownloaded(weaponData.id);
            }

            
            
            if (!isHomeScreen)
            {
                tween.from = new Vector3(-1.2f, 0.12f, 1.68f);
            }
        }

        // Away from the home screen, `place` tweens from its start point to the model position. On
        // the home screen it keeps its current position.
        if (!isHomeScreen)
        {
            tween.Reset();
            tween.to        = modelPos;
            tween.Play(true);
        }
        if (_model1 != null)
        {
            // Reparenting resets the local transform, so the angle is applied afterwards and then
            // recorded for sway.
            Util.SetParentAndReset(_model1.transform, place);
            Util.SetAngle(_model1.transform, modelRot.x,modelRot.y,modelRot.z);
            _model1LR = _model1.transform.localRotation;
        }
        if (_model2 != null)
        {
            Util.SetParentAndReset(_model2.transform, place);
            Util.SetAngle(_model2.transform, modelRot.x,modelRot.y,modelRot.z);
            _model2LR = _model2.transform.localRotation;
		}

        Destroy(go);
        Vector3 resultCenter = Vector3.zero;

        // Finds a visual centre for the pivot. For each renderer a temporary BoxCollider is used,
        // whose centre Unity fits to the mesh bounds when it is added. The pivot is parked on that
        // object and moved by the scaled centre to get a world point. The average is running, not
        // a plain mean: for points p1, p2, p3 the result is p1/4 + p2/4 + p3/2.
        Renderer[] models = place.GetComponentsInChildren<Renderer>();

        for (int i = 0; i < models.Length; i++)
        {
            BoxCollider bc = Util.GetOrAddComponent<BoxCollider>(models[i].gameObject);

            Util.SetParentAndReset(_modelsCenter, bc.transform);
            _modelsCenter.Translate(new Vector3(
                    bc.center.x * bc.transform.localScale.x,
                    bc.center.y * bc.transform.localScale.y,
                    bc.center.z * bc.transform.localScale.z), Space.Self);
            Destroy(bc);

            // For the first renderer, the zero start divided by 1 leaves just its own point.
            resultCenter = (resultCenter + _modelsCenter.position) / ((i == 0) ? 1.0f : 2.0f);
        }

        // Moves the pivot to the centre and reparents the models under it. SetParent keeps world
        // pose, so drags rotate the weapon around its visual middle.
        Util.SetParentAndReset(_modelsCenter, place);
        _modelsCenter.position = resultCenter;
        if (_model1 != null)
        {
            _model1.transform.SetParent(_modelsCenter);
        }
        if (_model2 != null)
        {
            _model2.transform.SetParent(_modelsCenter);
        }

        smokeEffect.gameObject.SetActive(weaponData != null && Main.Instance.QualitySetter.smokeInMainMenu);

        // The camera renders only when the loaded data is a WeaponData.
        camera.enabled = (weaponData != null);

        // The aspect-ratio FOV applies only to plain weapons off the landing screen. A 1.6 ratio
        // uses fovForRatio_1_5, and 4:3 (≈ 1.33) uses fovForRatio_1.
        if (!isShopLandingScreen && camera.enabled && string.IsNullOrEmpty(mCurrentModelData.costumeId))
        {
            float aspectRatio = (float)Screen.width / (float)Screen.height;

            if (aspectRatio >= 1.7f)
            {
                camera.fieldOfView = fovForRatio_1_7;
            }
            else if (aspectRatio >= 1.5f)
            {
                camera.fieldOfView = fovForRatio_1_5;
            }
            else
            {
                camera.fieldOfView = fovForRatio_1;
            }
        }
    }

    /// <summary>
    /// Lets callers move `place` with the same from, Reset, to, Play order that the load callbacks
    /// use.
    /// </summary>
    public void TweenPlaceFromTo(Vector3 from, Vector3 to)
    {
        TweenPosition tween = place.GetComponent<TweenPosition>();
        tween.from = from;
        tween.Reset();
        tween.to = to;
        tween.Play(true);
    }

    /// <summary>
    /// Targets the first TweenRotation under `place`, which OnHomeCostumeModelLoaded adds to the
    /// costume. With no such tween, nothing happens. The turn runs once over 0.35 seconds, eases in
    /// and ignores time scale.
    /// </summary>
    public void TweenModelRotationFromTo(Vector3 from, Vector3 to)
    {
        TweenRotation tween = place.GetComponentInChildren<TweenRotation>();
        if (tween != null)
        {
            tween.ignoreTimeScale = true;
            tween.method = UITweener.Method.EaseIn;
            tween.style = UITweener.Style.Once;
            tween.duration = 0.35f;
            tween.from = from;
            tween.Reset();
            tween.to = to;
            tween.Play(true);
        }
    }

    /// <summary>
    /// Matches only ModelData.weaponId. That is set for weapons and for costume packs with weapons,
    /// where it holds the whole comma-separated list.
    /// </summary>
    public bool HasCurrentWeapon(string weaponName)
    {
        if (mCurrentModelData != null && mCurrentModelData.weaponId == weaponName)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Only _model1 is checked, so a shown costume or pack reports false.
    /// </summary>
    public bool IsModelLoaded()
    {
        return _model1 != null;
    }


    //  Helmet model procedure
    #region Helmet Model

    public void SetModel(HelmetData data)
    {
        // A helmet is shown only on a costume, so this returns when no costume is current. It does
        // not Clear: it updates the helmet id on the existing ModelData and keeps the costume on
        // screen.
        if (mCurrentModelData == null || mCurrentModelData.costumeId == null)
        {
            return;
        }

        mCurrentModelData.helmetId = data.id;
        mLoadingItemData = data;
        if (mDownloadInfoUI != null)
        {
            mDownloadInfoUI.SetActive(false);
        }

        // An item with no model path, or with a bundle already present, is applied straight away.
        // Otherwise the bundle is fetched first.
        if (string.IsNullOrEmpty(data.modelPath) || BundleManager.Instance.IsBundlePresentForAsset(data.modelPath + ".fbx"))
        {
            InstantiateHelmetModel();
        }
        else
        {
            StartDownload();
        }
    }

    /// <summary>
    /// Applies the helmet to a costume already under `place`. If the costume has not loaded yet,
    /// nothing happens here, and the costume callback gives the helmet once it arrives.
    /// </summary>
    private void InstantiateHelmetModel()
    {
        DestroyDownloadUI();

        if (mCurrentModelData == null)
        {
            return;
        }

        HomeScreenCostume ModelData = place.GetComponentInChildren<HomeScreenCostume>();

        if (ModelData != null)
        {
            ModelData.GiveHelmet(mCurrentModelData.helmetId);
        }
    }

    #endregion Helmet Model

    //	start	Costume model	procedure
    #region Costume	Model

    public void SetModel(CostumeData costumeData, HelmetData helmetData)
    {
        // Both costumeData and helmetData are dereferenced, so neither may be null. The costume
        // collider shape is used, and a prefab already held by the front end is preferred over a
        // bundle.
        Clear();
        _sideStopper = false;
        EnableCollider(true, false);
        FrontEnd frontEnd = (Main.Instance.CurrentGameMode as FrontEnd);
        string path = costumeData.homeModelPath + ".prefab";
        GameObject costumeResource = frontEnd == null ? null : frontEnd.GetStoreResource(path);
        if (costumeData != null)
        {
            mCurrentModelData = new ModelData(costumeData, costumeData.id, costumeData.homeModelPath, helmetData.id, helmetData.modelPath, null, null);
            mLoadingItemData = costumeData;
            DestroyDownloadUI();

            // A held prefab is passed to the load callback synchronously with the same ".prefab"
            // path, so the callback's path check passes.
            if (costumeResource != null){//if costume exist in store, instantiate it immediately
                OnHomeCostumeModelLoaded(costumeResource, path);
            }else if (!BundleManager.Instance.IsBundlePresentForAsset(mCurrentModelData.costumeModelPath + ".prefab") )
            {
                StartDownload();
            }
            else
            {
                InstantiateCostumeModel();
            }
        }
    }

    /// <summary>
    /// Relies on mCurrentModelData being set. Its callers, SetModel(CostumeData, HelmetData) and
    /// OnDownloadCompleted, both ensure this first.
    /// </summary>
    private void InstantiateCostumeModel()
    {
        DestroyDownloadUI();

        BundleHandle bundleHandle;
        string modelPath = mCurrentModelData.costumeModelPath + ".prefab";
        if (mBundleHandleDict.ContainsKey(modelPath))
        {
            bundleHandle = mBundleHandleDict[modelPath];
        }
        else
        {
            bundleHandle = new BundleHandle(modelPath);
            mBundleHandleDict.Add(modelPath, bundleHandle);
        }
        BundleManager.Instance.LoadAssetAsync(modelPath, OnHomeCostumeModelLoaded, bundleHandle, BundleJob.AssetType.Item);
    }

    /// <summary>
    /// Same check for stale results as OnWeaponAssetLoaded, but against costumeModelPath +
    /// ".prefab". It does not call ClearModel and relies on the Clear that SetModel already ran.
    /// </summary>
    public void OnHomeCostumeModelLoaded(UnityEngine.Object asset, string filePath)
    {
        HdDebug.Assert(asset != null, String.Format("Cannot load object {0}", filePath));

        //in a case where the object that load the weapon asset  gets disabled all the references get cleaned up.
        //so if the object is called to load tata we can just do nothing
        if (this == null ||
            gameObject.activeSelf == false ||
            mCurrentModelData == null ||
            string.IsNullOrEmpty(mCurrentModelData.costumeModelPath) ||
            filePath.ToLower() != (mCurrentModelData.costumeModelPath.ToLower() + ".prefab"))
        {
            if (mBundleHandleDict.ContainsKey(filePath))
            {
                mBundleHandleDict[filePath].Release();
                mBundleHandleDict.Remove(filePath);
            }
            return;
        }

        GameObject go = Instantiate(asset) as GameObject;

        CostumeData costumeData = mCurrentModelData.data as CostumeData;

        HomeScreenCostume ModelData = go.GetComponent<HomeScreenCostume>();

        foreach ( MeshRenderer render in go.GetComponentsInChildren<MeshRenderer>(true))
            render.useLightProbes = true;

        Singleton<HdShaderManager>.Instance.ApplyShaders_r(go);

        // The pivot is reset under `place` and the costume sits at its origin. Unlike weapons, no
        // visual centre is computed.
        Util.SetParentAndReset(_modelsCenter, place);

        Util.SetParentAndReset(go.transform, _modelsCenter);
        Vector3 modelPos = Vector3.zero;
        TweenPosition tween = place.GetComponent<TweenPosition>();
        HdDebug.Assert(tween != null, " Tween should be there ");

        modelPos = costumeData.shopScreenPos == string.Empty ? Vector3.zero : Util.StringToVector(costumeData.shopScreenPos);

        // In the shop, from and to are equal, so the tween snaps `place` to the position. On the
        // home screen, FOV, position and rotation come from the costume data, with empty strings
        // leaving `place` unchanged.
        if (isHomeScreen == false)
        {
            tween.from      = modelPos;
            tween.Reset();
            tween.to        = modelPos;
            tween.Play(true);

            camera.fieldOfView = fovForRatio_1;
        }
        else
        {
            camera.fieldOfView = costumeData.homeScreenFOV;

            if (costumeData.homeScreenPos != string.Empty)
            {
                Vector3 homeScreenPos = Util.StringToVector(costumeData.homeScreenPos);
                place.localPosition = homeScreenPos;
            }

            if (costumeData.homeScreenAngle != string.Empty)
            {
                Vector3 homeScreenAngle = Util.StringToVector(costumeData.homeScreenAngle);
                place.localRotation = Quaternion.Euler(homeScreenAngle);
            }
        }
        // The shop angle is parsed without an empty check. Equal from and to snap the rotation.
        // The TweenRotation added here is the one TweenModelRotationFromTo drives later.
        Vector3 modelRot = Util.StringToVector(costumeData.shopScreenAngle);
        TweenRotation tweenRotation = Util.GetOrAddComponent<TweenRotation>(go);
        tweenRotation.from  = modelRot;
        tweenRotation.Reset();
        tweenRotation.to    = modelRot;
        tweenRotation.Play(true);

        smokeEffect.gameObject.SetActive(Main.Instance.QualitySetter.smokeInMainMenu);

		camera.enabled = true ;

        // The costume holds the player's short-range weapon for its costume type.
        string weaponIdToUse = Main.Instance.PlayerInfo.weapons.GetWeaponNameAccordingToRange(WeaponData.RangeType.Short, costumeData.CostumeType);

        if (costumeData != null && costumeData.IsArnold && Main.Instance != null && Main.Instance.PlayerInfo != null && Main.Instance.PlayerInfo.stats != null)
        {
            // Damage is applied to the model according to the chassis health percentage when the
            // costume's IsArnold flag is set.
            TerminatorUtil.ApplyDamageToTerminator(go, Main.Instance.PlayerInfo.stats.chasisHealthPercentage);
        }
        // The local named ModelData is the prefab's HomeScreenCostume and must be on its root.
        // Init runs before the weapon and helmet are given.
        ModelData.Init();
        ModelData.GiveWeapon(weaponIdToUse);
        ModelData.GiveHelmet(mCurrentModelData.helmetId);

        ShopScreen ss = Main.Instance.Nui.windowManager.FindActiveWindowOfType<ShopScreen>();
        
        if( ss != null)
        {
            ss.OnCostumeModelDownloaded(costumeData.id);
        }
    }

    #region Costume	Pack
    /// <summary>
    /// Packs bypass the download path and load their bundle directly. The collider is disabled.
    /// ModelData keeps the pack's weapon ids as one comma-separated string in weaponId.
    /// </summary>
    public void SetModel(CostumePackShopItem shopItem)
    {
        Clear();
        _sideStopper = false;
        EnableCollider(false, false);

        if (shopItem != null)
        {
            HdDebug.Assert(shopItem is CostumePackShopItem, " is not costume Pack ");
            HdDebug.Assert(!string.IsNullOrEmpty(shopItem.modelPath), " is not costume Pack ");
            if (!string.IsNullOrEmpty(shopItem.weaponId))
            {
                mCurrentModelData = new ModelData(shopItem, shopItem.id, shopItem.modelPath, null, null, shopItem.weaponId, null);
            }
            else
            {
                mCurrentModelData = new ModelData(shopItem, shopItem.id, shopItem.modelPath, null, null, null, null);
            }

            DestroyDownloadUI();

            BundleHandle bundleHandle;
            string modelPath = mCurrentModelData.costumeModelPath + ".prefab";
            if (mBundleHandleDict.ContainsKey(modelPath))
            {
                bundleHandle = mBundleHandleDict[modelPath];
            }
            else
            {
                bundleHandle = new BundleHandle(modelPath);
                mBundleHandleDict.Add(modelPath, bundleHandle);
            }
            BundleManager.Instance.LoadAssetAsync(modelPath, OnPackCostumePackModelLoaded, bundleHandle, BundleJob.AssetType.Item);
        }
    }

    /// <summary>
    /// Same check for stale results as the other load callbacks, against costumeModelPath +
    /// ".prefab".
    /// </summary>
    public void OnPackCostumePackModelLoaded(UnityEngine.Object asset, string filePath)
    {
        HdDebug.Assert(asset != null, String.Format("Cannot load object {0}", filePath));

        //in a case where the object that load the weapon asset  gets disabled all the references get cleaned up.
        //so if the object is called to load tata we can just do nothing
        if (this == null ||
            gameObject.activeSelf == false ||
            mCurrentModelData == null ||
            string.IsNullOrEmpty(mCurrentModelData.costumeModelPath) ||
            filePath.ToLower() != (mCurrentModelData.costumeModelPath.ToLower() + ".prefab"))
        {
            if (mBundleHandleDict.ContainsKey(filePath))
            {
                mBundleHandleDict[filePath].Release();
                mBundleHandleDict.Remove(filePath);
            }
            return;
        }

        CostumePackShopItem costumeData = mCurrentModelData.data as CostumePackShopItem;
        GameObject go = Instantiate(asset) as GameObject;

        foreach (MeshRenderer render in go.GetComponentsInChildren<MeshRenderer>(true))
            render.useLightProbes = true;

        Singleton<HdShaderManager>.Instance.ApplyShaders_r(go);

        Util.SetParentAndReset(_modelsCenter, place);

        Util.SetParentAndReset(go.transform, _modelsCenter);

        TweenPosition tween = place.GetComponent<TweenPosition>();
        HdDebug.Assert(tween != null, " Tween should be there ");
        Vector3 modelPos = Vector3.zero;
        Vector3 modelRot = Vector3.zero;

        modelPos = costumeData.shopScreenPos == string.Empty ? Vector3.zero : Util.StringToVector(costumeData.shopScreenPos);
        modelRot = costumeData.shopScreenAngle == string.Empty ? Vector3.zero : Util.StringToVector(costumeData.shopScreenAngle);

        tween.from = modelPos;
        tween.Reset();
        tween.to = modelPos;
        tween.Play(true);

        // The rotation is set directly instead of through a tween as single costumes do, so
        // TweenModelRotationFromTo finds no tween unless the prefab has one.
        go.transform.localRotation = Quaternion.Euler(modelRot);

        smokeEffect.gameObject.SetActive(Main.Instance.QualitySetter.smokeInMainMenu);

        camera.enabled = true;

        camera.fieldOfView = fovForRatio_1;

        HomeScreenCostume[] costumeHomeScreens = go.GetComponentsInChildren<HomeScreenCostume>();
        // Weapon ids map by index to HomeScreenCostume components in hierarchy order. With "a,,b"
        // and four costumes, the first gets a, the second and fourth get none, and the third gets
        // b.
        string[] weaponIds = string.IsNullOrEmpty(mCurrentModelData.weaponId) ? new string[0] : mCurrentModelData.weaponId.Split(',');

        for (int i = 0; i < costumeHomeScreens.Length; i++)
        {
            costumeHomeScreens[i].Init();
            if (i < weaponIds.Length && !string.IsNullOrEmpty(weaponIds[i]))
            {
                costumeHomeScreens[i].GiveWeapon(weaponIds[i]);
            }
        }
        ShopScreen ss = Main.Instance.Nui.windowManager.FindActiveWindowOfType<ShopScreen>();
        if (ss != null)
        {
            ss.OnCostumePackModelDownloaded(costumeData.id);
        }
    }

    #endregion
    #endregion Costume Model

    /// <summary>
    /// Disabling keeps the current shape. Enabling applies the default shape for weapons or the
    /// costume shape for costumes.
    /// </summary>
    public void EnableCollider(bool enbl, bool isDefault)
    {
        if (boxCollider != null)
        {
            boxCollider.enabled = enbl;
            if (enbl)
            {
				if(isDefault){
					boxCollider.center  = defaultColliderCenter;
					boxCollider.size    = defaultColliderSize;
				}
				else
				{
					boxCollider.center  = costumeColliderCenter;
					boxCollider.size    = costumeColliderSize;
				}
            }
        }
    }

    /// <summary>
    /// Releases every handle and forgets the current and loading items. Load callbacks that arrive
    /// afterwards fail their path check and return.
    /// </summary>
    public void Clear()
    {
        ClearModel();

        DestroyDownloadUI();

        foreach (BundleHandle handle in mBundleHandleDict.Values)
        {
            handle.Release();
        }
        mBundleHandleDict.Clear();

        mCurrentModelData = null;
        mLoadingItemData = null;
    }

    /// <summary>
    /// Destroys everything under the pivot (costumes, packs and reparented weapons) and both weapon
    /// references, which also covers a resource model parented directly to `place`.
    /// </summary>
    void ClearModel()
    {
        if (_modelsC != null && _modelsC.childCount > 0)
            Util.DestroyChildObjects(_modelsC);
        _glowMaterials.Clear();
        _glowTime = 0f;

        if (_model1 != null)
            Destroy(_model1);
        if (_model2 != null)
            Destroy(_model2);
    }

    /// <summary>
    /// Collects garbage only while no bundle work is in progress, then clears everything shown.
    /// </summary>
    void OnDisable()
    {
        if (! BundleManager.Instance.IsBusy())
        {
            Main.GC();
        }

        Clear();
        mCurrentModelData = null;
        mLoadingItemData = null;
    }

    /// <summary>
    /// Not pressed: each model eases toward its stored rotation plus a sine yaw offset, using Lerp
    /// with t = deltaTime (about 1.7% of the gap per frame at 60 fps), and the pivot eases back to
    /// identity. Pressed: the models ease back to their stored rotation without sway, and the pivot
    /// keeps the dragged angle.
    /// </summary>
    void Update()
    {
        _glowTime += Time.deltaTime;

        UpdateItemDownloadInfo();

        if (isShopLandingScreen || isHomeScreen)
        {
            return;
        }

        if (_inRotation == false)
        {
            if (_model1)
            {
                Vector3 euler = _model1LR.eulerAngles;
                euler.y += Mathf.Sin(swayRotationFrequency * Time.time) * swayRotationAmplitude;
                _model1.transform.localRotation = Quaternion.Lerp(_model1.transform.localRotation, Quaternion.Euler(euler), Time.deltaTime);
            }

            if (_model2)
            {
                Vector3 euler = _model2LR.eulerAngles;
                euler.y += Mathf.Sin(swayRotationFrequency * Time.time) * swayRotationAmplitude;
                _model2.transform.localRotation = Quaternion.Lerp(_model2.transform.localRotation, Quaternion.Euler(euler), Time.deltaTime);
            }

            _modelsCenter.rotation = Quaternion.Lerp(_modelsCenter.rotation, Quaternion.identity, Time.deltaTime* rotationDamping);
        }
        else
        {
            if (_model1)
            {
                Vector3 euler = _model1LR.eulerAngles;
                _model1.transform.localRotation = Quaternion.Lerp(_model1.transform.localRotation, Quaternion.Euler(euler), Time.deltaTime);
            }

            if (_model2)
            {
                Vector3 euler = _model2LR.eulerAngles;
                _model2.transform.localRotation = Quaternion.Lerp(_model2.transform.localRotation, Quaternion.Euler(euler), Time.deltaTime);
            }
        }
    }

    void OnPressFunc(GameObject go, bool isPressed)
    {
        // The landing screen never enters rotation, so its drags are ignored.
        _inRotation = isPressed && !isShopLandingScreen;
    }
    void OnDragFunc(GameObject go, Vector2 drag)
    {
        if (_inRotation && _modelsCenter != null)
        {
            // Speed is clamped by magnitude before the sign is applied. Dragging right (positive
            // x) turns the pivot by a negative angle about world up.
            float speed = Mathf.Clamp(Mathf.Abs(drag.x * dragSpeed), 0, maxDragAngleForDeltaTime);
            float direction = -Mathf.Sign(drag.x);
            float totalSpeed = speed * direction;

            _modelsCenter.Rotate(Vector3.up, totalSpeed);
        }
    }

    /// <summary>
    /// Holds the shown item together with its costume, helmet and weapon ids and model paths. The
    /// constructor's parameter order (costume, helmet, weapon) differs from the field order, so
    /// callers must follow the parameter list. Id reads through to the wrapped item, so `data` must
    /// be set.
    /// </summary>
    internal class ModelData
    {
        public BaseData data;

        public string costumeId;
        public string costumeModelPath;

        public string weaponId;
        public string weaponModelPath;

        public string helmetId;
        public string helmetModelPath;

        public ModelData(BaseData data, string costumeId, string costumePath,
            string helmetId, string helmetPath,
            string weaponId, string weaponPath)
        {
            this.data = data;
            this.costumeId = costumeId;
            this.costumeModelPath = costumePath;
            this.helmetId = helmetId;
            this.helmetModelPath = helmetPath;
            this.weaponId = weaponId;
            this.weaponModelPath = weaponPath;
        }

        public string Id
        {
            get { return data.id; }
        }
    }
}
