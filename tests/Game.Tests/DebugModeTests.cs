using System;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// The debug jobs that the start reaches: the overlay that DebugSettings.xml's switches turn on,
/// and the game modes built for a first scene whose SceneData mode names them, each with a button
/// that loads what it lists.
/// </summary>
public class DebugModeTests
{
	internal const string SwitchesOn = "<settings><ShowFps>true</ShowFps><ShowMemory>true</ShowMemory><ShowDebugInfo>true</ShowDebugInfo>"
		+ "<ShowConsole>false</ShowConsole><ShowCurrentLanguage>true</ShowCurrentLanguage></settings>";

	[Fact]
	public void DebugSwitchesShowFpsMemoryScreenGroupAndLanguage()
	{
		using (GameRun run = new GameRun(debugSettings: SwitchesOn))
		{
			run.Frames(1);
			string overlay = string.Join("\n", EngineHost.GuiText);
			Assert.Matches("fps:[0-9.]+\\([0-9.]+\\)", overlay);
			Assert.Matches("Memory :[0-9.]+ mb", overlay);
			Assert.Contains("Screen :" + Screen.width + "x" + Screen.height, overlay);
			Assert.Contains("AB Group :A", overlay);
			Assert.Contains("Lang:" + Singleton<HdLocalizationManager>.Instance.GetLanguage(), overlay);
		}
		using (GameRun run = new GameRun())
		{
			run.Frames(1);
			Assert.Empty(EngineHost.GuiText);
		}
	}

	[Fact]
	public void LevelSelectButtonLoadsItsScene()
	{
		PickAndPlay("LevelSelect", GameMode.eMode.LevelSelect, null, (GameRun run) =>
		{
			GameObject button = WaitForButton(run, "Mission01");
			Assert.Null(LabelledButton("Home"));
			run.Tap(button);
		});
	}

	[Fact]
	public void MissionSelectTierGroupAndMissionButtonsStartTheMission()
	{
		PickAndPlay("MissionSelect", GameMode.eMode.StoryMissionSelect, "Mission01", (GameRun run) =>
		{
			run.Tap(WaitForButton(run, "1"));
			run.Tap(WaitForButton(run, "Group01\n"));
			run.Tap(WaitForButton(run, "Mission01\nloc_mission_mission01:The square"));
		});
	}

	[Fact]
	public void LTMMissionSelectTierAndMissionButtonsStartTheMission()
	{
		PickAndPlay("LTMMissionSelect", GameMode.eMode.LTMMissionSelect, "LTM_RARE_01", (GameRun run) =>
		{
			run.Tap(WaitForButton(run, "1", "LTMTierGrid"));
			GameObject rare = WaitForButton(run, "LTM_RARE_01:Rare mission");
			Assert.Null(LabelledButton("GRIND_SHORT_01:Spec ops: short range"));
			run.Tap(rare);
		});
	}

	/// <summary>
	/// Starts at the debug scene, checks its game mode, picks with the taps given, and waits for the
	/// mission's level with the game mode that plays it: the mission picked (a scene's first
	/// mission when none is named).
	/// </summary>
	private static void PickAndPlay(string scene, GameMode.eMode mode, string mission, Action<GameRun> pick)
	{
		using (GameRun run = new GameRun(scene: scene))
		{
			Assert.Equal(mode, Main.Instance.CurrentGameMode.Mode);
			pick(run);
			run.RunUntil(() => Application.loadedLevelName == "Mission01" && Main.Instance.CurrentGameMode != null && Main.Instance.CurrentGameMode.Mode == GameMode.eMode.MainGame, "the mission's level");
			MissionData current = Singleton<MissionManager>.Instance.CurrentMissionData;
			Assert.Equal(mission ?? Main.Instance.Data.missions.Values.First((MissionData m) => m.scene_name == "Mission01").id, current.id);
		}
	}

	/// <summary>
	/// The active button whose label reads the text (in the grid named, if one is), or null.
	/// </summary>
	private static GameObject LabelledButton(string text, string grid = null)
	{
		UILabel label = UnityEngine.Object.FindObjectsOfType<UILabel>().FirstOrDefault((UILabel l) => l.text == text && l.gameObject.activeInHierarchy
			&& (grid == null || l.transform.parent.parent.name == grid));
		return label == null ? null : label.transform.parent.gameObject;
	}

	private static GameObject WaitForButton(GameRun run, string text, string grid = null)
	{
		run.RunUntil(() => LabelledButton(text, grid) != null, "a button " + text);
		return LabelledButton(text, grid);
	}
}
