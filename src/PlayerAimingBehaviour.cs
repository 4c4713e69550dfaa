/*
 * Produces a weapon sway offset for aiming. The constructor and ChangedWeapon read sway distance,
 * zoomed distance and speed from the equipped weapon data, using the live inventory weapon in
 * WeaponTrial and ArnoldTrial missions. Update recomputes the angles from game time each frame,
 * and SwayAngles returns the latest result.
 */
using UnityEngine;

public class PlayerAimingBehaviour
{	
	private float mSpeed;
	private float mDistance;

	private float mZoomDistance;
	
	private Vector3 mSwayAngles = Vector3.zero;
	
	public PlayerAimingBehaviour()
	{
		var weaponData = Main.Instance.PlayerInfo.weapons.GetEquippedWeaponData();
		
		// Overwrite weaponData if the player obj exists. Usually this is only a factor for weapon stat upgrades
		if( Scene.Exists() && Scene.Player != null && Scene.Player.inventory != null )
		{
			if (Singleton<MissionManager>.Instance.CurrentMissionData.GetMissionClass() == MissionData.MissionClass.WeaponTrial
			    || Singleton<MissionManager>.Instance.CurrentMissionData.GetMissionClass() == MissionData.MissionClass.ArnoldTrial)
			{
				weaponData = Scene.Player.inventory.weapon.data;
			}
		}
			
		// Distance applies unzoomed, the zoom distance at full zoom, and speed scales only the
		// cosine term.
		mDistance = weaponData.swayDistance;
		mSpeed = weaponData.swaySpeed;
		mZoomDistance = weaponData.swayZoomDistance;
	}

	public void Update( float zoom )
	{
		// Mathf.Lerp clamps zoom to 0..1; distances 2 and 1 at zoom 0.5 give 1.5.
		var dist = Mathf.Lerp(mDistance, mZoomDistance, zoom);
		var time = Time.time;
		// The sine term runs at a fixed rate of one radian per second; only the cosine term uses
		// the weapon speed.
		var x = Mathf.Sin(time) * dist;
		var y = Mathf.Cos(time * mSpeed) * dist;

		// The cosine result goes into the first component and the sine result into the second.
		mSwayAngles = new Vector3( y, x, 0.0f );
	}
	
	public void ChangedWeapon( Weapon weapon )
	{
		var weaponData = Main.Instance.PlayerInfo.weapons.GetEquippedWeaponData();
		
		// Overwrite weaponData if the player obj exists. Usually this is only a factor for weapon stat upgrades
		if( Scene.Exists() && Scene.Player != null )
		{
			if (Singleton<MissionManager>.Instance.CurrentMissionData.GetMissionClass() == MissionData.MissionClass.WeaponTrial
			    || Singleton<MissionManager>.Instance.CurrentMissionData.GetMissionClass() == MissionData.MissionClass.ArnoldTrial)
			{
				weaponData = Scene.Player.inventory.weapon.data;
			}
		}
			
		mDistance = weaponData.swayDistance;
		mSpeed = weaponData.swaySpeed;
		mZoomDistance = weaponData.swayZoomDistance;
	}
	
	public Vector3 SwayAngles
	{
		get
		{
			return mSwayAngles;
		}
	}
}
