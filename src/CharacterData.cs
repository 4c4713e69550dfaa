using UnityEngine;

/// <summary>
/// The component a character prefab carries: its kind and the tuning values Character copies in
/// ResetInitData. Owner is the Character built on this object; coroutines of the character run
/// on this component.
/// </summary>
public class CharacterData : MonoBehaviour
{
	public enum eCharacterType
	{
		Any,
		Player,
		PlayerArnold,
		Bot,
		Drone,
		GenericFighter,
		GenericFighterFemale,
		Prisoner,
		SpiderBomb,
		HunterKillerAerial,
		Turret,
		SpiderTank,
		HunterKillerMini,
		HunterKillerTank,
		MiniTurret,
		Chicken,
		Helicopter
	}

	public CharacterData.eCharacterType type = CharacterData.eCharacterType.Bot;

	public float minHealthPercent;

	public float regenerationPerSecond;

	public float speedBase = 1f;

	public float speedMaxRandomness;

	public float acceleration = 10f;

	public float maxHeight = 2f;

	public GameObject deathEffect;

	public string hitSound = string.Empty;

	public string exclamationSound = string.Empty;

	public string dyingSound = string.Empty;

	public string deathSound = string.Empty;

	public string empStunEffect = string.Empty;

	public GameObject[] shadowAnchors;

	public GameObject weakSpot;

	[System.NonSerialized]
	public Character Owner;
}
