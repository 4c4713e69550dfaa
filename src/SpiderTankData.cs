using UnityEngine;

/// <summary>
/// Character data plus three scene object references: neck, weak spot, left elbow.
/// </summary>
public class SpiderTankData : CharacterData
{
	public GameObject m_neck;

	public GameObject m_weakSpot;

	public GameObject m_leftElbow;
}
