using UnityEngine;

/// <summary>
/// A switch in the level that can be used again once it has recharged. Using it tells its
/// children (OnUse), and their timers show the recharge left.
/// </summary>
public class Trigger_ : MonoBehaviour
{
	public float rechargeDuration = 10f;

	private float _usedAt = float.NegativeInfinity;

	public float rechargeLeftTime()
	{
		return Mathf.Max(0f, _usedAt + rechargeDuration - Time.time);
	}

	public bool Use()
	{
		if (rechargeLeftTime() > 0f)
		{
			return false;
		}
		_usedAt = Time.time;
		BroadcastMessage("OnUse", SendMessageOptions.DontRequireReceiver);
		return true;
	}
}
