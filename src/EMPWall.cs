using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The ring of an EMP blast: it grows from its centre to the radius over its lifetime, and strikes
/// each enemy its front passes, at most maxHarmableCharacters of them, with damage falling from
/// the centre to the rim.
/// </summary>
public class EMPWall : MonoBehaviour
{
	private float _lifetime;

	private float _radius;

	private float _maxDamage;

	private float _minDamage;

	private float _damageRandomness;

	private float _impulse;

	private int _maxHarmableCharacters;

	private float _time;

	private bool _active;

	private Vector3 _initialScale;

	private List<Character> _harmed = new List<Character>();

	public void ActivateWall(float lifetime, float radius, float maxDamage, float minDamage, float damageRandomness, float impulse, int maxHarmableCharacters)
	{
		_lifetime = lifetime;
		_radius = radius;
		_maxDamage = maxDamage;
		_minDamage = minDamage;
		_damageRandomness = damageRandomness;
		_impulse = impulse;
		_maxHarmableCharacters = maxHarmableCharacters;
		_time = 0f;
		_harmed.Clear();
		_initialScale = transform.localScale;
		transform.localScale = Vector3.zero;
		_active = true;
	}

	private void Update()
	{
		if (!_active)
		{
			return;
		}
		_time += Time.deltaTime;
		float t = (_lifetime > 0f) ? Mathf.Clamp01(_time / _lifetime) : 1f;
		float reach = _radius * t;
		transform.localScale = _initialScale * t;
		if (_harmed.Count < _maxHarmableCharacters && Scene.Exists())
		{
			foreach (Character enemy in Scene.Enemies.ToArray())
			{
				if (_harmed.Count >= _maxHarmableCharacters)
				{
					break;
				}
				Vector3 delta = enemy.Center() - transform.position;
				if (_harmed.Contains(enemy) || !enemy.IsAlive() || delta.magnitude > reach)
				{
					continue;
				}
				_harmed.Add(enemy);
				float damage = Mathf.Lerp(_maxDamage, _minDamage, delta.magnitude / _radius) + Random.Range(-_damageRandomness, _damageRandomness);
				enemy.OnDamage(new ExplosionInfo(damage, DamageInfo.Type.Explosion, WeaponData.AmmoType.EMP, null, delta.normalized * _impulse, 0f, 0f, 0f, transform.position, _radius));
			}
		}
		if (_time >= _lifetime)
		{
			_active = false;
		}
	}
}
