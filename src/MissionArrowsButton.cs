/*
 * Animates a button's child arrow sprites as a bright spot sweeping across them. Each Update
 * derives the spot's x position from real time and sets every arrow's alpha by its distance from
 * the spot. A disabled state dims both the label and the arrows.
 */
using UnityEngine;

public class MissionArrowsButton : UIBaseButton
{
	public UILabel textLabel;

	public float animDelay = 0.0f;
	public float animDuration = 1.0f;
	public float animAlphaFrom = 0.5f;
	public float animAlphaFromPressed = 0.75f;
	public float animAlphaTo = 1.0f;
	public float animBlobSize = 100.0f;
	public float animBlobDistance = 200.0f;

	UISprite[] _arrows;

	protected override void Awake()
	{
		base.Awake();
		GetComponent(ref textLabel, "Label");

		// GetComponentsInChildren also returns a UISprite on this object itself, if there is one.
		_arrows = gameObject.GetComponentsInChildren<UISprite>();
	}

	protected override void OnDisabled(bool disabled)
	{
		textLabel.alpha = disabled ? 0.3f : 1.0f;
		base.OnDisabled(disabled);
	}

	protected override void OnPress(bool isPressed)
	{
		base.OnPress(isPressed);
	}

	void Update()
	{
		float time = TimeControl.realTime;
		// When not pressed, each cycle lasts animDuration plus animDelay, and in the delay part
		// the spot is at infinity, so every arrow rests at the From alpha.
		time = Mathf.Repeat(time, animDuration + (isPressed ? 0.0f : animDelay));

		float blobPosX = time < animDuration ? Mathf.Lerp(-animBlobDistance * 0.5f, animBlobDistance * 0.5f, time / animDuration) : float.PositiveInfinity;

		foreach (UISprite arrow in _arrows)
		{
			float arrowPosX = arrow.cachedTransform.localPosition.x;
			// Distance is measured in spot sizes: an arrow 50 units from the spot with size 100
			// gets 0.5, which gives alpha 0.75 with the defaults. Lerp clamps its input, so
			// anything beyond one spot size stays at the From alpha.
			float distToBlob = Mathf.Abs(arrowPosX - blobPosX) / animBlobSize;

			arrow.alpha = Mathf.Lerp(animAlphaTo, (isPressed ? animAlphaFromPressed : animAlphaFrom), distToBlob) * (isDisabled ? 0.33f : 1.0f);
		}
	}
}
