using System;
using System.IO;
using UnityEngine;
using Xunit;

public class BootTests
{
	/// <summary>
	/// The start's boot on a fresh data folder: the shipped configs load through the bundles that
	/// the build packs, a new profile is created from Common.xml's start values and saved, and the
	/// first tutorial mission's scene is loaded with its game mode.
	/// </summary>
	[Fact]
	public void BootCreatesTheProfileAndLoadsTheFirstTutorialMission()
	{
		string data = Path.Combine(Path.GetTempPath(), "boot-" + Guid.NewGuid().ToString("N"));
		string[] folders = { EngineHost.ProjectFolder, EngineHost.ResourcesFolder, EngineHost.StreamingAssetsFolder, EngineHost.PersistentDataFolder, EngineHost.TemporaryCacheFolder };
		string packaged = EngineHost.PackagedStreamingAssetsFolder;
		try
		{
			Program.SetUp(Program.FindProjectFolder(AppContext.BaseDirectory), data, false);
			using (SntpServer timeServer = Program.StartTimeServer())
			{
				Assert.True(Program.Boot(Program.FrameLimit) > 0, "boot did not reach the first scene's game mode");
			}
			Assert.True(Main.Instance.Data.IsFullyLoaded);
			Assert.True(File.Exists(Path.Combine(data, "Persistent", Const.SaveFileName)));
			Assert.Equal(Tutorial.FirstStateName, Main.Instance.PlayerInfo.stats.tutorialState);
			Assert.Equal(Main.Instance.Data.common.startSoft, Main.Instance.PlayerInfo.stats.softCurrency);
			Assert.True(Main.Instance.Data.common.startSoft > 0);
			Assert.Equal(new string[] { "SG_T1_01", "AR_T1_01", "SR_T1_DU_SRT1DU" }, Main.Instance.PlayerInfo.weapons.EnumerateWeaponsInInventory(CostumeData.eCostumeType.Player));
			Assert.Equal(Main.Instance.Data.common.startGrenades, Main.Instance.PlayerInfo.consumables.GetConsumableCount("LAUNCHER_G52"));
			Assert.Equal("Tutorial01", Application.loadedLevelName);
			Assert.Equal(GameMode.eMode.MainGame, Main.Instance.CurrentGameMode.Mode);
		}
		finally
		{
			EngineHost.Reset();
			EngineHost.ProjectFolder = folders[0];
			EngineHost.ResourcesFolder = folders[1];
			EngineHost.StreamingAssetsFolder = folders[2];
			EngineHost.PersistentDataFolder = folders[3];
			EngineHost.TemporaryCacheFolder = folders[4];
			EngineHost.PackagedStreamingAssetsFolder = packaged;
			Directory.Delete(data, true);
		}
	}
}
