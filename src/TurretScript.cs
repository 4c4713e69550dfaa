/*
 * Editor helper for a turret marker. In edit mode it draws three 3.5-unit green lines: the facing
 * direction, plus that direction rotated by ±rotationAngle about world up. A rotationAngle of 30
 * gives lines at -30°, 0° and +30°. In play mode it destroys all child objects, in Start and in
 * every Update.
 */
using UnityEngine;

[ExecuteInEditMode]
public class TurretScript : MonoBehaviour {

	public float rotationAngle;

	public bool activateOnDamage;
	private GameObject turretObject;
	private Vector3 forwardVector;
	
	private Vector3 leftVector;
	
	private Vector3 rightVector;
	public TurretScript()
	{
	}

	void Start()
	{
		// Detaches each child before destroying it. DestroyImmediate removes it at once, so
		// childCount falls and the loop ends.
		while(gameObject.transform.childCount > 0)
		{
			Transform t = gameObject.transform.GetChild(0);
			t.parent = null;
			DestroyImmediate(t.gameObject);
		}
	}
	
	private void CreateDummyTurret()
	{
	}
	
	public void RemoveChildrenBeforeSavingScene()
	{
	}
	
	void Update () {
		if (!Application.isPlaying)
		{
			// The lines are drawn only once turretObject is not null.
			if(turretObject == null)
			{
				CreateDummyTurret();
			}
			if(turretObject != null)
			{
				turretObject.transform.position = gameObject.transform.position;
				// The turret is turned to face along the marker's local right axis.
				turretObject.transform.forward = gameObject.transform.right;
				forwardVector = turretObject.transform.forward;
				leftVector = Quaternion.AngleAxis(-1.0f * rotationAngle, Vector3.up) * forwardVector;
				rightVector = Quaternion.AngleAxis(rotationAngle, Vector3.up) * forwardVector;
				Debug.DrawLine(gameObject.transform.position, gameObject.transform.position + forwardVector*3.5f, Color.green);
				Debug.DrawLine(gameObject.transform.position, gameObject.transform.position + leftVector*3.5f, Color.green);
				Debug.DrawLine(gameObject.transform.position, gameObject.transform.position + rightVector*3.5f, Color.green);
			}
		}
		else
		{
			//remove the children of the turret
			while(this.gameObject.transform.childCount > 0)
			{
				// Destroy waits until the end of the frame, so detaching is what lowers
				// childCount. Without it this loop would never end.
				Transform t = this.gameObject.transform.GetChild(0);
				t.parent = null;
				Destroy(t.gameObject);
			}
		}
	}
}
