/*
 * Holds the editable blast-wave parameters on a component and tells the pipeline which effect
 * consumes them. Clone copies the fields into another instance, and Blend writes an in-between
 * state into this instance from two other settings objects.
 */
using System;
using UnityEngine;

[AddComponentMenu("Helios/PostProcess/BlastWave")]
[ExecuteInEditMode]
public class BlastWavePostEffectSettings : PostEffectSettings
{
    public float RenderTextureScale = 0.5f;
    public float DisplacementFactor = 0.05f;

    public override void Clone(PostEffectSettings other)
    {
        // The cast throws if other is a different settings type, so callers must pass a matching
        // instance.
        BlastWavePostEffectSettings otherCopy = (BlastWavePostEffectSettings)other;
        otherCopy.enabled = this.enabled;

        otherCopy.RenderTextureScale = this.RenderTextureScale;
        otherCopy.DisplacementFactor = this.DisplacementFactor;
    }

    public override Type GetPostEffectType()
    {
        return typeof(BlastWavePostEffect);
    }

    public override void Blend(PostEffectSettings fromSettings, PostEffectSettings toSettings, float lerpTime)
    {
        // Values outside 0..1 are clamped, so a factor of 1.3 behaves as 1.
        lerpTime = Mathf.Clamp01(lerpTime);

        BlastWavePostEffectSettings toSettingsBllomPE = this;
        BlastWavePostEffectSettings fromSettingsBllomPE = (BlastWavePostEffectSettings)fromSettings;
        BlastWavePostEffectSettings toSettingsBlloomPE = (BlastWavePostEffectSettings)toSettings;

        // The blended effect stays on while either end is on.
        toSettingsBllomPE.enabled = fromSettingsBllomPE.enabled || toSettingsBlloomPE.enabled;
        // The scale takes the larger of the two ends rather than an in-between value; 0.5 and 1.0
        // give 1.0 at any lerpTime.
        toSettingsBllomPE.RenderTextureScale = Mathf.Max(fromSettingsBllomPE.RenderTextureScale, toSettingsBlloomPE.RenderTextureScale);
        // The strength is interpolated; 0.05 to 0.15 at lerpTime 0.5 gives 0.1.
        toSettingsBllomPE.DisplacementFactor = Mathf.Lerp(fromSettingsBllomPE.DisplacementFactor, toSettingsBlloomPE.DisplacementFactor, lerpTime);
    }
}
