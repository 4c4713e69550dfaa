/*
 * Applies shot recoil to a look orientation. WeaponShot adds a kick with a random horizontal sign
 * to both the per-frame rotation and an accumulated total, capping the total. Update first decays
 * the accumulated total along its own direction, subtracting the same amount from this frame's
 * rotation. It then rotates the look orientation by the result and clears the per-frame value, so
 * WeaponShot calls between two Updates are applied together at the next Update.
 */
using System;
using UnityEngine;

public class GunRecoilEffect
{
	/// <summary>
	/// Running total of unrecovered recoil in degrees, kept within ±2.5 horizontally and ±5.5
	/// vertically.
	/// </summary>
	private Vector2 _recoilAccumulated = new Vector2(0.0f, 0.0f);
	/// <summary>
	/// Rotation to apply at the next Update; it can turn negative as recovery subtracts from it.
	/// </summary>
	private Vector2 _currentRecoil;
	
	public Vector3 lookDirection;					// Direction we are looking (easier quaternion=>direction pain)
	public Quaternion lookOrientation;				// Player orientation

    #region TWEAKABLE_SETTINGS
	private float recoil_vertical 	    = 3.0f;  // Vertical recoil per shot
	private float recoil_vertical_max   = 5.5f;  // Max accumulated vertical recoil
	private float recoil_horizontal     = 1.5f;  // Horizontal recoil
	private float recoil_horizontal_max = 2.5f;  
	private float recoil_dec_per_sec    = 0.1f;  // Amount of recoil lost per second
    #endregion

	public void Update(bool zoomedIn, float zoom = 0f)
	{
		UpdateRecoil(zoomedIn, zoom);
		
		RotateLookDirection(_currentRecoil.x, _currentRecoil.y);

		_currentRecoil = Vector2.zero;
	}
	
	public void ChangedWeapon( Weapon weapon )
	{
	}
	
	
	public void WeaponShot()
	{
		// Range with int arguments excludes the upper bound, so randDir is 0 or 1.
		var randDir = UnityEngine.Random.Range(0,2);

		var randYawDir = 0f;
		
		if (randDir == 0)
			randYawDir = -1f;
		else
			randYawDir = +1f;

		// Add in some randomness to the recoil
		var current_recoil = _currentRecoil;
		var recoil_accumulated = _recoilAccumulated;

		current_recoil.x += randYawDir * recoil_horizontal;
		current_recoil.y += recoil_vertical;
		recoil_accumulated.x += randYawDir * recoil_horizontal;
		recoil_accumulated.y += recoil_vertical;

		// Excess is the amount the total exceeds its cap: two same-sign shots give 3.0 against a
		// cap of 2.5, an excess of 0.5, so the second adds only 1.0.
		float excess_x = recoil_accumulated.x - Mathf.Clamp(recoil_accumulated.x, -recoil_horizontal_max, recoil_horizontal_max);
		float excess_y = recoil_accumulated.y - Mathf.Clamp(recoil_accumulated.y, -recoil_vertical_max, recoil_vertical_max);

		current_recoil.x -= excess_x;
		// Vertically, the first shot adds 3; the second brings the total to 6, excess 0.5, so it
		// adds 2.5; a third gives an excess of 3 and adds nothing.
		current_recoil.y -= excess_y;
		recoil_accumulated.x -= excess_x;
		recoil_accumulated.y -= excess_y;

		_currentRecoil = current_recoil;
		_recoilAccumulated = recoil_accumulated;
	}
	
	private void UpdateRecoil(bool isZoomedIn, float zoom)
	{
		var dt = Time.deltaTime;

		// Update recoil direction
		if (_recoilAccumulated.SqrMagnitude() > 0.01f)
		{
			float hypot = Mathf.Sqrt(_recoilAccumulated.x * _recoilAccumulated.x + _recoilAccumulated.y * _recoilAccumulated.y);
			// Step is 0.1 degrees per second, clamped so a long frame never takes off more than
			// the remaining length.
			float recoilStep = Mathf.Clamp(dt * recoil_dec_per_sec, 0, hypot);

			// Scaling each axis by step over length moves the total straight toward zero, keeping
			// its direction.
			float addh = (_recoilAccumulated.x * recoilStep) / hypot;
			float addv = (_recoilAccumulated.y * recoilStep) / hypot;

			_recoilAccumulated.y -= addv;
			_currentRecoil.y -= addv;

			_recoilAccumulated.x -= addh;
			_currentRecoil.x -= addh;
		}
	}
	
	private void RotateLookDirection(float x, float y)
	{
        // Applies x about world up and y about the axis perpendicular to up and the current look
        // direction, then applies both on top of the existing orientation.
        Quaternion q = Quaternion.AngleAxis(x, Vector3.up) * Quaternion.AngleAxis(y, Vector3.Cross(Vector3.up,lookDirection)) * lookOrientation;
        lookOrientation = q;
        // The look direction is rebuilt from the new orientation so the next pitch axis stays in
        // sync.
        lookDirection = q * Vector3.forward;
	}
}
