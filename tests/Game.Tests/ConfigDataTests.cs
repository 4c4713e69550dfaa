using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class ConfigDataTests
{
	[Fact]
	public void ATableIsReadFromItsFileIntoOneEntryPerGrainKeyedByIdAndTyped()
	{
		using (ProfileGame game = new ProfileGame())
		{
			Dictionary<string, WeaponData> weapons = game.Data.weapons;
			Dictionary<string, CostumeData> costumes = game.Data.costumes;

			// Keys come back in the order the grains stand in Firearms.xml, and "med" in the file
			// reads as RangeType.Medium.
			Assert.Equal(new[] { "rifle", "LAUNCHER_G52" }, weapons.Keys);
			Assert.IsType<FirearmData>(weapons["rifle"]);
			Assert.Equal(WeaponData.RangeType.Medium, weapons["rifle"].GetRange());
			Assert.Equal(new[] { "suit_a", "suit_b", "suit_c" }, costumes.Keys);
			Assert.Equal(CostumeData.eCostumeType.Player, costumes["suit_c"].CostumeType);
			Assert.Equal(5, costumes["suit_c"].costumeParts);
			// suit_a has no modelPath element, which reads as an empty string rather than null.
			Assert.Equal(string.Empty, costumes["suit_a"].modelPath);
		}
	}

	[Fact]
	public void TheSameSeedDrawsTheSameBoxEntryByWeightAmongTheEntriesOfTheCurrentTier()
	{
		using (ProfileGame game = new ProfileGame())
		{
			game.LoadProfile();
			List<string> first = new List<string>();
			List<string> second = new List<string>();

			for (int seed = 0; seed < 200; seed++)
			{
				// Reseeding before each draw gives both draws the same random sequence.
				UnityEngine.Random.seed = seed;
				first.Add(BoxData.GetFromBox("box_rp").id);
				UnityEngine.Random.seed = seed;
				second.Add(BoxData.GetFromBox("box_rp").id);
			}

			Assert.Equal(first, second);
			// b4 is visible only from tier 9, so it never comes up here.
			Assert.Equal(new[] { "b1", "b2", "b3" }, first.Distinct().OrderBy(x => x));
			// With weights 1, 2 and 3, b3 should come up about three times as often as b1.
			Assert.True(first.Count(x => x == "b3") > first.Count(x => x == "b1"));
			// b5 is the only entry of box_hc and has no weight, yet it is still drawn.
			Assert.Equal("b5", BoxData.GetFromBox("box_hc").id);
		}
	}
}
