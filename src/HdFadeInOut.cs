/*
 * Fades a full-screen overlay texture between two colours at a constant rate per channel; Awake
 * creates the texture from a prefab under the UI centre anchor. FadeIn, FadeOut and Fade store the
 * finish callback and call StartFade, which sets the start colour, the target and a per-second
 * delta. Update then steps the colour in unscaled time until it snaps to the target, sets Idle and
 * calls the callback once. Starting a new fade replaces any pending callback.
 */
using UnityEngine;

public class HdFadeInOut : MonoBehaviour
{
	public enum eState
	{
		Idle,
		Fading
	}
	
	public delegate void FadeFinishCallback();
	
	private eState mState;
	private Color mCurrentScreenOverlayColor;
	private Color mTargetScreenOverlayColor;
	private Color mDeltaColor;
	private GameObject mGameObject;
	private UITexture mSprite;
	private FadeFinishCallback mFadeFinishCallBack;

	public HdFadeInOut()
	{
	}
	
	public void FadeIn(float duration, FadeFinishCallback callback = null)
	{
		mFadeFinishCallBack = callback;
		
		// FadeIn goes from opaque black to transparent black, and FadeOut goes the reverse way.
		StartFade(new Color(0.0f, 0.0f, 0.0f, 1.0f), new Color(0.0f, 0.0f, 0.0f, 0.0f), duration);
	}
	
	public void FadeOut(float duration, FadeFinishCallback callback = null)
	{
		mFadeFinishCallBack = callback;
		
		StartFade(new Color(0.0f, 0.0f, 0.0f, 0.0f), new Color(0.0f, 0.0f, 0.0f, 1.0f), duration);
	}

	public void Fade(Color startColor, Color endColor, float duration, FadeFinishCallback callback = null)
	{
		mFadeFinishCallBack = callback;
		
		StartFade(startColor, endColor, duration);
	}
	
	public void Update()
	{
		// Unscaled frame time ignores game-time scaling, so a fade runs in real seconds even when
		// the game is slowed or paused.
		float deltaTime = Time.unscaledDeltaTime;
		if (mCurrentScreenOverlayColor != mTargetScreenOverlayColor)
		{
			if (mSprite != null)
			{
				mSprite.enabled = true;
			}
			// Snaps to the target once the remaining gap is smaller than this frame's step: the
			// largest channel gap is compared against the largest channel step.
			if (MaxChannel(mTargetScreenOverlayColor - mCurrentScreenOverlayColor) < MaxChannel(mDeltaColor) * deltaTime)
			{
				mCurrentScreenOverlayColor = mTargetScreenOverlayColor;
				SetScreenOverlayColor(mCurrentScreenOverlayColor);
				mDeltaColor = new Color(0.0f, 0.0f, 0.0f, 0.0f);
				OnFadeComplete();
			}
			else
			{
				// Example: FadeOut over 0.5 s gives an alpha delta of 2 per second, about 0.033
				// per frame at 60 fps.
				SetScreenOverlayColor(mCurrentScreenOverlayColor + mDeltaColor * deltaTime);
			}			
		}
		else if (mState == eState.Fading)
		{
			if (mSprite != null)
			{
				mSprite.enabled = true;
			}
			// Equal start and end colours while Fading still finish on the next Update, so the
			// callback runs.
			OnFadeComplete();
		}
		else if (mState == eState.Idle && mCurrentScreenOverlayColor.a == 0.0f)
		{
			// black screen is not active - so disable the texture
			if (mSprite != null)
			{
				mSprite.enabled = false;
			}
		}
	}
	
	public void SetFadeFinishCallBack(FadeFinishCallback callback)
	{
		mFadeFinishCallBack = callback;
	}
	
	/// <summary>
	/// Changes only the state; if the colours still differ, Update keeps stepping toward the
	/// target.
	/// </summary>
	public void setIdle()
	{
		mState = eState.Idle;
	}
	
	public void SetScreenOverlayColor(Color newScreenOverlayColor)
	{
		mCurrentScreenOverlayColor = newScreenOverlayColor;
		// Relies on Awake having created mSprite; a colour of exactly Color.clear hides the
		// texture.
		mSprite.color = newScreenOverlayColor;

		if (mSprite.color == Color.clear)
		{
			mSprite.enabled = false;
		}
	}
	
	/// <summary>
	/// Destroys the overlay object, not this component.
	/// </summary>
	public void Destroy()
	{
		if (mGameObject != null)
		{
			GameObject.Destroy(mGameObject);
			mGameObject = null;
		}
	}
	
	public eState State
	{
		get
		{
			return mState;
		}
	}
	
	private void Awake()
	{
		mState = eState.Idle;
		// Starts opaque black with the target equal to it, so nothing animates until a fade
		// starts; the texture begins disabled.
		mCurrentScreenOverlayColor = new Color(0.0f, 0.0f, 0.0f, 1.0f);
		mTargetScreenOverlayColor = mCurrentScreenOverlayColor;
		CreateFadeInSprite();		
	}
	
	/// <summary>
	/// The largest absolute channel serves as one measure of colour distance; for example, (0, 0,
	/// 0, -0.4) gives 0.4.
	/// </summary>
	private static float MaxChannel(Color c)
	{
		return Mathf.Max(Mathf.Max(Mathf.Abs(c.r), Mathf.Abs(c.g)), Mathf.Max(Mathf.Abs(c.b), Mathf.Abs(c.a)));
	}
	
	private void OnFadeComplete()
	{
		setIdle();
		if (mFadeFinishCallBack != null)
		{
			mFadeFinishCallBack();
			mFadeFinishCallBack = null;
		}
	}
	
	private void CreateFadeInSprite()
	{
		if (mGameObject == null)
		{
			mGameObject = GameObject.Instantiate(Resources.Load("Prefabs/Misc/FadeSprite")) as GameObject;
			mGameObject.transform.parent = Main.Instance.GetUIAnchorBySide(UIAnchor.Side.Center).transform;

			mGameObject.transform.localPosition = new Vector3(0.0f, 0.0f, -50.0f);
			// Scaled to the screen size in pixels and set at z -50 relative to the anchor.
			mGameObject.transform.localScale = new Vector3(Screen.width, Screen.height, 1.0f);
		
			mSprite = mGameObject.GetComponentInChildren<UITexture>();
			mSprite.color = mCurrentScreenOverlayColor;
			mSprite.enabled = false;
		}
	}
	
	private void StartFade(Color oldColor, Color newColor, float fadeDuration)
	{
		SetScreenOverlayColor(oldColor);

		// A zero or negative duration jumps straight to the end colour, goes Idle and
		// calls the finish callback.
		if (fadeDuration <= 0.0f)
		{
			SetScreenOverlayColor(newColor); 
	        mTargetScreenOverlayColor = newColor;
			OnFadeComplete();
		}
		else
		{
			mTargetScreenOverlayColor = newColor;      		
			// The delta is per second for each channel; for example, alpha 1 to 0 over 2 s gives
			// -0.5 per second.
			mDeltaColor = (mTargetScreenOverlayColor - mCurrentScreenOverlayColor) / fadeDuration;
			mState = eState.Fading;
		}
	}
}
