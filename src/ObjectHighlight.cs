/*
 * Draws an outline around its object through Main.Instance.Visual and can make that outline pulse.
 * Highlight changes anything only when the enabled flag flips, so repeated calls with a new colour
 * or blink setting are ignored while the state stays the same. Update then drives the blink, and
 * OnDisable and OnDestroy remove the overlays.
 */
using UnityEngine;

public class ObjectHighlight : MonoBehaviour
{
	public bool		mEnabled;
	Color			mHighlightColor = Color.white;

	public bool		mBlink = false;
	public float 	mBlinkPeriod = 2.0f; 
	bool 			mBlinking;

	public virtual void Highlight(bool enable, Color color, bool blink, float blinkPeriod)
	{
		if (mEnabled != enable)
		{
			mEnabled = enable;

			mHighlightColor = color;

			mBlink = blink;
			mBlinkPeriod = blinkPeriod;

			if (mEnabled)
			{
				Main.Instance.Visual.ShowOutline(gameObject, mHighlightColor, true);
			}
			else
			{
				Main.Instance.Visual.HideOverlays(gameObject);
			}
		}
	}

	public void OnDisable()
	{
		Highlight(false, Color.yellow, mBlink, mBlinkPeriod);
	}

	// Use this for initialization
	public virtual void Awake ()
	{
	}
	
	// Use this for initialization
	public virtual void Start () 
	{
	}
	
	// Update is called once per frame
	public virtual void Update ()
	{
		if (mEnabled)
		{
			if (mBlink)
			{
				if (mBlinking)
				{
					float alpha = 1.0f;
				
					alpha = Util.PingPong(Time.time , mBlinkPeriod, 1.0f, 2.0f, true);
				
					Main.Instance.Visual.SetOutlineStrength(gameObject, alpha);
				}
				else
				{
					// Blinking starts one frame after blink is enabled, because this first frame
					// only records the flag.
					mBlinking = mBlink;
				}
			}
			else
			{
				if (mBlinking)
				{
					// On leaving blink mode the stored colour is applied once, then mBlinking
					// follows mBlink again.
					Main.Instance.Visual.SetOutlineColor(gameObject, mHighlightColor);
				}

				mBlinking = mBlink;
			}
		}
	}

	public virtual void LateUpdate()
	{
	}

	public virtual void OnDestroy()
	{
		Main.Instance.Visual.HideOverlays(gameObject);
	}
}
