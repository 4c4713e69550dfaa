/*
 * Row of difficulty buttons with at most one selected at a time. Awake builds Easy, Normal and
 * Hard buttons into a grid row and disables Normal and Hard until their side tutorials are
 * completed. Clicking a button selects it and then raises onDifficultySelected. Calling
 * SelectDifficulty directly changes the highlight without raising the event.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class MissionDifficultySelector : MonoBehaviour
{
    /// <summary>
    /// Starts as an empty lambda so it can be invoked without a null check.
    /// </summary>
    public Action<Mission.Difficulty> onDifficultySelected = (x) => { };

    private Dictionary<Mission.Difficulty, MissionDifficultyButton> _buttons =
            new Dictionary<Mission.Difficulty, MissionDifficultyButton>();

    private MissionDifficultyButton _selectedButton = null;

	private UIGridLayout _layout;

    private void Awake()
    {
        _layout = gameObject.AddComponent<UIGridLayout>();
        _layout.Width = 560f;

        AddButton(Mission.Difficulty.Easy);
        var normalButton = AddButton(Mission.Difficulty.Normal);
        normalButton.isDisabled = !Main.Instance.PlayerInfo.stats.IsSideTutorialCompleted(Events.GameFeature.MediumChallengeMission);

        var hardButton = AddButton(Mission.Difficulty.Hard);
        hardButton.isDisabled = !Main.Instance.PlayerInfo.stats.IsSideTutorialCompleted(Events.GameFeature.HardChallengeMission);
    }

    /// <summary>
    /// The dictionary indexer throws KeyNotFoundException for a difficulty that has no button.
    /// </summary>
    public MissionDifficultyButton GetMissionDifficultyButton(Mission.Difficulty difficulty)
    {
        return _buttons[difficulty];
    }

	public void SelectDifficulty(Mission.Difficulty difficulty)
	{
		// _selectedButton is null only before the first selection.
		if (_selectedButton != null)
		{
			_selectedButton.selected = false;
		}
        _selectedButton = _buttons[difficulty];
		_selectedButton.selected = true;
	}

    private MissionDifficultyButton AddButton(Mission.Difficulty difficulty)
	{
		var button = Util.CreateGameObject<MissionDifficultyButton>();

		Util.SetParentAndReset(button.cachedTransform, transform);
        button.SetText(Mission.DifficultyToString(difficulty));

        button.onClick = () =>
        {
            SelectDifficulty(difficulty);
            onDifficultySelected(difficulty);
        };

        button.selected = false;

        // Adding a second button for the same difficulty makes Dictionary.Add throw.
        _buttons.Add(difficulty, button);

        // Every button goes into row 0 of the grid, in creation order.
        _layout.AddItemInRow(button.gameObject, 0);

        return button;
    }
}
