/*
 * On the first trigger entry, spawns a particle effect at this object's pose and plays an
 * explosion sound. It then sets _wallExplosionComplete, so later entries do nothing.
 */
using UnityEngine;


public class WallBreakExplosion : MonoBehaviour 
{
	public GameObject _wallExplosionParticleObject;
	public bool 	 _wallExplosionComplete =false;
	
	
	private Transform _wallExplosionTransform;
	

	void Start () 
	{	
		// Start caches the transform, and the trigger handler uses it for the spawn position and
		// rotation.
		_wallExplosionTransform = transform;
	}   
	
	   
	void OnTriggerEnter()
	{
		if(_wallExplosionComplete==false)
		{
			GameObject wallExplosion;    
    	
         	wallExplosion = (GameObject)Object.Instantiate(_wallExplosionParticleObject,_wallExplosionTransform.position,_wallExplosionTransform.rotation);
			// The clone's lifetime comes from the ParticleSystem on the prefab, so the prefab
			// needs one; the clone is destroyed after that duration in seconds.
			GameObject.DestroyObject(wallExplosion,_wallExplosionParticleObject.GetComponent<ParticleSystem>().duration);
			
			Zenmetor.SoundManager.ISoundEffect explosionSnd = Zenmetor.SoundManager.SoundManager.Instance.GetEffect("Gre_explosion");
			
			// A missing sound effect is skipped, and the wall still counts as exploded.
			if(explosionSnd != null)
			{
				explosionSnd.Play(transform.position);
				explosionSnd.Dispose();
			}
			
			_wallExplosionComplete =true;
		}
	}
}
