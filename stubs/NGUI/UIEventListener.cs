// Stand-in for the UI widget library's (NGUI 2.x) event listener: turns the engine's "OnClick",
// "OnPress" and "OnDrag" messages on its object into delegate calls.
using UnityEngine;

public class UIEventListener : MonoBehaviour
{
	public delegate void VoidDelegate(GameObject go);

	public delegate void BoolDelegate(GameObject go, bool state);

	public delegate void VectorDelegate(GameObject go, Vector2 delta);

	public UIEventListener.VoidDelegate onClick;

	public UIEventListener.BoolDelegate onPress;

	public UIEventListener.VectorDelegate onDrag;

	private void OnClick()
	{
		if (this.onClick != null)
		{
			this.onClick(base.gameObject);
		}
	}

	private void OnPress(bool isPressed)
	{
		if (this.onPress != null)
		{
			this.onPress(base.gameObject, isPressed);
		}
	}

	private void OnDrag(Vector2 delta)
	{
		if (this.onDrag != null)
		{
			this.onDrag(base.gameObject, delta);
		}
	}

	/// <summary>
	/// The object's listener, added if it has none.
	/// </summary>
	public static UIEventListener Get(GameObject go)
	{
		UIEventListener listener = go.GetComponent<UIEventListener>();
		if (listener == null)
		{
			listener = go.AddComponent<UIEventListener>();
		}
		return listener;
	}
}
