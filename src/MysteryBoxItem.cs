/*
 * Displays one mystery-box reward as a card and grants that reward to the player. Awake resolves
 * every child widget by its hierarchy path. Init then fills in the card from a BoxData entry.
 * Currency and XP entries take one branch, and shop items (consumables, weapons, helmets,
 * costumes) take another. Setting ItemCardType restyles the border, the fire effect and the armour
 * glow. Init assigns _itemData before it sets ItemCardType, because the styling reads _itemData.
 * ReciveReward credits the reward once, guarded by _isRewardReceived, and then saves the player
 * data straight away.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
public class MysteryBoxItem : NUIElement
	{
		public AnimationCurve highlightColorAnim;
		/// <summary>
		/// Used by Animate as the easing curve of the scale tween.
		/// </summary>
		public AnimationCurve highlightScaleAnim;
		private UILabel _label;
		private UILabel _bigLabel;
		private UILabel _bigLabelShadow;
		private UISprite _back;
		private UITexture _itemTexture;
		private Transform _itemTextureTransform;
		private UISprite _plateBGSprite;
		private UISprite _plateBGBackSprite;
		private UISprite _plateSprite;
		private UISprite _plateBorderLeftSprite;
		private UISprite _plateBorderRightSprite;
		private UILabel _cardTypeLabel;
		private UITexture _fireTexture;
		private UITexture _fireTexturePlasma;
		private UISprite _weaponPartsBackPanel;
		private UISprite _itemTypeIcon;
		private UISprite _armourHighlightLeft;
		private UISprite _armourHighlightRight;
		private UISprite _armourHighlightTop;
		/// <summary>
		/// Backing field for ItemCardType; Init writes it only through the property, so the styling
		/// methods always run after a change.
		/// </summary>
		private MysteryBoxItem.CardType mCardType;
		public string ItemTitle
		{
			get
			{
				return this._itemTitle;
			}
			private set
			{
				this._itemTitle = value;
			}
		}
		/// <summary>
		/// The setter applies three styling passes in order. SetCardTypeDetails reads
		/// _itemData.IsItemWeapon, so _itemData must already be assigned when this is set.
		/// </summary>
		public MysteryBoxItem.CardType ItemCardType
		{
			get
			{
				return this.mCardType;
			}
			set
			{
				this.mCardType = value;
				this.SetCardTypeDetails();
				this.SetupFireTexture();
				this.SetupArmourHighlightColor();
			}
		}
		/// <summary>
		/// Each call looks up a child by its relative path and stores the component in the ref
		/// field. _back and weaponPartImage both use the path "WeaponPartImage", so they point at
		/// the same child object.
		/// </summary>
		private void Awake()
		{
			base.GetComponent<UILabel>(ref this._label, "Label");
			base.GetComponent<UISprite>(ref this._back, "WeaponPartImage");
			base.GetComponent<UITexture>(ref this._itemTexture, "ItemTexture/Image");
			base.GetComponent<Transform>(ref this._itemTextureTransform, "ItemTexture");
			base.GetComponent<UILabel>(ref this._bigLabel, "BigLabel");
			base.GetComponent<UILabel>(ref this._bigLabelShadow, "BigLabelShadow");
			base.GetComponent<UISprite>(ref this.weaponPartImage, "WeaponPartImage");
			base.GetComponent<UILabel>(ref this.partsInfo, "PartsInfo");
			base.GetComponent<UILabel>(ref this.extraInfo, "ExtraInfo");
			base.GetComponent<UILabel>(ref this.itemAmountInfo, "ItemAmountLabel");
			base.GetComponent<Transform>(ref this._weaponPowerInfo, "WeaponPowerInfo");
			base.GetComponent<UILabel>(ref this._power, "WeaponPowerInfo/Power");
			base.GetComponent<UILabel>(ref this._powerMax, "WeaponPowerInfo/PowerMax");
			base.GetComponent<UILabel>(ref this._powerLabel, "WeaponPowerInfo/Attack");
			base.GetComponent<UISprite>(ref this._plateBGSprite, "ItemPlate/plateBG");
			base.GetComponent<UISprite>(ref this._plateBGBackSprite, "ItemPlate/plateBGBack");
			base.GetComponent<UISprite>(ref this._plateSprite, "ItemPlate/plate");
			base.GetComponent<UISprite>(ref this._plateBorderLeftSprite, "ItemPlate/lb");
			base.GetComponent<UISprite>(ref this._plateBorderRightSprite, "ItemPlate/rb");
			base.GetComponent<UILabel>(ref this._cardTypeLabel, "CardType");
			base.GetComponent<UITexture>(ref this._fireTexture, "FireTexture");
			base.GetComponent<UITexture>(ref this._fireTexturePlasma, "FireTexturePlasma");
			base.GetComponent<UISprite>(ref this._weaponPartsBackPanel, "WeaponPartsPanel");
			base.GetComponent<UISprite>(ref this._itemTypeIcon, "ItemTypeIcon");
			base.GetComponent<UISprite>(ref this._armourHighlightLeft, "ItemPlate/ArmourGlowLeft");
			base.GetComponent<UISprite>(ref this._armourHighlightRight, "ItemPlate/ArmourGlowRight");
			base.GetComponent<UISprite>(ref this._armourHighlightTop, "ItemPlate/ArmourGlowTop");
			// The valuable-item backing starts hidden; Init shows it again only when
			// item.IsValuable() is true.
			this._back.gameObject.SetActive(false);
		}
		public BoxData itemData
		{
			get
			{
				return this._itemData;
			}
		}
		/// <summary>
		/// Fills the card for one reward. It first resets the shared widgets: it hides the part
		/// image and power panel, clears the info labels and applies the card type. It then
		/// branches on numeric rewards versus shop items. Later branch steps can override the
		/// defaults, such as the fire textures that SetupFireTexture turned on.
		/// </summary>
		public void Init(BoxData item)
		{
			this._itemData = item;
			this._label.text = item.GetItemName();
			this.weaponPartImage.gameObject.SetActive(false);
			this.SetWeaponPowerInfo(null);
			this.partsInfo.text = string.Empty;
			this.extraInfo.text = string.Empty;
			this.itemAmountInfo.text = string.Empty;
			// cardType starts as Basic, and the result parsed from itemData.cardType is written
			// through the out parameter. Assigning ItemCardType below restyles the card
			// immediately.
			MysteryBoxItem.CardType cardType = MysteryBoxItem.CardType.Basic;
			EnumUtils.stringToEnum<MysteryBoxItem.CardType>(this.itemData.cardType, out cardType);
			this.ItemCardType = cardType;
			UIUtil.SetActive(this._weaponPartsBackPanel, false);
			this._itemTypeIcon.gameObject.SetActive(false);
			UIUtil.SetActive(this._armourHighlightLeft, false);
			UIUtil.SetActive(this._armourHighlightRight, false);
			UIUtil.SetActive(this._armourHighlightTop, false);
			// Numeric rewards are plain amounts keyed by item id: "xp", "sc", "hc" and "rp". Each
			// one has its own label, colour and texture setup.
			if (BoxData.numerics.Contains(item.item))
			{
				// XP has no texture; it shows the localized word in the big red label and its
				// shadow instead.
				if (item.item == "xp")
				{
					this._label.text = item.amount.ToString() + " " + Singleton<HdLocalizationManager>.Instance.Localize("loc_xp");
					this._bigLabel.text = Singleton<HdLocalizationManager>.Instance.Localize("loc_xp");
					this._bigLabel.color = Util.ColorFromBytes(230, 64, 64, 255);
					this._bigLabelShadow.text = Singleton<HdLocalizationManager>.Instance.Localize("loc_xp");
					this._itemTexture.gameObject.SetActive(false);
				}
				else if (item.item == "sc")
				{
					this._label.text = Singleton<HdLocalizationManager>.Instance.Localize("loc_cash");
					// The amount is wrapped in NGUI colour codes and ends with white so that later
					// text is not tinted, for example the sc colour, then the symbol and 250, then
					// white.
					this.itemAmountInfo.text = UIUtil.ToNGUIString(UIUtil.ScColor) + " " + UIUtil.ScSymbol + item.amount.ToString() + UIUtil.ToNGUIString(Color.white);
					this._bigLabel.gameObject.SetActive(false);
					this._bigLabelShadow.gameObject.SetActive(false);
					UnityEngine.Object @object = Resources.Load("IAPs/cash_mistery_box");
					Texture texture = @object as Texture;
					UIUtil.SetTexture(this._itemTexture, texture);
					this._itemTexture.MakePixelPerfect();
					// The texture is first scaled and moved to Y -85, then shifted right, and
					// finally placed at Y -60. The last SetLocalY decides the resting height.
					Util.SetScale(this._itemTextureTransform, 0.9f, 0.9f, 1f);
					Util.SetLocalY(this._itemTextureTransform, -85f);
					// The shift is half the texture's width minus its height, computed in integers
					// before the cast. A 300×200 texture shifts 50 units right, and a 201×200
					// texture shifts 0.
					float num = (float)((texture.width - texture.height) / 2);
					this._itemTextureTransform.localPosition += Vector3.right * num;
					Util.SetLocalY(this._itemTextureTransform, -60f);
				}
				else if (item.item == "hc")
				{
					this._label.text = Singleton<HdLocalizationManager>.Instance.Localize("loc_gold");
					this.itemAmountInfo.text = UIUtil.ToNGUIString(UIUtil.HcColor) + UIUtil.HcSymbol + " " + item.amount.ToString() + UIUtil.ToNGUIString(Color.white);
					this._bigLabel.gameObject.SetActive(false);
					this._bigLabelShadow.gameObject.SetActive(false);
					UnityEngine.Object object2 = Resources.Load("IAPs/gold_01");
					Texture texture2 = object2 as Texture;
					UIUtil.SetTexture(this._itemTexture, texture2);
					this._itemTexture.MakePixelPerfect();
					Util.SetScale(this._itemTextureTransform, 0.9f, 0.9f, 1f);
					Util.SetLocalY(this._itemTextureTransform, -85f);
					float num2 = (float)((texture2.width - texture2.height) / 2);
					this._itemTextureTransform.localPosition += Vector3.right * num2;
					Util.SetLocalY(this._itemTextureTransform, -60f);
				}
				else if (item.item == "rp")
				{
					this._label.text = Singleton<HdLocalizationManager>.Instance.Localize("loc_plasma_cel");
					this.itemAmountInfo.text = UIUtil.ToNGUIString(UIUtil.RpColor) + " " + UIUtil.RpSymbol + item.amount.ToString() + UIUtil.ToNGUIString(Color.white);
					this._bigLabel.gameObject.SetActive(false);
					this._bigLabelShadow.gameObject.SetActive(false);
					UnityEngine.Object object3 = Resources.Load("IAPs/rp_mistery_box");
					Texture texture3 = object3 as Texture;
					UIUtil.SetTexture(this._itemTexture, texture3);
					this._itemTexture.MakePixelPerfect();
					// The plasma-cell art is scaled to 1.8, twice the 0.9 used for cash and gold.
					Util.SetScale(this._itemTextureTransform, 1.8f, 1.8f, 1f);
					Util.SetLocalY(this._itemTextureTransform, -85f);
					float num3 = (float)((texture3.width - texture3.height) / 2);
					this._itemTextureTransform.localPosition += Vector3.right * num3;
					Util.SetLocalY(this._itemTextureTransform, -60f);
				}
			}
			else
			{
				// Non-numeric entries resolve to a shop item through item.GetItem(); its localized
				// nameId becomes the default card label.
				BaseShopItem storeItem = Main.Instance.ShopData.GetStoreItem(item.GetItem());
				this._label.text = Singleton<HdLocalizationManager>.Instance.Localize(storeItem.nameId);
				if (storeItem is ConsumableShopItem)
				{
					ConsumableShopItem consumableShopItem = storeItem as ConsumableShopItem;
					string text = UIUtil.ToNGUIString(Main.Instance.Nui.colors.fontHighlight);
					// The total units are the consumable's per-pack count times the box amount.
					// For example, 5 per pack × 3 gives 15, and the "000" format shows it as
					// "015". "{00}" is simply placeholder index 0.
					int num4 = consumableShopItem.count * item.amount;
					this.itemAmountInfo.text = string.Format("{00} {1}", text + num4.ToString("000"), UIUtil.ToNGUIString(Color.white) + Singleton<HdLocalizationManager>.Instance.Localize(consumableShopItem.consumable));
					Util.SetScale(this._itemTextureTransform, consumableShopItem.mysteryBoxImageScale, consumableShopItem.mysteryBoxImageScale, 1f);
					Util.SetLocalY(this._itemTextureTransform, -85f);
					this._itemTypeIcon.gameObject.SetActive(true);
					// The icon is picked by a case-insensitive substring of the id, checked in
					// this order: grenade, rocket, emp, med. The first match wins, and the icon is
					// hidden if none matches.
					if (consumableShopItem.id.ToLower().Contains("grenade"))
					{
						this._itemTypeIcon.spriteName = "SecondaryBulletGrenade";
					}
					else if (consumableShopItem.id.ToLower().Contains("rocket"))
					{
						this._itemTypeIcon.spriteName = "SecondaryBulletRocket";
					}
					else if (consumableShopItem.id.ToLower().Contains("emp"))
					{
						this._itemTypeIcon.spriteName = "SecondaryBulletEMP";
					}
					else if (consumableShopItem.id.ToLower().Contains("med"))
					{
						this._itemTypeIcon.spriteName = "add";
					}
					else
					{
						this._itemTypeIcon.gameObject.SetActive(false);
					}
				}
				else if (storeItem is WeaponShopItem)
				{
					WeaponShopItem weaponShopItem = storeItem as WeaponShopItem;
					WeaponData weaponData = weaponShopItem.GetWeaponData();
					// The parts layout applies only to weapons built from parts. Other weapons
					// keep the plain name label and just get the range icon.
					if (weaponData.weaponParts > 0)
					{
						int weaponPartsCollected = Main.Instance.PlayerInfo.weapons.GetWeaponPartsCollected(weaponData.id);
						this.weaponPartImage.gameObject.SetActive(true);
						string text2 = UIUtil.ToNGUIString(Main.Instance.Nui.colors.fontGold);
						// The counts come from the player's current progress, before this reward
						// is added. For example, "x2" above "3/10 collected" means 3 of 10 parts
						// are owned and 2 are in this box.
						this.partsInfo.text = string.Format("x{0}", text2 + this.itemData.amount);
						this.extraInfo.text = string.Format("{0}/{1}\n{2}", text2 + weaponPartsCollected.ToString(), text2 + weaponData.weaponParts.ToString(), UIUtil.ToNGUIString(Color.white) + Singleton<HdLocalizationManager>.Instance.Localize("loc_collected"));
						this.SetWeaponPowerInfo(weaponShopItem);
						this.SetStarRating(true, (float)weaponData.stars);
						string text3 = UIUtil.ToNGUIString(Main.Instance.Nui.colors.fontHighlight);
						this._label.text = Singleton<HdLocalizationManager>.Instance.LocalizeFormat("loc_mystery_box_win_part", new object[]
						{
							storeItem.name + text3
						});
						// The weapon-part art is shrunk, moved right and tilted 45° to fit the
						// parts panel.
						Util.SetScale(this._itemTextureTransform, 0.7f, 0.7f, 1f);
						Util.SetLocalY(this._itemTextureTransform, -85f);
						Util.SetLocalX(this._itemTextureTransform, 25f);
						Util.SetAngleZ(this._itemTextureTransform, 45f);
						// Both fire effects are hidden for part rewards, overriding what the card
						// type enabled earlier in Init.
						UIUtil.SetActive(this._fireTexture, false);
						UIUtil.SetActive(this._fireTexturePlasma, false);
						UIUtil.SetActive(this._weaponPartsBackPanel, true);
					}
					// The range icon is set for every weapon, whether or not it is built from
					// parts.
					this._itemTypeIcon.gameObject.SetActive(true);
					if (weaponData.GetRange() == WeaponData.RangeType.Long)
					{
						this._itemTypeIcon.spriteName = "mission_long_gun";
					}
					else if (weaponData.GetRange() == WeaponData.RangeType.Medium)
					{
						this._itemTypeIcon.spriteName = "mission_mid_gun";
					}
					else if (weaponData.GetRange() == WeaponData.RangeType.Short)
					{
						this._itemTypeIcon.spriteName = "mission_shot_gun";
					}
					else
					{
						this._itemTypeIcon.gameObject.SetActive(false);
					}
				}
				else if (storeItem is HelmetShopItem)
				{
					// Helmets and costumes never show the type icon. The armour glow strips are
					// shown only for part rewards, and this replaces the hidden state Init set at
					// the start.
					this._itemTypeIcon.gameObject.SetActive(false);
					HelmetShopItem helmetShopItem = storeItem as HelmetShopItem;
					HelmetData helmetData = helmetShopItem.GetHelmetData();
					if (helmetData.helmetParts > 0)
					{
						int helmetPartsCollected = Main.Instance.PlayerInfo.helmets.GetHelmetPartsCollected(helmetData.id);
						this.weaponPartImage.gameObject.SetActive(true);
						string text4 = UIUtil.ToNGUIString(Main.Instance.Nui.colors.fontGold);
						this.partsInfo.text = string.Format("x{0}", text4 + this.itemData.amount);
						this.extraInfo.text = string.Format("{0}/{1}\n{2}", text4 + helmetPartsCollected.ToString(), text4 + helmetData.helmetParts.ToString(), UIUtil.ToNGUIString(Color.white) + Singleton<HdLocalizationManager>.Instance.Localize("loc_collected"));
						this.SetStarRating(true, (float)helmetData.stars);
						string text5 = UIUtil.ToNGUIString(Main.Instance.Nui.colors.fontHighlight);
						// For helmet parts, the amount line shows the helmet's localized name in
						// gold instead of a count.
						this.itemAmountInfo.text = UIUtil.ToNGUIString(Main.Instance.Nui.colors.fontGold) + Singleton<HdLocalizationManager>.Instance.Localize(helmetShopItem.nameId);
						this._label.text = Singleton<HdLocalizationManager>.Instance.LocalizeFormat("loc_mystery_box_win_part", new object[]
						{
							storeItem.name + text5
						});
						Util.SetScale(this._itemTextureTransform, 0.48f, 0.48f, 1f);
						Util.SetLocalY(this._itemTextureTransform, -65f);
						UIUtil.SetActive(this._fireTexture, false);
						UIUtil.SetActive(this._fireTexturePlasma, false);
						UIUtil.SetActive(this._weaponPartsBackPanel, true);
						UIUtil.SetActive(this._armourHighlightLeft, true);
						UIUtil.SetActive(this._armourHighlightRight, true);
						UIUtil.SetActive(this._armourHighlightTop, true);
					}
				}
				else if (storeItem is CostumeShopItem)
				{
					this._itemTypeIcon.gameObject.SetActive(false);
					CostumeShopItem costumeShopItem = storeItem as CostumeShopItem;
					CostumeData costumeData = costumeShopItem.GetCostumeData();
					if (costumeData.costumeParts > 0)
					{
						int costumePartsCollected = Main.Instance.PlayerInfo.costumes.GetCostumePartsCollected(costumeData.id);
						this.weaponPartImage.gameObject.SetActive(true);
						string text6 = UIUtil.ToNGUIString(Main.Instance.Nui.colors.fontGold);
						this.partsInfo.text = string.Format("x{0}", text6 + this.itemData.amount);
						this.extraInfo.text = string.Format("{0}/{1}\n{2}", text6 + costumePartsCollected.ToString(), text6 + costumeData.costumeParts.ToString(), UIUtil.ToNGUIString(Color.white) + Singleton<HdLocalizationManager>.Instance.Localize("loc_collected"));
						this.SetStarRating(true, (float)costumeData.stars);
						string text7 = UIUtil.ToNGUIString(Main.Instance.Nui.colors.fontHighlight);
						// Unlike the helmet branch, this one localizes costumeShopItem.name rather
						// than nameId.
						this.itemAmountInfo.text = UIUtil.ToNGUIString(Main.Instance.Nui.colors.fontGold) + Singleton<HdLocalizationManager>.Instance.Localize(costumeShopItem.name);
						this._label.text = Singleton<HdLocalizationManager>.Instance.LocalizeFormat("loc_mystery_box_win_part", new object[]
						{
							storeItem.name + text7
						});
						Util.SetScale(this._itemTextureTransform, 0.5f, 0.5f, 1f);
						Util.SetLocalY(this._itemTextureTransform, -65f);
						UIUtil.SetActive(this._fireTexture, false);
						UIUtil.SetActive(this._fireTexturePlasma, false);
						UIUtil.SetActive(this._weaponPartsBackPanel, true);
						UIUtil.SetActive(this._armourHighlightLeft, true);
						UIUtil.SetActive(this._armourHighlightRight, true);
						UIUtil.SetActive(this._armourHighlightTop, true);
					}
				}
				// Every shop-item card hides the big label pair and loads its art through
				// ItemTextureDownload into _itemTexture under its parent object.
				this._bigLabel.gameObject.SetActive(false);
				this._bigLabelShadow.gameObject.SetActive(false);
				ItemTextureDownload.SetTexture(storeItem, this._itemTexture, Util.GetParent(this._itemTexture.gameObject), true, string.Empty);
				if (item.IsValuable())
				{
					this._back.gameObject.SetActive(true);
				}
			}
			// The title is captured from whichever label text the branches left last.
			this.ItemTitle = this._label.text;
		}
		/// <summary>
		/// A null item hides the power panel, which is how Init clears it. Otherwise the text is
		/// split across two labels, for example "120/ " and "200".
		/// </summary>
		private void SetWeaponPowerInfo(WeaponShopItem item)
		{
			if (item != null)
			{
				this._weaponPowerInfo.gameObject.SetActive(true);
				this._power.text = item.attackPower.ToString() + "/ ";
				this._powerMax.text = item.powerMax.ToString();
			}
			else
			{
				this._weaponPowerInfo.gameObject.SetActive(false);
			}
		}
		/// <summary>
		/// Public entry point that shows a gold star rating for the given tier.
		/// </summary>
		public void SetGoldTier(int tier)
		{
			this.SetStarRating(true, (float)tier);
		}
		/// <summary>
		/// A value of zero or below hides the rating entirely instead of drawing empty stars.
		/// </summary>
		private void SetStarRating(bool _gold, float _val)
		{
			if (_val <= 0f)
			{
				this.starRatingScript.gameObject.SetActive(false);
				return;
			}
			this.starRatingScript.gameObject.SetActive(true);
			this.starRatingScript.SetStarRating(_gold, _val, false);
		}
		public bool IsRewardReceived()
		{
			return this._isRewardReceived;
		}
		/// <summary>
		/// Grants the reward at most once. The flag is set before any granting, so a repeat call,
		/// including one made while a popup is open, returns immediately. The player data is saved
		/// at the end of every call that gets past the guard.
		/// </summary>
		public void ReciveReward()
		{
			if (this._isRewardReceived)
			{
				return;
			}
			this._isRewardReceived = true;
			// Numeric rewards go straight into the player's stats: XP is added, and sc, hc and rp
			// are credited through EarnMoney as soft, hard and rp currency. Each is logged to
			// analytics.
			if (BoxData.numerics.Contains(this._itemData.item))
			{
				StatsSave.Controller stats = Main.Instance.PlayerInfo.stats;
				if (this._itemData.item == "xp")
				{
					stats.xp += this._itemData.amount;
					GameAnalytics.LogMysteryBoxContent(this._itemData.box, this._itemData.item, this._itemData.amount.ToString());
				}
				else if (this._itemData.item == "sc")
				{
					stats.EarnMoney("soft", this._itemData.amount, "MysteryBox", "Reward");
					GameAnalytics.LogMysteryBoxContent(this._itemData.box, this._itemData.item, this._itemData.amount.ToString());
				}
				else if (this._itemData.item == "hc")
				{
					stats.EarnMoney("hard", this._itemData.amount, "MysteryBox", "Reward");
					GameAnalytics.LogMysteryBoxContent(this._itemData.box, this._itemData.item, this._itemData.amount.ToString());
				}
				else if (this._itemData.item == "rp")
				{
					stats.EarnMoney("rp", this._itemData.amount, "MysteryBox", "Reward");
					GameAnalytics.LogMysteryBoxContent(this._itemData.box, this._itemData.item, this._itemData.amount.ToString());
				}
			}
			else
			{
				// The "as" cast yields null for a store item that is not a CommonShopItem.
				CommonShopItem commonShopItem = Main.Instance.ShopData.GetStoreItem(this._itemData.GetItem()) as CommonShopItem;
				bool flag = false;
				// An amount of zero or less grants nothing. It still falls through to the
				// shop-screen refresh, the content log and the save.
				if (this._itemData.amount > 0)
				{
					// num and num2 are reported to analytics. num is the total parts the player
					// holds across weapons of the same range, and num2 is how many of those
					// weapons are fully collected. Both stay 0 for non-weapon rewards.
					int num = 0;
					int num2 = 0;
					if (commonShopItem is WeaponShopItem)
					{
						WeaponShopItem weaponItem = commonShopItem as WeaponShopItem;
						// The parts are added first, so the collected count read next and the text
						// shown already include this reward.
						weaponItem.GiveItemPart(this._itemData.amount);
						int weaponPartsCollected = Main.Instance.PlayerInfo.weapons.GetWeaponPartsCollected(weaponItem.GetWeaponData().id);
						string text = UIUtil.ToNGUIString(Main.Instance.Nui.colors.fontGold);
						this.extraInfo.text = string.Format("{0}/{1}\n{2}", text + weaponPartsCollected.ToString(), text + weaponItem.GetWeaponData().weaponParts.ToString(), UIUtil.ToNGUIString(Color.white) + Singleton<HdLocalizationManager>.Instance.Localize("loc_collected"));
						if (weaponItem != null)
						{
							WeaponData.RangeType rangeType = weaponItem.GetWeaponData().GetRange();
							// For example, two long-range weapons owned at 4/10 and 6/6 parts give
							// num = 10 and num2 = 1 when the reward is long-range. Parts on
							// weapons with a different range are ignored.
							foreach (KeyValuePair<string, int> current in Main.Instance.PlayerInfo.weapons.GetAllWeaponPartsInfo())
							{
								WeaponData weaponData = Main.Instance.Data.weapons[current.Key];
								HdDebug.Assert(weaponData != null, string.Format("Weapon {0} is missing in firearm.xml ", current.Key));
								if (weaponData.GetRange() == rangeType)
								{
									num += current.Value;
									if (weaponData.weaponParts > 0 && weaponData.weaponParts == current.Value)
									{
										num2++;
									}
								}
							}
						}
						// For a part-based weapon, this box entry's weight is set to 0 once every
						// part is collected. A reward popup then reports the acquired parts, and
						// its craft button opens the shop on this weapon's group and id.
						if (weaponItem.GetWeaponData().weaponParts > 0 && !flag)
						{
							WeaponData weaponData2 = Main.Instance.Data.weapons[weaponItem.id];
							HdDebug.Assert(weaponPartsCollected <= weaponData2.weaponParts, " Weapon parts count in box data is greater than actual data count");
							if (weaponData2.weaponParts <= weaponPartsCollected)
							{
								this._itemData.weight = 0f;
							}
							int thresholdPartsQuantity = this._itemData.amount;
							flag = true;
							RewardPopup rewardPopup = RewardPopup.Open();
							rewardPopup.OnItemPartAquired(weaponItem, thresholdPartsQuantity, true);
							rewardPopup.SetCraftButtonAction(delegate
							{
								Main.Instance.Nui.OpenShopScreenAndSelectItem(weaponItem.GetShopGroup().GroupId, weaponItem.id, new Action(Main.Instance.Nui.OpenShopScreenPacks));
							});
						}
					}
					else if (commonShopItem is HelmetShopItem)
					{
						HelmetShopItem helmetItem = commonShopItem as HelmetShopItem;
						// The same flow applies to helmets, except that the popup's craft button
						// only closes the popup.
						helmetItem.GiveItemPart(this._itemData.amount);
						int helmetPartsCollected = Main.Instance.PlayerInfo.helmets.GetHelmetPartsCollected(helmetItem.GetHelmetData().id);
						string text2 = UIUtil.ToNGUIString(Main.Instance.Nui.colors.fontGold);
						this.extraInfo.text = string.Format("{0}/{1}\n{2}", text2 + helmetPartsCollected.ToString(), text2 + helmetItem.GetHelmetData().helmetParts.ToString(), UIUtil.ToNGUIString(Color.white) + Singleton<HdLocalizationManager>.Instance.Localize("loc_collected"));
						if (helmetItem.GetHelmetData().helmetParts > 0 && !flag)
						{
							HelmetData helmetData = Main.Instance.Data.helmets[helmetItem.id];
							HdDebug.Assert(helmetPartsCollected <= helmetData.helmetParts, " Weapon parts count in box data is greater than actual data count");
							if (helmetData.helmetParts <= helmetPartsCollected)
							{
								this._itemData.weight = 0f;
							}
							int thresholdPartsQuantity2 = this._itemData.amount;
							flag = true;
							RewardPopup rewardPopup2 = RewardPopup.Open();
							rewardPopup2.OnItemPartAquired(helmetItem, thresholdPartsQuantity2, true);
							rewardPopup2.SetCraftButtonAction(delegate
							{
								rewardPopup2.Close();
							});
						}
					}
					else if (commonShopItem is CostumeShopItem)
					{
						CostumeShopItem costumeItem = commonShopItem as CostumeShopItem;
						// The same flow applies to costumes, again with a craft button that only
						// closes the popup.
						costumeItem.GiveItemPart(this._itemData.amount);
						int costumePartsCollected = Main.Instance.PlayerInfo.costumes.GetCostumePartsCollected(costumeItem.GetCostumeData().id);
						string text3 = UIUtil.ToNGUIString(Main.Instance.Nui.colors.fontGold);
						this.extraInfo.text = string.Format("{0}/{1}\n{2}", text3 + costumePartsCollected.ToString(), text3 + costumeItem.GetCostumeData().costumeParts.ToString(), UIUtil.ToNGUIString(Color.white) + Singleton<HdLocalizationManager>.Instance.Localize("loc_collected"));
						if (costumeItem.GetCostumeData().costumeParts > 0 && !flag)
						{
							CostumeData costumeData = Main.Instance.Data.costumes[costumeItem.id];
							HdDebug.Assert(costumePartsCollected <= costumeData.costumeParts, " Weapon parts count in box data is greater than actual data count");
							if (costumeData.costumeParts <= costumePartsCollected)
							{
								this._itemData.weight = 0f;
							}
							int thresholdPartsQuantity3 = this._itemData.amount;
							flag = true;
							RewardPopup rewardPopup3 = RewardPopup.Open();
							rewardPopup3.OnItemPartAquired(costumeItem, thresholdPartsQuantity3, true);
							rewardPopup3.SetCraftButtonAction(delegate
							{
								rewardPopup3.Close();
							});
						}
					}
					else
					{
						// Any other item type is granted by calling Give once per unit of the
						// amount; an amount of 3 makes three calls.
						for (int i = 0; i < this._itemData.amount; i++)
						{
							commonShopItem.Give(true, 0);
						}
					}
					GameAnalytics.LogRewardReceived(commonShopItem.nameId, commonShopItem.GetCategory(), "MysteryBox", "MysteryBox", num, num2);
				}
				// If a consumable was won while the shop screen is open, its plates are refreshed
				// to show the new counts.
				if (commonShopItem is ConsumableShopItem && Main.Instance.Nui.screen is ShopScreen)
				{
					(Main.Instance.Nui.screen as ShopScreen).UpdatePlatesWithType(commonShopItem);
				}
				GameAnalytics.LogMysteryBoxContent(this._itemData.box, this._itemData.GetItem(), this._itemData.amount.ToString());
			}
			// The save runs right after crediting, whichever branch ran.
			Main.Instance.PlayerInfo.SaveImmediate();
		}
		/// <summary>
		/// Marks the reward as received without granting anything, so any later ReciveReward call
		/// returns early.
		/// </summary>
		private void DestroyWeaponPopup()
		{
			this._isRewardReceived = true;
		}
		/// <summary>
		/// Tweens the card from its current scale to 1.25 times that scale over animTime seconds,
		/// shaped by highlightScaleAnim. For example, a scale of (1,1,1) tweens to
		/// (1.25,1.25,1.25). With ignoreTimeScale false, the tween slows or pauses with
		/// Time.timeScale.
		/// </summary>
		public void Animate(float animTime)
		{
			float duration = animTime;
			Vector3 localScale = base.gameObject.transform.localScale;
			Vector3 vector = localScale * 1.25f;
			TweenScale tweenScale = TweenScale.Begin(base.gameObject, duration, vector);
			tweenScale.to = vector;
			tweenScale.from = localScale;
			tweenScale.method = UITweener.Method.Linear;
			tweenScale.animationCurve = this.highlightScaleAnim;
			tweenScale.ignoreTimeScale = false;
		}
		/// <summary>
		/// _label's alpha acts as the marker for the whole group, so repeated calls with the same
		/// value change nothing. The big labels, card type label, item texture and icon are not
		/// faded.
		/// </summary>
		public void SetLabelAlpha(float alpha)
		{
			if (this._label.alpha != alpha)
			{
				this._label.alpha = alpha;
				this.partsInfo.alpha = alpha;
				this.extraInfo.alpha = alpha;
				this.itemAmountInfo.alpha = alpha;
				this.weaponPartImage.alpha = alpha;
				this._power.alpha = alpha;
				this._powerMax.alpha = alpha;
				this._powerLabel.alpha = alpha;
				this._plateSprite.alpha = alpha;
				this._plateBGBackSprite.alpha = alpha;
				this._plateBGSprite.alpha = alpha;
				this._plateBorderLeftSprite.alpha = alpha;
				this._plateBorderRightSprite.alpha = alpha;
			}
		}
		/// <summary>
		/// Tints the plate borders and the card type label by rarity and sets the localized rarity
		/// name. The type icon is tinted only for weapon items. Unknown values fall back to the
		/// Basic style.
		/// </summary>
		private void SetCardTypeDetails()
		{
			switch (this.ItemCardType)
			{
			case MysteryBoxItem.CardType.Basic:
				this._plateBorderLeftSprite.color = Color.grey;
				this._plateBorderRightSprite.color = Color.grey;
				this._cardTypeLabel.color = Color.grey;
				if (this._itemData.IsItemWeapon)
				{
					this._itemTypeIcon.color = Color.grey;
				}
				this._cardTypeLabel.text = Singleton<HdLocalizationManager>.Instance.Localize("loc_basic_card");
				return;
			case MysteryBoxItem.CardType.Silver:
				this._plateBorderLeftSprite.color = Color.white;
				this._plateBorderRightSprite.color = Color.white;
				this._cardTypeLabel.color = Color.white;
				if (this._itemData.IsItemWeapon)
				{
					this._itemTypeIcon.color = Color.white;
				}
				this._cardTypeLabel.text = Singleton<HdLocalizationManager>.Instance.Localize("loc_silver_card");
				return;
			case MysteryBoxItem.CardType.Gold:
			{
				// Gold is an orange tone, RGB (1, 0.608, 0.007) with alpha 1.
				Color color = new Color(1f, 0.608f, 0.007f);
				this._plateBorderLeftSprite.color = color;
				this._plateBorderRightSprite.color = color;
				this._cardTypeLabel.color = color;
				if (this._itemData.IsItemWeapon)
				{
					this._itemTypeIcon.color = color;
				}
				this._cardTypeLabel.text = Singleton<HdLocalizationManager>.Instance.Localize("loc_gold_card");
				return;
			}
			case MysteryBoxItem.CardType.Plasma:
			{
				Color color2 = new Color(0.839f, 0.294f, 0.914f);
				this._plateBorderLeftSprite.color = color2;
				this._plateBorderRightSprite.color = color2;
				this._cardTypeLabel.color = color2;
				if (this._itemData.IsItemWeapon)
				{
					this._itemTypeIcon.color = color2;
				}
				this._cardTypeLabel.text = Singleton<HdLocalizationManager>.Instance.Localize("loc_plasma_card");
				return;
			}
			default:
				this._plateBorderLeftSprite.color = Color.grey;
				this._plateBorderRightSprite.color = Color.grey;
				this._cardTypeLabel.color = Color.grey;
				if (this._itemData.IsItemWeapon)
				{
					this._itemTypeIcon.color = Color.grey;
				}
				this._cardTypeLabel.text = Singleton<HdLocalizationManager>.Instance.Localize("loc_basic_card");
				return;
			}
		}
		/// <summary>
		/// Only Gold shows the regular fire effect and only Plasma shows the plasma one; every
		/// other card hides both.
		/// </summary>
		private void SetupFireTexture()
		{
			switch (this.ItemCardType)
			{
			case MysteryBoxItem.CardType.Basic:
				UIUtil.SetActive(this._fireTexture, false);
				UIUtil.SetActive(this._fireTexturePlasma, false);
				return;
			case MysteryBoxItem.CardType.Silver:
				UIUtil.SetActive(this._fireTexture, false);
				UIUtil.SetActive(this._fireTexturePlasma, false);
				return;
			case MysteryBoxItem.CardType.Gold:
				UIUtil.SetActive(this._fireTexture, true);
				UIUtil.SetActive(this._fireTexturePlasma, false);
				return;
			case MysteryBoxItem.CardType.Plasma:
				UIUtil.SetActive(this._fireTexture, false);
				UIUtil.SetActive(this._fireTexturePlasma, true);
				return;
			default:
				UIUtil.SetActive(this._fireTexture, false);
				UIUtil.SetActive(this._fireTexturePlasma, false);
				return;
			}
		}
		/// <summary>
		/// Colours the armour glow strips to match the rarity. The alpha is set after the colour,
		/// because each colour assigned here has alpha 1 and would otherwise overwrite the faint
		/// 0.176 glow.
		/// </summary>
		private void SetupArmourHighlightColor()
		{
			switch (this.ItemCardType)
			{
			case MysteryBoxItem.CardType.Basic:
				this._armourHighlightLeft.color = Color.grey;
				this._armourHighlightRight.color = Color.grey;
				this._armourHighlightTop.color = Color.grey;
				break;
			case MysteryBoxItem.CardType.Silver:
				this._armourHighlightLeft.color = Color.white;
				this._armourHighlightRight.color = Color.white;
				this._armourHighlightTop.color = Color.white;
				break;
			case MysteryBoxItem.CardType.Gold:
			{
				Color color = new Color(1f, 0.608f, 0.007f);
				this._armourHighlightLeft.color = color;
				this._armourHighlightRight.color = color;
				this._armourHighlightTop.color = color;
				break;
			}
			case MysteryBoxItem.CardType.Plasma:
			{
				Color color2 = new Color(0.839f, 0.294f, 0.914f);
				this._armourHighlightLeft.color = color2;
				this._armourHighlightRight.color = color2;
				this._armourHighlightTop.color = color2;
				break;
			}
			default:
				this._armourHighlightLeft.color = Color.grey;
				this._armourHighlightRight.color = Color.grey;
				this._armourHighlightTop.color = Color.grey;
				break;
			}
			this._armourHighlightLeft.alpha = 0.176f;
			this._armourHighlightRight.alpha = 0.176f;
			this._armourHighlightTop.alpha = 0.176f;
		}
		public Vector3 weaponScale = new Vector3(1.8f, 1.8f, 1f);
		public Vector3 armorScale = new Vector3(0.75f, 1.8f, 1f);
		public Vector3 helmetScale = new Vector3(0.8f, 1.8f, 1f);
		private UISprite weaponPartImage;
		private UILabel partsInfo;
		private UILabel extraInfo;
		private UILabel itemAmountInfo;
		/// <summary>
		/// Not resolved in Awake; this public field is serialized and set on the prefab or from
		/// outside.
		/// </summary>
		public StarRatingScript starRatingScript;
		private Transform _weaponPowerInfo;
		private UILabel _power;
		private UILabel _powerMax;
		private UILabel _powerLabel;
		private BoxData _itemData;
		/// <summary>
		/// Guard for ReciveReward; it is also set by DestroyWeaponPopup.
		/// </summary>
		private bool _isRewardReceived;
		private string _itemTitle;
		/// <summary>
		/// Values are parsed by name from BoxData.cardType; the order runs from the lowest rarity
		/// to the highest.
		/// </summary>
		public enum CardType
		{
			Basic,
			Silver,
			Gold,
			Plasma
		}
	}
