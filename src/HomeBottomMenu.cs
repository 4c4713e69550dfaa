/*
 * Drives the home screen's bottom menu: Awake finds four sprites under the Back and Grid children
 * and trims their widths against bleeding. Start gives both grid sprites the distortion material.
 * PlayAppear moves the menu to a collapsed (y 0) or expanded (y 200) position, remembering the
 * last state so it knows whether to replay the entrance or slide between states.
 */
using UnityEngine;

public class HomeBottomMenu : NUIElement
{
	private const float ExpandedY = 200f;

	private UISprite _backLeft;

	private UISprite _backRight;

	private UISprite _gridLeft;

	private UISprite _gridRight;

	private GameObject _back;

	private bool _expanded;

	public Material distortionMaterial;

	public static HomeBottomMenu Create()
	{
		return NUIElement.Create<HomeBottomMenu>();
	}

	private void Awake()
	{
		GetComponent(out _backLeft, "Back/Left");
		GetComponent(out _backRight, "Back/Right");
		GetComponent(out _gridLeft, "Grid/Left");
		GetComponent(out _gridRight, "Grid/Right");
		// The back container is taken as the parent of the left back sprite, so both back sprites
		// must sit under one object.
		_back = _backLeft.cachedTransform.parent.gameObject;
		UIUtil.FixSpriteBleedingByMakingWidthSmallerOnOnePixel(_backLeft);
		UIUtil.FixSpriteBleedingByMakingWidthSmallerOnOnePixel(_backRight);
		UIUtil.FixSpriteBleedingByMakingWidthSmallerOnOnePixel(_gridLeft);
		UIUtil.FixSpriteBleedingByMakingWidthSmallerOnOnePixel(_gridRight);
	}

	private void Start()
	{
		NUIChangeShader.Apply(_gridLeft, distortionMaterial);
		NUIChangeShader.Apply(_gridRight, distortionMaterial);
	}

	public void PlayAppear(bool expanded)
	{
		PlayAppear(expanded, 0.7f);
	}

	public void PlayAppear(bool expanded, float duration)
	{
		// Collapsed sits at local y 0, expanded at y 200.
		float y = (!expanded) ? 0f : ExpandedY;
		Vector3 vector = new Vector3(0f, y, 0f);
		UIAnimation uIAnimation;
		// When the state is unchanged, the back is placed at its target at once and the whole menu
		// plays a move-here animation with a (0, -500, 0) offset.
		if (_expanded == expanded)
		{
			_back.transform.localPosition = vector;
			uIAnimation = base.gameObject.AddComponent<UIAnimationMoveHere>().Setup(0f, -500f, 0f, duration, Interpolators.EasingType.QuinticOut);
		}
		else
		{
			// When the state changes, only the back animates, from wherever it is now to the new
			// target.
			uIAnimation = _back.AddComponent<UIAnimationMoveAbsolute>().Setup(_back.transform.localPosition, vector, 0.2f, duration, Interpolators.EasingType.QuinticOut);
		}
		// The new state is stored before playing so the next call compares against it.
		_expanded = expanded;
		uIAnimation.Play();
	}
}
