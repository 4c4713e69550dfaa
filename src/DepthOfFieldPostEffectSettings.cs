using System;
using UnityEngine;

/// <summary>
/// Depth of field: how far the blur spreads, the distance kept in focus and the planes it spans.
/// No effect of this build draws it; the game turns it on and blends it for melee focus.
/// </summary>
[AddComponentMenu("Helios/PostProcess/DepthOfField")]
[ExecuteInEditMode]
public class DepthOfFieldPostEffectSettings : PostEffectSettings
{
	/// <summary>
	/// One set of depth-of-field values, kept apart from any component so that it can be stored
	/// and blended back to.
	/// </summary>
	public struct DOFSettings
	{
		public float blurSpread;
		public float focusDistance;
		public float nearPlane;
		public float farPlane;

		public DOFSettings(float blurSpread, float focusDistance, float nearPlane, float farPlane)
		{
			this.blurSpread = blurSpread;
			this.focusDistance = focusDistance;
			this.nearPlane = nearPlane;
			this.farPlane = farPlane;
		}
	}

	public float blurSpread = 1f;
	public float focusDistance = 10f;
	public float nearPlane = 0.3f;
	public float farPlane = 100f;

	private DOFSettings _blendFrom;
	private DOFSettings _blendTo;
	private float _blendDuration;
	private float _blendTime;

	public override void Clone(PostEffectSettings other)
	{
		DepthOfFieldPostEffectSettings otherCopy = (DepthOfFieldPostEffectSettings)other;
		otherCopy.enabled = this.enabled;

		otherCopy.blurSpread = this.blurSpread;
		otherCopy.focusDistance = this.focusDistance;
		otherCopy.nearPlane = this.nearPlane;
		otherCopy.farPlane = this.farPlane;
	}

	public override Type GetPostEffectType()
	{
		return null;
	}

	public override void Blend(PostEffectSettings fromSettings, PostEffectSettings toSettings, float lerpTime)
	{
		DepthOfFieldPostEffectSettings fromSettingsDOF = (DepthOfFieldPostEffectSettings)fromSettings;
		DepthOfFieldPostEffectSettings toSettingsDOF = (DepthOfFieldPostEffectSettings)toSettings;

		this.enabled = fromSettingsDOF.enabled || toSettingsDOF.enabled;
		Apply(new DOFSettings(fromSettingsDOF.blurSpread, fromSettingsDOF.focusDistance, fromSettingsDOF.nearPlane, fromSettingsDOF.farPlane),
			new DOFSettings(toSettingsDOF.blurSpread, toSettingsDOF.focusDistance, toSettingsDOF.nearPlane, toSettingsDOF.farPlane),
			Mathf.Clamp01(lerpTime));
	}

	/// <summary>
	/// Moves the values from fromSettings to toSettings over duration seconds of real time, while
	/// the effect is enabled; a duration of 0 or less sets toSettings at once.
	/// </summary>
	public void Blend(DOFSettings fromSettings, DOFSettings toSettings, float duration)
	{
		_blendFrom = fromSettings;
		_blendTo = toSettings;
		_blendDuration = duration;
		_blendTime = 0f;
		Apply(fromSettings, toSettings, duration > 0f ? 0f : 1f);
	}

	private void Update()
	{
		if (_blendTime >= _blendDuration)
		{
			return;
		}
		_blendTime += TimeControl.realTimeDelta;
		Apply(_blendFrom, _blendTo, _blendTime / _blendDuration);
	}

	private void Apply(DOFSettings fromSettings, DOFSettings toSettings, float lerpTime)
	{
		lerpTime = Mathf.Clamp01(lerpTime);
		blurSpread = Mathf.Lerp(fromSettings.blurSpread, toSettings.blurSpread, lerpTime);
		focusDistance = Mathf.Lerp(fromSettings.focusDistance, toSettings.focusDistance, lerpTime);
		nearPlane = Mathf.Lerp(fromSettings.nearPlane, toSettings.nearPlane, lerpTime);
		farPlane = Mathf.Lerp(fromSettings.farPlane, toSettings.farPlane, lerpTime);
	}
}
