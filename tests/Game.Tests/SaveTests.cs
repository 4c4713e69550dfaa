using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using UnityEngine;
using Xunit;

/// <summary>
/// The part of the boot the profile needs: a Main holding Data, whose tables are read from small
/// config files by the game's own loaders, in fresh data and resources folders.
/// </summary>
internal sealed class ProfileGame : IDisposable
{
	/// <summary>
	/// startCostume and defaultPlayerHelmet are the fallbacks a load uses when the saved ones have
	/// left Data. startMedkits gives the 3 medkits.
	/// </summary>
	public const string Common = "<CommonData startHard=\"5\" startSoft=\"100\" startRp=\"7\" startMedkits=\"3\" startGrenades=\"2\" startRockets=\"1\" startEMPs=\"0\" maxWeaponsEquipped=\"3\" maxEnergy=\"10\" startShortRangeWeapon=\"rifle\" startMediumRangeWeapon=\"rifle\" startLongRangeWeapon=\"rifle\" startCostume=\"suit_a\" defaultPlayerHelmet=\"helmet_a\" />";

	private readonly string folder = Path.Combine(Path.GetTempPath(), "profile-" + Guid.NewGuid().ToString("N"));

	/// <summary>
	/// Main is made without running its constructor, and the fields the profile reads are set by
	/// reflection below.
	/// </summary>
	private readonly Main main = (Main)RuntimeHelpers.GetUninitializedObject(typeof(Main));

	/// <summary>
	/// Field initialisers run before the constructor body, so these are the folders from before
	/// EngineHost.Reset, and Dispose puts them back.
	/// </summary>
	private readonly string[] folders = { EngineHost.ResourcesFolder, EngineHost.PersistentDataFolder };

	public ProfileGame()
	{
		EngineHost.Reset();
		EngineHost.PersistentDataFolder = Path.Combine(folder, "Data");
		EngineHost.ResourcesFolder = Path.Combine(folder, "Resources");
		Directory.CreateDirectory(EngineHost.PersistentDataFolder);
		// sInstance is static, hence the null target, and setting it makes this Main the one the
		// game reaches.
		SetField("sInstance", null, main);
		SetField("mData", main, new Data());
		SetField("mEvents", main, new Events());
		Load("OnLevelsLoaded", "Levels", "<levels><level_grain><id>0</id><nextLevelXP>100</nextLevelXP></level_grain><level_grain><id>1</id><nextLevelXP>200</nextLevelXP></level_grain></levels>");
		Load("OnMissionListLoaded", "MissionList", "<missions><mission><id>story_1</id><missionClass>Story</missionClass><tier>1</tier><showInMenu>true</showInMenu></mission></missions>");
		Load("OnCommonXmlLoaded", "Common", Common);
		Load("OnFireArmsLoaded", "Firearms", "<firearms><firearm><id>rifle</id><rangeType>med</rangeType></firearm><firearm><id>LAUNCHER_G52</id><rangeType>sec</rangeType></firearm></firearms>");
		Load("OnCostumesLoaded", "Costumes", "<costumes><costume><id>suit_a</id><costumeType>Player</costumeType></costume><costume><id>suit_b</id><costumeType>Player</costumeType></costume><costume><id>suit_c</id><costumeType>Player</costumeType><costumeParts>5</costumeParts></costume></costumes>");
		Load("OnHelmetsLoaded", "Helmets", "<helmets><helmet><id>helmet_a</id><costumeType>Player</costumeType></helmet><helmet><id>helmet_b</id><costumeType>Player</costumeType></helmet><helmet><id>helmet_c</id><costumeType>Player</costumeType><helmetParts>4</helmetParts></helmet></helmets>");
		// b4 is visible only from tier 9, and b5 has no weight.
		Load("OnBoxesLoaded", "Boxes", "<boxes><box_grain><id>b1</id><box>box_rp</box><item>xp</item><weight>1</weight></box_grain><box_grain><id>b2</id><box>box_rp</box><item>sc</item><weight>2</weight></box_grain><box_grain><id>b3</id><box>box_rp</box><item>hc</item><weight>3</weight></box_grain><box_grain><id>b4</id><box>box_rp</box><item>rp</item><weight>4</weight><visibleFromTier>9</visibleFromTier></box_grain><box_grain><id>b5</id><box>box_hc</box><item>hc</item></box_grain></boxes>");
		Data data = main.Data;
		// These tables have no loader here. Empty ones keep lookups from meeting null, and medkit
		// is the only consumable.
		data.consumables = new Dictionary<string, ConsumableData> { { "medkit", new MedkitConsumableData { id = "medkit" } } };
		data.collectables = new Dictionary<string, CollectableData>();
		data.cvaPlacements = new Dictionary<string, CVAPlacementData>();
		data.upgradeTrees = new Dictionary<string, UpgradeTreeData>();
	}

	public Data Data
	{
		get { return main.Data; }
	}

	/// <summary>
	/// Creates the profile as Main.PostLoadConfig does: from the save file when there is one, else
	/// from the start values.
	/// </summary>
	public PlayerInfo LoadProfile()
	{
		// mPlayerInfo is cleared first so the new PlayerInfo is built while Main holds no profile.
		SetField("mPlayerInfo", main, null);
		PlayerInfo playerInfo = new PlayerInfo();
		SetField("mPlayerInfo", main, playerInfo);
		return playerInfo;
	}

	/// <summary>
	/// Writes a config file and hands it to Data's callback for it, as the bundle manager does.
	/// </summary>
	private void Load(string callback, string name, string xml)
	{
		// For "Levels" this writes <resources>/Config/Levels.xml, which Resources.Load finds as
		// "Config/Levels" without the extension.
		string file = Path.Combine(EngineHost.ResourcesFolder, "Config", name + ".xml");
		Directory.CreateDirectory(Path.GetDirectoryName(file));
		File.WriteAllText(file, xml);
		object asset = UnityEngine.Resources.Load("Config/" + name, typeof(TextAsset));
		// The callbacks are non-public instance methods of Data taking the asset and the file
		// name. If one is renamed, GetMethod returns null and the Invoke throws.
		typeof(Data).GetMethod(callback, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(main.Data, new object[] { asset, name + ".xml" });
	}

	private static void SetField(string name, object target, object value)
	{
		// Static and Instance are both bound so one helper reaches sInstance and the instance
		// fields.
		typeof(Main).GetField(name, BindingFlags.Instance | BindingFlags.Static | BindingFlags.NonPublic).SetValue(target, value);
	}

	public void Dispose()
	{
		// The singleton is cleared before the folders go back so no later test reaches this Main.
		SetField("sInstance", null, null);
		EngineHost.Reset();
		EngineHost.ResourcesFolder = folders[0];
		EngineHost.PersistentDataFolder = folders[1];
		// Deleting recursively removes the save and the config files together.
		Directory.Delete(folder, true);
	}
}

public class SaveTests
{
	[Fact]
	public void ACostumeAHelmetConsumablesAndACodeWrittenByPlayerInfoReadBackEqual()
	{
		using (ProfileGame game = new ProfileGame())
		{
			PlayerInfo info = game.LoadProfile();
			info.costumes.AddCostume("suit_b");
			info.costumes.EquipCostume("suit_b");
			info.costumes.AddCostumeParts("suit_c", 3);
			info.helmets.AddHelmet("helmet_b");
			info.helmets.EquipHelmet("helmet_b", CostumeData.eCostumeType.Player);
			info.helmets.AddHelmetParts("helmet_c", 2);
			// 3 start medkits minus 1 read back as 2.
			info.consumables.ChangeConsumableCount("medkit", -1);
			info.mgmCodes.AddCode("FRIEND1");
			KeyValuePair<string, string> hit = new KeyValuePair<string, string>("bot", "rifle");
			// A pair key must survive the save and load.
			info.GetSaveInfo().statistics.globalStatistics.numEnemyHits[hit] = 4;
			// Saved at once so the next LoadProfile reads it back.
			info.SaveImmediate();

			PlayerInfo read = game.LoadProfile();

			Assert.Equal(new[] { "suit_a", "suit_b" }, read.costumes.Enumeratecostumes().OrderBy(x => x));
			Assert.Equal("suit_b", read.costumes.GetEquippedCostumeData().id);
			Assert.Equal(3, read.costumes.GetCostumePartsCollected("suit_c"));
			Assert.True(read.helmets.HasHelmet("helmet_a") && read.helmets.HasHelmet("helmet_b"));
			Assert.Equal("helmet_b", read.helmets.GetEquippedHelmetData(CostumeData.eCostumeType.Player).id);
			Assert.Equal(2, read.helmets.GetHelmetPartsCollected("helmet_c"));
			Assert.Equal(2, read.consumables.GetConsumableCount("medkit"));
			// This count comes from the start values, since the test never sets it.
			Assert.Equal(2, read.consumables.GetConsumableCount("LAUNCHER_G52"));
			Assert.True(read.mgmCodes.HasCode("FRIEND1"));
			Assert.False(read.mgmCodes.HasCode("FRIEND2"));
			Assert.Equal(4, read.GetSaveInfo().statistics.globalStatistics.numEnemyHits[hit]);
		}
	}

	[Fact]
	public void ALoadDropsWhatTheDataNoLongerHoldsAndFallsBackToTheStartCostumeAndDefaultHelmet()
	{
		using (ProfileGame game = new ProfileGame())
		{
			PlayerInfo info = game.LoadProfile();
			info.costumes.AddCostume("suit_b");
			info.costumes.EquipCostume("suit_b");
			info.helmets.AddHelmet("helmet_b");
			info.helmets.EquipHelmet("helmet_b", CostumeData.eCostumeType.Player);
			// LAUNCHER_R52 is not in the consumables table, so the load drops it.
			info.consumables.AddConsumable("LAUNCHER_R52", 4);
			info.SaveImmediate();
			// These are removed after saving, so the save names entries that Data no longer holds.
			game.Data.costumes.Remove("suit_b");
			game.Data.helmets.Remove("helmet_b");

			PlayerInfo read = game.LoadProfile();

			Assert.Equal(new[] { "suit_a" }, read.costumes.Enumeratecostumes());
			Assert.Equal("suit_a", read.costumes.GetEquippedCostume());
			Assert.False(read.helmets.HasHelmet("helmet_b"));
			Assert.Equal("helmet_a", read.helmets.GetEquippedHelmet(CostumeData.eCostumeType.Player));
			Assert.Equal(0, read.consumables.GetConsumableCount("LAUNCHER_R52"));
			// The medkits are untouched, so the 3 start ones remain.
			Assert.Equal(3, read.consumables.GetConsumableCount("medkit"));
		}
	}
}
