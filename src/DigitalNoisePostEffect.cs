/*
 * Feeds a digital-noise overlay into the compose shader. Each Tick copies the three textures and
 * two UV projection vectors out of the current settings, and PatchCompose binds those cached
 * values to the compose material. Show and Hide flip the paired global keywords that select the
 * noise shader variant.
 */
using UnityEngine;

public class DigitalNoisePostEffect : PostEffect
{
    private Texture _mask;
    private Texture _random;
    private Texture _noise;

    private Vector4 _randomUVProjection;
    private Vector4 _noiseUVProjection;

    private DigitalNoisePostEffect()
    {

    }

    public override void Show()
    {
        base.Show();

        Shader.EnableKeyword("DIGITAL_NOISE_ENABLED");
        Shader.DisableKeyword("DIGITAL_NOISE_DISABLED");
    }

    public override void Hide()
    {
        base.Hide();

        Shader.DisableKeyword("DIGITAL_NOISE_ENABLED");
        Shader.EnableKeyword("DIGITAL_NOISE_DISABLED");
    }

    /// <summary>
    /// The cached values are only as fresh as the last Tick, so a PatchCompose before any Tick
    /// binds nulls and zero vectors.
    /// </summary>
    public override PipelineResetStatus Tick(PostEffectSettings settingsBase)
    {
        DigitalNoisePostEffectSettings settings = settingsBase as DigitalNoisePostEffectSettings;

        // Texture references are shared with the settings object, not duplicated.
        _mask = settings.mask;
        _random = settings.random;
        _noise = settings.noise;

        _randomUVProjection = settings.randomUVProjection;
        _noiseUVProjection = settings.noiseUVProjection;

        return PipelineResetStatus.DontReset;
    }

    public override void PatchCompose(PostEffectSettings settings, Material composeMaterial)
    {
        // Unlike the blast-wave effect, null settings are not handled here; whatever was cached
        // last is bound.
        composeMaterial.SetTexture("_MaskTex", _mask);
        composeMaterial.SetTexture("_RandomTex", _random);
        composeMaterial.SetTexture("_NoiseTex", _noise);

        // The random texture's projection goes to _NoiseUV1Projection and the noise texture's to
        // _NoiseUV2Projection.
        composeMaterial.SetVector("_NoiseUV1Projection", _randomUVProjection);
        composeMaterial.SetVector("_NoiseUV2Projection", _noiseUVProjection);
    }
}
