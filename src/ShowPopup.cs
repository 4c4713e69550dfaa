/*
 * Holds a popup type choice; its Awake and OnActivate handlers are empty.
 */
using UnityEngine;

public class ShowPopup : MonoBehaviour
{
	public enum MissionPopupType
	{
		SurvivalBetweenWaves,
	}

	public MissionPopupType PopupType;

	private void Awake()
	{
	}

	private void OnActivate()
	{
	}
}
