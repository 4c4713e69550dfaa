using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// The debug cheats of CheatsPopup. Each acts through the game's own classes; the unlocks change
/// only the player's save, as a mission or upgrade finished in play would.
/// </summary>
public static class Cheat
{
	/// <summary>
	/// Takes away the heat of every shot while it sits on a weapon.
	/// </summary>
	private class NoOverheatModifier : WeaponModifier
	{
		public override float GetHeatPerShotModifier()
		{
			return 0f;
		}
	}

	/// <summary>
	/// True while the player's weapon in hand builds no heat.
	/// </summary>
	public static bool isOverheatDisabled
	{
		get
		{
			Weapon weapon = Scene.Player.inventory.weapon;
			return weapon != null && weapon.GetComponent<NoOverheatModifier>() != null;
		}
	}

	public static void InvulnerablePlayer()
	{
		Main.Instance.RobocopSettings.InvulnerablePlayer = !Main.Instance.RobocopSettings.InvulnerablePlayer;
	}

	/// <summary>
	/// Hits the player for a tenth of full health, as an unseen enemy's bullet would.
	/// </summary>
	public static void DamagePlayer()
	{
		Player player = Scene.Player;
		player.OnDamage(new DamageInfo(player.healthTotal * 0.1f, DamageInfo.Type.Bullet, WeaponData.DefaultAmmunition, null, Vector3.zero, 0f, 0f, 0f, null));
	}

	/// <summary>
	/// Every living enemy takes a deadly hit from the player's weapon in hand, so the kills count as
	/// the player's.
	/// </summary>
	public static void KillEnemies()
	{
		Player player = Scene.Player;
		foreach (Character enemy in new List<Character>(Scene.Enemies))
		{
			if (enemy.IsAlive())
			{
				enemy.OnDamage(new DamageInfo(float.PositiveInfinity, DamageInfo.Type.Bullet, WeaponData.DefaultAmmunition, player, Vector3.zero, 0f, 0f, 0f, player.inventory.weapon));
			}
		}
	}

	public static void CompleteMission()
	{
		Scene.Mission.SetCompleted();
	}

	/// <summary>
	/// Finishes the current task of a mission built from tasks, the way a task reports its own end.
	/// </summary>
	public static void CompleteTask()
	{
		Mission mission = Object.FindObjectOfType<Mission>();
		if (mission != null && mission.GetCurrentTask() != null)
		{
			mission.GetCurrentTask().SendMessageUpwards("OnTaskCompleted");
		}
	}

	/// <summary>
	/// Puts on or takes off the no-heat modifier on every weapon the player carries.
	/// </summary>
	public static void ToggleOverheat()
	{
		bool disable = !isOverheatDisabled;
		foreach (Weapon weapon in Scene.Player.inventory.weapons)
		{
			NoOverheatModifier modifier = weapon.GetComponent<NoOverheatModifier>();
			if (disable && modifier == null)
			{
				weapon.gameObject.AddComponent<NoOverheatModifier>();
			}
			else if (!disable && modifier != null)
			{
				modifier.Release();
			}
		}
	}

	public static void ToggleGodMode()
	{
		Scene.Player.godMode = !Scene.Player.godMode;
	}

	public static void SwitchToNextWeapon(bool forward)
	{
		Scene.Player.inventory.SwitchToNextWeapon(forward);
	}

	/// <summary>
	/// Records every story mission as completed.
	/// </summary>
	public static void UnlockStory()
	{
		MissionsSave.Controller missions = Main.Instance.PlayerInfo.missions;
		foreach (MissionData mission in Main.Instance.Data.MissionsOfClass("Story").ToList())
		{
			if (!missions.IsMissionCompleted(mission.id))
			{
				missions.Complete(mission);
			}
		}
	}

	/// <summary>
	/// Records the next story mission as completed.
	/// </summary>
	public static void UnlockStorySingle()
	{
		MissionData next = Main.Instance.PlayerInfo.missions.nextStory;
		if (next != null)
		{
			Main.Instance.PlayerInfo.missions.Complete(next);
		}
	}

	/// <summary>
	/// Records the next mission of the event as completed.
	/// </summary>
	public static void UnlockEventSingle()
	{
		MissionData eventMission = Main.Instance.Data.missions.Values.FirstOrDefault(m => m.IsEvent());
		if (eventMission == null)
		{
			return;
		}
		MissionData next = Main.Instance.PlayerInfo.missions.NextOf(eventMission.missionClass);
		if (next != null)
		{
			Main.Instance.PlayerInfo.missions.Complete(next);
		}
	}

	/// <summary>
	/// Adds every weapon and suit of the shop to the save and completes their upgrade trees.
	/// </summary>
	public static void GetAndUpgradeAllWeaponsAndCostumes()
	{
		foreach (StoreConfigItem item in Main.Instance.ShopData.storeConfig.AllItemsList)
		{
			WeaponShopItem weapon = item as WeaponShopItem;
			if (weapon != null && Main.Instance.Data.weapons.ContainsKey(weapon.weapon))
			{
				Main.Instance.PlayerInfo.weapons.AddWeapon(weapon.weapon);
				CompleteUpgradeTree(weapon.GetUpgradeTreeId(), weapon.GetUpgradeTreeEntity());
			}
			CostumeShopItem costume = item as CostumeShopItem;
			if (costume != null && Main.Instance.Data.costumes.ContainsKey(costume.costume))
			{
				Main.Instance.PlayerInfo.costumes.AddCostume(costume.costume);
				CompleteUpgradeTree(costume.GetUpgradeTreeId(), costume.GetUpgradeTreeEntity());
			}
		}
		Main.Instance.Data.RefreshUpgrades(null);
	}

	/// <summary>
	/// Completes the whole stats tree, the suit's upgrades; a suit that this unlocks is equipped
	/// by the refresh.
	/// </summary>
	public static void UpgradeSuitMax()
	{
		CompleteUpgradeTree(Data.StatsTreeId, Data.StatsEntityId);
		Main.Instance.Data.RefreshUpgrades(null);
	}

	private static void CompleteUpgradeTree(string treeId, string entityId)
	{
		UpgradeTreeData tree;
		if (string.IsNullOrEmpty(treeId) || !Main.Instance.Data.upgradeTrees.TryGetValue(treeId, out tree))
		{
			return;
		}
		UpgradesSave.Controller upgrades = Main.Instance.PlayerInfo.upgrades;
		foreach (UpgradeTreeData.NodeData node in tree.GetAllNodes())
		{
			if (!upgrades.IsUpgraded(entityId, node))
			{
				upgrades.InitUpgrade(entityId, node, false).Complete();
			}
		}
	}
}
