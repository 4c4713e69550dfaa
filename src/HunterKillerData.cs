using UnityEngine;

/// <summary>
/// Parts of the aerial hunter-killer: rotors and head double as its weak spots.
/// </summary>
public class HunterKillerData : CharacterData
{
	public GameObject _leftPropeller;

	public GameObject _rightPropeller;

	public GameObject _backPropeller;

	public GameObject _head;

	public GameObject _leftWeapon;

	public GameObject _rightWeapon;

	public GameObject _dyingSmoke;

	public Transform _leftSmokePoint;

	public Transform _rightSmokePoint;
}
