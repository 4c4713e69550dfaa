/*
 * Progress bar whose full width follows a back sprite: SetWidth sizes the back and sets the bar's
 * maximum to the width minus widthOffset on each side, so 300 with offset 4 gives 292, then
 * redraws.
 */
using UnityEngine;

public class UIProgressBarWithBack : UIProgressBar {

	private UISprite _back;
	public float widthOffset = 0;
	
	protected override void Awake()
	{
		base.Awake();
		
		Util.GetComponent(this, ref _back, "Back");
		SetWidth(UIUtil.GetWidth(_back));
	}
		
	protected void GetComponent<T>(ref T component, string path) where T : Component
	{
		Util.GetComponent(this, ref component, path);
	}

	public virtual void SetWidth(float width)
	{
		barMaxWidth = width - 2*widthOffset;
		UIUtil.SetWidth(_back, width);
		UpdateState();
	}
}
