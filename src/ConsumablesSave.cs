using System.Collections.Generic;

/// <summary>
/// Owned consumable counts by id. Launcher ammunition is kept here under the launcher's weapon id.
/// </summary>
public class ConsumablesSave : BaseSave<ConsumablesSave, ConsumablesSave.Controller>
{
	public XmlDictionary<string, int> consumables = new XmlDictionary<string, int>();

	public class Controller : BaseController
	{
		/// <summary>
		/// Drops ids that the data defines neither as a consumable nor as a weapon.
		/// </summary>
		public void CheckSavePersistence()
		{
			Data data = Main.Instance.Data;
			foreach (string key in new List<string>(_save.consumables.Keys))
			{
				if (!data.consumables.ContainsKey(key) && !data.weapons.ContainsKey(key))
				{
					_save.consumables.Remove(key);
				}
			}
		}

		public XmlDictionary<string, int> GetConsumables()
		{
			return _save.consumables;
		}

		public int GetConsumableCount(string item)
		{
			int value;
			_save.consumables.TryGetValue(item, out value);
			return value;
		}

		public void SetConsumableCount(string item, int count)
		{
			_save.consumables[item] = count;
			flush = true;
		}

		public void ChangeConsumableCount(string item, int delta)
		{
			SetConsumableCount(item, GetConsumableCount(item) + delta);
		}

		public void AddConsumable(string item, int count)
		{
			ChangeConsumableCount(item, count);
		}
	}
}
