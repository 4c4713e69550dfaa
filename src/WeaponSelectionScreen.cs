/*
 * Lets the player pick one purchased weapon per range (short, medium and long) for the equipped
 * costume, step through them with left and right buttons, and open an upgrade screen for the
 * current pick. Start sorts purchased weapons into three unlocked lists by range and then
 * reselects each weapon already in the costume's inventory. Only after that does it wire the
 * buttons, so every handler finds the lists built. Each selection is written to the player's
 * weapon inventory at once through RemoveWeaponInInventoryOfRange and AddWeaponToInventory; OK
 * only closes the screen and loads the start scene. While the screen is open, the home shows its
 * map view with map dragging turned off.
 */
using UnityEngine;

public class WeaponSelectionScreen : BaseHomeScreen
{
	/// <summary>
	/// Scene-assigned labels for the title and info text, filled from localization in Start.
	/// </summary>
	[SerializeField]
	private UILabel	_title;
	[SerializeField]
	private UILabel	_info;
	[SerializeField]
	private UITexture	_eventLogo;

	/// <summary>
	/// For each range there is a heading, an upgrade hint and the label holding the selected
	/// weapon's name, which the Select methods rewrite.
	/// </summary>
	[SerializeField]
	private UILabel	_shortRangeWeaponSelectLabel;
	[SerializeField]
	private UILabel	_medRangeWeaponSelectLabel;
	[SerializeField]
	private UILabel	_longRangeWeaponSelectLabel;
	[SerializeField]
	private UILabel	_shortRangeWeaponSelectInfo;
	[SerializeField]
	private UILabel	_medRangeWeaponSelectInfo;
	[SerializeField]
	private UILabel	_longRangeWeaponSelectInfo;
	[SerializeField]
	private UILabel	_shortRangeWeapon;
	[SerializeField]
	private UILabel	_medRangeWeapon;
	[SerializeField]
	private UILabel	_longRangeWeapon;

	[SerializeField]
	private UIMainButton	_okButton;

	/// <summary>
	/// Left steps to the previous unlocked weapon of its range and right to the next, both with
	/// wrap-around.
	/// </summary>
	[SerializeField]
	private UIMainButton	_shortRangeLeft;
	[SerializeField]
	private UIMainButton	_shortRangeRight;
	[SerializeField]
	private UIMainButton	_medRangeLeft;
	[SerializeField]
	private UIMainButton	_medRangeRight;
	[SerializeField]
	private UIMainButton	_longRangeLeft;
	[SerializeField]
	private UIMainButton	_longRangeRight;

	/// <summary>
	/// Each opens the upgrade screen for the weapon currently selected in its range.
	/// </summary>
	[SerializeField]
	private UIMainButton	_shortRangeUpgrade;
	[SerializeField]
	private UIMainButton	_medRangeUpgrade;
	[SerializeField]
	private UIMainButton	_longRangeUpgrade;


	/// <summary>
	/// Ids of the current picks. Each is null until a weapon of that range is selected, which the
	/// index search treats as index 0.
	/// </summary>
	private string	_selectedShortRangeWeaponId;
	private string	_selectedMedRangeWeaponId;
	private string	_selectedLongRangeWeaponId;

	/// <summary>
	/// Purchased weapon ids by range, in enumeration order, which is also the cycling order. They
	/// are built only in Start and are null until then.
	/// </summary>
	private System.Collections.Generic.List<string> mUnlockedShortRangeWeapons = null;
	private System.Collections.Generic.List<string> mUnlockedMedRangeWeapons = null;
	private System.Collections.Generic.List<string> mUnlockedLongRangeWeapons = null;

	/// <summary>
	/// Opens through NUIWindow and returns the screen instance it gives back.
	/// </summary>
	public static WeaponSelectionScreen Open()
	{
		return NUIWindow.Open<WeaponSelectionScreen>();
	}

	protected override bool IsWithHomeOverlay()
	{
		// return false to avoid showing normal home overlay
		return false;
	}
	
	void Awake()
	{
	}
	
	void Start()
	{
		_okButton.onClick = OnOkButtonClick;
		_okButton.SetText(Singleton< HdLocalizationManager >.Instance.Localize( "generic_ok" ));

		_title.text = Singleton< HdLocalizationManager >.Instance.Localize("loc_weapon_selection_title");
		_info.text = Singleton< HdLocalizationManager >.Instance.Localize("loc_weapon_selection_info");

		_shortRangeWeaponSelectLabel.text = Singleton< HdLocalizationManager >.Instance.Localize("loc_short_range_weapon");
		_medRangeWeaponSelectLabel.text = Singleton< HdLocalizationManager >.Instance.Localize("loc_medium_range_weapon");
		_longRangeWeaponSelectLabel.text =  Singleton< HdLocalizationManager >.Instance.Localize("loc_long_range_weapon");
		_shortRangeWeaponSelectInfo.text = Singleton< HdLocalizationManager >.Instance.Localize("loc_press_to_upgrade");
		_medRangeWeaponSelectInfo.text = Singleton< HdLocalizationManager >.Instance.Localize("loc_press_to_upgrade");
		_longRangeWeaponSelectInfo.text = Singleton< HdLocalizationManager >.Instance.Localize("loc_press_to_upgrade");

		// New lists are made each time Start runs, so nothing carries over from an earlier fill.
		mUnlockedShortRangeWeapons = new System.Collections.Generic.List<string>();
		mUnlockedMedRangeWeapons = new System.Collections.Generic.List<string>();
		mUnlockedLongRangeWeapons = new System.Collections.Generic.List<string>();

		var purchasedWeapons = Main.Instance.PlayerInfo.weapons.EnumerateWeapons();
		foreach (string weaponId in purchasedWeapons)
		{
			WeaponShopItem weaponShopItem = Main.Instance.ShopData.GetWeaponShopItemByWeapon(weaponId);
			// A weapon whose range is none of the three goes into no list and cannot be picked
			// here.
			if(weaponShopItem.GetWeaponData().GetRange() == WeaponData.RangeType.Short)
			{
				mUnlockedShortRangeWeapons.Add(weaponId);
			}
			else if(weaponShopItem.GetWeaponData().GetRange() == WeaponData.RangeType.Medium)
			{
				mUnlockedMedRangeWeapons.Add(weaponId);
			}
			else if(weaponShopItem.GetWeaponData().GetRange() == WeaponData.RangeType.Long)
			{
				mUnlockedLongRangeWeapons.Add(weaponId);
			}
		}

		var equippedCostume = Main.Instance.PlayerInfo.costumes.GetEquippedCostumeData();

		// Inventory of the equipped costume; it gives the starting pick for each range.
		var equippedWeapons = Main.Instance.PlayerInfo.weapons.EnumerateWeaponsInInventory(equippedCostume.CostumeType);
		
		foreach (string weaponId in equippedWeapons)
		{
			WeaponShopItem weaponShopItem = Main.Instance.ShopData.GetWeaponShopItemByWeapon(weaponId);
			
			// Reselecting writes the same id back to its range slot. If the inventory holds two
			// weapons of one range, the label and id field end up showing the later one.
			if(weaponShopItem.GetWeaponData().GetRange() == WeaponData.RangeType.Short)
			{
				SelectShortRangeWeapon(weaponShopItem);
			}
			else if(weaponShopItem.GetWeaponData().GetRange() == WeaponData.RangeType.Medium)
			{
				SelectMedRangeWeapon(weaponShopItem);
			}
			else if(weaponShopItem.GetWeaponData().GetRange() == WeaponData.RangeType.Long)
			{
				SelectLongRangeWeapon(weaponShopItem);
			}
		}

		// Handlers are set only after the lists and picks exist; next is true for right and false
		// for left.
		_shortRangeLeft.onClick = () => {
			SelectWeaponOfRangeType(WeaponData.RangeType.Short, false);
		};

		_shortRangeRight.onClick = () => {
			SelectWeaponOfRangeType(WeaponData.RangeType.Short, true);
		};
		
		_medRangeLeft.onClick = () => {
			SelectWeaponOfRangeType(WeaponData.RangeType.Medium, false);
		};
		_medRangeRight.onClick = () => {
			SelectWeaponOfRangeType(WeaponData.RangeType.Medium, true);
		};
		_longRangeLeft.onClick = () => {
			SelectWeaponOfRangeType(WeaponData.RangeType.Long, false);
		};
		_longRangeRight.onClick = () => {
			SelectWeaponOfRangeType(WeaponData.RangeType.Long, true);
		};

		// The upgrade buttons pass only their range; the chosen id is read when the button is
		// pressed.
		_shortRangeUpgrade.onClick = () => {
			UpgradeWeaponOfRange(WeaponData.RangeType.Short);
		};
		_medRangeUpgrade.onClick = () => {
			UpgradeWeaponOfRange(WeaponData.RangeType.Medium);
		};
		_longRangeUpgrade.onClick = () => {
			UpgradeWeaponOfRange(WeaponData.RangeType.Long);
		};
	}
	
	public void Init()
	{
	}

	/// <summary>
	/// The upgrade screen gets OnBackButtonPress as its return path. Returning reopens this screen,
	/// which runs Start again and rebuilds the lists and labels from saved player data. A range
	/// with no weapon has no tree to open.
	/// </summary>
	private void UpgradeWeaponOfRange(WeaponData.RangeType range)
	{
		// Each branch reads its range's id field at press time, so a pick changed just before is
		// the one upgraded.
		if(range == WeaponData.RangeType.Short)
		{
			WeaponShopItem weaponShopItem = Main.Instance.ShopData.GetWeaponShopItemByWeapon(_selectedShortRangeWeaponId);
			if(weaponShopItem != null)
			{
				Main.Instance.Nui.OpenUpgradeScreen(weaponShopItem, OnBackButtonPress);
			}
		}
		else if(range == WeaponData.RangeType.Medium)
		{
			WeaponShopItem weaponShopItem = Main.Instance.ShopData.GetWeaponShopItemByWeapon(_selectedMedRangeWeaponId);
			if(weaponShopItem != null)
			{
				Main.Instance.Nui.OpenUpgradeScreen(weaponShopItem, OnBackButtonPress);
			}
		}
		else if(range == WeaponData.RangeType.Long)
		{
			WeaponShopItem weaponShopItem = Main.Instance.ShopData.GetWeaponShopItemByWeapon(_selectedLongRangeWeaponId);
			if(weaponShopItem != null)
			{
				Main.Instance.Nui.OpenUpgradeScreen(weaponShopItem, OnBackButtonPress);
			}
		}
	}

	/// <summary>
	/// Updates the label and id. Then, for the equipped costume, it clears the short-range slot and
	/// adds this weapon, so the inventory changes on every step rather than on OK.
	/// </summary>
	private void SelectShortRangeWeapon(WeaponShopItem wsi)
	{
		_shortRangeWeapon.text = wsi.GetWeaponData().name;
		_selectedShortRangeWeaponId = wsi.GetWeaponData().id;
		var equippedCostume = Main.Instance.PlayerInfo.costumes.GetEquippedCostumeData();
		Main.Instance.PlayerInfo.weapons.RemoveWeaponInInventoryOfRange( WeaponData.RangeType.Short, equippedCostume.CostumeType );
		Main.Instance.PlayerInfo.weapons.AddWeaponToInventory(wsi.GetWeaponData().id, equippedCostume.CostumeType);
	}
	/// <summary>
	/// Same as the short version, for the medium label, id and range slot.
	/// </summary>
	private void SelectMedRangeWeapon(WeaponShopItem wsi)
	{
		_medRangeWeapon.text = wsi.GetWeaponData().name;
		_selectedMedRangeWeaponId = wsi.GetWeaponData().id;
		var equippedCostume = Main.Instance.PlayerInfo.costumes.GetEquippedCostumeData();
		Main.Instance.PlayerInfo.weapons.RemoveWeaponInInventoryOfRange( WeaponData.RangeType.Medium, equippedCostume.CostumeType );
		Main.Instance.PlayerInfo.weapons.AddWeaponToInventory(wsi.GetWeaponData().id, equippedCostume.CostumeType);
	}

	/// <summary>
	/// Same again for the long range.
	/// </summary>
	private void SelectLongRangeWeapon(WeaponShopItem wsi)
	{
		_longRangeWeapon.text = wsi.GetWeaponData().name;
		_selectedLongRangeWeaponId = wsi.GetWeaponData().id;
		var equippedCostume = Main.Instance.PlayerInfo.costumes.GetEquippedCostumeData();
		Main.Instance.PlayerInfo.weapons.RemoveWeaponInInventoryOfRange( WeaponData.RangeType.Long, equippedCostume.CostumeType );
		Main.Instance.PlayerInfo.weapons.AddWeaponToInventory(wsi.GetWeaponData().id, equippedCostume.CostumeType);
	}
	
	/// <summary>
	/// Nothing is saved here; picks were already written to the inventory as they were made.
	/// </summary>
	private void OnOkButtonClick()
	{
		Main.Instance.Nui.CloseCurrentScreen();	
		Main.Instance.LoadScene(Bootup_Root.StartScene);

	}
	
	/// <summary>
	/// Shows the map behind the screen and locks map dragging until OnDeactivate.
	/// </summary>
	protected override void OnActivate()
	{
		base.OnActivate();
		Home.instance.SwitchView(Home.Views.Map);
		Home.instance.mapView.mapCamera.dragEnabled = false;
		
	}
	
	protected override void OnDeactivate()
	{
		base.OnDeactivate();
		// Dragging is restored only while a Home instance still exists.
		if ( Home.instance != null )
		{
			Home.instance.mapView.mapCamera.dragEnabled = true;
		}
	}

	/// <summary>
	/// Steps through the unlocked list of a range with wrap-around. With 3 weapons and index 2,
	/// next gives 0; with index 0, previous gives 2. If the selected id is not found, the index
	/// counts as 0, so next lands on entry 1. A range with no weapon is left as it is.
	/// </summary>
	protected void SelectWeaponOfRangeType(WeaponData.RangeType range, bool next)
	{
		switch(range)
		{
		case WeaponData.RangeType.Short:
			if(mUnlockedShortRangeWeapons.Count == 0)
			{
				break;
			}
			// The loop keeps the last match. With no match, as when nothing of this range is
			// selected, the index stays 0.
			int currentShortIndex = 0;
			for(int i = 0;i<mUnlockedShortRangeWeapons.Count;i++)
			{
				if(_selectedShortRangeWeaponId == mUnlockedShortRangeWeapons[i])
				{
					currentShortIndex = i;
				}
			}

			if(next)
			{
				// With one unlocked weapon, next gives 1, which wraps to 0, so the same weapon is
				// selected and written again.
				int nextIndex = currentShortIndex + 1;
				if(nextIndex >= mUnlockedShortRangeWeapons.Count)
				{
					nextIndex = 0;
				}
				WeaponShopItem weaponShopItem = Main.Instance.ShopData.GetWeaponShopItemByWeapon(mUnlockedShortRangeWeapons[nextIndex]);
				SelectShortRangeWeapon(weaponShopItem);
			}
			else
			{
				// With no match, previous goes from 0 to -1 and wraps to the last entry.
				int prevIndex = currentShortIndex - 1;
				if(prevIndex < 0)
				{
					prevIndex = mUnlockedShortRangeWeapons.Count - 1;
				}
				WeaponShopItem weaponShopItem = Main.Instance.ShopData.GetWeaponShopItemByWeapon(mUnlockedShortRangeWeapons[prevIndex]);
				SelectShortRangeWeapon(weaponShopItem);
			}
			break;
		// Medium and long repeat the short steps over their own list, id field and Select method.
		case WeaponData.RangeType.Medium:
			if(mUnlockedMedRangeWeapons.Count == 0)
			{
				break;
			}
			int currentMedIndex = 0;
			for(int i = 0;i<mUnlockedMedRangeWeapons.Count;i++)
			{
				if(_selectedMedRangeWeaponId == mUnlockedMedRangeWeapons[i])
				{
					currentMedIndex = i;
				}
			}
			
			if(next)
			{
				int nextIndex = currentMedIndex + 1;
				if(nextIndex >= mUnlockedMedRangeWeapons.Count)
				{
					nextIndex = 0;
				}
				WeaponShopItem weaponShopItem = Main.Instance.ShopData.GetWeaponShopItemByWeapon(mUnlockedMedRangeWeapons[nextIndex]);
				SelectMedRangeWeapon(weaponShopItem);
			}
			else
			{
				int prevIndex = currentMedIndex - 1;
				if(prevIndex < 0)
				{
					prevIndex = mUnlockedMedRangeWeapons.Count - 1;
				}
				WeaponShopItem weaponShopItem = Main.Instance.ShopData.GetWeaponShopItemByWeapon(mUnlockedMedRangeWeapons[prevIndex]);
				SelectMedRangeWeapon(weaponShopItem);
			}

			break;
		case WeaponData.RangeType.Long:
			if(mUnlockedLongRangeWeapons.Count == 0)
			{
				break;
			}
			int currentLongIndex = 0;
			for(int i = 0;i<mUnlockedLongRangeWeapons.Count;i++)
			{
				if(_selectedLongRangeWeaponId == mUnlockedLongRangeWeapons[i])
				{
					currentLongIndex = i;
				}
			}
			
			if(next)
			{
				int nextIndex = currentLongIndex + 1;
				if(nextIndex >= mUnlockedLongRangeWeapons.Count)
				{
					nextIndex = 0;
				}
				WeaponShopItem weaponShopItem = Main.Instance.ShopData.GetWeaponShopItemByWeapon(mUnlockedLongRangeWeapons[nextIndex]);
				SelectLongRangeWeapon(weaponShopItem);
			}
			else
			{
				int prevIndex = currentLongIndex - 1;
				if(prevIndex < 0)
				{
					prevIndex = mUnlockedLongRangeWeapons.Count - 1;
				}
				WeaponShopItem weaponShopItem = Main.Instance.ShopData.GetWeaponShopItemByWeapon(mUnlockedLongRangeWeapons[prevIndex]);
				SelectLongRangeWeapon(weaponShopItem);
			}
			break;
		}
	}

	/// <summary>
	/// Return callback for the upgrade screen: closes the current screen and opens the weapon
	/// selection screen again.
	/// </summary>
	private void OnBackButtonPress()
	{
		Main.Instance.Nui.CloseCurrentScreen();

		Main.Instance.Nui.OpenWeaponSelectionScreen();
	}
}
