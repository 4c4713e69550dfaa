using UnityEngine;

//Class that is tagged in the MissionEditor (spawned object)
[ExecuteInEditMode]
public class MiniTurretScript : MonoBehaviour
{
	/// <summary>
	/// Only for the editor preview.
	/// </summary>
	public float rotationAngle; //Just for visual rotation mock of turret preview with editor UI
	public bool activateOnDamage = false;

	GameObject turretObject;
	Vector3 forwardVector;
	Vector3 leftVector;
	Vector3 rightVector;


	void Start()
    {
		// Clears every child at runtime so the placed turret replaces the editor preview; each
		// child is detached first so childCount drops and the loop ends.
		while(Application.isPlaying && gameObject.transform.childCount > 0) //We make sure to destory all children at runtime to avoid conflicts in replacing the turret
		{
			Transform oldTurretTransform = gameObject.transform.GetChild(0);
			oldTurretTransform.parent = null;
			DestroyImmediate(oldTurretTransform.gameObject);
		}
	}

   

	void CreateDummyTurret()
	{
	}

	public void RemoveChildrenBeforeSavingScene()
	{
	}

	void Update()
    {
		if(!Application.isPlaying)
		{
			if(turretObject == null) //Create turret object if not already set and visualise existing turret
			{
				CreateDummyTurret();
			}
		}
		else
		{
			while(gameObject.transform.childCount > 0) //We make sure to destory all children at runtime to avoid conflicts in replacing the turret
			{
				// Destroy is deferred, so detaching the child is what lets this loop end within
				// the frame.
				Transform oldTurretTransform = gameObject.transform.GetChild(0);
				oldTurretTransform.parent = null;
				Destroy(oldTurretTransform.gameObject);
			}
		}
	}
}
