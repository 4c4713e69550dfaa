/*
 * Drives one shop tile. Init binds a shop item, subscribes RefreshState to its state-change event
 * and lays out the name width and icon offset. RefreshState then lets the item style the tile
 * through SetupShopPlate and the public setters below. Update polls the item each frame: it
 * re-runs RefreshState when the sale status flips, ticks the sale countdown, and reloads the shop
 * screen when a special pack lapses. The selected property fades the selection sprite in and then
 * starts its blink loop, or fades it out. PlayAppearAnimation builds a staggered intro into
 * _anims, which StopAllAnimations and Init clear, and OnDeactivate unbinds the item.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class CommonShopItemPlate : BaseShopItemPlate
{
	public enum SpecialBlockState
	{
		Experimental,
		AllTiers,
		Event,
		None,
		EventOnly,
		EventOnlySoft,
		TwoHanded
	}

	/// <summary>
	/// Raised by RefreshState after the item has styled the plate; it starts as an empty delegate
	/// so it can be invoked without a null check.
	/// </summary>
	public Action onStateChange = delegate
	{
	};

	/// <summary>
	/// Light blue, RGB 66, 172, 255 on a 0 to 255 scale; RefreshState uses it for the owned-count
	/// caption.
	/// </summary>
	public Color buyColor = new Color(66f / 255f, 172f / 255f, 1f, 1f);

	public Color equippedColor = new Color(78f / 255f, 1f, 203f / 255f, 1f);

	protected UILabel _nameLabel;

	protected UITexture _weaponTexture;

	protected UITexture _mysteryWeaponTexture;

	/// <summary>
	/// Icon offset chosen in Init for each item kind; ChangeTextureSize with isScalePos true reuses
	/// it.
	/// </summary>
	private Vector3 _defaultTexturePosition;

	public UISprite hexagon;

	public UISprite selection;

	public UISprite[] selectionGlow;

	public UISprite sideLineLeft;

	public UISprite sideLineRight;

	public UILabel numberLabel;

	public GameObject pricesBlock;

	public UISprite statusBack;

	public UILabel priceSoftLabel;

	public UILabel statusLabel;

	public UISprite statusLabelBG;

	public UILabel alternativeLabel;

	public UISprite priceHardBack;

	public UILabel priceHardLabel;

	public GameObject saleBlock;

	public UILabel priceHardPrevLabel;

	public UISprite saleBack;

	public UISprite saleLine;

	public UILabel saleLabel;

	public GameObject timerBlock;

	public ShopTimer timerShop;

	public GameObject saleTag;

	public UILabel saleText;

	public UILabel saleTimerText;

	public NewBadge newBadge;

	public GameObject bottomBlock;

	public UISprite lineCenter;

	public UISprite lineLeft;

	public UISprite nameBack;

	public UISprite tierIcon;

	public StarRatingScript starRatingScript;

	public UILabel nameLabel;

	public UISprite powerBack;

	public UILabel consumableCountLabel;

	public Transform powerInfo;

	public UILabel powerLabel;

	public UILabel powerMax;

	public UITexture miniIcon;

	public GameObject mysteryBottomBlock;

	public UILabel currencytext1;

	public UILabel currencytext2;

	public Color defaultColor;

	public Color emphasizedColor;

	public Color eventColor;

	public Color defaultBackColor;

	public Color emphasizedBackColor;

	public Color eventBackColor;

	public GameObject tempBlock;

	public UILabel tempLabel;

	public UISpriteCustom tempBackground;

	public GameObject downloadInfo;

	public GameObject descriptionsBlock;

	public UILabel mainDescription;

	public UILabel defaultDescription;

	/// <summary>
	/// Authored y positions captured in Awake, which SetDescriptions restores when both
	/// descriptions are shown.
	/// </summary>
	private float _baseYPosForMainDescription;

	private float _baseYPosForDefaultDescription;

	/// <summary>
	/// Fallback width used when nameBack is missing; Awake replaces it with the authored width, and
	/// Init never makes the name bar narrower than this.
	/// </summary>
	private float _bottomBackDefaultWidth = 432f;

	private UIAnimationAlpha _selectionBlink;

	private UIAnimationAlpha _selectionAppear;

	private Vector2 _statusBackSize;

	private Vector3 _statusBackPos;

	/// <summary>
	/// Starts true so that the selected = false in Init counts as a change and runs the fade-out
	/// and glow shutdown.
	/// </summary>
	private bool _selected = true;

	/// <summary>
	/// Last sale state seen by Update; a mismatch with item.IsOnSale triggers one RefreshState.
	/// </summary>
	private bool _saleIsActive;

	/// <summary>
	/// Holds every intro animation so StopAllAnimations can cancel them together.
	/// </summary>
	private UIAnimationList _anims = new UIAnimationList(16);

	private UISpriteCustom _borderSprite;

	public BaseShopItem item { get; private set; }

	public bool selected
	{
		get
		{
			return _selected;
		}
		set
		{
			if (_selected != value)
			{
				_selected = value;
				if ((bool)selection)
				{
					// Fades from the current end value to the blink's peak alpha, or back to zero,
					// over 0.23 s; the third argument is 1 only when intro animations are still
					// playing and the plate is becoming selected.
					_selectionAppear.Setup(_selected ? 0f : _selectionBlink.to, _selected ? _selectionBlink.to : 0f, (_anims.IsPlaying() && _selected) ? 1f : 0f, 0.23f, Interpolators.EasingType.Linear);
					_selectionAppear.ForcePlay();
					// The blink is halted during the fade. When selecting, onFinish restarts it;
					// when deselecting, the callback is cleared so a stale one cannot restart it.
					_selectionBlink.Stop();
					if (_selected)
					{
						_selectionAppear.onFinish = delegate
						{
							_selectionBlink.Play();
						};
					}
					else
					{
						_selectionAppear.onFinish = null;
					}
				}
				// Glow objects follow the new value directly, with no fade.
				if (selectionGlow == null)
				{
					return;
				}
				int i = 0;
				for (int num = selectionGlow.Length; i < num; i++)
				{
					selectionGlow[i].gameObject.SetActive(value);
				}
			}
		}
	}

	public override int GetSelectionPriority()
	{
		// Returns -1 when no item is bound.
		return (item == null) ? (-1) : item.selectionPriority;
	}

	protected override void Awake()
	{
		base.Awake();
		// Authored positions and sizes are cached before Init or the setters move or resize
		// anything, so they can be restored later.
		if (mainDescription != null)
		{
			_baseYPosForMainDescription = mainDescription.transform.localPosition.y;
		}
		if (defaultDescription != null)
		{
			_baseYPosForDefaultDescription = defaultDescription.transform.localPosition.y;
		}
		if (nameBack != null)
		{
			_bottomBackDefaultWidth = UIUtil.GetWidth(nameBack);
		}
		_nameLabel = Util.FindChildInHierarchy(base.gameObject, "NameLabel").GetComponent<UILabel>();
		GetComponent(ref _weaponTexture, "WeaponTexture");
		GetComponent(ref _mysteryWeaponTexture, "WeaponTextureMystery");
		GetComponent(ref _borderSprite, "BackPanel/Border");
		// Forwards clicks with the item bound at click time, so rebinding through Init needs no
		// new subscription.
		GetComponent<UIBaseButton>().onClick += delegate
		{
			if (onClick != null)
			{
				onClick(item);
			}
		};
		// Press feedback is a 2% enlargement applied instantly (duration 0), with no hover change.
		UIButtonScale uIButtonScale = base.gameObject.AddComponent<UIButtonScale>();
		uIButtonScale.hover = Vector3.one;
		uIButtonScale.pressed = new Vector3(1.02f, 1.02f, 1.02f);
		uIButtonScale.duration = 0f;
		_selectionBlink = selection.gameObject.GetComponent<UIAnimationAlpha>();
		// A separate alpha animation placed beside the authored blink; it is kept after finishing
		// so the selected setter can reuse it on every toggle.
		_selectionAppear = selection.gameObject.AddComponent<UIAnimationAlpha>();
		_selectionAppear.multiplyOriginal = false;
		_selectionAppear.destroyOnFinish = false;
		if (statusBack != null)
		{
			_statusBackSize = new Vector2(UIUtil.GetWidth(statusBack), UIUtil.GetHeight(statusBack));
			_statusBackPos = statusBack.cachedTransform.localPosition;
		}
		_saleIsActive = false;
		_defaultTexturePosition = _weaponTexture.transform.localPosition;
	}

	public override void Init(BaseShopItem item_)
	{
		// Any intro still running from a previous binding is cancelled before rebinding.
		StopAllAnimations();
		// Unsubscribing the previous item stops it from refreshing this plate once the plate shows
		// another item.
		if (item != null)
		{
			item.onStateChange -= RefreshState;
		}
		item = item_;
		_nameLabel.text = item.name;
		powerLabel.color = Color.white;

		if (item is PackShopItem)
		{
			// Packs widen the name bar to the text width plus 54, never below the default: text
			// 400 gives 454, while text 300 gives 354 and is raised to 432 under the default
			// width.
			float b = 54f + UIUtil.GetTextSize(_nameLabel).x;
			UIUtil.SetWidth(nameBack, Mathf.Max(b, _bottomBackDefaultWidth));
		}
		else
		{
			UIUtil.SetWidth(nameBack, _bottomBackDefaultWidth);
		}
		RefreshIcon();
		item.onStateChange += RefreshState;
		// Box items hide the prices and show the mystery texture instead.
		pricesBlock.gameObject.SetActive(!(item_ is BoxShopItem));
		mysteryBottomBlock.gameObject.SetActive(value: false);
		_mysteryWeaponTexture.gameObject.SetActive(item_ is BoxShopItem);
		if (mysteryBottomBlock.gameObject.activeSelf)
		{
			BoxData boxData = BoxData.AllInBox((item_ as BoxShopItem).id).Where((BoxData b) => b.IsValuable()).FirstOrDefault();
			if (boxData != null)
			{
				BaseShopItem storeItem = Main.Instance.ShopData.GetStoreItem(boxData.GetItem());
				_mysteryWeaponTexture.mainTexture = storeItem.imageTexture;
			}
			else
			{
				_mysteryWeaponTexture.mainTexture = null;
			}
		}
		descriptionsBlock.SetActive(false);
		// Icon offset by kind: consumables and packs get (-84, -10), costumes get (0, 0) through
		// the override below, and everything else gets (0, -20).
		bool flag = item is ConsumableShopItem || item is PackShopItem || item is CostumeShopItem;
		_defaultTexturePosition.x = ((!flag) ? 0f : (-84f));
		_defaultTexturePosition.y = ((!flag) ? (-20f) : (-10f));
		if (item is CostumeShopItem)
		{
			_defaultTexturePosition.x = 0f;
			_defaultTexturePosition.y = 0f;
		}
		ChangeTextureSize(1f, 1f, _defaultTexturePosition.x, _defaultTexturePosition.y);
		// Deselects before RefreshState so the item's styling starts from an unselected plate.
		selected = false;
		RefreshState();
	}

	private void RefreshIcon()
	{
		// For weapons, any completed, non-block, third-currency upgrade node that names a weapon
		// model swaps the icon to that model's store item, and if several match, the last one in
		// list order wins. Otherwise, or when no model resolves, the item's own texture is used.
		bool flag = false;
		if (item is WeaponShopItem)
		{
			WeaponShopItem weaponShopItem = item as WeaponShopItem;
			List<UpgradeTreeData.NodeData> list = Main.Instance.Data.nodesList[item.GetUpgradeTreeId()];
			if (list != null)
			{
				for (int i = 0; i < list.Count; i++)
				{
					if (list[i].isThirdCurrencyNode && list[i].IsCompleted(weaponShopItem.weapon) && !list[i].isBlockNode)
					{
						UpgradeTreeData.WeaponNodeData weaponNodeData = list[i] as UpgradeTreeData.WeaponNodeData;
						if (!string.IsNullOrEmpty(weaponNodeData.weaponModelId))
						{
							WeaponShopItem weaponShopItem2 = Main.Instance.ShopData.storeConfig.FindItemById(weaponNodeData.weaponModelId) as WeaponShopItem;
							if (weaponShopItem2 != null)
							{
								flag = true;
								SetTexture(weaponShopItem2);
							}
						}
					}
				}
			}
		}
		if (!flag)
		{
			SetTexture(item);
		}
	}

	protected virtual void SetTexture(BaseShopItem item)
	{
		// Loads into _weaponTexture with the texture's parent object passed along; subclasses
		// override this with their own source.
		ItemTextureDownload.SetTexture(item, _weaponTexture, Util.GetParent(_weaponTexture.gameObject), true, string.Empty);
	}

	public override void SetNumber(int number)
	{
		if (numberLabel != null)
		{
			numberLabel.text = number.ToString();
		}
	}

	/// <summary>
	/// With isScalePos true the two values are size coefficients and the stored default offset is
	/// kept; with false they are taken as x and y positions at scale 1.
	/// </summary>
	public void ChangeTextureSize(float value1, float value2, bool isScalePos)
	{
		if (isScalePos)
		{
			ChangeTextureSize(value1, value2, _defaultTexturePosition.x, _defaultTexturePosition.y);
		}
		else
		{
			ChangeTextureSize(1f, 1f, value1, value2);
		}
	}

	/// <summary>
	/// Moves the icon to (xPos, yPos) and resets it to its texture's native pixel size; skipped
	/// when the texture was not found.
	/// </summary>
	public void ChangeTextureSize(float widthCoef, float heightCoef, float xPos, float yPos)
	{
		if (_weaponTexture != null)
		{
			Util.SetLocalX(_weaponTexture.transform, xPos);
			Util.SetLocalY(_weaponTexture.transform, yPos);
			_weaponTexture.MakePixelPerfect();
		}
	}

	public void ChangeTextureColor(Color color)
	{
		if (_weaponTexture != null)
		{
			_weaponTexture.color = color;
		}
	}

	protected override void OnActivate()
	{
		base.OnActivate();
	}

	protected override void OnDeactivate()
	{
		// Clears every handler on the item's event, not just this plate's, then drops the item and
		// the click callback so the deactivated plate holds no reference to them.
		if (item != null)
		{
			((CommonShopItem)item).onStateChange -= RefreshState;
			((CommonShopItem)item).onStateChange = null;
			item = null;
			onClick = null;
		}
		base.OnDeactivate();
	}

	public virtual void RefreshState()
	{
		if (item == null)
		{
			return;
		}
		// The item decides labels, colors and visibility by calling this plate's setters.
		item.SetupShopPlate(this);
		onStateChange();
		// Retries the icon when the earlier load left no texture.
		if (_weaponTexture.mainTexture == null)
		{
			RefreshIcon();
		}
		if (!(consumableCountLabel != null))
		{
			return;
		}
		// Box items are excluded here. Other consumables show the localized owned text in
		// buyColor, then " x ", then the count in the UI text color; a count of 3 gives
		// "owned-text x 3".
		if (item is ConsumableShopItem && !(item is BoxShopItem))
		{
			consumableCountLabel.transform.parent.gameObject.SetActive(true);
			int consumableCount = Main.Instance.PlayerInfo.consumables.GetConsumableCount((item as ConsumableShopItem).consumable);
			string text = UIUtil.ToNGUIString(buyColor) + Singleton<HdLocalizationManager>.Instance.Localize("loc_owned") + "[-]";
			string text2 = UIUtil.ToNGUIString(Main.Instance.Nui.colors.fontText) + consumableCount.ToString();
			consumableCountLabel.text = string.Format("{0} x {1}", text, text2);
		}
		else
		{
			consumableCountLabel.transform.parent.gameObject.SetActive(false);
		}
	}

	public void SetBorderColor(Color newColor)
	{
		_borderSprite.color = newColor;
	}

	public virtual void RefreshSaleTimer()
	{
		if (saleTimerText != null)
		{
			string text = string.Empty;
			// Over a day shows a localized day count; otherwise it shows hours, minutes and
			// seconds with two digits each, so 5 h 3 min 9 s gives 05:03:09.
			TimeSpan overrideTimeLeft = item.overrideTimeLeft;
			if (overrideTimeLeft.Days > 0)
			{
				text = Singleton<HdLocalizationManager>.Instance.LocalizeFormat("loc_{0}_days", overrideTimeLeft.Days);
			}
			else
			{
				text = $"{overrideTimeLeft.Hours:00}:{overrideTimeLeft.Minutes:00}:{overrideTimeLeft.Seconds:00}";
			}
			// Writes only on change, since Update calls this every frame while a sale runs.
			if (saleTimerText.text != text)
			{
				saleTimerText.text = text;
			}
		}
	}

	public void SetPower(bool active, float attackPower, float maxPower, float comparePower)
	{
		if (powerBack != null)
		{
			powerInfo.gameObject.SetActive(active);
			if (active)
			{
				powerLabel.text = attackPower.ToString();
				// Only a higher value recolors the label; an equal or lower one keeps the current
				// color, which Init and the inactive branch reset to white. A maxPower of 120
				// renders as " /120".
				if (attackPower > comparePower)
				{
					powerLabel.color = Main.Instance.Nui.colors.fontPositive;
				}
				powerMax.text = " /" + maxPower;
			}
			else
			{
				powerLabel.color = Color.white;
			}
		}
	}

	public void SetStarRating(bool _gold, float _val)
	{
		starRatingScript.SetStarRating(_gold, _val, false);
	}

	public void SetTier(int tier)
	{
		SetStarRating(false, tier);
	}

	public void SetGoldTier(int tier)
	{
		SetStarRating(true, tier);
	}

	public void SetStatusBackBlue(bool blue)
	{
		statusBack.spriteName = ((!blue) ? "Back_White" : "Back_Blue");
		// Blue grows the back by 30 in both dimensions and shifts it 15 to the left, so an
		// authored 200 by 60 at x 0 becomes 230 by 90 at x -15. False restores the cached size and
		// position.
		UIUtil.SetSize(statusBack, _statusBackSize.x + ((!blue) ? 0f : 30f), _statusBackSize.y + ((!blue) ? 0f : 30f));
		Util.SetLocalX(statusBack.cachedTransform, _statusBackPos.x + ((!blue) ? 0f : (-15f)));
	}

	public void SetDescriptions(string mainDescr, string defDescr)
	{
		// When both are empty the block is left as it was, which Init sets to hidden. When only
		// one text is non-empty, that label moves to y 0; when both are set, each sits at its
		// authored y.
		if (mainDescr != string.Empty || defDescr != string.Empty)
		{
			descriptionsBlock.SetActive(true);
			mainDescription.text = mainDescr;
			defaultDescription.text = defDescr;
			Util.SetLocalY(defaultDescription.transform, (!(mainDescr == string.Empty)) ? _baseYPosForDefaultDescription : 0f);
			Util.SetLocalY(mainDescription.transform, (!(defDescr == string.Empty)) ? _baseYPosForMainDescription : 0f);
		}
	}

	public void SetStatusBackRed(bool red)
	{
		// Resets x to the cached position but keeps the current size, so an earlier blue
		// enlargement stays until SetStatusBackBlue(false).
		statusBack.spriteName = ((!red) ? "Back_White" : "PowerBack_Red");
		Util.SetLocalX(statusBack.cachedTransform, _statusBackPos.x);
	}

	public void SetStatusActive(bool active)
	{
		UIUtil.SetActive(statusLabel, active);
		UIUtil.SetActive(statusLabelBG, active);
	}

	public void SetHexagonEnabled(bool enabled)
	{
		SetHexagonEnabled(enabled, 1f);
	}

	public void SetHexagonEnabled(bool enabled, float alpha)
	{
		if (hexagon != null)
		{
			hexagon.gameObject.SetActive(enabled);
			hexagon.alpha = alpha;
		}
	}

	public void SetMiniIcon(Texture icon)
	{
		if (miniIcon != null)
		{
			// A null texture hides the mini icon.
			miniIcon.gameObject.SetActive(icon != null);
			UIUtil.SetTexture(miniIcon, icon);
		}
	}

	private void Update()
	{
		if (item != null)
		{
			// For box items the sale check pauses while an InfoPopup is open; otherwise the sale
			// flag flips and RefreshState runs once for each change.
			bool flag = item is BoxShopItem && Main.Instance.Nui.windowManager.FindActiveWindowOfType<InfoPopup>() != null;
			if (!flag && ((item.IsOnSale() && !_saleIsActive) || (!item.IsOnSale() && _saleIsActive)))
			{
				_saleIsActive = !_saleIsActive;
				RefreshState();
			}
			// The countdown ticks only while the item is on sale with time left.
			if (item != null && item.IsOnSale() && item.overrideTimeLeft.Ticks > 0)
			{
				RefreshSaleTimer();
			}
		}
		// A new badge is acknowledged for as long as the plate stays selected.
		if (selected && newBadge != null && newBadge.IsBadgeActive)
		{
			newBadge.OnSelect();
		}
		// Checked through Util.DoRarely with a 0.5 interval rather than being acted on every
		// frame; an expired special pack reloads the shop screen only while a MysteryBoxPopup is
		// open and idle.
		if (item != null && item is PackShopItem && Util.DoRarely(this, "Special Pack", 0.5f))
		{
			PackShopItem packShopItem = item as PackShopItem;
			if (packShopItem.isSpecialPack && !packShopItem.IsOnSpecialActive())
			{
				MysteryBoxPopup mysteryBoxPopup = Main.Instance.Nui.windowManager.FindActiveWindowOfType<MysteryBoxPopup>();
				if (mysteryBoxPopup != null && mysteryBoxPopup.mBoxState == MysteryBoxPopup.State.Idle)
				{
					Main.Instance.Nui.ReloadShopScreen();
				}
			}
		}
	}

	public void SetSpecialBlock(SpecialBlockState state)
	{
	}

	public override void StopAllAnimations()
	{
		_anims.StopAndClear();
	}

	public override void PlayAppearAnimation(float delay)
	{
		// The intro runs only when advanced UI animations are enabled; otherwise the plate shows
		// at once.
		if (Main.Instance.QualitySetter.AdvancedUIAnimations)
		{
			StopAllAnimations();
			// The plate and its children fade from 0.01 to full alpha, multiplied into their own
			// alpha, while the selection sprite is left to the selected setter.
			UIAnimationAlpha uIAnimationAlpha = base.gameObject.AddComponent<UIAnimationAlpha>().Setup(0.01f, 1f, 0f, delay, Interpolators.EasingType.BackIn);
			uIAnimationAlpha.animateChildren = true;
			uIAnimationAlpha.multiplyOriginal = true;
			uIAnimationAlpha.ExcludeWidget(selection);
			_anims.Add(uIAnimationAlpha);
			// Bars grow from near-zero width to full, starting at delay and lasting 0.4 s; labels
			// type out from delay + 0.3 and get a distortion pass from delay + 0.4.
			_anims.Add(nameBack.gameObject.AddComponent<UIAnimationScaleRelative>().Setup(new Vector2(0.001f, 1f), Vector2.one, delay, 0.4f, Interpolators.EasingType.Linear));
			_anims.Add(nameLabel.gameObject.AddComponent<UIAnimationTypingText>().Setup(delay + 0.3f, 0.4f, Interpolators.EasingType.Linear));
			_anims.Add(AnimationPresets.SetupPresetForText(nameLabel.gameObject.GetOrAddComponent<UIAnimationShaderDistortionTextureLabel>()).Setup(delay + 0.4f, 0.4f, Interpolators.EasingType.Linear));
			_anims.Add(powerBack.gameObject.AddComponent<UIAnimationScaleRelative>().Setup(new Vector2(0.001f, 1f), Vector2.one, delay, 0.4f, Interpolators.EasingType.Linear));
			_anims.Add(powerLabel.gameObject.AddComponent<UIAnimationTypingText>().Setup(delay + 0.3f, 0.4f, Interpolators.EasingType.Linear));
			_anims.Add(AnimationPresets.SetupPresetForText(powerLabel.gameObject.GetOrAddComponent<UIAnimationShaderDistortionTextureLabel>()).Setup(delay + 0.4f, 0.4f, Interpolators.EasingType.Linear));
			_anims.Add(powerMax.gameObject.AddComponent<UIAnimationTypingText>().Setup(delay + 0.3f, 0.4f, Interpolators.EasingType.Linear));
			_anims.Add(AnimationPresets.SetupPresetForText(powerMax.gameObject.GetOrAddComponent<UIAnimationShaderDistortionTextureLabel>()).Setup(delay + 0.4f, 0.4f, Interpolators.EasingType.Linear));
			_anims.Add(statusBack.gameObject.AddComponent<UIAnimationScaleRelative>().Setup(new Vector2(0.001f, 1f), Vector2.one, delay, 0.4f, Interpolators.EasingType.Linear));
			_anims.Add(statusLabel.gameObject.AddComponent<UIAnimationTypingText>().Setup(delay + 0.3f, 0.4f, Interpolators.EasingType.Linear));
			_anims.Add(AnimationPresets.SetupPresetForText(statusLabel.gameObject.GetOrAddComponent<UIAnimationShaderDistortionTextureLabel>()).Setup(delay + 0.4f, 0.4f, Interpolators.EasingType.Linear));
			_anims.Add(saleBack.gameObject.AddComponent<UIAnimationScaleRelative>().Setup(new Vector2(0.001f, 1f), Vector2.one, delay, 0.4f, Interpolators.EasingType.Linear));
			_anims.Add(saleLine.gameObject.AddComponent<UIAnimationScaleRelative>().Setup(new Vector2(0.001f, 1f), Vector2.one, delay, 0.4f, Interpolators.EasingType.Linear));
			_anims.Add(saleLabel.gameObject.AddComponent<UIAnimationTypingText>().Setup(delay + 0.3f, 0.4f, Interpolators.EasingType.Linear));
			_anims.Add(AnimationPresets.SetupPresetForText(saleLabel.gameObject.GetOrAddComponent<UIAnimationShaderDistortionTextureLabel>()).Setup(delay + 0.4f, 0.4f, Interpolators.EasingType.Linear));
			_anims.Add(priceHardPrevLabel.gameObject.AddComponent<UIAnimationTypingText>().Setup(delay + 0.3f, 0.4f, Interpolators.EasingType.Linear));
			_anims.Add(AnimationPresets.SetupPresetForText(priceHardPrevLabel.gameObject.GetOrAddComponent<UIAnimationShaderDistortionTextureLabel>()).Setup(delay + 0.4f, 0.4f, Interpolators.EasingType.Linear));
			// The timer adds its own animations to the same list, with 0.33 passed in place of
			// delay.
			timerShop.AddAppearAnimations(ref _anims, 0.33f);
			_anims.Add(mainDescription.gameObject.AddComponent<UIAnimationTypingText>().Setup(delay + 0.3f, 0.4f, Interpolators.EasingType.Linear));
			_anims.Add(AnimationPresets.SetupPresetForText(mainDescription.gameObject.GetOrAddComponent<UIAnimationShaderDistortionTextureLabel>()).Setup(delay + 0.4f, 0.4f, Interpolators.EasingType.Linear));
			_anims.Add(defaultDescription.gameObject.AddComponent<UIAnimationTypingText>().Setup(delay + 0.3f, 0.4f, Interpolators.EasingType.Linear));
			_anims.Add(AnimationPresets.SetupPresetForText(defaultDescription.gameObject.GetOrAddComponent<UIAnimationShaderDistortionTextureLabel>()).Setup(delay + 0.4f, 0.4f, Interpolators.EasingType.Linear));
			_anims.Add(alternativeLabel.gameObject.AddComponent<UIAnimationTypingText>().Setup(delay + 0.3f, 0.4f, Interpolators.EasingType.Linear));
			_anims.Add(AnimationPresets.SetupPresetForText(alternativeLabel.gameObject.GetOrAddComponent<UIAnimationShaderDistortionTextureLabel>()).Setup(delay + 0.4f, 0.4f, Interpolators.EasingType.Linear));
			_anims.Add(priceHardLabel.gameObject.AddComponent<UIAnimationTypingText>().Setup(delay + 0.3f, 0.4f, Interpolators.EasingType.Linear));
			_anims.Add(AnimationPresets.SetupPresetForText(priceHardLabel.gameObject.GetOrAddComponent<UIAnimationShaderDistortionTextureLabel>()).Setup(delay + 0.4f, 0.4f, Interpolators.EasingType.Linear));
			_anims.Add(priceSoftLabel.gameObject.AddComponent<UIAnimationTypingText>().Setup(delay + 0.3f, 0.4f, Interpolators.EasingType.Linear));
			_anims.Add(AnimationPresets.SetupPresetForText(priceSoftLabel.gameObject.GetOrAddComponent<UIAnimationShaderDistortionTextureLabel>()).Setup(delay + 0.4f, 0.4f, Interpolators.EasingType.Linear));
			// Plays the whole list together; each entry carries its own start offset.
			_anims.Play();
		}
	}
}
