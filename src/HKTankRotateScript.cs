/*
 * Spins a tank's wheel transforms and scrolls its material's main texture to match a given ground
 * speed. Each call to UpdateRotation turns this frame's travel into degrees of roll for the big
 * and small wheels from their radii, rotates every wheel about its own right axis (reversed when
 * not moving forward), and advances the texture offset. Init does nothing.
 */
using UnityEngine;

public class HKTankRotateScript : MonoBehaviour
{
	public Transform[] m_smallWheels;

	public Transform[] m_bigWheels;

	public float m_bigWheelRadius = 57.5f;

	public float m_smallWheelRadius = 31f;

	public float mRotConst = 100f;

	private float mSmallAngle;

	private float mBigAngle;

	private float mTextureOffset;

	public HKTankRotateScript()
	{
	}

	public void Init(HunterKillerTank ch)
	{
	}

	public void UpdateRotation(float speed, bool isForward)
	{
		float single = speed * Time.deltaTime;
		// Travel divided by radius gives radians, and 180/π turns that into degrees. The radius is
		// scaled by 0.01 first. For example, a travel of 0.1 on the big wheel (0.575) gives 0.174
		// rad, about 9.96°.
		float single1 = (180f / 3.14159274f) * single / (this.m_bigWheelRadius * 0.01f);
		float single2 = (180f / 3.14159274f) * single / (this.m_smallWheelRadius * 0.01f);
		this.mBigAngle = this.mBigAngle + single1;
		this.mSmallAngle = this.mSmallAngle + single2;
		float single3 = (!isForward ? -1f : 1f);
		if (this.mSmallAngle > 360f)
		{
			this.mSmallAngle -= 360f;
		}
		if (this.mBigAngle > 360f)
		{
			this.mBigAngle -= 360f;
		}
		Transform[] transformArray = this.m_smallWheels;
		for (int i = 0; i < (int)transformArray.Length; i++)
		{
			Transform transform = transformArray[i];
			// Rotate adds to the current rotation, so each frame turns the wheel by
			// this frame's step.
			transform.Rotate(single3 * transform.right, single2, Space.World);
		}
		Transform[] transformArray1 = this.m_bigWheels;
		for (int j = 0; j < (int)transformArray1.Length; j++)
		{
			Transform transform1 = transformArray1[j];
			transform1.Rotate(single3 * transform1.right, single1, Space.World);
		}
		// The offset grows by the big wheel's degrees × 0.0103 and wraps above 2. Direction only
		// flips its sign when it is applied, so the stored offset itself only increases.
		this.mTextureOffset += single1 * 1.03f / 100f;
		if (this.mTextureOffset > 2f)
		{
			this.mTextureOffset -= 2f;
		}
		// Reading renderer.material gives this renderer its own material instance, so the offset
		// doesn't change other objects that share the asset.
		Material material = base.renderer.material;
		material.SetTextureOffset("_MainTex", new Vector2(this.mTextureOffset * single3, 0f));
	}
}
