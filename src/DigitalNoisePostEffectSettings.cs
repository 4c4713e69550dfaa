/*
 * Holds the inspector-editable inputs for the digital-noise effect and names that effect as its
 * consumer. Clone copies every field into another instance. Blend writes a mix into this instance:
 * textures are taken from the source settings, and only the two projection vectors are
 * interpolated.
 */
using System;
using UnityEngine;

[AddComponentMenu("Helios/PostProcess/DigitalNoiseSettings")]
[ExecuteInEditMode]
public class DigitalNoisePostEffectSettings : PostEffectSettings
{
    public Texture mask;
    public Texture random;
    public Texture noise;

    [CompactAttribute]
    public Vector4  randomUVProjection = new Vector4(0, 0, 1, 1);
    [CompactAttribute]
    public Vector4  noiseUVProjection = new Vector4(0, 0, 1, 1);

    public override void Clone(PostEffectSettings other)
    {
        // The cast throws on a settings object of another type.
        DigitalNoisePostEffectSettings otherCopy = (DigitalNoisePostEffectSettings)other;
        otherCopy.enabled = this.enabled;

        // Textures are copied as references, so both instances point at the same assets.
        otherCopy.mask = this.mask;
        otherCopy.random = this.random;
        otherCopy.noise = this.noise;

        otherCopy.randomUVProjection = this.randomUVProjection;
        otherCopy.noiseUVProjection = this.noiseUVProjection;
    }

    public override Type GetPostEffectType()
    {
        return typeof(DigitalNoisePostEffect);
    }

    public override void Blend(PostEffectSettings fromSettings, PostEffectSettings toSettings, float lerpTime)
    {
        // lerpTime is clamped to 0..1 before use.
        lerpTime = Mathf.Clamp01(lerpTime);

        DigitalNoisePostEffectSettings toSettingsPE = this;
        DigitalNoisePostEffectSettings fromSettingsPE = (DigitalNoisePostEffectSettings)fromSettings;
        DigitalNoisePostEffectSettings toSettingsFgPE = (DigitalNoisePostEffectSettings)toSettings;

        // The result stays enabled if either end is enabled.
        toSettingsPE.enabled = fromSettingsPE.enabled || toSettingsFgPE.enabled;
        // Textures cannot be interpolated, so the source's textures are used for the whole blend,
        // even at lerpTime 1.
        toSettingsPE.mask = fromSettingsPE.mask;
        toSettingsPE.random = fromSettingsPE.random;
        toSettingsPE.noise = fromSettingsPE.noise;
        // Each component is interpolated; (0,0,1,1) to (0,0,2,2) at 0.5 gives (0,0,1.5,1.5).
        toSettingsPE.randomUVProjection = Vector4.Lerp(fromSettingsPE.randomUVProjection, toSettingsFgPE.randomUVProjection, lerpTime);
        toSettingsPE.noiseUVProjection = Vector4.Lerp(fromSettingsPE.noiseUVProjection, toSettingsFgPE.noiseUVProjection, lerpTime);
    }
}
