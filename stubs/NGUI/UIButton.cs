// Stand-in for the UI widget library's (NGUI 2.x) button, with the studio's SetDelegate: a click
// (the engine's "OnClick" message) on an enabled button calls the delegate with the button, its
// object's name and the data given with the delegate.
using UnityEngine;

public class UIButton : MonoBehaviour
{
	public delegate void OnButtonClicked(UIButton button, string buttonID, string data);

	public bool isEnabled = true;

	private UIButton.OnButtonClicked mOnClicked;

	private string mData;

	public void SetDelegate(UIButton.OnButtonClicked onClicked, string data)
	{
		this.mOnClicked = onClicked;
		this.mData = data;
	}

	private void OnClick()
	{
		if (base.enabled && this.isEnabled && this.mOnClicked != null)
		{
			this.mOnClicked(this, base.gameObject.name, this.mData);
		}
	}
}
