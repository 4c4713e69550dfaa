using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Owned costumes, collected costume parts and the equipped costume. Owning stores 1 as a presence
/// marker.
/// </summary>
public class CostumesSave : BaseSave<CostumesSave, CostumesSave.Controller>
{
	public string equippedCostume;

	public XmlDictionary<string, int> costumes = new XmlDictionary<string, int>();

	public XmlDictionary<string, int> costumePartsData = new XmlDictionary<string, int>();

	public class Controller : BaseController
	{
		public Action<string> onCostumeEquipped = delegate
		{
		};

		/// <summary>
		/// Reconciles the save with the current game data: drops costumes the data no longer
		/// defines, grants the start costume, then repairs the equipped costume, falling back to
		/// the start costume or else the first owned one.
		/// </summary>
		public void CheckPersistence()
		{
			Data data = Main.Instance.Data;
			foreach (string key in new List<string>(_save.costumes.Keys))
			{
				if (!data.costumes.ContainsKey(key))
				{
					_save.costumes.Remove(key);
				}
			}
			string startCostume = data.common.startCostume;
			if (!string.IsNullOrEmpty(startCostume) && data.costumes.ContainsKey(startCostume))
			{
				AddCostume(startCostume);
			}
			if (string.IsNullOrEmpty(_save.equippedCostume) || !_save.costumes.ContainsKey(_save.equippedCostume))
			{
				_save.equippedCostume = _save.costumes.ContainsKey(startCostume ?? string.Empty) ? startCostume : _save.costumes.Keys.FirstOrDefault();
				flush = true;
			}
		}

		public bool HasCostume(string item)
		{
			return _save.costumes.ContainsKey(item);
		}

		public void AddCostume(string item)
		{
			if (!_save.costumes.ContainsKey(item))
			{
				_save.costumes.Add(item, 1);
			}
			flush = true;
		}

		/// <summary>
		/// A first add stores partCount without a cap; later adds are clamped to the costume's
		/// costumeParts total.
		/// </summary>
		public void AddCostumeParts(string item, int partCount)
		{
			if (_save.costumePartsData.ContainsKey(item))
			{
				_save.costumePartsData[item] += partCount;
				CostumeData costumeData = Main.Instance.Data.costumes[item];
				if (_save.costumePartsData[item] > costumeData.costumeParts)
				{
					_save.costumePartsData[item] = costumeData.costumeParts;
				}
			}
			else
			{
				_save.costumePartsData.Add(item, partCount);
			}
			flush = true;
		}

		public int GetCostumePartsCollected(string costumeName)
		{
			int value;
			_save.costumePartsData.TryGetValue(costumeName, out value);
			return value;
		}

		/// <summary>
		/// Sets the costume without checking ownership.
		/// </summary>
		public void EquipCostume(string costume)
		{
			_save.equippedCostume = costume;
			onCostumeEquipped(costume);
			flush = true;
		}

		public bool IsEquipped(string costume)
		{
			return _save.equippedCostume == costume;
		}

		public string GetEquippedCostume()
		{
			return _save.equippedCostume;
		}

		public CostumeData GetEquippedCostumeData()
		{
			return Main.Instance.Data.costumes[GetEquippedCostume()];
		}

		public string[] Enumeratecostumes()
		{
			return _save.costumes.Keys.ToArray();
		}
	}
}
