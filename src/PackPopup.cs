/*
 * Shows a promotional popup with a pack image and up to two purchase buttons for pack shop items.
 * Init starts loading the image from an asset bundle and wires up the buttons, and OnAssetLoaded
 * displays the texture when it arrives. A button click starts a purchase, and Update then watches
 * the purchase dialogs and closes the popup once the pack is bought. The bundle handle is released
 * on deactivation, or by the load callback if loading finishes after the window is gone.
 */
using System;
using Zenmetor.Kontagent;
using UnityEngine;


public class PackPopup : NUIPopup
{
	private UITexture 			_packTexture;
	private UIMainButton 		_button1;
	private UIMainButton 		_button2;
	private UISimpleButton	 	_closeButton;
	
	private PackShopItem 		mPackItem1;
	private PackShopItem 		mPackItem2;
	
	private bool				mIsLoading;

	private bool				mIsBuying;
	private PackShopItem		mBuyingPack;
	
	private BundleHandle		mBundleHandle;
	
	public static PackPopup Open()
	{
		return Open<PackPopup>();
	}
	
	public override bool IsCached()
	{
		return false;
	}

    void Awake()
    {
        GetComponent(out _packTexture, "PackTexture/Image");
        GetComponent(out _closeButton, "CloseButton");
        GetComponent(out _button1, "Button1");
        GetComponent(out _button2, "Button2");
    }

	/// <summary>
	/// In the single-pack form the pack goes on the second button and the first button is hidden.
	/// </summary>
	public void Init(string pack)
	{
        Init(string.Empty, pack);
    }

	public void Init(string pack1, string pack2)
	{
		// The image file name comes from the special_pack setting, and the handle is kept so it
		// can be released later.
		string specialPackFileName = Main.Instance.Settings.GetString("special_pack").Value;
		mBundleHandle = new BundleHandle(specialPackFileName);
		BundleManager.Instance.LoadAssetAsync(specialPackFileName + ".png", OnAssetLoaded, mBundleHandle, BundleJob.AssetType.Item);
			
		UIUtil.SetActive(_packTexture, false);
		
		// An empty id hides its button; otherwise the id must resolve to a PackShopItem.
		if (string.IsNullOrEmpty(pack1))
		{
			_button1.gameObject.SetActive(false);
		}
		else
		{
			mPackItem1 = Main.Instance.ShopData.storeConfig.FindItemById(pack1) as PackShopItem;
			SetButtonStatus(_button1, mPackItem1);
		}
		
		if (string.IsNullOrEmpty(pack2))
		{
			_button2.gameObject.SetActive(false);
		}
		else
		{
	        mPackItem2 = Main.Instance.ShopData.storeConfig.FindItemById(pack2) as PackShopItem;
			SetButtonStatus(_button2, mPackItem2);
		}
		
		_closeButton.onClick = () => Close();
		mIsLoading = true;
    }
	
	/// <summary>
	/// Items on sale show both the regular price and the sale price, and other items show only the
	/// price. A click records the pack so Update can track it, then starts the purchase.
	/// </summary>
	void SetButtonStatus(UIMainButton button, PackShopItem item)
	{
        if(item.IsOnSale())
        {
            button.SetText(UIUtil.FormatCurrencyIconFromFont(item.currency), 
                           UIUtil.FormatValueForCurrency(item.price, item.currency), 
                           UIUtil.FormatValueForCurrency(item.SalePrice, item.currency));
        }
        else
        {
            button.SetText(UIUtil.FormatCurrencyIconFromFont(item.currency), 
                           UIUtil.FormatValueForCurrency(item.price, item.currency));
        }

        button.onClick = () =>
		{
			mIsBuying = true;
			mBuyingPack = item;
			item.Purchase();
		};
	}
	
	private void OnAssetLoaded(UnityEngine.Object asset, string filePath)
	{
		HdDebug.Assert(asset != null, string.Format("Cannot load object {0}", filePath));
		mIsLoading = false;
		
		
		// OnDeactivate skips the release while loading is in progress, so this callback releases
		// the handle when the texture object is gone.
		if (_packTexture != null)
		{
			UIUtil.SetActive(_packTexture, true);
			UIUtil.SetTexture(_packTexture, asset as Texture);
			_packTexture.color = Color.white;
		}
		// Window is already closed
		else if (mBundleHandle != null)
		{
			mBundleHandle.Release();
			mBundleHandle = null;
		}
	}
	
	void Update()
	{
		if (mIsBuying)
		{
			// Tracking stops once neither the not-enough-currency popup nor the confirmation popup
			// is open, but the bought check still runs in the same frame.
			if (Main.Instance.Nui.windowManager.FindActiveWindowOfType<NotEnoughCurrencyPopup>() == null
				&& Main.Instance.Nui.windowManager.FindActiveWindowOfType<ConfirmationPopup>() == null)
			{
				mIsBuying = false;
			}
			
			if (mBuyingPack.IsBought())
			{
				mIsBuying = false;
				Close();
			}
		}
	}
	
	private void BuyPack(string packId)
	{
		Zenmetor.SoundManager.ISoundEffect clickSound = Zenmetor.SoundManager.SoundManager.Instance.GetEffect("generic_button_tap");
		if (clickSound != null)
		{
			clickSound.Play();
			clickSound.Dispose();
		}
		
		HdDebug.Assert(!string.IsNullOrEmpty(packId), " no pack to show ");
			
		Close();
	}
	
	protected override void OnActivate()
	{
		base.OnActivate();
		
		Zenmetor.SoundManager.ISoundEffect sound = Zenmetor.SoundManager.SoundManager.Instance.GetEffect("notification");
		if (sound != null)
		{
			sound.Play();
			sound.Dispose();
		}
	}
	
	protected override void OnDeactivate()
    {
        base.OnDeactivate();

		// If it is not loading, release bundle
		if (!mIsLoading && mBundleHandle != null)
		{
			mBundleHandle.Release();
			mBundleHandle = null;
		}
    }
}
