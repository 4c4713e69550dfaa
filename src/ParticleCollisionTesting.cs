using UnityEngine;

/// <summary>
/// Empty MonoBehaviour. Attaching it adds no behaviour.
/// </summary>
public class ParticleCollisionTesting : MonoBehaviour 
{
	void Start()
	{
	
	}
	
	// Update is called once per frame
	void Update() 
	{
	}
	
	void OnParticleCollision( GameObject other )
	{
	}
}
