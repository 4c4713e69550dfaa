/*
 * Shows a consumable offer with a name, a highlighted count and a price button whose click
 * purchases the item. Init fills the labels and starts the icon load. Weapon icons come
 * asynchronously from a bundle held by mBundleHandle, which is released on the next load and on
 * destroy; other icons load synchronously from Resources.
 */
using UnityEngine;

public class ConsumableShopItemPlate : BaseShopItemPlate
{
	private ConsumableShopItem _item;

	private UILabel _name;

	private UILabel _count;

	private UITexture _icon;

	private UIMainButton _button;

	private BundleHandle mBundleHandle;

	protected override void Awake()
	{
		base.Awake();
		GetComponent(ref _name, "Name");
		GetComponent(ref _count, "Amount");
		GetComponent(ref _icon, "itemTexture");
		_button = GetComponentInChildren<UIMainButton>();
	}

	private void Start()
	{
	}

	public override void Init(BaseShopItem item)
	{
		_item = (item as ConsumableShopItem);
		SetTexture(_item);
		_name.text = Singleton<HdLocalizationManager>.Instance.Localize(_item.nameId);
		// The count in the highlight color, followed by the localized consumable name in white.
		string text = UIUtil.ToNGUIString(Main.Instance.Nui.colors.fontHighlight) + _item.count.ToString();
		string text2 = UIUtil.ToNGUIString(Color.white) + Singleton<HdLocalizationManager>.Instance.LocalizeFormat(_item.consumable);
		_count.text = text + " " + text2;
		_button.SetText(UIUtil.FormatCurrencyIconFromFont(_item.currency), UIUtil.FormatValueForCurrency(_item.price, _item.currency));
		_button.onClick = delegate
		{
			_item.Purchase();
		};
	}

	private void SetTexture(BaseShopItem item)
	{
		// Releases the previous bundle before another load starts, so only one handle is held at a
		// time.
		if (mBundleHandle != null)
		{
			mBundleHandle.Release();
			mBundleHandle = null;
		}

		if (string.IsNullOrEmpty(item.imageTexturePath))
		{
			return;
		}
		if (item is WeaponShopItem)
		{
			mBundleHandle = new BundleHandle(item.imageTexturePath);
			// The bundle is looked up by the path plus ".png", and OnAssetLoaded runs once loading
			// finishes.
			BundleManager.Instance.LoadAssetAsync(item.imageTexturePath + ".png", OnAssetLoaded, mBundleHandle, BundleJob.AssetType.Item);
		}
		else
		{
			OnAssetLoaded(Resources.Load(item.imageTexturePath), item.imageTexturePath);
		}
	}

	private void OnAssetLoaded(Object asset, string filePath)
	{
		HdDebug.Assert(asset != null, $"Cannot load object {filePath}");
		UIUtil.SetTexture(_icon, asset as Texture);
		_icon.color = Color.white;
		_icon.MakePixelPerfect();
	}

	private void OnDestroy()
	{
		if (mBundleHandle != null)
		{
			mBundleHandle.Release();
			mBundleHandle = null;
		}
	}
}
