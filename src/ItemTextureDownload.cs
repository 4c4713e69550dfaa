/*
 * Shows a shop item's texture on a UITexture, either directly from Resources or through a
 * temporary indicator object that fetches the texture and then destroys itself. The static
 * SetTexture picks a prefab by item kind, instantiates it under parent and calls Init, which
 * stores the target and runs the instance SetTexture. For weapons, helmets, collectables and
 * costumes, a file missing from the local manifest may start a cache download, whose completion
 * reruns SetTexture. A present file is loaded through BundleManager into OnAssetLoaded, which
 * applies the texture, invokes the callback and destroys the object. Update keeps the indicator
 * sprites matched to offline mode.
 */
using UnityEngine;

public class ItemTextureDownload : MonoBehaviour
{
    public delegate void LoadTextureCallback(UnityEngine.Object obj, string assetPath);

    private UITexture mUITexture = null;
	private BaseShopItem mItem = null;
	private string mFilePath = "";
    private BundleHandle mBundleHandle = null;
	private UISprite itemSpriteNoWifi = null;
	private UISprite itemSprite = null;
	private UISprite download_circle = null;
	private UISprite download_hexagon = null;
    private LoadTextureCallback onTextureDownloaded;
	
	private bool mIsTextureLoading = false;
    private bool _makePixelPerfect = true;
	
	/// <summary>
	/// Accepts only weapon items and uses the panel-less prefab. Other kinds with a texture path
	/// hit the assert and get null. An empty texture path returns null before any object is made.
	/// </summary>
	public static ItemTextureDownload SetWeaponTextureWithNopanel (BaseShopItem item, UITexture texture, GameObject parent, bool makePixelPerfect = true, string overrideTexture = "")
	{
		if (string.IsNullOrEmpty (item.imageTexturePath))
		{
			return null;
		}
		if (item is WeaponShopItem ) 
		{
			var obj = Instantiate(Resources.Load("WeaponTextureDownloadNoPanel")) as GameObject;
			obj.SetParentAndReset(parent);
			var textureDownload = obj.GetComponent<ItemTextureDownload>();
			textureDownload.Init (texture, item, makePixelPerfect, overrideTexture);
			return textureDownload;
		}
		HdDebug.Assert (false, " not weapon shop itemn" );
		return null;
	}
    /// <summary>
    /// Returns the created indicator for weapons, helmets, collectables and costumes. For other
    /// kinds it loads the texture synchronously from Resources and returns null, so a null result
    /// does not by itself mean failure.
    /// </summary>
    public static ItemTextureDownload SetTexture(BaseShopItem item, UITexture texture, GameObject parent, bool makePixelPerfect = true, string overrideTexture = "")
    {
		if (string.IsNullOrEmpty (item.imageTexturePath))
		{
			return null;
		}
		if (item is WeaponShopItem ) 
		{
			var obj = Instantiate(Resources.Load("WeaponTextureDownload")) as GameObject;
			obj.SetParentAndReset(parent);
			var textureDownload = obj.GetComponent<ItemTextureDownload>();
			textureDownload.Init (texture, item, makePixelPerfect, overrideTexture);
			return textureDownload;
		} else if (item is HelmetShopItem || item is CollectableShopItem || item is CostumeShopItem) 
		{
			var obj = Instantiate(Resources.Load("WeaponTextureDownloadNoPanel")) as GameObject;
			obj.SetParentAndReset(parent);
			var textureDownload = obj.GetComponent<ItemTextureDownload>();
			textureDownload.Init (texture, item, makePixelPerfect, overrideTexture);
			return textureDownload;
		}

		// The empty-path check above always uses item.imageTexturePath, even when an override is
		// given.
		string filePath = item.imageTexturePath;
		if (!string.IsNullOrEmpty(overrideTexture))
			filePath = overrideTexture;
		var texture2d = Resources.Load (filePath) as Texture;
		UIUtil.SetActive(texture, true);
		UIUtil.SetTexture(texture, texture2d);
		texture.color = Color.white;
		if (makePixelPerfect)
            texture.MakePixelPerfect();
		return null;
    }
	
	/// <summary>
	/// The callback is read only by OnAssetLoaded, which invokes it with the loaded asset and its
	/// path just before the object is destroyed.
	/// </summary>
	public void SetCallBack(LoadTextureCallback onAssetDownloaded)
	{
		this.onTextureDownloaded = onAssetDownloaded;
	}
	
    private static string GetPrefab(BaseShopItem item, bool withPanel = true)
    {
        if (item is WeaponShopItem)
        {
			if (withPanel)
			{
				return "WeaponTextureDownload";
			}
			else
			{
				return "WeaponTextureDownloadNoPanel";
			}
        }
        return "ItemTextureDownload";
    }

	/// <summary>
	/// Every indicator sprite starts hidden; SetTexture and Update turn them on as offline mode
	/// requires.
	/// </summary>
	void Awake ()
	{
		itemSpriteNoWifi = Util.FindChild(this.gameObject ,"item_sprite_nowifi").GetComponent<UISprite>();
		itemSprite = Util.FindChild(this.gameObject ,"item_sprite").GetComponent<UISprite>();
		download_circle = Util.FindChild(this.gameObject ,"download_circle").GetComponent<UISprite>();
		download_hexagon = Util.FindChild(this.gameObject ,"download_hexagon").GetComponent<UISprite>();
		itemSpriteNoWifi.gameObject.SetActive(false);
		itemSprite.gameObject.SetActive(false);
		download_circle.gameObject.SetActive(false);
		download_hexagon.gameObject.SetActive(false);
	}

	/// <summary>
	/// Only this overload stores makePixelPerfect; the callback overloads keep the field's default
	/// of true.
	/// </summary>
	void Init(UITexture texture, BaseShopItem item, bool makePixelPerfect = true, string overrideTexture = "")
	{
		_makePixelPerfect = makePixelPerfect;
        mUITexture = texture;
        mItem = item;
		SetTexture(item, overrideTexture);
	}

    void Init(UITexture texture, BaseShopItem item, LoadTextureCallback onAssetDownloaded)
    {
        mUITexture = texture;
        mItem = item;
        this.onTextureDownloaded = onAssetDownloaded;
        SetTexture(item);
    }

    void Init(UITexture texture, BaseShopItem item, string overrideTexture, LoadTextureCallback onAssetDownloaded)
    {
        mUITexture = texture;
        mItem = item;
        this.onTextureDownloaded = onAssetDownloaded;

        SetTexture(item,overrideTexture);
    }

	void SetTexture(BaseShopItem item, string overrideTexture = "")
	{
        // get the file path and set download indicator
        if (string.IsNullOrEmpty(overrideTexture))
        {
            mFilePath = item.imageTexturePath;
        }
        else
        {
            mFilePath = overrideTexture;
        }

		if (string.IsNullOrEmpty (mFilePath)) 
		{
			return;
		}
		// Weapons hide the target texture and pick a placeholder icon from the weapon's range
		// type. "short" and "long" get their own sprites, and any other value gets the mid range
		// one.
		if (item is WeaponShopItem) 
		{
			WeaponShopItem weaponItem = item as WeaponShopItem;
			UIUtil.SetActive (mUITexture, false);
			if (weaponItem.GetWeaponData().rangeType == "short") 
			{
				itemSprite.spriteName = "shot_gun";
				itemSpriteNoWifi.spriteName = "shot_gun";
			} else if (weaponItem.GetWeaponData().rangeType == "long")
			{
				itemSprite.spriteName = "sniper_icon";	
				itemSpriteNoWifi.spriteName = "sniper_icon";	
			} else {
				itemSprite.spriteName = "mid_range";	
				itemSpriteNoWifi.spriteName = "mid_range";	
			}
		}
		
		if (item is HelmetShopItem || item is WeaponShopItem || item is CollectableShopItem || item is CostumeShopItem) 
		{
			
			// The manifest is checked with the bundle key built from the path and the .png
			// extension. An absent file shows the download indicator, or the no-wifi sprite when
			// offline, and returns without loading.
			var localPath = BundleManager.Instance.GetBundleKeyForAssetPath(mFilePath, ".png");
			var isInPath = Singleton<CacheManager>.Instance.IsFilePresentInLocalManifest(localPath);
			if(isInPath == false){
				itemSprite.gameObject.SetActive(Singleton<CacheManager>.Instance.OfflineMode == false);
				download_circle.gameObject.SetActive(Singleton<CacheManager>.Instance.OfflineMode == false);
				itemSpriteNoWifi.gameObject.SetActive(Singleton<CacheManager>.Instance.OfflineMode == true);
				download_hexagon.gameObject.SetActive(Singleton<CacheManager>.Instance.OfflineMode == false);
				// The download starts only when online, reachable and the cache is Ready.
				// Otherwise the object waits with its indicator, and this class never calls
				// SetTexture again for it.
				if(!Singleton<CacheManager>.Instance.OfflineMode && Singleton<InternetReachability>.Instance.Reachable == true && Singleton<CacheManager>.Instance.State == CacheManager.eState.Ready){
					Singleton<CacheManager>.Instance.LoadFileAsync(localPath, OnDownloadCompleted, true, false);
				}
				return;
			}
            // Releases a handle left from an earlier run, such as the retry after a download,
            // before taking a new one.
            if (mBundleHandle != null)
            {
                mBundleHandle.Release();
                mBundleHandle = null;
            }
            mBundleHandle = new BundleHandle(mFilePath);
			BundleManager.Instance.LoadAssetAsync(mFilePath + ".png", OnAssetLoaded, mBundleHandle, BundleJob.AssetType.Item);

            // While this flag is set, OnDestroy leaves the handle alone. OnAssetLoaded clears the
            // flag, and it releases the handle itself only when the item or target is gone.
            mIsTextureLoading = true;
        }
        else
        {
            // Other item kinds load synchronously from Resources and go straight to OnAssetLoaded,
            // which destroys this object at once.
            OnAssetLoaded(Resources.Load(mFilePath), mFilePath);
        }
    }
	
	void OnDownloadCompleted(string path)
	{
		// The four shop item kinds retry SetTexture after the download; anything else drops the
		// widget without showing its texture.
		if (this.mItem != null && this.mUITexture != null && (this.mItem is WeaponShopItem || this.mItem is HelmetShopItem || this.mItem is CollectableShopItem || this.mItem is CostumeShopItem)) {
			SetTexture (this.mItem);
		}else {
			DestroyObject();
		}
	}

    void OnAssetLoaded(UnityEngine.Object asset, string filePath)
    {
		HdDebug.Assert (asset!=null, string.Format("Cannot load object {0}", filePath));
		
        mIsTextureLoading = false;
        // The item and target are cleared by OnDestroy, so a load finishing after destruction
        // drops the texture and releases the handle here.
        if (mItem == null || mUITexture == null)
        {
            if (mBundleHandle != null)
            {
                mBundleHandle.Release();
                mBundleHandle = null;
            }
            DestroyObject();
            return;
        }
		
        UIUtil.SetActive(mUITexture, true);

        UIUtil.SetTexture(mUITexture, asset as Texture);
        mUITexture.color = Color.white;
        if (_makePixelPerfect)
            mUITexture.MakePixelPerfect();
        if (onTextureDownloaded != null)
        {
            onTextureDownloaded(asset, filePath);
        }
        // After a successful load the handle is not released here. Because mIsTextureLoading is
        // now false, the OnDestroy run by DestroyImmediate releases it.
        DestroyObject();
    }

	void Update()
	{
		// Runs every frame while an item and target are set. This shows the sprites even while a
		// bundle load for a present file is pending.
		if (this.gameObject != null && this.mItem != null && this.mUITexture != null) 
		{
			itemSprite.gameObject.SetActive(Singleton<CacheManager>.Instance.OfflineMode == false);
			download_circle.gameObject.SetActive(Singleton<CacheManager>.Instance.OfflineMode == false);
			itemSpriteNoWifi.gameObject.SetActive(Singleton<CacheManager>.Instance.OfflineMode == true);
			download_hexagon.gameObject.SetActive(Singleton<CacheManager>.Instance.OfflineMode == false);
		}
	}

    private void DestroyObject()
    {
        // Unity's overloaded null comparison makes an already destroyed component skip
        // DestroyImmediate.
        if (this != null && this.gameObject != null)
        {
			DestroyImmediate(this.gameObject);
        }
    }

    void OnDestroy()
    {
        // Skipping release during a pending load leaves the handle for OnAssetLoaded.
        if (!mIsTextureLoading && mBundleHandle != null)
        {
            mBundleHandle.Release();
            mBundleHandle = null;
        }
        mUITexture = null;
        mItem = null;
    }
}
