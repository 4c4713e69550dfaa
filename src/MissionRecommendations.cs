/*
 * Rates how ready the player is for a mission at a chosen difficulty on three axes: weapon power,
 * suit level and required weapon. Each axis gets a Difficulty from Easy to Restricted, and the
 * ratings drive the recommendation panel. Init must run first. It stores the mission and
 * difficulty, computes the ratings with the static helpers, and paints the icons, checks and
 * button backgrounds. It also wires each button to show its tip and opens the tip for the worst
 * rating. The lock properties and the resolver setups read the stored mission.
 */
using UnityEngine;
using System;
using System.Linq;

public class MissionRecommendations : MonoBehaviour 
{
    /// <summary>
    /// Values run from best to worst. Init compares ratings with &gt;= and &gt;, so this order
    /// decides which tip opens. Min and Max alias Easy and Restricted and bound the Clamp in the
    /// rating helpers.
    /// </summary>
    public enum Difficulty
    {
		Easy = 0,
		Challenging = 1,
		Hard = 2,
        Extreme = 3,
        Restricted = 4,

        Min = 0,
        Max = 4
    }

    public UISimpleButton suitButton;
    public UISimpleButton powerButton;
    public UISimpleButton weaponButton;

    public UITexture suitIcon;
    public UISprite powerIcon;
    public UISprite weaponIcon;

    public UISprite suitCheck;
    public UISprite powerCheck;
    public UISprite weaponCheck;

    /// <summary>
    /// Color for a Restricted rating whose mission requirement is not strict. SetColor and
    /// SetTipOnIcon use it instead of tipColors.
    /// </summary>
    public Color softRestrictionColor;

    public UISprite tipBack;
    public UISprite tipArrow;
    public UILabel tipLabel;
    public UILabel tipTitle;

    /// <summary>
    /// Indexed by the Difficulty value modulo the array length, so an empty array makes the % throw
    /// DivideByZeroException.
    /// </summary>
    public Color[] tipColors;

    /// <summary>
    /// Set only by Init. A higher value means a worse fit.
    /// </summary>
    public Difficulty difficultyPower { get; private set; }
    public Difficulty difficultySuit { get; private set; }
    public Difficulty difficultyWeapon { get; private set; }

	/// <summary>
	/// A power shortfall locks regardless of strictness. Suit and weapon restrictions lock only
	/// when the mission marks them strict, and otherwise count as recommendations.
	/// </summary>
	public bool isLockedByPower
	{
		get
		{
			return (difficultyPower == Difficulty.Restricted);
		}
	}

    /// <summary>
    /// This property and the ones below read _mission, so they are valid only after Init.
    /// </summary>
    public bool isLockedBySuit
    {
        get
        {
			return (difficultySuit == Difficulty.Restricted) && _mission.isNeedCostumeStrict;
        }
    }
    public bool isLockedByWeapon
    {
        get
        {
			return (difficultyWeapon == Difficulty.Restricted) && _mission.isNeedWeaponsStrict;
        }
    }
    public bool isSuitRecommended
    {
        get
        {
			return (difficultySuit == Difficulty.Restricted) && !_mission.isNeedCostumeStrict;
        }
    }
    public bool isWeaponRecommended
    {
        get
        {
			return (difficultyWeapon == Difficulty.Restricted) && !_mission.isNeedWeaponsStrict;
        }
	}

	/// <summary>
	/// Stored by Init so the resolver callbacks can reselect the same mission and difficulty after
	/// a swap.
	/// </summary>
	Mission.Difficulty _difficulty;
	MissionData _mission;
    /// <summary>
    /// Holds the current tip's animations so the next SetTipOnIcon can stop them first.
    /// </summary>
    UIAnimationList _anims = new UIAnimationList(16);

    private void Awake()
    { }

	/// <summary>
	/// Extra power added to the mission requirement. diffMod is parsed as a list of integers, and
	/// Int32.Parse throws on a non-numeric entry. For a training mission, Easy, Normal and Hard
	/// read positions 0, 1 and 2 through Util.Peek, with second arguments 0, 2 and 4. Any other
	/// mission or difficulty yields 0.
	/// </summary>
	public static float PowerDelta(MissionData m, Mission.Difficulty d)
	{
		var modList = Util.HumanListToList(m.diffMod).Select(s => Int32.Parse(s)).ToList();
		return m.IsTraining() ? (d == Mission.Difficulty.Easy ? Util.Peek(modList, 0, 0) : (d == Mission.Difficulty.Normal ? Util.Peek(modList, 1, 2) : (d == Mission.Difficulty.Hard ? Util.Peek(modList, 2, 4) : 0))) : 0;
	}

	/// <summary>
	/// Same scheme as PowerDelta, applied to the suit requirement and reading positions 3, 4 and 5
	/// of diffMod with second arguments 0, 2 and 4.
	/// </summary>
	public static float SuitDelta(MissionData m, Mission.Difficulty d)
	{
		var modList = Util.HumanListToList(m.diffMod).Select(s => Int32.Parse(s)).ToList();
		return m.IsTraining() ? (d == Mission.Difficulty.Easy ? Util.Peek(modList, 3, 0) : (d == Mission.Difficulty.Normal ? Util.Peek(modList, 4, 2) : (d == Mission.Difficulty.Hard ? Util.Peek(modList, 5, 4) : 0))) : 0;
	}

	public static Difficulty DifficultyPower(MissionData m, Mission.Difficulty d)
	{
		var weapon = Main.Instance.PlayerInfo.weapons.GetEquippedWeaponData();
		var list = m.powerRatiosList;
        var maxDifficulty = (int)Difficulty.Max;
		// Ratio of the weapon to the requirement: attack 120 against a requirement of 100 gives
		// 1.2.
		var power = weapon.attackPower / (m.power + PowerDelta(m, d));
	    // FindLastIndex returns the position of the last ratio in the list that power meets, or -1
	    // if none. Meeting none gives 4 - 0, which is Restricted. A last match at position 1 gives
	    // 4 - 2 = 2, which is Hard. A match at position 4 or later goes negative and is clamped to
	    // Easy.
	    var index = maxDifficulty - (list.FindLastIndex(r => power >= r) + 1);
		return (Difficulty)Mathf.Clamp(index, (int)Difficulty.Min, (int)Difficulty.Max);
	}

    /// <summary>
    /// Without required costumes the rating uses the player's suit upgrade level. Otherwise the
    /// equipped costume must be one of the listed ones, or the result is Restricted, and its level
    /// is used.
    /// </summary>
    public static Difficulty DifficultySuit(MissionData m, Mission.Difficulty d)
    {
		int suits;
		if (m.needCostumesList.Count == 0)
		{
			suits = Main.Instance.PlayerInfo.upgrades.GetSuitUpgradesLevel();
		}
		else
		{
			var costume = Main.Instance.PlayerInfo.costumes.GetEquippedCostumeData();

			if (!m.needCostumesList.Contains(costume.id))
			{
                return Difficulty.Restricted;
			}

		    suits = costume.level;
		}

        // A mission with no suit requirement is rated Easy once the costume check has passed.
        if (m.suit == 0) return Difficulty.Easy;

        var list = m.powerRatiosList;
        var maxDifficulty = (int)Difficulty.Max;
        // Same ratio-and-threshold scheme as DifficultyPower, against the same powerRatiosList.
        var factor = suits / ((float)m.suit + SuitDelta(m, d));
        var index = maxDifficulty - (list.FindLastIndex(r => factor >= r) + 1);
        return (Difficulty)Mathf.Clamp(index, (int)Difficulty.Min, (int)Difficulty.Max);
    }

	public void Init(MissionData mission, Mission.Difficulty difficulty)
	{
		_mission = mission;
        _difficulty = difficulty;

        var weapon = Main.Instance.PlayerInfo.weapons.GetEquippedWeaponData();

		difficultyPower = DifficultyPower(mission, difficulty);
        SetCheck(powerCheck, difficultyPower);
        // The tip text is built on tap. It shows the required power including the difficulty
        // delta, truncated to an int.
        powerButton.onClick = () => {
            SetTipOnIcon(powerIcon, Singleton<HdLocalizationManager>.Instance.LocalizeFormat("Weapon with firepower {0:0} recommended.", UIUtil.FpSymbol + (int)(mission.power + PowerDelta(mission, difficulty))), difficultyPower);
		};
        SetColor(powerIcon, difficultyPower);
        // The button background reuses the icon's rating color at one-third opacity. The suit and
        // weapon buttons do the same.
        powerButton.background.color = powerIcon.color.SetA(0.33f);

        difficultySuit = DifficultySuit(mission, difficulty);
        
		// The icon shows the first required costume, or the start costume when none is required.
		var shopItem = Main.Instance.ShopData.GetCostumeShopItemByCostume(_mission.needCostumesList.Count > 0 ? _mission.needCostumesList.First() : Main.Instance.Data.common.startCostume); 
		UIUtil.SetTexture(suitIcon, shopItem.miniIcon);
		SetColor(suitIcon, difficultySuit, _mission.isNeedCostumeStrict);
		suitButton.background.color = suitIcon.color.SetA(0.33f);
        SetCheck(suitCheck, difficultySuit, _mission.isNeedCostumeStrict);

        // Required suit level shown in the tips, truncated to an int after adding SuitDelta.
        var suitLevelRecommended = (int)(mission.suit + SuitDelta(mission, difficulty));
		// With required costumes, the tip names them joined by a localized "or", and uses the
		// comparing wording when a suit level is also set. Without them, the tip asks for the
		// recommended suit level.
		if (_mission.needCostumesList.Count > 0)
		{
			string listStr = string.Join(" " + Singleton<HdLocalizationManager>.Instance.Localize("generic_or") + " ", mission.needCostumesNamesList);
            if (_mission.suit > 0)
			{
                suitButton.onClick = () => {
                    SetTipOnIcon(suitIcon, Singleton<HdLocalizationManager>.Instance.LocalizeFormat("loc_mission_recommendation_suit_title_compare", listStr, suitLevelRecommended), difficultySuit, _mission.isNeedCostumeStrict);
				};
			}
			else
			{
                suitButton.onClick = () => {
                    SetTipOnIcon(suitIcon, string.Format(mission.isNeedCostumeStrict ? Singleton<HdLocalizationManager>.Instance.Localize("loc_mission_recommendation_suit_title_normal") : Singleton<HdLocalizationManager>.Instance.Localize("loc_mission_recommendation_suit_title_advise2"), listStr), difficultySuit, _mission.isNeedCostumeStrict);
				};
			}
		}
		else
		{
            suitButton.onClick = () => {
                SetTipOnIcon(suitIcon, Singleton<HdLocalizationManager>.Instance.LocalizeFormat("loc_mission_recommendation_suit_title_advise", UIUtil.SuitSymbol + suitLevelRecommended), difficultySuit, _mission.isNeedCostumeStrict);    
            };
        }


        // Template shared by both weapon branches: strict missions use the "normal" wording,
        // others the advisory wording.
        string restrictionTipStringTemplate = mission.isNeedWeaponsStrict ? Singleton<HdLocalizationManager>.Instance.LocalizeFormat("loc_mission_recommendation_suit_title_normal") : Singleton<HdLocalizationManager>.Instance.LocalizeFormat("loc_mission_recommendation_suit_title_advise2");

		// In story missions, an equipped weapon with a nonzero tier that differs from the mission
		// tier restricts the weapon rating, even when no weapon is required.
		bool weaponDoNotMatchTier = mission.IsStory() && mission.tier != weapon.tier && weapon.tier != 0;
        difficultyWeapon = weaponDoNotMatchTier ? Difficulty.Restricted : Difficulty.Easy;

		// The weapon requirement is either a type name or a list of weapon ids, and the type takes
		// precedence. The type name is parsed with Enum.Parse, which throws on an unknown name.
		// With neither requirement the weapon button is hidden.
		if (!string.IsNullOrEmpty(_mission.needWeaponType))
		{
            weaponButton.gameObject.SetActive(true);
			var neededType = (WeaponData.Type)Enum.Parse(typeof(WeaponData.Type), _mission.needWeaponType);
			weaponIcon.spriteName = neededType.ToSpriteName();
			UIUtil.ResizeToSpriteSize(weaponIcon);

			// This branch only ever yields Easy or Restricted, never the intermediate grades.
			if (weapon.type != neededType || weaponDoNotMatchTier)
                difficultyWeapon = Difficulty.Restricted;
			else
                difficultyWeapon = Difficulty.Easy;

            SetCheck(weaponCheck, difficultyWeapon, _mission.isNeedWeaponsStrict);

            weaponButton.onClick = () => {
                SetTipOnIcon(weaponIcon, string.Format(restrictionTipStringTemplate, neededType.ToLocalizedName(false)), difficultyWeapon, _mission.isNeedWeaponsStrict);
            };

            SetColor(weaponIcon, difficultyWeapon, _mission.isNeedWeaponsStrict);
            weaponButton.background.color = weaponIcon.color.SetA(0.33f);
		}
        else if (_mission.needWeaponsList.Count > 0)
		{
            weaponButton.gameObject.SetActive(true);
            // Lazy projection: the ids are looked up in Main.Instance.Data.weapons when First and
            // Contains enumerate it. The icon uses the first listed weapon's type.
            var weaponData = _mission.needWeaponsList.Select(w => Main.Instance.Data.weapons[w]);

			weaponIcon.spriteName = weaponData.First().type.ToSpriteName();
			UIUtil.ResizeToSpriteSize(weaponIcon);

			if (!(weaponData.Contains(weapon)) || weaponDoNotMatchTier)
                difficultyWeapon = Difficulty.Restricted;
			else
                difficultyWeapon = Difficulty.Easy;

            SetCheck(weaponCheck, difficultyWeapon, _mission.isNeedWeaponsStrict);

            var sep = " " + Singleton<HdLocalizationManager>.Instance.Localize("or") + " ";
            weaponButton.onClick = () => {
                SetTipOnIcon(weaponIcon, string.Format(restrictionTipStringTemplate, string.Join(sep, mission.needWeaponsNamesList)), difficultyWeapon, _mission.isNeedWeaponsStrict);
            };

            SetColor(weaponIcon, difficultyWeapon, _mission.isNeedWeaponsStrict);
            weaponButton.background.color = weaponIcon.color.SetA(0.33f);
        }
        else
		{
            weaponButton.gameObject.SetActive(false);
		}

		print(string.Format("power: {0}, suit: {1}, req: {2}, diff: {3}", difficultyPower, difficultySuit, difficultyWeapon, difficulty.ToStringShort()));

        // Opens the tip for the worst rating. Power wins ties, suit must be strictly worse than
        // weapon, and the weapon tip needs its button visible. Otherwise the tip panel is hidden.
        if (difficultyPower >= difficultySuit && difficultyPower >= difficultyWeapon)
		{
			powerButton.onClick();
		}
        else if (difficultySuit > difficultyWeapon)
		{
			suitButton.onClick();
		}
        else if (weaponButton.gameObject.activeSelf)
		{
			weaponButton.onClick();
		}
		else
		{
            SetTipOnIcon(null, null, Difficulty.Easy);
		}
	}

    /// <summary>
    /// A non-strict Restricted rating is drawn with the Hard sprite. With strict null or true the
    /// rating is used as is. For example, Challenging (1) gives RecommendationIcon2 and Restricted
    /// (4) gives RecommendationIcon5.
    /// </summary>
    private void SetCheck(UISprite sprite, Difficulty difficulty, bool? strict = null)
    {
		if (strict.HasValue && !strict.Value && difficulty == MissionRecommendations.Difficulty.Restricted)
		{
			difficulty = MissionRecommendations.Difficulty.Hard;
		}
        sprite.spriteName = "RecommendationIcon" + ((int)difficulty + 1);
        UIUtil.ResizeToSpriteSize(sprite);
    }

	/// <summary>
	/// A soft restriction uses softRestrictionColor. Every other case picks a color from tipColors
	/// by rating.
	/// </summary>
	private void SetColor(UIWidget widget, Difficulty difficulty, bool? strict = null)
    {
		if (strict.HasValue && !strict.Value && difficulty == MissionRecommendations.Difficulty.Restricted)
		{
			widget.color = softRestrictionColor;
		}
		else
		{
			widget.color = tipColors[(int)difficulty % tipColors.Length];
		}
    }

    /// <summary>
    /// Shows or hides the tip panel (the parent of tipBack) and replays its animations. A null icon
    /// only hides the panel, which Init uses when no tip applies.
    /// </summary>
    private void SetTipOnIcon(UIWidget icon, string text, Difficulty difficulty, bool? strict = null)
    {
        tipBack.cachedTransform.parent.gameObject.SetActive(icon != null);
        if (icon == null) return;

        // Stops the previous tip's animations before new ones start. Each call adds fresh move,
        // scale and typing components to the tip objects.
        _anims.StopAndClear();

		var speclialColored = strict.HasValue && !strict.Value && difficulty == MissionRecommendations.Difficulty.Restricted;

        // The arrow slides from its current spot to the icon parent's x position, keeping its own
        // y.
        var @from = new Vector2(icon.cachedTransform.parent.localPosition.x, tipArrow.cachedTransform.localPosition.y);
        _anims.Add(tipArrow.gameObject.AddComponent<UIAnimationMoveAbsolute>().Setup( (Vector2)tipArrow.cachedTransform.localPosition, from, 0.3f, 0.5f, Interpolators.EasingType.ExponentialOut ));

        tipLabel.text = text;
		// The title and text share one color, chosen by the same rule as SetColor.
		var currentColor = speclialColored ? softRestrictionColor : tipColors[(int)difficulty % tipColors.Length];
		tipTitle.color = currentColor;
		tipLabel.color = currentColor;
        // The title names the rating. A soft restriction reads as "recommended", and an unmatched
        // value shows "?".
        tipTitle.text = speclialColored ? Singleton<HdLocalizationManager>.Instance.Localize("loc_recommended") : (difficulty == MissionRecommendations.Difficulty.Easy ? Singleton<HdLocalizationManager>.Instance.Localize("loc_easy") :
                                        (difficulty == MissionRecommendations.Difficulty.Challenging ? Singleton<HdLocalizationManager>.Instance.Localize("loc_challenging") :
                                         (difficulty == MissionRecommendations.Difficulty.Hard ? Singleton<HdLocalizationManager>.Instance.Localize("HARD") :
                                          (difficulty == MissionRecommendations.Difficulty.Extreme ? Singleton<HdLocalizationManager>.Instance.Localize("loc_extreme") :
                                           (difficulty == MissionRecommendations.Difficulty.Restricted ? Singleton<HdLocalizationManager>.Instance.Localize("loc_restricted") : "?")))));

		// The back grows horizontally from almost zero width to full size.
		var anim = tipBack.gameObject.AddComponent<UIAnimationScaleRelative>().Setup( new Vector2(0.001f,1), Vector2.one, 0, 0.4f, Interpolators.EasingType.Linear);
        _anims.Add(anim);

		var animTyping = tipLabel.gameObject.AddComponent<UIAnimationTypingText>().Setup( 0.3f, 0.4f, Interpolators.EasingType.Linear );
		// Both shader components are reused if already present, unlike the typing components,
		// which are added on every call.
		var animShader = AnimationPresets.SetupPresetForText(Util.GetOrAddComponent<UIAnimationShaderDistortionTextureLabel>(tipLabel.gameObject)).Setup( 0.4f, 0.4f, Interpolators.EasingType.Linear);

        _anims.Add(animTyping);
        _anims.Add(animShader);

        var animTyping2 = tipTitle.gameObject.AddComponent<UIAnimationTypingText>().Setup( 0.3f, 0.4f, Interpolators.EasingType.Linear );
        var animShader2 = AnimationPresets.SetupPresetForText(Util.GetOrAddComponent<UIAnimationShaderDistortionTextureLabel>(tipTitle.gameObject)).Setup( 0.4f, 0.4f, Interpolators.EasingType.Linear);

        _anims.Add(animTyping2);
        _anims.Add(animShader2);

        _anims.Play();
	}

    /// <summary>
    /// Sets up the button that resolves a suit shortfall. The style stays Negative unless a swap is
    /// possible.
    /// </summary>
    public void SetupSuitRecommendationResolver(UIMainButton button)
    {
        button.SetStyle(UIMainButton.Style.Negative);

        if (_mission.needCostumesList.Count > 0)
        {
			// If the equipped costume is already an accepted one, the shortfall is its level, so
			// the button opens the upgrade screen for it.
			var equippedIsSoft = _mission.needCostumesList.Contains(Main.Instance.PlayerInfo.costumes.GetEquippedCostume());

			if (!equippedIsSoft)
			{
				var shopItem = Main.Instance.ShopData.GetCostumeShopItemByCostume(_mission.needCostumesList.First()); 

				// Takes the first listed costume the player owns. If there is one, the button
				// equips it and, when the missions screen is open, reselects the stored mission
				// and difficulty.
				var boughtCostume = _mission.needCostumesList.Find(c => Main.Instance.PlayerInfo.costumes.HasCostume(c));

				if (boughtCostume != null)
				{
					button.SetStyle(UIMainButton.Style.Swap);
					button.SetText(Singleton<HdLocalizationManager>.Instance.Localize("SWAP"));
					button.onClick = () =>
					{
						Main.Instance.PlayerInfo.costumes.EquipCostume(boughtCostume);
						if (Main.Instance.Nui.screen is MissionsScreen)
						{
							((MissionsScreen)Main.Instance.Nui.screen).SelectMission(_mission, _difficulty);
						}
					};
				}
				else
				{
					// No listed costume is owned, so the button opens the shop at the first listed
					// costume and returns to the missions screen afterwards.
					button.SetText(Singleton<HdLocalizationManager>.Instance.Localize("loc_go_to_store"));
					button.onClick = () =>
					{
						Main.Instance.Nui.OpenShopScreen(shopItem.id, () => Main.Instance.Nui.OpenMissionsScreen());
					};
				}
			}
			else
			{
				button.SetText(Singleton<HdLocalizationManager>.Instance.Localize("upgrade"));
				button.onClick = () => {
					Main.Instance.Nui.OpenUpgradeScreenForCurrentCostume(() => Main.Instance.Nui.OpenMissionsScreen());
				};
			}
        }
        else
        {
			// No costume is required, so the suit level comes from stat upgrades and the button
			// opens the stats upgrade screen.
			button.SetText(Singleton<HdLocalizationManager>.Instance.Localize("upgrade"));
            button.onClick = () => {
                Main.Instance.Nui.OpenStatsUpgradeScreen( () => Main.Instance.Nui.OpenMissionsScreen() );
            };
        }
	}

	/// <summary>
	/// A power shortfall always resolves to upgrading the equipped weapon. Leaving that screen
	/// reopens the missions screen.
	/// </summary>
	public void SetupPowerRecommendationResolver(UIMainButton button)
	{
		button.SetText(Singleton<HdLocalizationManager>.Instance.Localize("upgrade"));
        button.onClick = () => {
			Main.Instance.Nui.OpenUpgradeScreenForCurrentWeapon( () => Main.Instance.Nui.OpenMissionsScreen() );
		};
	}

    /// <summary>
    /// Looks for an owned weapon that satisfies the mission and offers to swap to it. If there is
    /// none, the button sends the player to the matching shop.
    /// </summary>
    public void SetupWeaponRecommendationResolver(UIMainButton button)
	{
        WeaponData weaponForSelect = null;

		foreach ( var weapon in Main.Instance.PlayerInfo.weapons.EnumerateWeapons() )
		{
			WeaponData data = null;
			// Owned weapons whose id is not in the data table are skipped by the null checks
			// below.
			Main.Instance.Data.weapons.TryGetValue( weapon, out data );
			// A weapon qualifies if its id is listed, or in a story mission its tier is 0 or the
			// mission tier, or in other missions its type matches needWeaponType
			// case-insensitively. Later matches overwrite earlier ones. Only the type clause also
			// demands higher attack power than the current pick.
			if (data != null && _mission.needWeaponsList.Contains(data.id) ||
				((data != null && (data.tier == 0 || data.tier == _mission.tier) && _mission.IsStory()) ||
				(data != null && data.type.ToString().ToLower() == _mission.needWeaponType.ToLower() && !_mission.IsStory() && (weaponForSelect == null || weaponForSelect.attackPower < data.attackPower))))
            {
				weaponForSelect = data;
			}
        }

		if ( weaponForSelect != null )
		{
			button.SetStyle(UIMainButton.Style.Swap);
			button.SetText(Singleton<HdLocalizationManager>.Instance.Localize("loc_swap"));
		}
		else
		{
			button.SetStyle(UIMainButton.Style.Negative);
			button.SetText(Singleton<HdLocalizationManager>.Instance.Localize("loc_go_to_store"));
		}

		// weaponForSelect is decided once, during setup; the click uses that captured pick.
		button.onClick = () =>
		{
			var equippedCostume = Main.Instance.PlayerInfo.costumes.GetEquippedCostumeData();
			if ( weaponForSelect != null )
			{
				// Equips the weapon for the currently equipped costume's type, then reselects the
				// mission.
				Main.Instance.PlayerInfo.weapons.EquipWeapon(weaponForSelect.id, equippedCostume.CostumeType);

				if (Main.Instance.Nui.screen is MissionsScreen)
				{
					((MissionsScreen)Main.Instance.Nui.screen).SelectMission(_mission, _difficulty);
				}
			}
			else
			{
                // The shop fallback follows Init's precedence: required type first, then the first
                // listed weapon, then the general weapons shop. Nothing opens if the listed weapon
                // has no shop item.
                if (!String.IsNullOrEmpty(_mission.needWeaponType))
                {
                    var weaponType = (WeaponData.Type)Enum.Parse(typeof(WeaponData.Type), _mission.needWeaponType);

                    Main.Instance.Nui.OpenShopScreenWeapons(weaponType, () => Main.Instance.Nui.OpenMissionsScreen());
                }
                else if (_mission.needWeaponsList.Count > 0)
                {
                    var shopItem = Main.Instance.ShopData.GetWeaponShopItemByWeapon(_mission.needWeaponsList[0]);

                    if (shopItem != null)
                    {
                        Main.Instance.Nui.OpenShopScreen(shopItem.id, () => Main.Instance.Nui.OpenMissionsScreen());
                    }
                }
                else
                {
                    Main.Instance.Nui.OpenShopScreenWeapons(() => Main.Instance.Nui.OpenMissionsScreen());
                }
			}
		};
	}
}
