using System.Linq;
using UnityEngine;

/// <summary>
/// A wall or stack the covers stand behind, built of elements. Each element holds an equal share
/// of the hit points; as they run down the elements break off, the last listed first, and the
/// covers behind are told so they can re-measure. The covers of the player cannot be shot away by
/// the player.
/// </summary>
public class DestructibleObject : Destructible
{
	public GameObject[] elements = new GameObject[0];

	public GameObject destructionEffect;

	private int _brokenCount;

	protected override void Awake()
	{
		base.Awake();
		_hitPoints = maxHitPoints;
	}

	public override bool IsDestroyed()
	{
		return _hitPoints <= 0f;
	}

	public override void OnDamage(DamageInfo damageInfo)
	{
		if (IsDestroyed() || (damageInfo.source is Player && !isVulnerableToPlayerWeapon) || !CanBeDamaged(damageInfo))
		{
			return;
		}
		damageInfo.actualDamage = Mathf.Min(_hitPoints, damageInfo.damage);
		_hitPoints -= damageInfo.actualDamage;
		int broken = (maxHitPoints <= 0) ? elements.Length : Mathf.Clamp(Mathf.FloorToInt(elements.Length * (1f - _hitPoints / maxHitPoints)), 0, elements.Length);
		if (IsDestroyed())
		{
			broken = elements.Length;
		}
		if (broken != _brokenCount)
		{
			for (int i = _brokenCount; i < broken; i++)
			{
				BreakElement(elements[elements.Length - 1 - i]);
			}
			_brokenCount = broken;
			NotifyCovers();
		}
		base.OnDamage(damageInfo);
	}

	private void BreakElement(GameObject element)
	{
		if (element == null)
		{
			return;
		}
		if (destructionEffect != null)
		{
			Destroy(Instantiate(destructionEffect, element.transform.position, element.transform.rotation), 5f);
		}
		element.SetActive(false);
	}

	private void NotifyCovers()
	{
		if (Singleton<MissionManager>.Instance == null || Singleton<MissionManager>.Instance.CurrentSceneInfo == null)
		{
			return;
		}
		foreach (Cover cover in Singleton<MissionManager>.Instance.CurrentSceneInfo.GetCovers(Mission1.CoverFilter.All).Where(c => c.GetDestructibles().Contains(this)).ToList())
		{
			cover.OnDestructibleChanged(this);
		}
	}

	/// <summary>
	/// The middle of the elements still standing, or of the whole object when none stands.
	/// </summary>
	public Vector3 GetRemainingElementsCenter()
	{
		GameObject[] standing = elements.Where(e => e != null && e.activeSelf).ToArray();
		if (standing.Length == 0)
		{
			return center;
		}
		Vector3 sum = Vector3.zero;
		foreach (GameObject e in standing)
		{
			sum += e.transform.position;
		}
		return sum / standing.Length;
	}

	public override void Reset()
	{
		base.Reset();
		_hitPoints = maxHitPoints;
		_brokenCount = 0;
		foreach (GameObject e in elements)
		{
			if (e != null)
			{
				e.SetActive(true);
			}
		}
	}
}
