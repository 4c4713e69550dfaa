using System;
using UnityEngine;

/// <summary>
/// The virtual-reality view: the screen shows alternativeTexture, what the mission's VR camera
/// renders, in place of the main camera's picture.
/// </summary>
[AddComponentMenu("Helios/PostProcess/VR")]
[ExecuteInEditMode]
public class VRPostEffectSettings : PostEffectSettings
{
	public Texture alternativeTexture;

	public override void Clone(PostEffectSettings other)
	{
		VRPostEffectSettings otherCopy = (VRPostEffectSettings)other;
		otherCopy.enabled = this.enabled;

		otherCopy.alternativeTexture = this.alternativeTexture;
	}

	public override Type GetPostEffectType()
	{
		return typeof(VRPostEffect);
	}

	public override void Blend(PostEffectSettings fromSettings, PostEffectSettings toSettings, float lerpTime)
	{
		VRPostEffectSettings toSettingsPE = this;
		VRPostEffectSettings fromSettingsVR = (VRPostEffectSettings)fromSettings;
		VRPostEffectSettings toSettingsVR = (VRPostEffectSettings)toSettings;

		toSettingsPE.enabled = fromSettingsVR.enabled || toSettingsVR.enabled;
		// A texture cannot be interpolated, so it comes from the source end.
		toSettingsPE.alternativeTexture = fromSettingsVR.alternativeTexture;
	}
}
