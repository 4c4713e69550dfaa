using System;
using System.Collections.Generic;

/// <summary>
/// Owned helmets, collected helmet parts and the helmet equipped for each costume type, keyed by
/// the type's name. Owning stores 1 as a presence marker.
/// </summary>
public class HelmetsSave : BaseSave<HelmetsSave, HelmetsSave.Controller>
{
	public XmlDictionary<string, int> helmets = new XmlDictionary<string, int>();

	public XmlDictionary<string, int> helmetPartsData = new XmlDictionary<string, int>();

	public XmlDictionary<string, string> equippedHelmets = new XmlDictionary<string, string>();

	public class Controller : BaseController
	{
		public Action<string> onHelmetEquipped = delegate
		{
		};

		/// <summary>
		/// Drops helmets the data no longer defines, then grants each costume type's default
		/// helmet and equips it where that type has no owned helmet equipped.
		/// </summary>
		public void CheckPersistence()
		{
			Data data = Main.Instance.Data;
			foreach (string key in new List<string>(_save.helmets.Keys))
			{
				if (!data.helmets.ContainsKey(key))
				{
					_save.helmets.Remove(key);
				}
			}
			CommonData common = data.common;
			CheckDefaultHelmet(common.defaultPlayerHelmet, CostumeData.eCostumeType.Player);
			CheckDefaultHelmet(common.defaultArnoldHelmet, CostumeData.eCostumeType.Arnold);
			CheckDefaultHelmet(common.defaultT800Helmet, CostumeData.eCostumeType.T800);
		}

		private void CheckDefaultHelmet(string helmet, CostumeData.eCostumeType costumeType)
		{
			if (string.IsNullOrEmpty(helmet) || !Main.Instance.Data.helmets.ContainsKey(helmet))
			{
				return;
			}
			AddHelmet(helmet);
			string equipped = GetEquippedHelmet(costumeType);
			if (string.IsNullOrEmpty(equipped) || !HasHelmet(equipped))
			{
				EquipHelmet(helmet, costumeType);
			}
		}

		public bool HasHelmet(string item)
		{
			return _save.helmets.ContainsKey(item);
		}

		public void AddHelmet(string item)
		{
			if (!_save.helmets.ContainsKey(item))
			{
				_save.helmets.Add(item, 1);
			}
			flush = true;
		}

		/// <summary>
		/// A first add stores partCount without a cap; later adds are clamped to the helmet's
		/// helmetParts total.
		/// </summary>
		public void AddHelmetParts(string item, int partCount)
		{
			if (_save.helmetPartsData.ContainsKey(item))
			{
				_save.helmetPartsData[item] += partCount;
				HelmetData helmetData = Main.Instance.Data.helmets[item];
				if (_save.helmetPartsData[item] > helmetData.helmetParts)
				{
					_save.helmetPartsData[item] = helmetData.helmetParts;
				}
			}
			else
			{
				_save.helmetPartsData.Add(item, partCount);
			}
			flush = true;
		}

		public int GetHelmetPartsCollected(string helmetName)
		{
			int value;
			_save.helmetPartsData.TryGetValue(helmetName, out value);
			return value;
		}

		/// <summary>
		/// Sets the helmet for the costume type without checking ownership.
		/// </summary>
		public void EquipHelmet(string helmet, CostumeData.eCostumeType costumeType)
		{
			_save.equippedHelmets[costumeType.ToString()] = helmet;
			onHelmetEquipped(helmet);
			flush = true;
		}

		public bool IsEquipped(string helmet, CostumeData.eCostumeType costumeType)
		{
			return GetEquippedHelmet(costumeType) == helmet;
		}

		/// <summary>
		/// Null when no helmet is equipped for the costume type.
		/// </summary>
		public string GetEquippedHelmet(CostumeData.eCostumeType costumeType)
		{
			string value;
			_save.equippedHelmets.TryGetValue(costumeType.ToString(), out value);
			return value;
		}

		public HelmetData GetEquippedHelmetData(CostumeData.eCostumeType costumeType)
		{
			return Main.Instance.Data.helmets[GetEquippedHelmet(costumeType)];
		}
	}
}
