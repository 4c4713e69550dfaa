/*
 * Picks one sale offer from the shop configuration and shows it on a home-screen plate. A
 * discounted shop item gets a button that opens the shop on that item, and an in-app purchase gets
 * a button that starts the purchase. Init gathers the candidates, advances a rotation index so
 * repeated calls cycle through them, fills the labels, shows one of the two buttons and restarts a
 * game-time stopwatch. Update ticks the countdown each frame and calls Refresh after five seconds
 * since the last Init, or once the item is no longer ready to show. Refresh reruns Init between
 * stopping and replaying the animations.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class HomeSaleItemPlate : MonoBehaviour
{
	public UIBaseButton button;

	public UILabel nameLabel;

	public UILabel saleLabel;

	public UILabel timerLabel;

	public UIBaseButton buttonIAP;

	public UILabel getIAPLabel;

	public UILabel priceIAPLabel;

	public UILabel timerLabelIAP;

	public UITexture iapTexture;

	private BaseShopItem _currentSaleItem;

	/// <summary>
	/// Kept between Init calls and incremented before use, so the rotation moves on each refresh.
	/// With three candidates the index goes 0 → 1 → 2 → 0, and the modulo keeps it in range if the
	/// list shrinks.
	/// </summary>
	private int _currentRotationIndex;

	/// <summary>
	/// Measures game time since the last Init; Update compares it against five seconds to decide
	/// when to rotate.
	/// </summary>
	private StopwatchTimer _timeSinceLastInit = new StopwatchTimer(StopwatchTimer.TimeType.GameTime);

	/// <summary>
	/// Holds the animations from the last appear animation so StopAllAnimations can stop and clear
	/// them before a replay.
	/// </summary>
	private UIAnimationList _anims = new UIAnimationList(16);

	public void Init()
	{
		List<BaseShopItem> list = new List<BaseShopItem>();
		foreach (StoreConfigGroup allGroup in Main.Instance.ShopData.storeConfig.AllGroups.Values.ToList())
		{
			// Groups other than "iaps" contribute common items that are ready, on sale and not yet
			// bought. The "iaps" group contributes purchases that are available and flagged most
			// popular or availableOnlyIfFirst.
			if (allGroup.GroupId != "iaps")
			{
				foreach (StoreConfigGroupItem group in allGroup.GroupList)
				{
					if (group.item != null)
					{
						CommonShopItem commonShopItem = group.item as CommonShopItem;
						if (group.item.readyToShow && commonShopItem != null && commonShopItem.IsOnSale() && !commonShopItem.IsBought())
						{
							list.Add(commonShopItem);
						}
					}
				}
				// Skips the IAP loop below for ordinary groups.
				continue;
			}
			foreach (StoreConfigGroupItem group2 in allGroup.GroupList)
			{
				IAPShopItem iAPShopItem = group2.item as IAPShopItem;
				if (iAPShopItem != null && iAPShopItem.readyToShow && iAPShopItem.state == IAPShopItem.State.AvailableForPurchase && (iAPShopItem.mostPopular || iAPShopItem.availableOnlyIfFirst))
				{
					list.Add(iAPShopItem);
				}
			}
		}
		// OrderBy sorts by ascending price, so LastOrDefault returns the most expensive pack.
		// Because the sort is stable, among equal prices the later one in list order wins.
		BaseShopItem bestPack = list.Where((BaseShopItem c) => c is PackShopItem).OrderBy((BaseShopItem c) => (c as PackShopItem).priceOfItem).LastOrDefault();
		if (bestPack != null)
		{
			// Drops every other pack so only one pack takes part in the rotation.
			list.RemoveAll((BaseShopItem c) => c is PackShopItem && c != bestPack);
		}
		_currentSaleItem = null;
		StoreConfigGroup saleGroup = null;
		if (list.Count > 0)
		{
			_currentRotationIndex = (_currentRotationIndex + 1) % list.Count;
			_currentSaleItem = list[_currentRotationIndex];
			saleGroup = Main.Instance.ShopData.FindGroupWithStoreItem(_currentSaleItem);
		}
		// An item with no owning group cannot be opened in the shop, so it is dropped and the
		// plate hides in the final else branch.
		if (saleGroup == null)
		{
			_currentSaleItem = null;
		}
		if (_currentSaleItem != null && _currentSaleItem is CommonShopItem)
		{
			CommonShopItem commonShopItem = _currentSaleItem as CommonShopItem;
			// The delegate reads the _currentSaleItem field when clicked, together with the
			// saleGroup captured by this Init call.
			button.onClick = delegate
			{
				Main.Instance.Nui.OpenShopScreenAndSelectItem(saleGroup.GroupId, _currentSaleItem.id, Main.Instance.Nui.OpenHomeScreen);
			};
			PackShopItem packShopItem = _currentSaleItem as PackShopItem;
			if (packShopItem != null && packShopItem.IsOnSpecialActive())
			{
				nameLabel.text = Singleton<HdLocalizationManager>.Instance.Localize("SPECIAL WEAPONS SALE!");
			}
			else
			{
				nameLabel.text = Singleton<HdLocalizationManager>.Instance.Localize(_currentSaleItem.nameId);
			}
			if (commonShopItem != null)
			{
				saleLabel.text = Singleton<HdLocalizationManager>.Instance.LocalizeFormat("{0}% OFF NOW!", commonShopItem.SaleDiscount);
				TimeSpan overrideTimeLeft = commonShopItem.overrideTimeLeft;
				// The timer shows only while override time remains. Without it the timer text is
				// blanked and the sale label moves down to y -25.
				if (overrideTimeLeft.TotalSeconds > 0.0)
				{
					timerLabel.text = Util.ToRBCStyleString(overrideTimeLeft, false);
					Util.SetLocalY(saleLabel.cachedTransform, 0f);
				}
				else
				{
					timerLabel.text = string.Empty;
					Util.SetLocalY(saleLabel.cachedTransform, -25f);
				}
			}
			base.gameObject.SetActive(value: true);
			button.gameObject.SetActive(value: true);
			buttonIAP.gameObject.SetActive(value: false);
		}
		else if (_currentSaleItem != null && _currentSaleItem is IAPShopItem)
		{
			IAPShopItem iapShopItem = _currentSaleItem as IAPShopItem;
			buttonIAP.onClick = delegate
			{
				iapShopItem.Purchase();
			};
			UIUtil.SetTexture(iapTexture, iapShopItem.image);
			// Crops the image to x 0–0.8 and y 0.15–0.67. The width is set to height × 0.8 / 0.52
			// so the widget keeps the crop's proportions; for example, height 52 gives width 80.
			iapTexture.uvRect = new Rect(0f, 0.15f, 0.8f, 0.52f);
			UIUtil.SetWidth(iapTexture, UIUtil.GetHeight(iapTexture) * 0.8f / 0.52f);
			getIAPLabel.text = Singleton<HdLocalizationManager>.Instance.LocalizeFormat("GET {0}", UIUtil.FormatHcCurrencyString(iapShopItem.amount, true));
			priceIAPLabel.text = Singleton<HdLocalizationManager>.Instance.LocalizeFormat("for only {0}", iapShopItem.GetPriceAsString());
			long ticks = iapShopItem.overrideTimeLeft.Ticks;
			if (ticks > 0)
			{
				// The ticks become a DateTime counted from day 1, so Day − 1 gives whole days. For
				// example, 1 day 3 h 5 m 9 s reads as day 2, 03:05:09 and shows as "27 : 05 : 09".
				DateTime dateTime = new DateTime(ticks);
				int num = ((dateTime.Day > 1) ? ((dateTime.Day - 1) * 24) : 0) + dateTime.Hour;
				timerLabelIAP.text = $"{num:00} : {dateTime.Minute:00} : {dateTime.Second:00}";
			}
			else
			{
				timerLabelIAP.text = string.Empty;
			}
			base.gameObject.SetActive(value: true);
			buttonIAP.gameObject.SetActive(value: true);
			button.gameObject.SetActive(value: false);
		}
		else
		{
			base.gameObject.SetActive(value: false);
		}
		_timeSinceLastInit.Start();
	}

	private void Refresh()
	{
		// Stops the running animations first so the new appear animation does not stack on the old
		// one.
		StopAllAnimations();
		Init();
		PlayAppearAnimation();
	}

	private void Update()
	{
		// With no current item there is no countdown to update and no reason to rotate.
		if ((!base.gameObject.activeInHierarchy && timerLabel == null) || _currentSaleItem == null)
		{
			return;
		}
		long ticks = _currentSaleItem.overrideTimeLeft.Ticks;
		if (ticks > 0)
		{
			DateTime dateTime = new DateTime(ticks);
			int num = ((dateTime.Day > 1) ? ((dateTime.Day - 1) * 24) : 0) + dateTime.Hour;
			// Only the timer label of the visible button set is updated, chosen by the item type.
			UILabel label = ((!(_currentSaleItem is CommonShopItem)) ? timerLabelIAP : timerLabel);
			label.text = string.Format("{0:00} : {1:00} : {2:00}", num, dateTime.Minute, dateTime.Second);
		}
		// When Refresh calls Init, the rotation index advances, so the plate cycles to the next
		// candidate or hides if none is left.
		if ((double)_timeSinceLastInit.time > 5.0 || !_currentSaleItem.readyToShow)
		{
			Refresh();
		}
	}

	public void StopAllAnimations()
	{
		_anims.StopAndClear();
	}

	public virtual void PlayAppearAnimation(float delay = 0f)
	{
		// When advanced UI animations are off, nothing is stopped or played and the widgets keep
		// their current state.
		if (Main.Instance.QualitySetter.AdvancedUIAnimations)
		{
			StopAllAnimations();
			// Fades the three sale labels in from alpha 0.01 to 1 over 0.2 s. The text effects are
			// staggered, with typing at +0.3 or +0.5 and distortion at +0.4 or +0.7. Both button
			// sets are animated whichever one is active.
			UIAnimationAlpha uIAnimationAlpha = base.gameObject.AddComponent<UIAnimationAlpha>().Setup(0.01f, 1f, delay, 0.2f, Interpolators.EasingType.Linear);
			uIAnimationAlpha.animateChildren = false;
			uIAnimationAlpha.multiplyOriginal = true;
			uIAnimationAlpha.AddWidget(nameLabel);
			uIAnimationAlpha.AddWidget(saleLabel);
			uIAnimationAlpha.AddWidget(timerLabel);
			_anims.Add(uIAnimationAlpha);
			_anims.Add(button.gameObject.AddComponent<UIAnimationScaleRelative>().Setup(new Vector2(0.001f, 0.001f), Vector2.one, delay, 0.4f, Interpolators.EasingType.Linear));
			_anims.Add(nameLabel.gameObject.AddComponent<UIAnimationTypingText>().Setup(delay + 0.3f, 0.4f, Interpolators.EasingType.Linear));
			// GetOrAddComponent reuses a distortion component that already exists on the label
			// instead of adding another.
			_anims.Add(AnimationPresets.SetupPresetForText(Util.GetOrAddComponent<UIAnimationShaderDistortionTextureLabel>(nameLabel.gameObject)).Setup(delay + 0.4f, 0.4f, Interpolators.EasingType.Linear));
			_anims.Add(saleLabel.gameObject.AddComponent<UIAnimationTypingText>().Setup(delay + 0.3f, 0.4f, Interpolators.EasingType.Linear));
			_anims.Add(AnimationPresets.SetupPresetForText(Util.GetOrAddComponent<UIAnimationShaderDistortionTextureLabel>(saleLabel.gameObject)).Setup(delay + 0.4f, 0.4f, Interpolators.EasingType.Linear));
			_anims.Add(timerLabel.gameObject.AddComponent<UIAnimationTypingText>().Setup(delay + 0.5f, 0.4f, Interpolators.EasingType.Linear));
			_anims.Add(AnimationPresets.SetupPresetForText(Util.GetOrAddComponent<UIAnimationShaderDistortionTextureLabel>(timerLabel.gameObject)).Setup(delay + 0.7f, 0.4f, Interpolators.EasingType.Linear));
			_anims.Add(buttonIAP.gameObject.AddComponent<UIAnimationScaleRelative>().Setup(new Vector2(0.001f, 0.001f), Vector2.one, delay, 0.4f, Interpolators.EasingType.Linear));
			_anims.Add(iapTexture.gameObject.AddComponent<UIAnimationScaleRelative>().Setup(new Vector2(0.001f, 0.001f), Vector2.one, delay, 0.4f, Interpolators.EasingType.Linear));
			_anims.Add(getIAPLabel.gameObject.AddComponent<UIAnimationTypingText>().Setup(delay + 0.3f, 0.4f, Interpolators.EasingType.Linear));
			_anims.Add(AnimationPresets.SetupPresetForText(Util.GetOrAddComponent<UIAnimationShaderDistortionTextureLabel>(getIAPLabel.gameObject)).Setup(delay + 0.4f, 0.4f, Interpolators.EasingType.Linear));
			_anims.Add(priceIAPLabel.gameObject.AddComponent<UIAnimationTypingText>().Setup(delay + 0.3f, 0.4f, Interpolators.EasingType.Linear));
			_anims.Add(AnimationPresets.SetupPresetForText(Util.GetOrAddComponent<UIAnimationShaderDistortionTextureLabel>(priceIAPLabel.gameObject)).Setup(delay + 0.4f, 0.4f, Interpolators.EasingType.Linear));
			_anims.Add(timerLabelIAP.gameObject.AddComponent<UIAnimationTypingText>().Setup(delay + 0.5f, 0.4f, Interpolators.EasingType.Linear));
			_anims.Add(AnimationPresets.SetupPresetForText(Util.GetOrAddComponent<UIAnimationShaderDistortionTextureLabel>(timerLabelIAP.gameObject)).Setup(delay + 0.7f, 0.4f, Interpolators.EasingType.Linear));
			_anims.Play();
		}
	}
}
