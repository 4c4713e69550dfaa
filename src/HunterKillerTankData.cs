/*
 * Scene object references and axle radius for a hunter-killer tank character.
 */
using UnityEngine;

public class HunterKillerTankData : CharacterData {

	public GameObject m_neck;
	public GameObject m_head;
	public GameObject m_leftGun;
	public GameObject m_rightGun;
	public GameObject m_leftShoulder;
	public GameObject m_rightShoulder;

	public float m_axleRadius = 2.7f;
}
