/*
 * Shows the weapon from the saved PvE event data and starts a weapon trial with it. Each time the
 * panel is enabled, it localizes the titles and refills the weapon name, attack values, bonus
 * line, texture and bullet icon. It also picks at random a weapon-trial mission whose needWeapons
 * matches the weapon's range; with no saved data it hides itself instead. The play button then
 * launches the chosen mission on Easy, unless a ControlStateController on the panel is in a state
 * other than Active.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class WeaponTrialInfoPanel : MonoBehaviour {

	public UILandingGlowButton	playButton;
	public UILabel			titleText1;
	public UILabel			titleText2;

	public UILabel			weaponNameText;
	public UILabel			attack1Text;
	public UILabel			attack2Text;
	public UILabel			weaponBonusText;
	
	public UITexture		mBulletIcon;

	private string weaponTypeText;
	
	[SerializeField] private UITexture			_WeaponTexture 			= null;
	[SerializeField] private Transform			_WeaponTextureTransform = null;

	/// <summary>
	/// Fetched in OnEnable, which on first enable runs before Start; when absent, presses are never
	/// blocked.
	/// </summary>
	private ControlStateController controlStateController;

	/// <summary>
	/// Set by SetWeaponTrialInfo and read by OnPressButton, so a press launches the mission chosen
	/// at the last enable.
	/// </summary>
	private MissionData selectedMissionData;

	// Use this for initialization
	void Start () 
	{
		playButton.SetDelegateForButtonClicked(OnPressButton,"play");

	}
	
	void OnEnable () 
	{
		controlStateController = GetComponent<ControlStateController>();

		titleText1.text = Singleton< HdLocalizationManager >.Instance.Localize("loc_wt_title1");
		titleText2.text = Singleton< HdLocalizationManager >.Instance.Localize("loc_wt_title2");

		SetWeaponTrialInfo();

		SetReward();
	}

	public void SetReward()
	{
	}

	public void SetWeaponTrialInfo()
	{
		// set the texture, bonus text, damage etc
		
		GlobalAssaultEventData sbi = Singleton< MissionManager >.Instance.GetSavedPVEEventData();
		
		if(sbi != null)
		{
			var weaponShopItem = Main.Instance.ShopData.GetWeaponShopItemByWeapon(sbi.eventWeapon);
			
			var wd = weaponShopItem.GetWeaponData();
			
			ItemTextureDownload.SetTexture(weaponShopItem, _WeaponTexture, Util.GetParent(_WeaponTexture.gameObject), false);
			
			weaponTypeText = string.Empty;
			
			// Only these two ammo types add a colored type tag after the weapon name.
			if(wd.ammunition == WeaponData.AmmoType.PLM ||
			   wd.ammunition == WeaponData.AmmoType.PLP)
			{
				weaponTypeText = string.Format("{0}( {1} )",UIUtil.GetAmmoColor(wd.ammunition),UIUtil.GetAmmoName(wd.ammunition) );

				weaponNameText.text =  string.Format("{0} {1}" , weaponShopItem.name, weaponTypeText );
			}
			else
			{
				weaponNameText.text = weaponShopItem.name;
			}
			
			// Shown across two labels, for example 120/ and 200 for attack power 120 and maximum
			// power 200.
			attack1Text.text = string.Format("{0}/",weaponShopItem.attackPower.ToString());
			attack2Text.text = weaponShopItem.powerMax.ToString();
			
			// Uses NGUI color markup around the multiplier; a weaponMod of 2 shows as 2X followed
			// by the two localized bonus strings.
			weaponBonusText.text = string.Format( "[f9BC3E]{0}X[-] {1} {2}", sbi.weaponMod, Singleton< HdLocalizationManager >.Instance.Localize("loc_wt_bonus1"), Singleton< HdLocalizationManager >.Instance.Localize("loc_wt_bonus2"));
			
			// Set bullet icon
			SetBulletIcon(weaponShopItem.GetWeaponData());
			
			// pick a random mission corresponding to the range of the weapon
			
			List<MissionData> missionData = Main.Instance.Data.missions.Values.Where(m=> m.GetMissionClass() == MissionData.MissionClass.WeaponTrial).ToList<MissionData>();
			// needWeapons is compared with the range enum's name, so a Short weapon matches
			// missions whose needWeapons is Short.
			List<MissionData> filteredMissions = missionData.FindAll(p=>p.needWeapons == wd.GetRange().ToString());
			
			// Random.Range with int arguments excludes the maximum, so with 3 matches the index is
			// 0, 1 or 2.
			if(filteredMissions.Count > 0)
				selectedMissionData = filteredMissions[UnityEngine.Random.Range(0,filteredMissions.Count)];
			else
			{
				Debug.LogError(" Error : Range of mission doesnt match the range of the weapon defined ");
				selectedMissionData = missionData[UnityEngine.Random.Range(0,missionData.Count)];
			}
		}
		else
		{
			gameObject.SetActive(false);
		}	
	}

	private void SetBulletIcon(WeaponData weaponData)
	{
		if(weaponData == null)
		{
			UIUtil.SetActive(mBulletIcon, false);
			return;
		}
		
		// The icon uses ammunitionBase, while the name tag above uses ammunition; the icon shows
		// only when SetAmmoTexture reports success.
		WeaponData.AmmoType ammunitionType = weaponData.ammunitionBase;
		bool active = UIUtil.SetAmmoTexture(mBulletIcon, ammunitionType);
		UIUtil.SetActive(mBulletIcon, active);
	}

	void OnPressButton(UIBaseButton button, string buttonID, string userInfo)
	{
		if( controlStateController != null && controlStateController.State != ControlStateController.ControlState.Active )
			return;
		
		Zenmetor.SoundManager.ISoundEffect eff_proceed = Zenmetor.SoundManager.SoundManager.Instance.GetEffect("menu_proceed");
		if(eff_proceed != null)
		{
			eff_proceed.Play();
			eff_proceed.Dispose();
		}
		
		var weaponTrialInfo = Singleton< MissionManager >.Instance.GetSavedPVEEventData();
		if(weaponTrialInfo != null)
		{
			// Needs saved event data and a non-empty scene name; the difficulty is always Easy.
			if(selectedMissionData.scene_name != string.Empty)
			{
				Singleton< MissionManager >.Instance.CurrentMissionData = selectedMissionData;
				Main.Instance.AppGame.TryGoToGameLevel( selectedMissionData, Mission.Difficulty.Easy );
			}
		}
	}
	
}
