/*
 * Drives a tier stepper for UI testing. The left and right arrow buttons decrement or increment
 * currentTier. Its setter clamps the value to minTier..maxTier, refreshes the label and notifies
 * onTierChanged.
 */
using UnityEngine;

/// <summary>
/// Lets RDs switch asset pack tiers for UI testing.
/// </summary>
public class HomeTierSwitcher : MonoBehaviour 
{
	private UILabel _tierLabel;
	private UIBaseButton _nextTierButton;
	private UIBaseButton _prevTierButton;
	private int _tier = -1;
	public System.Action<int> onTierChanged;
	
	public int minTier = 1;
	public int maxTier = 3;
	
	public int currentTier 
	{
		get { return _tier; }
		set
		{
			// Clamping keeps the tier at either end but still fires onTierChanged. For example, 3
			// + 1 with maxTier 3 stays 3.
			_tier = Mathf.Clamp(value, minTier, maxTier);
			_tierLabel.text = "Tier " + _tier;
			if (onTierChanged != null)
				onTierChanged(_tier);
		}
	}
	
	private void Awake()
	{
		_tierLabel = transform.Find("TierLabel").GetComponent<UILabel>();
		_nextTierButton = transform.Find("RightArrow").GetComponent<UIBaseButton>();
		_prevTierButton = transform.Find("LeftArrow").GetComponent<UIBaseButton>();
		
		currentTier = minTier;
		_prevTierButton.onClick += () => currentTier --;
		_nextTierButton.onClick += () => currentTier ++;
	}
}
