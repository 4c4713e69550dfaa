/*
 * Camera that eases its position and rotation toward the anchor given to SetAnchor, staying put
 * until one is set.
 */
using UnityEngine;

public class HomeRobocopCamera : MonoBehaviour 
{
	private Transform _anchor;
	private Camera _camera;
	
	public float positionDamping = 10.0f;
	public float rotationDamping = 10.0f;
	
	void Awake()
	{
		_camera = GetComponent<Camera>();
	}
	
	public void Toggle(bool show)
	{
		_camera.enabled = show;
	}
	
	public void SetAnchor(Transform anchor, Transform lookAt)
	{
		_anchor = anchor;
	}
	
	void Update()
	{
		if (_anchor != null)
		{
			// Lerping by deltaTime × damping closes a share of the gap each frame, about 16% at 60
			// fps with damping 10, so movement slows near the anchor.
			transform.position = Vector3.Lerp(transform.position, _anchor.position, Time.deltaTime * positionDamping);
			transform.rotation = Quaternion.Lerp(transform.rotation, _anchor.rotation, Time.deltaTime * rotationDamping);
		}	
	}
}
