/*
 * On Awake, instantiates the weapon prefab and moves its named weapon and magazine parts onto the
 * matching named children of this object, taking their world position and rotation before
 * reparenting. The primary pair is matched by weapon1 and magazine1, the secondary pair by weapon2
 * and magazine2.
 */
using UnityEngine;

public class WeaponInHands : MonoBehaviour
{
	public GameObject WeaponPrefab;
	// Use this for initialization
	void Awake ()
	{
		if(WeaponPrefab)
		{
			var weapon = Instantiate(WeaponPrefab) as GameObject;
			var primWeaponModel = Util.FindChildInHierarchy(weapon,"weapon1");
			var primMagModel = Util.FindChildInHierarchy(weapon,"magazine1");
			var primParent = Util.FindChildInHierarchy(gameObject,"weapon1");
			if(primParent)
			{
				// Position and angles are copied before parenting so the part sits exactly on the
				// socket in world space.
				primWeaponModel.transform.position = primParent.transform.position;
				primWeaponModel.transform.eulerAngles = primParent.transform.eulerAngles;
				primWeaponModel.transform.parent = primParent.transform;
			}
			primParent = Util.FindChildInHierarchy(gameObject,"magazine1");
			if(primParent)
			{
				primMagModel.transform.position = primParent.transform.position;
				primMagModel.transform.eulerAngles = primParent.transform.eulerAngles;
				primMagModel.transform.parent = primParent.transform;
			}
			
			var secWeaponModel = Util.FindChildInHierarchy(weapon,"weapon2");
			var secMagModel = Util.FindChildInHierarchy(weapon,"magazine2");
			var secParent = Util.FindChildInHierarchy(gameObject,"weapon2");
			// Secondary parts are optional: both the socket here and the part in the prefab must
			// exist before anything moves.
			if(secParent && secWeaponModel)
			{
				secWeaponModel.transform.position = secParent.transform.position;
				secWeaponModel.transform.eulerAngles = secParent.transform.eulerAngles;
				secWeaponModel.transform.parent = secParent.transform;
			}
			secParent = Util.FindChildInHierarchy(gameObject,"magazine2");
			if(secParent && secMagModel)
			{
				secMagModel.transform.position = secParent.transform.position;
				secMagModel.transform.eulerAngles = secParent.transform.eulerAngles;
				secMagModel.transform.parent = secParent.transform;
			}
		}
	}

	void Update ()
	{
	}
}
