/*
 * A button that shows or hides its selectedNode whenever Selected is set.
 */
using UnityEngine;

public class ResistanceShopItemPlate : UIBaseButton
{
	[SerializeField]
	private GameObject selectedNode;

	private bool _isSelected;

	public bool Selected
	{
		get
		{
			return _isSelected;
		}
		set
		{
			_isSelected = value;
			selectedNode.SetActive(value);
		}
	}
}
