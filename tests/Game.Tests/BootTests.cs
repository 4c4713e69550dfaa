using System.Globalization;
using System.IO;
using UnityEngine;
using Xunit;

public class BootTests
{
	/// <summary>
	/// The start's boot on a fresh data folder: the shipped configs load through the bundles that
	/// the build packs, a new profile is created from Common.xml's start values and saved, and the
	/// first tutorial mission's scene is loaded with its game mode, with no script throwing.
	/// </summary>
	[Fact]
	public void BootCreatesTheProfileAndLoadsTheFirstTutorialMission()
	{
		using (GameRun run = new GameRun())
		{
			Assert.True(Main.Instance.Data.IsFullyLoaded);
			Assert.True(File.Exists(Path.Combine(run.PersistentFolder, Const.SaveFileName)));
			Assert.Equal(Tutorial.FirstStateName, Main.Instance.PlayerInfo.stats.tutorialState);
			Assert.Equal(Main.Instance.Data.common.startSoft, Main.Instance.PlayerInfo.stats.softCurrency);
			Assert.True(Main.Instance.Data.common.startSoft > 0);
			Assert.Equal(new string[] { "SG_T1_01", "AR_T1_01", "SR_T1_DU_SRT1DU" }, Main.Instance.PlayerInfo.weapons.EnumerateWeaponsInInventory(CostumeData.eCostumeType.Player));
			Assert.Equal(Main.Instance.Data.common.startGrenades, Main.Instance.PlayerInfo.consumables.GetConsumableCount("LAUNCHER_G52"));
			Assert.Equal("Tutorial01", Application.loadedLevelName);
			Assert.Equal(GameMode.eMode.MainGame, Main.Instance.CurrentGameMode.Mode);
		}
	}

	/// <summary>
	/// On a device whose locale writes a decimal comma, the boot still reads the shipped tables'
	/// dot decimals: the rifle reloads in the table's 1.5 s.
	/// </summary>
	[Fact]
	public void BootOnADecimalCommaLocaleReadsTheTablesDotDecimals()
	{
		CultureInfo culture = CultureInfo.CurrentCulture;
		CultureInfo threadCulture = CultureInfo.DefaultThreadCurrentCulture;
		try
		{
			CultureInfo.CurrentCulture = CultureInfo.DefaultThreadCurrentCulture = new CultureInfo("de-DE");
			using (GameRun run = new GameRun())
			{
				Assert.True(Main.Instance.Data.IsFullyLoaded);
				Assert.Equal(1.5f, Main.Instance.Data.weapons["AR_T1_01"].reloadingTime);
			}
		}
		finally
		{
			CultureInfo.CurrentCulture = culture;
			CultureInfo.DefaultThreadCurrentCulture = threadCulture;
		}
	}
}
