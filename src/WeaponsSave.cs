/*
 * Persists the player's weapon state as XML dictionaries keyed by weapon name. This covers owned
 * weapons, collected part counts, an inventory per costume type, secondary weapons and shop entry
 * times. The nested Controller holds the operations, checking names against Main.Instance.Data;
 * AddWeapon, AddWeaponParts and the equip methods set flush. CheckPersistence repairs a loaded
 * save, and code reading the equipped weapon's data relies on it having run. Each inventory add
 * re-sorts that costume's inventory to at most one weapon per range, ordered short, medium, long.
 */
using System;
using System.Collections.Generic;
using System.Linq;

public class WeaponsSave : BaseSave<WeaponsSave, WeaponsSave.Controller>
{
	public string equippedWeapon;

	/// <summary>
	/// Owned weapons; AddWeapon stores 1, so only the keys carry meaning.
	/// </summary>
	public XmlDictionary<string, int> weapons = new XmlDictionary<string, int>();

	public XmlDictionary<string, int> weaponPartsData = new XmlDictionary<string, int>();

	public XmlDictionary<string, int> weaponsInInventory = new XmlDictionary<string, int>();

	public XmlDictionary<string, int> weaponsInArnoldInventory = new XmlDictionary<string, int>();

	public XmlDictionary<string, int> weaponsInT800Inventory = new XmlDictionary<string, int>();

	public XmlDictionary<string, int> secondaryWeaponsInInventory = new XmlDictionary<string, int>();

	/// <summary>
	/// Entry times stored as DateTime.ToString text and read back with DateTime.Parse, both in the
	/// current culture's format.
	/// </summary>
	public XmlDictionary<string, string> weaponShopEntryTime = new XmlDictionary<string, string>();

	public class Controller : BaseController
	{
		/// <summary>
		/// Starts as an empty delegate so the equip methods can invoke it with no subscribers.
		/// </summary>
		public Action<string> onWeaponEquipped = delegate
		{
		};

		/// <summary>
		/// Repairs a loaded save in this order. It drops owned weapons missing from game data,
		/// grants start unlocks, and slots any start short, medium or long weapon not yet owned. It
		/// then fixes the equipped weapon, sorts the Player inventory, and moves off a weapon that
		/// IsLockedByDLC reports locked. The equipped fallback takes the first owned key, so at
		/// least one weapon must be owned by then.
		/// </summary>
		public void CheckPersistence()
		{
			Data data = Main.Instance.Data;
			// Iterates a copy of the keys so entries can be removed inside the loop.
			foreach (string key in new List<string>(_save.weapons.Keys))
			{
				if (!data.weapons.ContainsKey(key))
				{
					_save.weapons.Remove(key);
				}
			}
			string[] unlockedWeaponsOnStart = Main.Instance.Data.common.GetUnlockedWeaponsOnStart();
			if (unlockedWeaponsOnStart != null && unlockedWeaponsOnStart.Length > 0)
			{
				string[] array = unlockedWeaponsOnStart;
				foreach (string item in array)
				{
					AddWeapon(item);
				}
			}
			CommonData common = Main.Instance.Data.common;
			// Only unowned start weapons are slotted, so a weapon the player already owns is not
			// pushed back into the inventory.
			if (!string.IsNullOrEmpty(common.startShortRangeWeapon) && !_save.weapons.ContainsKey(common.startShortRangeWeapon))
			{
				AddWeaponToInventory(common.startShortRangeWeapon, CostumeData.eCostumeType.Player);
			}
			if (!string.IsNullOrEmpty(common.startMediumRangeWeapon) && !_save.weapons.ContainsKey(common.startMediumRangeWeapon))
			{
				AddWeaponToInventory(common.startMediumRangeWeapon, CostumeData.eCostumeType.Player);
			}
			if (!string.IsNullOrEmpty(common.startLongRangeWeapon) && !_save.weapons.ContainsKey(common.startLongRangeWeapon))
			{
				AddWeaponToInventory(common.startLongRangeWeapon, CostumeData.eCostumeType.Player);
			}
			// The first check replaces an empty name or one gone from game data; the second
			// replaces a name that has data but is not owned.
			if (string.IsNullOrEmpty(_save.equippedWeapon) || !data.weapons.ContainsKey(_save.equippedWeapon))
			{
				_save.equippedWeapon = _save.weapons.First().Key;
			}
			if (!_save.weapons.ContainsKey(_save.equippedWeapon))
			{
				_save.equippedWeapon = _save.weapons.First().Key;
			}
			RearrangeInventoryInOrder_Short_Med_Long_Range(CostumeData.eCostumeType.Player);
			MakeSureEquippedWeaponAvailableByDLC();
		}

		/// <summary>
		/// Needs the equipped name to exist in Data.weapons. If that weapon is locked, equips the
		/// first owned weapon that has data and is not locked; if none qualifies, the locked weapon
		/// stays equipped.
		/// </summary>
		public void MakeSureEquippedWeaponAvailableByDLC()
		{
			Data data = Main.Instance.Data;
			if (!data.weapons[_save.equippedWeapon].IsLockedByDLC())
			{
				return;
			}
			foreach (string key in _save.weapons.Keys)
			{
				if (data.weapons.ContainsKey(key) && !data.weapons[key].IsLockedByDLC())
				{
					EquipWeapon(key, CostumeData.eCostumeType.Player);
					break;
				}
			}
		}

		/// <summary>
		/// Arnold and T800 have their own inventories; every other costume type shares
		/// weaponsInInventory.
		/// </summary>
		private XmlDictionary<string, int> GetWeaponInventoryOfType(CostumeData.eCostumeType skin)
		{
			switch (skin)
			{
			case CostumeData.eCostumeType.Arnold:
				return _save.weaponsInArnoldInventory;
			case CostumeData.eCostumeType.T800:
				return _save.weaponsInT800Inventory;
			default:
				return _save.weaponsInInventory;
			}
		}

		/// <summary>
		/// Arnold is seeded from the Player's short, medium and long weapons, and T800 from
		/// Arnold's, so Arnold is filled first for a fresh T800 to copy it. A range with no weapon
		/// yields an empty name, which AddWeaponToInventory ignores.
		/// </summary>
		public void PopulateArnoldAndT800InventoryIfEmpty()
		{
			if (_save.weaponsInArnoldInventory.Count == 0)
			{
				AddWeaponToInventory(GetWeaponNameAccordingToRange(WeaponData.RangeType.Short, CostumeData.eCostumeType.Player), CostumeData.eCostumeType.Arnold);
				AddWeaponToInventory(GetWeaponNameAccordingToRange(WeaponData.RangeType.Medium, CostumeData.eCostumeType.Player), CostumeData.eCostumeType.Arnold);
				AddWeaponToInventory(GetWeaponNameAccordingToRange(WeaponData.RangeType.Long, CostumeData.eCostumeType.Player), CostumeData.eCostumeType.Arnold);
			}
			if (_save.weaponsInT800Inventory.Count == 0)
			{
				AddWeaponToInventory(GetWeaponNameAccordingToRange(WeaponData.RangeType.Short, CostumeData.eCostumeType.Arnold), CostumeData.eCostumeType.T800);
				AddWeaponToInventory(GetWeaponNameAccordingToRange(WeaponData.RangeType.Medium, CostumeData.eCostumeType.Arnold), CostumeData.eCostumeType.T800);
				AddWeaponToInventory(GetWeaponNameAccordingToRange(WeaponData.RangeType.Long, CostumeData.eCostumeType.Arnold), CostumeData.eCostumeType.T800);
			}
		}

		public bool HasWeaponInInventory(string item, CostumeData.eCostumeType skin)
		{
			return GetWeaponInventoryOfType(skin).ContainsKey(item);
		}

		public bool HasSecondaryWeaponsInInventory(string item)
		{
			return _save.secondaryWeaponsInInventory.ContainsKey(item);
		}

		public bool HasWeapon(string item)
		{
			return _save.weapons.ContainsKey(item);
		}

		/// <summary>
		/// Adding an owned weapon again changes nothing but still sets flush.
		/// </summary>
		public void AddWeapon(string item)
		{
			if (!_save.weapons.ContainsKey(item))
			{
				_save.weapons.Add(item, 1);
			}
			flush = true;
		}

		public XmlDictionary<string, int> GetAllWeaponPartsInfo()
		{
			return _save.weaponPartsData;
		}

		public XmlDictionary<string, string> GetAllWeaponsShopEntryTime()
		{
			return _save.weaponShopEntryTime;
		}

		/// <summary>
		/// Replaces any earlier time stored for the weapon.
		/// </summary>
		public void SetWeaponShopEntryTime(string weaponId, DateTime startDate)
		{
			if (_save.weaponShopEntryTime.ContainsKey(weaponId))
			{
				_save.weaponShopEntryTime.Remove(weaponId);
			}
			_save.weaponShopEntryTime.Add(weaponId, startDate.ToString());
		}

		/// <summary>
		/// Zero when no time is stored; otherwise Util.UnReliableUtcNow minus the stored time,
		/// negative if the stored time is later.
		/// </summary>
		public TimeSpan GetWeaponShopEntryElapsedTime(string weaponId)
		{
			TimeSpan result = new TimeSpan(0L);
			if (_save.weaponShopEntryTime.ContainsKey(weaponId))
			{
				result = Util.UnReliableUtcNow - GetWeaponShopEntryTime(weaponId);
			}
			return result;
		}

		/// <summary>
		/// Returns a DateTime of 0 ticks when the weapon has no entry or its text is empty.
		/// </summary>
		public DateTime GetWeaponShopEntryTime(string weaponId)
		{
			if (_save.weaponShopEntryTime.ContainsKey(weaponId))
			{
				string value = null;
				_save.weaponShopEntryTime.TryGetValue(weaponId, out value);
				if (!string.IsNullOrEmpty(value))
				{
					return DateTime.Parse(value);
				}
			}
			return new DateTime(0L);
		}

		/// <summary>
		/// A first entry stores partCount as given. Later additions need the weapon in Data.weapons
		/// and are capped at its weaponParts; e.g. with a cap of 10, 8 held plus 5 gives 13,
		/// clamped to 10. The parts voice line plays on every call.
		/// </summary>
		public void AddWeaponParts(string item, int partCount)
		{
			if (_save.weaponPartsData.ContainsKey(item))
			{
				_save.weaponPartsData[item] += partCount;
				WeaponData weaponData = Main.Instance.Data.weapons[item];
				if (_save.weaponPartsData[item] > weaponData.weaponParts)
				{
					_save.weaponPartsData[item] = weaponData.weaponParts;
				}
			}
			else
			{
				_save.weaponPartsData.Add(item, partCount);
			}
			App.Instance.PlayArnoldUIVoice("PartsAcquired", App.VOPlayMethod.Normal);
			flush = true;
		}

		public List<string> GetWeaponsWithParts()
		{
			Dictionary<string, int> value = (from m in _save.weaponPartsData
				where m.Value > 0
				select m).ToDictionary((KeyValuePair<string, int> x) => x.Key, (KeyValuePair<string, int> x) => x.Value);
			return value.Keys.ToList();
		}

		public int GetWeaponPartsCollected(string weaponName)
		{
			int value = -1;
			_save.weaponPartsData.TryGetValue(weaponName, out value);
			return value;
		}

		public int GetTotalWeaponPartsCollected()
		{
			return _save.weaponPartsData.Values.Sum();
		}

		/// <summary>
		/// Empty names are ignored. The weapon is marked owned, but enters the costume's inventory
		/// only if absent and below maxWeaponsEquipped. A newly slotted weapon also brings its
		/// secondaryWeaponId, if set, into the secondary inventory. The re-sort afterwards can drop
		/// a weapon that shares a range with another.
		/// </summary>
		public void AddWeaponToInventory(string item, CostumeData.eCostumeType skin)
		{
			if (string.IsNullOrEmpty(item))
			{
				return;
			}
			AddWeapon(item);
			XmlDictionary<string, int> weaponInventoryOfType = GetWeaponInventoryOfType(skin);
			if (!weaponInventoryOfType.ContainsKey(item) && weaponInventoryOfType.Count < Main.Instance.Data.common.maxWeaponsEquipped)
			{
				weaponInventoryOfType.Add(item, 1);
				WeaponData weaponData = null;
				Main.Instance.Data.weapons.TryGetValue(item, out weaponData);
				HdDebug.Assert(weaponData != null, "Primary Weapon is null for item : " + item);
				if (!string.IsNullOrEmpty(weaponData.secondaryWeaponId))
				{
					AddSecondaryWeaponToInventory(weaponData.secondaryWeaponId);
				}
			}
			RearrangeInventoryInOrder_Short_Med_Long_Range(skin);
		}

		/// <summary>
		/// Same rebuild as the short-first version below, but re-adds in medium, short, long order.
		/// </summary>
		private void RearrangeInventoryInOrder_Med_Short_Long_Range(CostumeData.eCostumeType skin)
		{
			XmlDictionary<string, int> weaponInventoryOfType = GetWeaponInventoryOfType(skin);
			string[] array = EnumerateWeaponsInInventory(skin);
			string empty = string.Empty;
			string empty2 = string.Empty;
			string empty3 = string.Empty;
			string[] array2 = array;
			foreach (string text in array2)
			{
				WeaponData value = null;
				Main.Instance.Data.weapons.TryGetValue(text, out value);
				if (value != null)
				{
					if (value.GetRange() == WeaponData.RangeType.Medium)
					{
						empty = text;
					}
					else if (value.GetRange() == WeaponData.RangeType.Short)
					{
						empty2 = text;
					}
					else if (value.GetRange() == WeaponData.RangeType.Long)
					{
						empty3 = text;
					}
				}
			}
			weaponInventoryOfType.Clear();
			if (!string.IsNullOrEmpty(empty) && !weaponInventoryOfType.ContainsKey(empty) && weaponInventoryOfType.Count < Main.Instance.Data.common.maxWeaponsEquipped)
			{
				weaponInventoryOfType.Add(empty, 1);
			}
			if (!string.IsNullOrEmpty(empty2) && !weaponInventoryOfType.ContainsKey(empty2) && weaponInventoryOfType.Count < Main.Instance.Data.common.maxWeaponsEquipped)
			{
				weaponInventoryOfType.Add(empty2, 1);
			}
			if (!string.IsNullOrEmpty(empty3) && !weaponInventoryOfType.ContainsKey(empty3) && weaponInventoryOfType.Count < Main.Instance.Data.common.maxWeaponsEquipped)
			{
				weaponInventoryOfType.Add(empty3, 1);
			}
		}

		/// <summary>
		/// Keeps one weapon per range and rebuilds the inventory short, medium, long. For each
		/// range the last matching name wins, and names without weapon data or of another range are
		/// dropped; e.g. [LongA, ShortB, ShortC] becomes [ShortC, LongA].
		/// </summary>
		private void RearrangeInventoryInOrder_Short_Med_Long_Range(CostumeData.eCostumeType skin)
		{
			XmlDictionary<string, int> weaponInventoryOfType = GetWeaponInventoryOfType(skin);
			// The names are copied into an array before Clear, so clearing does not empty the list
			// being read.
			string[] array = EnumerateWeaponsInInventory(skin);
			string empty = string.Empty;
			string empty2 = string.Empty;
			string empty3 = string.Empty;
			string[] array2 = array;
			foreach (string text in array2)
			{
				WeaponData value = null;
				Main.Instance.Data.weapons.TryGetValue(text, out value);
				if (value != null)
				{
					if (value.GetRange() == WeaponData.RangeType.Medium)
					{
						empty = text;
					}
					else if (value.GetRange() == WeaponData.RangeType.Short)
					{
						empty2 = text;
					}
					else if (value.GetRange() == WeaponData.RangeType.Long)
					{
						empty3 = text;
					}
				}
			}
			weaponInventoryOfType.Clear();
			if (!string.IsNullOrEmpty(empty2) && !weaponInventoryOfType.ContainsKey(empty2) && weaponInventoryOfType.Count < Main.Instance.Data.common.maxWeaponsEquipped)
			{
				weaponInventoryOfType.Add(empty2, 1);
			}
			if (!string.IsNullOrEmpty(empty) && !weaponInventoryOfType.ContainsKey(empty) && weaponInventoryOfType.Count < Main.Instance.Data.common.maxWeaponsEquipped)
			{
				weaponInventoryOfType.Add(empty, 1);
			}
			if (!string.IsNullOrEmpty(empty3) && !weaponInventoryOfType.ContainsKey(empty3) && weaponInventoryOfType.Count < Main.Instance.Data.common.maxWeaponsEquipped)
			{
				weaponInventoryOfType.Add(empty3, 1);
			}
		}

		/// <summary>
		/// Marks the secondary weapon owned and slots it, up to maxWeaponsEquipped secondary
		/// entries.
		/// </summary>
		private void AddSecondaryWeaponToInventory(string item)
		{
			AddWeapon(item);
			if (!_save.secondaryWeaponsInInventory.ContainsKey(item) && _save.secondaryWeaponsInInventory.Count < Main.Instance.Data.common.maxWeaponsEquipped)
			{
				_save.secondaryWeaponsInInventory.Add(item, 1);
			}
		}

		public void RemoveWeaponInInventory(string weapon, CostumeData.eCostumeType skin)
		{
			XmlDictionary<string, int> weaponInventoryOfType = GetWeaponInventoryOfType(skin);
			if (weaponInventoryOfType.ContainsKey(weapon))
			{
				weaponInventoryOfType.Remove(weapon);
			}
		}

		/// <summary>
		/// Ranges come from the shop data rather than Data.weapons, so each inventory weapon needs
		/// a shop item. Iterating the copied array lets entries be removed inside the loop.
		/// </summary>
		public void RemoveWeaponInInventoryOfRange(WeaponData.RangeType range, CostumeData.eCostumeType skin)
		{
			string[] array = EnumerateWeaponsInInventory(skin);
			string[] array2 = array;
			foreach (string text in array2)
			{
				WeaponShopItem weaponShopItemByWeapon = Main.Instance.ShopData.GetWeaponShopItemByWeapon(text);
				if (weaponShopItemByWeapon.GetWeaponData().GetRange() == range)
				{
					GetWeaponInventoryOfType(skin).Remove(text);
				}
			}
		}

		/// <summary>
		/// Returns the shop item's weapon name for the first inventory entry of the given range, or
		/// an empty string when none matches.
		/// </summary>
		public string GetWeaponNameAccordingToRange(WeaponData.RangeType range, CostumeData.eCostumeType skin)
		{
			string[] array = EnumerateWeaponsInInventory(skin);
			string[] array2 = array;
			foreach (string text in array2)
			{
				WeaponShopItem weaponShopItemByWeapon = Main.Instance.ShopData.GetWeaponShopItemByWeapon(text);
				if (weaponShopItemByWeapon.GetWeaponData().GetRange() == range)
				{
					return weaponShopItemByWeapon.weapon;
				}
			}
			return string.Empty;
		}

		/// <summary>
		/// Sets the equipped weapon without an ownership check, then notifies listeners;
		/// EquipWeaponIfBought is the checked variant.
		/// </summary>
		public void EquipWeapon(string weapon, CostumeData.eCostumeType skin)
		{
			_save.equippedWeapon = weapon;
			onWeaponEquipped(weapon);
			flush = true;
		}

		public bool EquipWeaponIfBought(string weapon)
		{
			if (!HasWeapon(weapon))
			{
				return false;
			}
			_save.equippedWeapon = weapon;
			onWeaponEquipped(weapon);
			flush = true;
			return true;
		}

		/// <summary>
		/// Reports membership in the costume's inventory, not whether the weapon is the one in
		/// equippedWeapon.
		/// </summary>
		public bool IsEquipped(string weapon, CostumeData.eCostumeType skin)
		{
			return HasWeaponInInventory(weapon, skin);
		}

		public string GetEquippedWeapon()
		{
			return _save.equippedWeapon;
		}

		public WeaponData GetEquippedWeaponData()
		{
			return Main.Instance.Data.weapons[GetEquippedWeapon()];
		}

		/// <summary>
		/// While Scene.isArnoldTrial is set, returns ArnoldTrailWeapons instead of the owned list.
		/// </summary>
		public string[] EnumerateWeapons()
		{
			if (Scene.isArnoldTrial)
			{
				return Main.Instance.Data.common.ArnoldTrailWeapons;
			}
			return _save.weapons.Keys.ToArray();
		}

		/// <summary>
		/// Only the Arnold costume uses ArnoldTrailWeapons during a trial; otherwise returns a copy
		/// of the inventory's keys.
		/// </summary>
		public string[] EnumerateWeaponsInInventory(CostumeData.eCostumeType skin)
		{
			if (Scene.isArnoldTrial && skin == CostumeData.eCostumeType.Arnold)
			{
				return Main.Instance.Data.common.ArnoldTrailWeapons;
			}
			return GetWeaponInventoryOfType(skin).Keys.ToArray();
		}

		public string[] EnumerateSecondaryWeaponsInInventory()
		{
			return _save.secondaryWeaponsInInventory.Keys.ToArray();
		}
	}
}
