/*
 * Holds the weapons a Human carries. AddWeapon builds each weapon from the game's weapon data,
 * parents it under a lazily created "Inventory" child of the human, hides it and records it.
 * SetCurrentWeapon then shows one weapon at a time and notifies the human. _weapons holds every
 * loaded weapon, including secondary ones. _weaponNames holds only the ids of non-secondary
 * weapons, in the order they were added, and drives cycling and range switching.
 */
using UnityEngine;
using System.Collections.Generic;

public class HumanInventory
{
	private Weapon _currentWeapon;

	/// <summary>
	/// Every loaded weapon, secondary ones included; SetCurrentWeapon only accepts members of this
	/// list.
	/// </summary>
	private List<Weapon> _weapons = new List<Weapon>();
	/// <summary>
	/// Non-secondary weapon ids in add order; cycling indexes into this list, not into _weapons.
	/// </summary>
	private List<string> _weaponNames = new List<string>();

	public HumanInventory(Human human)
	{
		mHuman = human;
	}

	public List<string> WeaponNames
	{
		get
		{
			return _weaponNames;
		}
	}

	public List<Weapon> weapons
	{
		get
		{
			return _weapons;
		}
	}

	/// <summary>
	/// Matches the id against the weapon object's name and returns null when nothing matches.
	/// </summary>
	public Weapon GetWeapon(string weaponId)
	{
		return _weapons.Find( 
			delegate(Weapon w){
				return w.name == weaponId;
			});
	}

	public Weapon GetWeapon(System.Predicate< Weapon > match)
	{
		return _weapons.Find( match);
	}

	public Weapon weapon {
		get {
			return _currentWeapon;
		}
	}
	
	/// <summary>
	/// Moves the whole inventory object to the swapped-in model so the weapons follow the visible
	/// body.
	/// </summary>
	public void OnSwapLOD(GameObject source, GameObject target) {
		if (mGameObject != null) {
			Util.SetParent(mGameObject, target);
		}
	}
	
	public void Start () {
	
	}
	/// <summary>
	/// Only acts when the current weapon's range differs. Every listed name whose range matches is
	/// equipped in turn, so the last match in list order ends up current. Names without a shop item
	/// fall back to the game's weapon data.
	/// </summary>
	public void SwitchToWeaponOfRange(WeaponData.RangeType range)
	{
		if (_currentWeapon.data.GetRange() != range)
		{
			CostumeData costumeData = Main.Instance.PlayerInfo.costumes.GetEquippedCostumeData();

			foreach(string weaponName in _weaponNames)
			{
				WeaponShopItem item = Main.Instance.ShopData.GetWeaponShopItemByWeapon(weaponName);
				if(item != null)
				{
					WeaponData weaponData = item.GetWeaponData();

					if(weaponData != null && weaponData.GetRange() == range)
					{		
						Debug.Log ("Equipped : " + item.id);
						Main.Instance.PlayerInfo.weapons.EquipWeapon(item.id, costumeData.CostumeType);
						SetCurrentWeapon(item.id);
					}
				}
				else 
				{
					WeaponData ownedData = Main.Instance.Data.weapons.ContainsKey(weaponName) ? Main.Instance.Data.weapons[weaponName] : null;
					if(ownedData != null && ownedData.GetRange() == range)
					{
						Main.Instance.PlayerInfo.weapons.EquipWeapon(weaponName, costumeData.CostumeType);
						SetCurrentWeapon(weaponName);
					}
				}
			}
		}
	}
	
	/// <summary>
	/// The loop leaves index at the current weapon's position, or at the count when none matches.
	/// For example, with 3 names and no match, index is 3: forward gives 4, which wraps to 0, and
	/// backward gives 2.
	/// </summary>
	public void SwitchToNextWeapon(bool forward) {

		int index = 0;
		foreach (string weaponName in _weaponNames)
		{
			WeaponShopItem item = Main.Instance.ShopData.GetWeaponShopItemByWeapon(weaponName);
					
			// If weapon is grandfathered weapon (no shop item)
			if(item != null) 
			{
				if (_currentWeapon != null && item.id == _currentWeapon.data.id)
				{
					break;
				}
			}
			else
			{
				WeaponData weaponData = Main.Instance.Data.weapons[weaponName];
				
				if(weaponData != null && _currentWeapon != null && weaponData.id == _currentWeapon.data.id)
				{
					break;
				}
			}

			index++;
		}


		int weaponCount = _weaponNames.Count;
		if (weaponCount > 0)	{
			
			if (forward) {
				++index;
			} else {
				--index;
			}
			// if index is beyond the end, change to the first weapon
			if (index >= weaponCount) {
				index = 0;
			}
			//if the index is before the stack then go to the end of the stack
			if (index < 0) {
				index = weaponCount-1;
			}

			string weaponToEquip = _weaponNames [index];

			//if we are in weapon trial then dont need to check if the weapon is owned
			if(Singleton< MissionManager >.Instance.CurrentMissionData.GetMissionClass() == MissionData.MissionClass.WeaponTrial || 
			   Singleton< MissionManager >.Instance.CurrentMissionData.GetMissionClass() == MissionData.MissionClass.ArnoldTrial){
				Debug.Log("Equipped Weapon for Trial: " + weaponToEquip);
				SetCurrentWeapon(weaponToEquip);
			}else{
				// Outside trials, an unbought weapon is skipped, and the current weapon stays as
				// it was.
				if(Main.Instance.PlayerInfo.weapons.EquipWeaponIfBought(weaponToEquip)){
					Debug.Log("Equipped : " + weaponToEquip);
					SetCurrentWeapon(weaponToEquip);
				}
			}
		} else {
			Debug.Log("No weapons purchased!!");
		}
	}
	
	public void SetCurrentWeapon(string weaponId) {
		SetCurrentWeapon(GetWeapon(weaponId));
	}
	
	/// <summary>
	/// Returns early for a null or destroyed weapon, or one not in _weapons. Otherwise it hides the
	/// previous weapon, shows this one and tells the human.
	/// </summary>
	public void SetCurrentWeapon(Weapon weapon) {
		if (!weapon) {
			return;
		}

		if (_weapons.IndexOf(weapon) < 0) {
			return;
		}
		
		if (_currentWeapon) {
			_currentWeapon.gameObject.SetActive(false);
		}		
			
		_currentWeapon = weapon;

		_currentWeapon.gameObject.SetActive(true);
		
		mHuman.OnSwitchWeapon(weapon);
	}
	
	public void AddWeapon(string weaponId) {
		GameObject item = LoadWeapon(weaponId);
		if (item == null) {
			return;
		}
		
		Weapon w = item.GetComponent<Weapon>();
		w.SetOwner(mHuman);

		// Only a player's primary weapons are precached.
		if(w.owner is Player && !w.isSecondary) {
			w.PrecacheWeaponModelForPlayer();
		}
		_weapons.Add(w);

		if(!w.isSecondary){
			_weaponNames.Add(weaponId);
		}

		// A player always switches to the newly added weapon; other owners only take it when
		// nothing is equipped yet.
		if(w.owner is Player){
			SetCurrentWeapon(w);
		}
		else if(weapon == null){
			SetCurrentWeapon(w);
		}
	}
	
	/// <summary>
	/// Drops the weapon only from _weapons; its id stays in _weaponNames and its object stays under
	/// the inventory.
	/// </summary>
	public void RemoveWeapon(Weapon weapon) {
		if (weapon == _currentWeapon) {
			_currentWeapon = null;
		}
		_weapons.Remove(weapon);
	}
	
	GameObject LoadWeapon(string item) {
		// Unknown ids are logged and yield null, which AddWeapon treats as nothing to add.
		if (!Main.Instance.Data.weapons.ContainsKey(item)) {
			HdDebug.Error(string.Format("no such weapon '{0}'", item));
			return null;
		}
		
		WeaponData data = Main.Instance.Data.weapons[item];
		Weapon w = data.Create();
		AttachItem(w.transform);

		return w.gameObject;
	}
	
	GameObject LoadItem(string item, string path) {
		GameObject go = Util.CreateGameObject(item, path);
		if (!go) {
			HdDebug.Error(string.Format("Failed to load {0} from {1} in HumanInventory", item, path));
			return null;
		}
		
		AttachItem(go.transform);

		return go;
	}
	
	/// <summary>
	/// Creates the inventory holder on first use. Each attached item starts inactive until
	/// SetCurrentWeapon activates it.
	/// </summary>
	void AttachItem(Transform item) {
		if (mGameObject == null) {
			mGameObject = Util.FindOrCreate(mHuman.gameObject, "Inventory");
		}
		item.SetParent(mGameObject.transform);
		
		Util.Reset(item);

		item.gameObject.SetActive(false);
	}
	
	public void SetAnyCurrentWeapon(){
		if (_weapons.Count > 0) {
			SetCurrentWeapon(_weapons[0]);
		}
	}
	
	public void Update () {
	
	}
	
	public void Destroy() {
		if (mGameObject != null) {
			GameObject.DestroyImmediate(mGameObject);
			mGameObject = null;
		}
	}

	/// <summary>
	/// Returns how many carried weapons have the given type, not a weapon.
	/// </summary>
	public int GetWeaponOfType(WeaponData.Type type){
		int count = 0;
		for (int i=0; i<weapons.Count; ++i) {
			if(weapons[i].data.type == type){
				count++;
			}
		}
		return count;
	}

	private Human mHuman;

	private GameObject mGameObject;
}
