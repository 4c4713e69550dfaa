// Stand-in for the UI widget library's (NGUI 2.x) event camera: there is no touch input; it holds
// the touch and camera that the game's event handlers read, and the object that gets every event.
using UnityEngine;

public class UICamera : MonoBehaviour
{
	public class MouseOrTouch
	{
		public Vector2 pos;

		public GameObject current;
	}

	/// <summary>
	/// The touch being handled. With no input it stays at the screen's origin over nothing.
	/// </summary>
	public static UICamera.MouseOrTouch currentTouch = new UICamera.MouseOrTouch();

	public static int currentTouchID = -1;

	public static Camera currentCamera;

	/// <summary>
	/// The object that receives a copy of every event.
	/// </summary>
	public static GameObject genericEventHandler;

	/// <summary>
	/// Whether touches are taken; the game switches it off while a level starts.
	/// </summary>
	public bool useTouch = true;

	private Camera mCam;

	public Camera cachedCamera
	{
		get
		{
			if (this.mCam == null)
			{
				this.mCam = base.GetComponent<Camera>();
			}
			return this.mCam;
		}
	}

	private void Awake()
	{
		if (UICamera.currentCamera == null)
		{
			UICamera.currentCamera = this.cachedCamera;
		}
	}

	private void OnDestroy()
	{
		if (UICamera.currentCamera == this.mCam)
		{
			UICamera.currentCamera = null;
		}
	}
}
