/*
 * Shows a timed special pack offer. Init starts an asynchronous bundle load of fixed popup
 * artwork, looks up the pack by id, and sets up the buy button with its store price. Update polls
 * about every half second to refresh the countdown and closes the popup when the offer ends or a
 * purchase started here completes. The popup is set to zero scale on activation and gets its
 * scaling effect and notification sound once the artwork has loaded. The bundle handle is released
 * on deactivation unless the load is still pending, or in the load callback if the texture is
 * gone.
 */
using System;
using Zenmetor.SoundManager;
using UnityEngine;

public class SpecialPackPopup : NUIPopup
{
	private UITexture _packTexture;
	
	private UIMainButton _button1;
	
	private UISimpleButton _closeButton;
	
	/// <summary>
	/// True while the artwork load is in flight; OnDeactivate keeps the bundle handle during that
	/// time.
	/// </summary>
	private bool mIsLoading;
	
	/// <summary>
	/// Set when a purchase is started, so Update closes the popup on a completed purchase only if
	/// it was started from this popup.
	/// </summary>
	private bool mIsBuying;
	
	private TimeSpan _cachedTime;
	
	private PackShopItem mBuyingPack;
	
	private BundleHandle mBundleHandle;
	
	[SerializeField]
	private UILabel timer;
	
	[SerializeField]
	private UILabel seconds;
	
	[SerializeField]
	private UILabel title;
	
	private bool m_isLoadingCompleted;
	
	private bool m_isPopupShown;
	
	public static SpecialPackPopup Open()
	{
		return NUIWindow.Open<SpecialPackPopup>();
	}
	
	public override bool IsCached()
	{
		return false;
	}
	
	private void Awake()
	{
		this.GetComponent<UITexture>(ref this._packTexture, "PackTexture/Image");
		this.GetComponent<UISimpleButton>(ref this._closeButton, "CloseButton");
		this.GetComponent<UIMainButton>(ref this._button1, "Button1");
	}
	
	public void Init(string pack1)
	{
		// An empty or null id closes the popup at once, before any loading starts.
		if (string.IsNullOrEmpty(pack1))
		{
			this.Close();
			return;
		}
		this.m_isLoadingCompleted = false;
		this.mIsLoading = true;
		// The artwork path is fixed; pack1 only selects the store item.
		string text = "BundleData/UI/Packs/starter_pack/starter_pack_popup";
		this.mBundleHandle = new BundleHandle(text);
		BundleManager.Instance.LoadAssetAsync(text + ".png", new BundleManager.LoadAssetCallback(this.OnAssetLoaded), this.mBundleHandle, BundleJob.AssetType.Item);
		UIUtil.SetActive(this._packTexture, false);
		this.mBuyingPack = (Main.Instance.ShopData.storeConfig.FindItemById(pack1) as PackShopItem);
		this.SetButtonStatus(this._button1, this.mBuyingPack);
		this._closeButton.onClick = delegate
			{
				this.Close();
			};
	}
	
	/// <summary>
	/// Does nothing when the pack has no IAP item, which leaves the button and the title untouched.
	/// Otherwise the button is visible only while the pack can still be bought. When the device is
	/// offline, a click opens a network error popup and starts no purchase.
	/// </summary>
	private void SetButtonStatus(UIMainButton button, PackShopItem item)
	{
		if (item.IAPItem != null)
		{
			button.gameObject.SetActive(item.CanBeBought());
			IAPShopItem iAPItem = item.IAPItem;
			button.SetText(string.Empty, iAPItem.GetPrice().ToString());
			button.onClick = delegate
			{
				if (App.Instance.GetNetworkReachability() == NetworkReachability.NotReachable)
				{
					InfoPopup infoPopup = InfoPopup.Open();
					infoPopup.Init(Singleton<HdLocalizationManager>.Instance.Localize("network_error"), Singleton<HdLocalizationManager>.Instance.Localize("loc_message_network_required"));
					infoPopup.AddButton(Singleton<HdLocalizationManager>.Instance.Localize("generic_ok"));
				}
				else
				{
					iAPItem.Purchase();
					this.mIsBuying = true;
				}
			};
			this.title.text = item.nameId;
		}
	}
	
	private void OnAssetLoaded(UnityEngine.Object asset, string filePath)
	{
		// The assert only reports a failed load; loading is still marked complete, so Update goes
		// on to show the popup.
		HdDebug.Assert(asset != null, string.Format("Cannot load object {0}", filePath));
		this.mIsLoading = false;
		if (this._packTexture != null)
		{
			UIUtil.SetActive(this._packTexture, true);
			UIUtil.SetTexture(this._packTexture, asset as Texture);
			this._packTexture.color = Color.white;
		}
		else if (this.mBundleHandle != null)
		{
			this.mBundleHandle.Release();
			this.mBundleHandle = null;
		}
		this.m_isLoadingCompleted = true;
	}
	
	private void Update()
	{
		// Throttled under this key to run about every 0.5 seconds.
		if (Util.DoRarely(this, "Special Pack Popup", 0.5f))
		{
			if (this.mBuyingPack.IsOnSpecialActive())
			{
				this._cachedTime = this.mBuyingPack.overrideTimeLeft;
				// Days, hours and minutes share one label and seconds get their own. For example,
				// 1 day 2 h 5 min 9 s shows "01:02:05:" and "09".
				this.timer.text = string.Format("{0:00}:{1:00}:{2:00}:", this._cachedTime.Days, this._cachedTime.Hours, this._cachedTime.Minutes);
				this.seconds.text = string.Format("{0:00}", this._cachedTime.Seconds);
				if (this.mIsBuying && this.mBuyingPack.IsBought())
				{
					this.mIsBuying = false;
					this.Close();
				}
			}
			else
			{
				this.Close();
			}
		}
		// Runs once per activation, because m_isPopupShown latches until OnActivate clears it.
		if (this.m_isLoadingCompleted && !this.m_isPopupShown)
		{
			this.m_isPopupShown = true;
			this.OnActivateAfterLoading();
		}
	}
	
	protected void OnActivateAfterLoading()
	{
		base.AddScalingEffects();
		ISoundEffect effect = SoundManager.Instance.GetEffect("notification");
		if (effect != null)
		{
			effect.Play();
			effect.Dispose();
		}
	}
	
	protected override void OnActivate()
	{
		this.m_isPopupShown = false;
		this.m_isLoadingCompleted = false;
		// Zero x and y scale keeps the popup invisible until OnActivateAfterLoading adds the
		// scaling effects.
		base.gameObject.transform.localScale = new Vector3(0f, 0f, base.gameObject.transform.localScale.z);
	}
	
	protected override void OnDeactivate()
	{
		base.OnDeactivate();
		// Release is put off while the load is pending, so the callback can still use the handle.
		if (!this.mIsLoading && this.mBundleHandle != null)
		{
			this.mBundleHandle.Release();
			this.mBundleHandle = null;
		}
	}
}
