/*
 * Drives the mission info area of the missions screen, which holds four sub-panels: mission info,
 * weapon upgrade, weapon trial and a no-mission countdown. Callers pick a sub-panel with one of
 * the SetStateFor methods or ActivateNoMissionPanel, assign SelectedMission, and then call Init or
 * the matching Set method to fill labels from that mission. Every button reports to OnPressButton,
 * which ignores presses unless the ControlStateController is Active and picks its action from the
 * userInfo string. While the no-mission root is active, Update refreshes the countdown and the
 * reset price every frame. The ResetButton case later charges that price, held in
 * noMissionResetCost.
 */
using System;
using System.Linq;
using UnityEngine;

public class MissionInfoPanel : MonoBehaviour
{
	public GameObject missionInfo;
	public GameObject weaponUpgradeInfo;
	public GameObject weaponTrialInfo;
	
	public UILabel missionTopInfo1;

	public UILabel objectiveTitle;
	public GameObject objectiveDesc1;
	public GameObject objectiveDesc2;
	
	public UITexture enemyTexture;

	public UILabel rewardTitle;
	public UILabel rewardInfo1;
	public UILabel rewardInfo2;
	
	public UISprite mapIcon;
	public UILabel typeInfo;
	
	public UISimpleButton weaponButton;
	public UILandingGlowButton playButton;
	public UIMainButton upgradeButton;
	public UIMainButton buyNewWeaponButton;
	public UILabel weaponButtonLabel;
	public UILabel playButtonLabel;
	
	
	public UILabel upgradeTopInfo1;
	public UILabel upgradeTopInfo2;
	public UILabel upgradeNotEnoughPower;
	public UITexture weaponTexture;
	public UILabelCustom weaponName;
	public UILabelCustom currentValue;
	public UILabelCustom requiredValue;
	
	
	public UILabel weaponTrialTopInfo1;
	public UILabel weaponTrialTopInfo2;
	public UITexture weaponTextureForTrial;
	public UILabelCustom weaponNameForTrial;
	public UILabelCustom attackPowerData;
	
	public UILandingGlowButton weaponTrialPlayButton;
	public UISprite bulletIcon;
	public UILabel rewardTitleForTrial;
	public UILabel rewardInfo1ForTrial;
	public UILabel rewardInfo2ForTrial;
	
	
	public GameObject noMissionRoot;
	public UILabel noMissionTitle;
	public UILabel noMissionObjetiveTitle;
	public UILabel noMissionObjetive1;
	public UILabel noMissionObjetive2;
	public UILabel noMissionTimer;
	public UILabel noMissionButtonTimer;
	public UILabel noMissionCostForReset;
	public UILandingGlowButton noMissionResetButton;

	public GameObject energy;
    public UILabel energyRequiredValue;
	
	public UISprite backgroundImage;
	
	public UILandingDownloadGlowButton downloadButton;
	
	private MissionData mSelectedMission = null;
	
	/// <summary>
	/// Label colour for whichever of the play and weapon button labels is highlighted: RGB 77/255,
	/// 1, 187/255, fully opaque.
	/// </summary>
	private UnityEngine.Color mSelectedButtonLabelColor = new UnityEngine.Color(77f/255f, 1f, 187f/255f, 1f);
	private UILandingGlowButton mPreviousButton = null;
	
    private ControlStateController controlStateController;
	/// <summary>
	/// Hard-currency price of the grind timer reset. SetNoMissionAvailable first fills it from the
	/// "cost_to_reset_timer" setting, and Update replaces it from the remaining time on each frame
	/// while the no-mission root is active. The ResetButton press charges whatever value it holds
	/// at that moment.
	/// </summary>
	private int noMissionResetCost;
	
	public GameObject storyIcon;
	public GameObject bossIcon;
	public GameObject grindIcon;
	
	public StarRatingScript starRatingScript;
	public UILabel weaponPower1;
	public UILabel weaponPower2;
	public UISprite sniperIcon;
	public UITexture equippedWeaponTexture;
	public UILandingGlowButton tutWeaponButton;
	
	public UILabel TitleText;
	
	void Start()
	{
	
		// All seven buttons share one handler, and each registers with its own GameObject name.
		// OnPressButton tells the buttons apart only by the userInfo string it receives.
		weaponButton.SetDelegateForButtonClicked(OnPressButton,weaponButton.gameObject.name);
		tutWeaponButton.SetDelegateForButtonClicked(OnPressButton,tutWeaponButton.gameObject.name);
		playButton.SetDelegateForButtonClicked(OnPressButton,playButton.gameObject.name);
		upgradeButton.SetDelegateForButtonClicked(OnPressButton,upgradeButton.gameObject.name);
		buyNewWeaponButton.SetDelegateForButtonClicked(OnPressButton,buyNewWeaponButton.gameObject.name);
		weaponTrialPlayButton.SetDelegateForButtonClicked(OnPressButton,weaponTrialPlayButton.gameObject.name);
		noMissionResetButton.SetDelegateForButtonClicked(OnPressButton,noMissionResetButton.gameObject.name);

		upgradeButton.SetText(Singleton<HdLocalizationManager>.Instance.Localize("upgrade"));
		upgradeButton.SetUpgradeIcon(true);
		buyNewWeaponButton.SetText(Singleton<HdLocalizationManager>.Instance.Localize("loc_weapons"));
		
		// Starts with the play label highlighted and the weapon label white.
		Reset();
		
		// Height divided by dpi gives the physical screen height in inches, and screens taller
		// than 2.7 inches get the background stretched to a y scale of 1271. If dpi is reported as
		// 0, the float division gives infinity, so the stretch also applies then.
		if(Screen.height/Screen.dpi > 2.7f)
		{
			Vector3 size = backgroundImage.transform.localScale;
			size.y = 1271f;
			backgroundImage.transform.localScale = size;
		}
	}

	/// <summary>
	/// Maps the selected mission's missionType string to a range. For any other string it logs an
	/// error and leaves range as the caller set it, so callers start from None.
	/// </summary>
	void GetWeaponRangeType(ref WeaponData.RangeType range)
	{
		if (SelectedMission.missionType == "ShortRange")
            range = WeaponData.RangeType.Short;
        else if (SelectedMission.missionType == "MidRange")
            range = WeaponData.RangeType.Medium;
        else if (SelectedMission.missionType == "LongRange")
            range = WeaponData.RangeType.Long;
        else
        {
            Debug.LogError("MissionData has unhandled range");
        }
	}
	
	void SetupWeaponButton()
	{
		// None stays in place when the mission type is unrecognised, and then it is passed on to
		// the weapon lookup.
		WeaponData.RangeType range = WeaponData.RangeType.None;
		GetWeaponRangeType(ref range);

		string equippedWeaponName;
		// The equipped costume's type, together with the range, decides which of the player's
		// weapons is shown.
		CostumeData costumeData = Main.Instance.Data.costumes[Main.Instance.PlayerInfo.costumes.GetEquippedCostume()];
		equippedWeaponName = Main.Instance.PlayerInfo.weapons.GetWeaponNameAccordingToRange(range,costumeData.CostumeType);
		
		WeaponData equippedData;
		Main.Instance.Data.weapons.TryGetValue(equippedWeaponName, out equippedData);
        if(equippedData == null)
        {
            Debug.LogError(string.Format("WeaponData not found for {0}",equippedWeaponName));
        }

        // If no shop item matches the name, the texture and both power labels keep their earlier
        // contents.
        var equippedShopItem = Main.Instance.ShopData.GetStoreItem(equippedWeaponName) as WeaponShopItem;
        if(equippedShopItem != null)
        {
            SetTexture(equippedShopItem, equippedWeaponTexture, weaponTexture.gameObject.GetParent());
            // The current attack power goes in the first label and the item's maximum power in the
            // second.
            weaponPower1.text = equippedShopItem.attackPower.ToString();
            weaponPower2.text = equippedShopItem.powerMax.ToString();
        }

        // The first argument is true only for PLM or PLP ammunition. Without weapon data (the
        // not-found log above) the stars keep their previous rating.
        if(equippedData != null)
        {
            starRatingScript.SetStarRating(equippedData.ammunition == WeaponData.AmmoType.PLM || equippedData.ammunition == WeaponData.AmmoType.PLP, equippedData.stars);
        }

        // Cleared first so the icon does not stay visible after a switch to a short or mid range
        // mission. Only Long range shows it.
        sniperIcon.enabled = false;
        if (range == WeaponData.RangeType.Long)
        {
            sniperIcon.enabled = true;
        }
	}
	
	void OnEnable()
	{
		// Both OnEnable and Init fetch this component. If the GameObject has none, the field is
		// null and OnPressButton lets every press through.
		controlStateController = GetComponent<ControlStateController>();
	}
	
	public void Init()
	{
		controlStateController = GetComponent<ControlStateController>();
		// The tutorial weapon button appears while a tutorial runs, or whenever the regular weapon
		// button is hidden.
		bool isTutRunning = Tutorial.IsRunning() || !weaponButton.gameObject.activeSelf;
        tutWeaponButton.gameObject.SetActive(isTutRunning);

		// mSelectedMission must be set before Init is called. SetMissionTypeInfo runs first
		// because it may show the weapon button and open the grind popup, and SetObjectiveInfo
		// also sets TitleText.
		SetMissionTypeInfo(mSelectedMission.missionClass, mSelectedMission.missionType);
		SetMissionTopInfo(mSelectedMission.Title1,mSelectedMission.Title2);
		SetObjectiveInfo(Singleton<HdLocalizationManager>.Instance.Localize("loc_objectives"), mSelectedMission.Objective1, mSelectedMission.Objective2	);
		SetReward();
	}
	
	public void Reset()
	{
		// Highlights the play label and clears the weapon label. The SelectedMission setter later
		// overwrites the play label colour.
		mPreviousButton = playButton;
		playButtonLabel.color = mSelectedButtonLabelColor;
		weaponButtonLabel.color = UnityEngine.Color.white;
	}
	
	public MissionData SelectedMission{
		get
		{
			return mSelectedMission;
		}
		set{
			// Assigning null stores null but leaves the play button in its previous state. A
			// completed mission disables play and greys its label, and any other mission enables
			// it with a white label.
			mSelectedMission = value;
			if(mSelectedMission != null)
			{
				if(Main.Instance.PlayerInfo.missions.IsMissionCompleted(mSelectedMission.id))
				{
					playButton.isDisabled = true;
					playButtonLabel.color = UnityEngine.Color.grey;
				}
				else
				{
					playButton.isDisabled = false;
					playButtonLabel.color = UnityEngine.Color.white;
				}
			}
		}
	}
	
	public void SetStateForMissionInfo(bool isMissionDownloaded)
	{
		// Shows the mission sub-panel along with the play button's container, and hides the
		// download button's container and the other three sub-panels.
		missionInfo.SetActive(true);
		playButton.transform.parent.gameObject.SetActive(true);
		downloadButton.transform.parent.gameObject.SetActive(false);
		weaponUpgradeInfo.SetActive(false);
		weaponTrialInfo.SetActive(false);	
		noMissionRoot.SetActive(false);
		
		// The regular weapon button is hidden only when the menu tutorial has finished and a
		// tutorial is still running.
		if(Tutorial.IsMenuTutorialFinished() && Tutorial.IsRunning())
			weaponButton.gameObject.SetActive(false);
		else
			weaponButton.gameObject.SetActive(true);
		
		bool isTutRunning = Tutorial.IsRunning();
		tutWeaponButton.gameObject.SetActive(isTutRunning);
			
	}
	
	public void SetStateForWeaponInfo()
	{
		// This and the next two state methods each switch on exactly one of the four sub-panel
		// roots and switch off the other three. They leave the play and download containers
		// untouched.
		missionInfo.SetActive(false);
		weaponUpgradeInfo.SetActive(true);
		weaponTrialInfo.SetActive(false);	
		noMissionRoot.SetActive(false);
	}
	
	public void SetStateForWeaponTrail()
	{
		missionInfo.SetActive(false);
		weaponUpgradeInfo.SetActive(false);
		weaponTrialInfo.SetActive(true);	
		noMissionRoot.SetActive(false);
	}
	
	public void ActivateNoMissionPanel()
	{
		noMissionRoot.SetActive(true);
		missionInfo.SetActive(false);
		weaponUpgradeInfo.SetActive(false);
		weaponTrialInfo.SetActive(false);	
	}
	
	public void SetMissionTopInfo(string topInfo1, string topInfo2)
	{
		// Only the first title key is localized and shown.
		missionTopInfo1.text = Singleton<HdLocalizationManager>.Instance.Localize(topInfo1);
	}
	
	public void SetObjectiveInfo(string title,  string info1,  string info2)
	{
		// A row is shown only when its key is non-null and non-empty. Its label is still given the
		// localized text while hidden.
		objectiveDesc1.SetActive(!string.IsNullOrEmpty(info1));
		objectiveDesc2.SetActive(!string.IsNullOrEmpty(info2));

		UILabelCustom label = objectiveDesc1.GetComponentInChildren<UILabelCustom>();
		if(label != null)
		{
			label.text = Singleton<HdLocalizationManager>.Instance.Localize(info1);
		}

		label = objectiveDesc2.GetComponentInChildren<UILabelCustom>();
		if(label != null)
		{
			label.text = Singleton<HdLocalizationManager>.Instance.Localize(info2);
		}

        // The title is first chosen by range and then overridden by mission class. A boss mission
        // always ends with the boss title whatever its range, and Story or Grind replace the range
        // title. When nothing matches, TitleText keeps its previous text.
        if (mSelectedMission.missionType.Equals("LongRange"))
        {
			TitleText.text = Singleton<HdLocalizationManager>.Instance.Localize("loc_long_mission");
        }
        else if (mSelectedMission.missionType.Equals("ShortRange"))
        {
			TitleText.text = Singleton<HdLocalizationManager>.Instance.Localize("loc_short_mission");
        }
        else if (mSelectedMission.missionType.Equals("MidRange"))
        {
			TitleText.text = Singleton<HdLocalizationManager>.Instance.Localize("loc_mid_mission");
        } 

        if (mSelectedMission.isBossMission == 1)
        {
			TitleText.text = Singleton<HdLocalizationManager>.Instance.Localize("loc_boss_mission_InfoPanel");
        }
        else if (mSelectedMission.missionClass.Equals("Story"))
        {
            TitleText.text = Singleton<HdLocalizationManager>.Instance.Localize("loc_story_mission_infoPanel");
        }
        else if (mSelectedMission.missionClass.Equals("Grind"))
        {
            TitleText.text = Singleton<HdLocalizationManager>.Instance.Localize("loc_grind_mission_infoPanel");
        }
	}
	
	 public void SetEnergyRequirement(int energyrequired)
	{
        // Zero hides the energy block. Any other value, negative included, is shown as a number.
        if (energyrequired == 0)
        {
            energy.SetActive(false);
            return;
        }

        energy.SetActive(true);
        energyRequiredValue.text = energyrequired.ToString();
	} 
	
	public void SetReward()
	{
		// Each of the two slots shows at most one reward, picked by priority: slot 1 takes XP and
		// then RP, and slot 2 takes SC and then HC. int.TryParse sets 0 for unparsable text, so
		// such a field counts as no reward. For example, rewardXp "0" with rewardRp "250" makes
		// slot 1 show RP 250, and a slot with no positive value is hidden.
		int rewardAmount = 0;
		int.TryParse(mSelectedMission.rewardXp, out rewardAmount);
		if(rewardAmount > 0)
		{
			rewardInfo1.gameObject.SetActive(true);
			AddRewardAnimations(rewardInfo1, Singleton<HdLocalizationManager>.Instance.Localize("loc_xp"), rewardAmount, .1f);
		}	
		else
		{
			int.TryParse(mSelectedMission.rewardRp, out rewardAmount);
		 	if(rewardAmount > 0)
			{
				rewardInfo1.gameObject.SetActive(true);
				AddRewardAnimations(rewardInfo1, UIUtil.FormatRpCurrencyString(rewardAmount,true), 0.5f);
			}	
			else
				rewardInfo1.gameObject.SetActive(false);
		}
		
		int.TryParse(mSelectedMission.rewardSc, out rewardAmount);
		if(rewardAmount > 0)
		{
			rewardInfo2.gameObject.SetActive(true);
			AddRewardAnimations(rewardInfo2, UIUtil.FormatScCurrencyString(rewardAmount,true), 0.5f);
		}	
		else
		{
			int.TryParse(mSelectedMission.rewardHc, out rewardAmount);
		 	if(rewardAmount > 0)
			{
				rewardInfo2.gameObject.SetActive(true);
				AddRewardAnimations(rewardInfo2, UIUtil.FormatHcCurrencyString(rewardAmount,true), 0.5f);
			}	
			else
				rewardInfo2.gameObject.SetActive(false);
		}
	}
	
	void AddRewardAnimations(UILabel label, string prefix, int amount, float rewardsDelay)
	{
		// Joins the prefix and the formatted amount with one space, for example the localized XP
		// word followed by the amount.
		AddRewardAnimations(label, prefix + " " + HdUtils.GetStringForCostAmount(amount), rewardsDelay);
	}
	
	void AddRewardAnimations(UILabel label, string text, float rewardsDelay)
	{
		// Only sets the label text and runs no animation.
		label.text = text;
	}
	
	public void SetMissionTypeInfo(string missionClass, string missionType)
	{
		string mapIconName = string.Empty;
        string typeText = string.Empty;
		
        // All three class icons are hidden first, so only the one matching this mission is shown
        // afterwards.
        storyIcon.SetActive(false);
        bossIcon.SetActive(false);
        grindIcon.SetActive(false);

        if (missionType.Equals("ShortRange"))
        {
            mapIconName = "mission_shot_gun";
            typeText = "ShortRange";
        }
        else if (missionType.Equals("MidRange"))
        {
            mapIconName = "mission_mid_gun";
            typeText = "MidRange";
        }
        else if(missionType.Equals("LongRange"))
        {
            mapIconName ="mission_long_gun";
            typeText = "LongRange";
        }

        // Boss takes priority over Story. Either one hides the map icon and replaces the range
        // sprite name and type key.
        if (mSelectedMission.isBossMission == 1)
        {
            bossIcon.SetActive(true);
            if(mapIcon != null)
            {
                UIUtil.SetActive(mapIcon, false);
            }
            mapIconName = "icon_skull_red_eyes";
            typeText = "loc_boss_mission";
        }
        else if (mSelectedMission.missionClass.Equals("Story"))
        {
            storyIcon.SetActive(true);
            if(mapIcon != null) 
            {
                UIUtil.SetActive(mapIcon, false);
            }
            mapIconName = "icon_skull_";
            typeText = "loc_story_mission";
        }

        // Checked after boss and story, so a Grind mission keeps its sprite name but replaces the
        // type key and hides the map icon.
        if (mSelectedMission.missionClass == "Grind")
        {
            UIUtil.SetActive(mapIcon, false);
            grindIcon.SetActive(true);
            typeText = "loc_grind";
        }
		
        if (mapIcon != null)
        {
			mapIcon.spriteName = mapIconName;
        }
        if(typeInfo != null)
        {
			typeInfo.text = Singleton<HdLocalizationManager>.Instance.Localize(typeText);
        }
		
        
        // This popup is shown once per player. The flag is set only inside the popup's callback,
        // so every call repeats the popup until that callback has run. The shop overlay is closed
        // first so the popup is not layered under it.
        if(!Main.Instance.PlayerInfo.stats.grindFirstClickPopopShown && mSelectedMission != null && mSelectedMission.missionClass == "Grind")
        {
            Main.Instance.Nui.CloseShopOverlay();

            TutorialInfoPopup popup = TutorialInfoPopup.Open();
            popup.Init(Singleton<HdLocalizationManager>.Instance.Localize("Tutorial_Grind_Title_1"), Singleton<HdLocalizationManager>.Instance.Localize("Tutorial_Grind_Text_1"), 
			Singleton<HdLocalizationManager>.Instance.Localize("generic_ok"), Tutorial.Speakers.Kim, 
            delegate()
            {
                Main.Instance.PlayerInfo.stats.grindFirstClickPopopShown = true;
            });
        }
		
		// The weapon button is shown and filled unless the tutorial is in its second state.
		if(!Tutorial.IsRunning() || Main.Instance.Tutorial.state.name != Tutorial.SecondStateName)
		{
			weaponButton.gameObject.SetActive(true);
			SetupWeaponButton();
		}
	}

	public void SetUpgradeInfo(string titleKey1, string titleKey2, MissionData missionData)
	{
		upgradeTopInfo1.text = Singleton<HdLocalizationManager>.Instance.Localize(titleKey1);
		upgradeTopInfo2.text = Singleton<HdLocalizationManager>.Instance.Localize(titleKey2);
		
	
		//if equipped weapon is not the required one, show the best weapon from this range
		string weaponName = missionData.needWeaponsList[0];
		bool hasDesiredWeapon = Main.Instance.PlayerInfo.weapons.HasWeapon(weaponName);
		if (!hasDesiredWeapon)
		{
			WeaponData.RangeType desiredWeapon;
			HdUtils.stringToEnum<WeaponData.RangeType>(missionData.needWeaponsList[0], out desiredWeapon);
			CostumeData equippedCostumeData = Main.Instance.PlayerInfo.costumes.GetEquippedCostumeData();
            weaponName = Main.Instance.PlayerInfo.weapons.GetWeaponNameAccordingToRange(desiredWeapon,equippedCostumeData.CostumeType);
		}
		
		WeaponData weaponData = null;
		Main.Instance.Data.weapons.TryGetValue(weaponName, out weaponData);
		
		WeaponShopItem weaponShopItem = Main.Instance.ShopData.GetWeaponShopItemByWeapon(weaponName);
		// If either the weapon data or the shop item is missing, the texture, name and value
		// labels keep their earlier contents.
		if(weaponData != null && weaponShopItem != null)
		{
			SetTexture(weaponShopItem, weaponTexture, weaponTexture.gameObject.GetParent());
			this.weaponName.text = Singleton<HdLocalizationManager>.Instance.Localize(weaponShopItem.name);
			currentValue.text = weaponData.attackPower.ToString();
			requiredValue.text = missionData.attackRequirement.ToString();
			
			//this is when is not enough to be maxed and is the strongest weapon
			if(weaponShopItem.powerMax < missionData.attackRequirement)
			{
				upgradeTopInfo1.text = Singleton<HdLocalizationManager>.Instance.Localize("loc_strong_weapon_required");
				UIUtil.SetActive(upgradeNotEnoughPower,true);
				upgradeNotEnoughPower.text = Singleton<HdLocalizationManager>.Instance.Localize("loc_Weapon_not_enough_max_power");
	
				buyNewWeaponButton.gameObject.SetActive(true);
				upgradeButton.gameObject.SetActive(false);
			}
			else
			{
				UIUtil.SetActive(upgradeNotEnoughPower,false);
				buyNewWeaponButton.gameObject.SetActive(false);
				upgradeButton.gameObject.SetActive(true);
			}
			
		}
	}
	
	private void SetTexture(BaseShopItem item, UITexture texture, GameObject parent)
	{
		// Delegates to ItemTextureDownload, which places the texture under the given parent.
		ItemTextureDownload.SetTexture(item, texture, parent, true);
	}
	
	//The Weapon name and texture are not been downloaded, are using load
	public void SetWeaponTrialInfo(string titleKey1, string titleKey2, MissionData missionData)
	{	
		weaponTrialTopInfo1.text = Singleton<HdLocalizationManager>.Instance.Localize(titleKey1);
		weaponTrialTopInfo2.text = Singleton<HdLocalizationManager>.Instance.Localize(titleKey2);

		//if equipped weapon is not the required one, show the best weapon from this range
		string weaponName = missionData.needWeaponsList[0];
		bool hasDesiredWeapon = Main.Instance.PlayerInfo.weapons.HasWeapon(weaponName);
		if (!hasDesiredWeapon)
		{
			WeaponData.RangeType desiredWeapon;
			HdUtils.stringToEnum<WeaponData.RangeType>(missionData.needWeaponsList[0], out desiredWeapon);
			CostumeData equippedCostumeData = Main.Instance.PlayerInfo.costumes.GetEquippedCostumeData();
            weaponName = Main.Instance.PlayerInfo.weapons.GetWeaponNameAccordingToRange(desiredWeapon,equippedCostumeData.CostumeType);
		}
		
		WeaponData weaponData = null;
		Main.Instance.Data.weapons.TryGetValue(weaponName, out weaponData);
		
		WeaponShopItem weaponShopItem = Main.Instance.ShopData.GetWeaponShopItemByWeapon(weaponName);
		if(weaponData != null && weaponShopItem != null)
		{
			// Uses the shop item's imageTexture directly, not the ItemTextureDownload path that
			// the other panels use.
			weaponTextureForTrial.mainTexture = weaponShopItem.imageTexture;
			weaponNameForTrial.text = Singleton<HdLocalizationManager>.Instance.Localize(weaponData.name);
			// Shows the localized prefix followed by current/maximum power, for example 80/120.
			attackPowerData.text = Singleton<HdLocalizationManager>.Instance.Localize("loc_attack ") + weaponShopItem.attackPower + "/" + weaponShopItem.powerMax;
		}
		
		int rewardAmount = 0;
		
		// Unlike SetReward, slot 1 here shows only XP and has no RP fallback. Slot 2 still takes
		// SC and then HC.
		int.TryParse(missionData.rewardXp, out rewardAmount);
		if(rewardAmount > 0)
		{
			rewardInfo1ForTrial.gameObject.SetActive(true);
			AddRewardAnimations(rewardInfo1ForTrial, Singleton<HdLocalizationManager>.Instance.Localize("loc_xp"), rewardAmount, .1f);
		}	
		else
		{
			rewardInfo1ForTrial.gameObject.SetActive(false);
		}
		
		int.TryParse(missionData.rewardSc, out rewardAmount);
		if(rewardAmount > 0)
		{
			rewardInfo2ForTrial.gameObject.SetActive(true);
			AddRewardAnimations(rewardInfo2ForTrial, UIUtil.FormatScCurrencyString(rewardAmount,true), 0.5f);
		}	
		else
		{
			int.TryParse(missionData.rewardHc, out rewardAmount);
		 	if(rewardAmount > 0)
			{
				rewardInfo2ForTrial.gameObject.SetActive(true);
				AddRewardAnimations(rewardInfo2ForTrial, UIUtil.FormatHcCurrencyString(rewardAmount,true), 0.5f);
			}	
			else
				rewardInfo2ForTrial.gameObject.SetActive(false);
		}
	}
	
	public void SetNoMissionAvailable()
	{
		noMissionObjetiveTitle.text = Singleton<HdLocalizationManager>.Instance.Localize("loc_mission_info_wait_for_mission_title");
		noMissionObjetive1.text = Singleton<HdLocalizationManager>.Instance.Localize("loc_mission_info_wait_for_mission_message");
		noMissionObjetive2.text = Singleton<HdLocalizationManager>.Instance.Localize("loc_mission_info_wait_for_mission_hint");

		//update time when entering
		TimeSpan timeSpan = Main.Instance.PlayerInfo.missions.TimeToNextGrindMission(MissionsScreen.CurrentTier);
		noMissionTimer.text = string.Format("{0:00}:{1:00}:{2:00}", timeSpan.Hours, timeSpan.Minutes, timeSpan.Seconds); 

		// This starting price from settings is shown only until Update, which replaces it from the
		// remaining time on its next frame while the no-mission root is active.
		noMissionResetCost = (int) Main.Instance.Settings.GetFloat("cost_to_reset_timer").Value;
		noMissionCostForReset.text = UIUtil.FormatHcCurrencyString(noMissionResetCost,true);

	}
	
	public void SetEnemyTexture(string path)
	{
		// A null or empty path hides the enemy image. Otherwise the texture is loaded from
		// Resources with the path as given.
		if (!string.IsNullOrEmpty(path))
		{
			enemyTexture.gameObject.SetActive(true);
			Texture texture = Resources.Load(path) as Texture;
			UIUtil.SetTexture(enemyTexture, texture);
			enemyTexture.color = Color.white;
		}
		else
		{
			enemyTexture.gameObject.SetActive(false);
		}
	}
	
	void Update()
	{
		// Runs only while the no-mission root is active. A negative remaining time is clamped to 0
		// before the hard-currency price is computed.
		if(noMissionRoot.activeSelf)
		{
			TimeSpan timeSpan = Main.Instance.PlayerInfo.missions.TimeToNextGrindMission(MissionsScreen.CurrentTier);
			noMissionTimer.text = string.Format("{0:00}:{1:00}:{2:00}", timeSpan.Hours, timeSpan.Minutes, timeSpan.Seconds); 
			noMissionButtonTimer.text = string.Format("{0:00}:{1:00}:{2:00}", timeSpan.Hours, timeSpan.Minutes, timeSpan.Seconds); 
			double totalSecondsToExpire = timeSpan.TotalSeconds;
			noMissionResetCost = HdUtils.GetInstantHCforTime(totalSecondsToExpire > 0 ? totalSecondsToExpire : 0);
			noMissionCostForReset.text = UIUtil.FormatHcCurrencyString(noMissionResetCost,true);
		} 
	}

	private void OnPressButton(UIBaseButton button, string buttonID, string userInfo)
	{
		// Presses are dropped while the control state is anything other than Active.
		if(controlStateController != null)
		{
			if (controlStateController.State != ControlStateController.ControlState.Active)
				return;
		}
		
		// Each case picks a sound, which plays after the switch. PlayButton plays its own sound
		// inside its case. A userInfo that matches no case does nothing.
		Zenmetor.SoundManager.ISoundEffect sound = null;
			
		switch(userInfo)
		{
			case "WeaponTrialPlayButton":
				// The game level is entered only when the mission names a scene, and always at
				// Easy difficulty.
				if(mSelectedMission.scene_name != string.Empty)
                {
                    Main.Instance.AppGame.TryGoToGameLevel(mSelectedMission, Mission.Difficulty.Easy);
                }

				playButtonLabel.color = UnityEngine.Color.white;
				weaponButtonLabel.color = mSelectedButtonLabelColor;
				sound = Zenmetor.SoundManager.SoundManager.Instance.GetEffect("generic_button_tap");
				break;
			case "PlayButton":
				// Pressing play on a completed mission does nothing and plays no sound.
				if(!Main.Instance.PlayerInfo.missions.IsMissionCompleted(mSelectedMission.id))
				{
					sound = Zenmetor.SoundManager.SoundManager.Instance.GetEffect("menu_proceed");
					if(sound!=null)
					{
					    sound.Play();
					    sound.Dispose();
					}
					
					if(mSelectedMission.scene_name != string.Empty)
                    {
                        Main.Instance.AppGame.TryGoToGameLevel(mSelectedMission, Mission.Difficulty.Easy);
                    }
					playButtonLabel.color = mSelectedButtonLabelColor;
					weaponButtonLabel.color = UnityEngine.Color.white;
				}
				break;
			case "EquippedWeaponButton":
				playButtonLabel.color = UnityEngine.Color.white;
				weaponButtonLabel.color = mSelectedButtonLabelColor;
                // During the tutorial's second state, the shop opens on a fixed long range item
                // and returns to the missions screen afterwards. Otherwise the upgrade screen
                // opens.
                if (Tutorial.IsRunning() && Main.Instance.Tutorial.state.name == Tutorial.SecondStateName)
                {
                    Main.Instance.Nui.OpenShopScreenAndSelectItem("WeaponLongRange", "SR_T1_DU_SRT1DU", Main.Instance.Nui.OpenMissionsScreen);
                }
                else
                {
                    OpenUpgradeScreen();
                }
				sound = Zenmetor.SoundManager.SoundManager.Instance.GetEffect("generic_button_tap");
				break;
			case "TutWeaponButton":
                if (Tutorial.IsRunning() && Main.Instance.Tutorial.state.name == Tutorial.SecondStateName)
                {
                    Main.Instance.Nui.OpenShopScreenAndSelectItem("WeaponLongRange", "SR_T1_DU_SRT1DU", Main.Instance.Nui.OpenMissionsScreen);
                }
                else
                {
                    OpenUpgradeScreen();
                }
				sound = Zenmetor.SoundManager.SoundManager.Instance.GetEffect("generic_button_tap");
				break;
			case "UpgradeButton":
				OpenUpgradeScreen();
				sound = Zenmetor.SoundManager.SoundManager.Instance.GetEffect("generic_button_tap");
				break;
			case "BuyWeaponsButton":
				
				WeaponData.RangeType range = WeaponData.RangeType.Long;
				float power = 0.0f;
				// Only the range is used here. The shop category is built from it, so Long gives
				// "WeaponLongRange". The weapon to select is looked up by the mission's attack
				// requirement.
				SelectedMission.GetWeaponRequirement(out range,out power);
				string weaponId = SelectedMission.GetWeaponWithRequiredPower(range, SelectedMission.attackRequirement);
                Main.Instance.Nui.OpenShopScreenAndSelectItem("Weapon" + range.ToString() + "Range", weaponId, Main.Instance.Nui.OpenMissionsScreen);
				
				sound = Zenmetor.SoundManager.SoundManager.Instance.GetEffect("generic_button_tap");
				break;
			case "ResetButton":
				// Charges the price most recently computed by Update. In order, the tier's grind
				// timer is reset, grind missions are stacked, the money is spent, the player data
				// is saved at once and the grind info is refreshed.
				int cost = noMissionResetCost;
				if (Main.Instance.PlayerInfo.stats.hardCurrency >= cost)
				{
					playButtonLabel.color = UnityEngine.Color.white;
					Main.Instance.PlayerInfo.missions.ResetGrindMissionTime(MissionsScreen.CurrentTier);
					Singleton<MissionManager>.Instance.StackGrindMissions(MissionsScreen.CurrentTier);
					Main.Instance.PlayerInfo.stats.SpendMoney("hard", cost, "Grind Timer", "Missions");
					Main.Instance.PlayerInfo.SaveImmediate();
					(Main.Instance.Nui.screen as MissionsScreen).RefreshGrindInfo();
				}
				else
				{
					// Without enough hard currency nothing is reset, and the not-enough-money
					// prompt shows the price.
					Main.Instance.Nui.ShowNotEnoughMoney("hard",cost);

				}
				sound = Zenmetor.SoundManager.SoundManager.Instance.GetEffect("generic_button_tap");
				break;
		}

		// PlayButton is excluded because its case already played and disposed its own sound. The
		// sound is disposed after Play is called.
		if(sound!=null && userInfo != "PlayButton")
		{
		    sound.Play();
		    sound.Dispose();
		}
	}
	
	/// <summary>
	/// When the mission lists no needed weapon, the player's weapon for the mission's range is
	/// used. Otherwise the first listed weapon is used. When the player has no such weapon, the
	/// upgrade screen is not opened.
	/// </summary>
	private void OpenUpgradeScreen()
	{
		string weaponName = null;
		// An empty needed list means the weapon comes from the mission's range and the equipped
		// costume.
		if (SelectedMission.needWeaponsList.Count <= 0)
		{
			WeaponData.RangeType range = WeaponData.RangeType.None;
			GetWeaponRangeType(ref range);
			CostumeData equippedCostumeData = Main.Instance.Data.costumes[Main.Instance.PlayerInfo.costumes.GetEquippedCostume()];
			weaponName = Main.Instance.PlayerInfo.weapons.GetWeaponNameAccordingToRange(range,equippedCostumeData.CostumeType);
		}
		else
		{
			weaponName = SelectedMission.needWeaponsList[0];
		}
			
			
		WeaponShopItem weaponShopItem = Main.Instance.ShopData.GetWeaponShopItemByWeapon(weaponName);
		
		// When no shop item matches the name and the mission lists a needed weapon, the first
		// needed entry is read as a range name and the player's weapon for that range is used.
		if(weaponShopItem == null && SelectedMission.needWeaponsList.Count > 0)
		{
			//if equipped weapon is not the required one, show the best weapon from this range
			WeaponData.RangeType desiredWeaponRange;
			HdUtils.stringToEnum<WeaponData.RangeType>(SelectedMission.needWeaponsList[0], out desiredWeaponRange);	
			CostumeData equippedCostume = Main.Instance.PlayerInfo.costumes.GetEquippedCostumeData();
            weaponName = Main.Instance.PlayerInfo.weapons.GetWeaponNameAccordingToRange(desiredWeaponRange, equippedCostume.CostumeType);
		}
			
		// Looked up again so that the name chosen by the range fallback is the one that counts.
		weaponShopItem = Main.Instance.ShopData.GetWeaponShopItemByWeapon(weaponName);
		// Without a weapon of that range there is no tree to open.
		if(weaponShopItem == null)
		{
			return;
		}
		
		// The requirement check and the needed power come from MissionManager's current mission,
		// not from SelectedMission. When the requirement is unmet, the upgrade screen opens with
		// that power target, and closing it returns to the missions screen and shows an
		// interstitial ad. Otherwise the plain upgrade screen opens and returns to the missions
		// screen.
		if (!Singleton<MissionManager>.Instance.CurrentMissionData.IsRequirementFullfilled())
		{
			float powerNeeded = Singleton<MissionManager>.Instance.CurrentMissionData.attackRequirement;
			Main.Instance.Nui.OpenUpgradeScreenForMission(powerNeeded, weaponShopItem, delegate()
			{
				Main.Instance.Nui.OpenMissionsScreen();
                Singleton<PluginManager>.Instance.Mopub.ShowInterstitial(PluginMopub.PrefetchType.UpgradeScreenToMissions);
			});
		}
		else
		{
			Main.Instance.Nui.OpenUpgradeScreen(weaponShopItem, Main.Instance.Nui.OpenMissionsScreen);
		}
	}
}
