using System;
using UnityEngine;

/// <summary>
/// The tinted vignette of melee fights. BlendColor turns it on and moves its colour; once a timed
/// blend ends it turns itself off again, unless AlwaysEnable keeps it on. No effect of this build
/// draws it.
/// </summary>
[AddComponentMenu("Helios/PostProcess/Vignetting")]
[ExecuteInEditMode]
public class VignettingPostEffectSettings : PostEffectSettings
{
	public Color color = Color.black;

	private Color _blendFrom;
	private Color _blendTo;
	private float _blendDuration;
	private float _blendTime;

	public bool AlwaysEnable
	{
		get;
		set;
	}

	public override void Clone(PostEffectSettings other)
	{
		VignettingPostEffectSettings otherCopy = (VignettingPostEffectSettings)other;
		otherCopy.enabled = this.enabled;

		otherCopy.color = this.color;
		otherCopy.AlwaysEnable = this.AlwaysEnable;
	}

	public override Type GetPostEffectType()
	{
		return null;
	}

	public override void Blend(PostEffectSettings fromSettings, PostEffectSettings toSettings, float lerpTime)
	{
		VignettingPostEffectSettings fromSettingsV = (VignettingPostEffectSettings)fromSettings;
		VignettingPostEffectSettings toSettingsV = (VignettingPostEffectSettings)toSettings;

		this.enabled = fromSettingsV.enabled || toSettingsV.enabled;
		this.color = Color.Lerp(fromSettingsV.color, toSettingsV.color, Mathf.Clamp01(lerpTime));
	}

	/// <summary>
	/// Turns the vignette on and moves its colour from fromColor to toColor over duration seconds
	/// of real time. A negative duration holds toColor until the vignette is turned off.
	/// alwaysEnable keeps it on after the blend.
	/// </summary>
	public void BlendColor(Color fromColor, Color toColor, float duration, bool alwaysEnable = false)
	{
		enabled = true;
		AlwaysEnable = alwaysEnable;
		_blendFrom = fromColor;
		_blendTo = toColor;
		_blendDuration = duration;
		_blendTime = 0f;
		color = duration > 0f ? fromColor : toColor;
	}

	private void Update()
	{
		if (_blendDuration <= 0f)
		{
			return;
		}
		_blendTime += TimeControl.realTimeDelta;
		color = Color.Lerp(_blendFrom, _blendTo, _blendTime / _blendDuration);
		if (_blendTime >= _blendDuration)
		{
			_blendDuration = 0f;
			if (!AlwaysEnable)
			{
				enabled = false;
			}
		}
	}
}
