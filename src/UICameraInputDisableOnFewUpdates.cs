using UnityEngine;

/// <summary>
/// Added to the UI camera when a screen closes: the camera takes no input for a few frames, so the
/// touch that closed the screen does not also reach what lies beneath. Removes itself afterwards.
/// </summary>
public class UICameraInputDisableOnFewUpdates : MonoBehaviour
{
	public int updatesCount = 3;

	private UICamera _camera;

	private void Start()
	{
		_camera = GetComponent<UICamera>();
		if (_camera != null)
		{
			_camera.enabled = false;
		}
	}

	private void Update()
	{
		updatesCount--;
		if (updatesCount > 0)
		{
			return;
		}
		Object.Destroy(this);
		// Another instance still counting keeps the input off until it is done as well.
		foreach (UICameraInputDisableOnFewUpdates other in GetComponents<UICameraInputDisableOnFewUpdates>())
		{
			if (other != this && other.updatesCount > 0)
			{
				return;
			}
		}
		if (_camera != null)
		{
			_camera.enabled = true;
		}
	}
}
