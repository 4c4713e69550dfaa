/*
 * Keeps one particle system showing effects on several objects at once. Init registers an object
 * with its emit point, normal, duration and particle count. Each Update counts every entry down.
 * Once any entry has expired, or its object is gone or inactive, or has no Destructible found or a
 * destroyed one, the system is cleared. Dead entries are then removed and the survivors re-emitted
 * with their remaining time as lifetime. With no survivors the component goes idle.
 */
using UnityEngine;
using System.Collections.Generic;

public class StopParticleOnDestroyObject : MonoBehaviour 
{
	public ParticleSystem system;
	List<ParticleObject> _activeObjectsList = new List<ParticleObject>();

	private bool _active = false;
	
	public void Init(GameObject obj, Vector3 position, Vector3 normal, float duration, int particles)
	{
		if (obj != null)
		{
			ParticleObject po = new ParticleObject();
			po.activeObject = obj;
			po.particlePosition = position;
			po.particleNormal = normal;
			// If no Destructible is found, the entry is dropped on the next Update.
			po.destructible = Util.FindComponentInParents<Destructible>(obj);
			po.timeLeft = duration;
			po.shockDuration = duration;
			po.numParticles = particles;
			
			_activeObjectsList.Add(po);

			_active = true;
		}
	}
	
	private void Update()
	{
		if (_active)
		{
			for (int i = 0; i < _activeObjectsList.Count; i++)
			{
				_activeObjectsList[i].timeLeft -= Time.deltaTime;
			}
			for (int i = 0; i < _activeObjectsList.Count; i++)
			{
				if (_activeObjectsList[i].activeObject == null
				||  !_activeObjectsList[i].activeObject.activeInHierarchy
				||  _activeObjectsList[i].destructible == null
				||  _activeObjectsList[i].destructible.IsDestroyed()
				||  _activeObjectsList[i].timeLeft <= 0f)
				{
					CheckAndClearAndCreate();
					// A single rebuild handles all dead entries, so the scan can stop at the first
					// one.
					break;
				}
			}
		}
	}
	
	private void CheckAndClearAndCreate()
	{
		// Clearing removes the particles of every entry, which is why all surviving entries are
		// emitted again below.
		system.Clear();

		_activeObjectsList.RemoveAll(po => po.activeObject == null
		                            || !po.activeObject.activeInHierarchy
		                            || po.destructible == null
		                            || po.destructible.IsDestroyed()
		                            || po.timeLeft <= 0f);
		if (_activeObjectsList.Count > 0)
		{
			for (int i = 0; i < _activeObjectsList.Count; i++)
			{
				// The lifetime is the time still left, timeLeft, so the new
				// particles end together with their shock.
				EmitParticles(_activeObjectsList[i].particlePosition, _activeObjectsList[i].particleNormal, _activeObjectsList[i].timeLeft, _activeObjectsList[i].numParticles);
			}
		}
		else
		{
			_active = false;
		}
	}
	
	private void EmitParticles(Vector3 position, Vector3 normal, float lifetime, int particles)
	{
		// Lifetime is set on the shared system before each emit, so each batch gets its own
		// entry's remaining time.
		system.startLifetime = lifetime;

		system.transform.position = position;
		system.transform.forward = normal;

		system.Emit(particles);
	}

	class ParticleObject
	{
		public GameObject activeObject;
		public Vector3 particlePosition;
		public Vector3 particleNormal;
		public Destructible destructible;

		public float timeLeft;
		public float shockDuration;
		public int numParticles;
	}
}
