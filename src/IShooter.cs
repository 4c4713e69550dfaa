/*
 * Contract for a shooter: shot notification, aim point, muzzle per weapon barrel, and cover state.
 */
using UnityEngine;

public interface IShooter
{
	void OnWeaponShot();
	bool IsActuallyShooting( Weapon weapon );
	
	Vector3 ShootingTo();
	Transform GetMuzzle( Weapon weapon, int barrel );

	bool IsInCover();
}
