using System;
using UnityEngine;

/// <summary>
/// The machine vision of the robot hero, only switched on and off. No effect of this build draws
/// it; with the post-process manager off, the HUD's overlay stands in for it.
/// </summary>
[AddComponentMenu("Helios/PostProcess/TVision")]
[ExecuteInEditMode]
public class TVisionPostEffectSettings : PostEffectSettings
{
	public override void Clone(PostEffectSettings other)
	{
		other.enabled = this.enabled;
	}

	public override Type GetPostEffectType()
	{
		return null;
	}

	public override void Blend(PostEffectSettings fromSettings, PostEffectSettings toSettings, float lerpTime)
	{
		this.enabled = fromSettings.enabled || toSettings.enabled;
	}
}
