using System;
using UnityEngine;

/// <summary>
/// Colour grading of the screen: a tint, then saturation, contrast and brightness. The game blends
/// the live settings between presets, such as normal and low health.
/// </summary>
[AddComponentMenu("Helios/PostProcess/ColorCorrection")]
[ExecuteInEditMode]
public class ColorCorrectionPostEffectSettings : PostEffectSettings
{
	public Color tint = Color.white;
	public float saturation = 1f;
	public float contrast = 1f;
	public float brightness = 1f;

	/// <summary>
	/// This copies from this object into other, not the other way round.
	/// </summary>
	public override void Clone(PostEffectSettings other)
	{
		ColorCorrectionPostEffectSettings otherCopy = (ColorCorrectionPostEffectSettings)other;
		otherCopy.enabled = this.enabled;

		otherCopy.tint = this.tint;
		otherCopy.saturation = this.saturation;
		otherCopy.contrast = this.contrast;
		otherCopy.brightness = this.brightness;
	}

	public override Type GetPostEffectType()
	{
		return typeof(ColorCorrectionPostEffect);
	}

	public override void Blend(PostEffectSettings fromSettings, PostEffectSettings toSettings, float lerpTime)
	{
		// A lerpTime outside 0 to 1 is clamped first.
		lerpTime = Mathf.Clamp01(lerpTime);

		ColorCorrectionPostEffectSettings toSettingsPE = this;
		ColorCorrectionPostEffectSettings fromSettingsCC = (ColorCorrectionPostEffectSettings)fromSettings;
		ColorCorrectionPostEffectSettings toSettingsCC = (ColorCorrectionPostEffectSettings)toSettings;

		// The effect is enabled if either end is, so it stays on for the whole fade in or out.
		toSettingsPE.enabled = fromSettingsCC.enabled || toSettingsCC.enabled;
		toSettingsPE.tint = Color.Lerp(fromSettingsCC.tint, toSettingsCC.tint, lerpTime);
		// For example, saturation going from 1 to 0.2 at a lerpTime of 0.5 gives 0.6.
		toSettingsPE.saturation = Mathf.Lerp(fromSettingsCC.saturation, toSettingsCC.saturation, lerpTime);
		toSettingsPE.contrast = Mathf.Lerp(fromSettingsCC.contrast, toSettingsCC.contrast, lerpTime);
		toSettingsPE.brightness = Mathf.Lerp(fromSettingsCC.brightness, toSettingsCC.brightness, lerpTime);
	}
}
