/*
 * Sets a bar sprite's width to a 0 to 1 fraction of its full width, which starts as the width the
 * bar had at Awake: progress 0.25 on a 400-wide bar gives 100.
 */
using UnityEngine;

public class UIProgressBar : MonoBehaviour
{
	public float barMaxWidth {get;set;}
	
	public UISprite bar;
	
	protected virtual void Awake()
	{
		if (bar == null)
		{	
			Util.GetComponent(this, ref bar, "Bar");
		}
		
		barMaxWidth = UIUtil.GetWidth(bar);
	}

	private float _progressValue;
	
	public float progressValue
	{
		get { return _progressValue; }
		set {
			float newVal = Mathf.Clamp01(value);
			// Redraws only when the clamped value changes, so setting 1.5 when already at 1 does
			// nothing.
			if (Mathf.Abs(newVal - _progressValue) > 0)
			{
				_progressValue = newVal;
				UpdateState();
			}
		}
	}
	
	public virtual void SetColor(Color c)
	{		
		bar.color = c;
	}	
	
	protected virtual void UpdateState()
	{
		UIUtil.SetWidth(bar, Mathf.Max(0, GetBarWidth()));
	}

	public virtual float GetBarWidth()
	{
		return barMaxWidth * _progressValue;
	}
}
