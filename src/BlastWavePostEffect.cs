/*
 * Drives a screen-space blast-wave distortion by owning a temporary render texture that a
 * displacement camera draws into and the compose material samples. Init creates the texture at a
 * fraction of screen size and hands it to the scene's displacement controller. Each Tick and
 * PatchCompose re-reads the settings, and a scale change rebuilds the texture and re-targets the
 * camera. PatchCompose then binds the texture and strength to the compose material. Show and Hide
 * flip the displacement camera and the paired global shader keywords together, and Destroy
 * releases the texture.
 */
using UnityEngine;

public class BlastWavePostEffect : PostEffect
{
    /// <summary>
    /// Reported to the pipeline through GetPassCount.
    /// </summary>
    public const int    PASS_COUNT = 1;
    /// <summary>
    /// Temporary texture from RenderTexture.GetTemporary; it must be given back with
    /// ReleaseTemporary, never destroyed directly.
    /// </summary>
    private RenderTexture _displacementRT;
    /// <summary>
    /// Fraction of screen resolution used for the texture; 0.5 on a 1920x1080 screen gives 960x540.
    /// </summary>
    private float _renderTextureScale = 0.5f;

    /// <summary>
    /// Strength copied from settings each update and sent to the compose material as
    /// _DisplacementFactor.
    /// </summary>
    private float _displacementFactor = 0.05f;

    public override void Init(PostEffectSettings settings, Camera postProcessManagerCamera, RenderTextureManager renderTextureManager)
    {
        base.Init(settings, postProcessManagerCamera, renderTextureManager);

        // The texture must exist before ApplyRTToCamera, or the displacement camera would be given
        // a null target.
        CreateRT();
        ApplyRTToCamera();
    }

    public override void Destroy()
    {
        base.Destroy();

        DestroyRT();
    }

    private void CreateRT()
    {
        // FloorToInt truncates, so an odd width such as 1081 at scale 0.5 becomes 540.
        int width = Mathf.FloorToInt(Screen.width * _renderTextureScale);
        int height = Mathf.FloorToInt(Screen.height * _renderTextureScale);
        CreateRT(width, height, RenderTextureFormat.ARGB32);
    }

    private void CreateRT(int width, int height, RenderTextureFormat format)
    {
        // An existing texture with the same width, height and format is kept, so repeated calls
        // with unchanged settings do not reallocate.
        if( _displacementRT != null )
        {
            if( _displacementRT.width == width && _displacementRT.height == height && _displacementRT.format == format )
            {
                return;
            }

            // The old texture goes back to the pool before a replacement of a different size or
            // format is requested.
            RenderTexture.ReleaseTemporary(_displacementRT);
        }

        _displacementRT = RenderTexture.GetTemporary(width, height, 0, format);
        // Pooled textures can hold stale content, so a new one is filled with the displacement
        // camera's clear color.
        ClearRT();
    }

    private void DestroyRT()
    {
        if( _displacementRT == null )
        {
            return;
        }

        RenderTexture.ReleaseTemporary(_displacementRT);
    }

    private void ClearRT()
    {
        if( _displacementRT == null )
        {
            return;
		}

        // Clearing needs the texture bound as the active target and a viewport covering all of it.
        RenderTexture.active = _displacementRT;
        GL.Viewport(new Rect(0, 0, _displacementRT.width, _displacementRT.height));
        GL.Clear(true, true, DisplacementCameraController.CLEAR_COLOR, 1.0f);
    }

    private void ApplyRTToCamera()
    {
        // The scene or its displacement controller may be absent, for example during loading; the
        // texture is then kept but not attached.
        if( !Scene.Exists() || Scene.PostEffects == null || Scene.PostEffects.displacement == null )
        {
            return;
        }

        Scene.PostEffects.displacement.SetTarget(_displacementRT);
    }
        
    private void UpdateSettings(BlastWavePostEffectSettings settings)
    {
		// Only a changed scale triggers ApplyRenderTextureScale, which reallocates and re-targets;
		// the factor is cheap and is copied on every call.
		if( _renderTextureScale != settings.RenderTextureScale )
        {
            ApplyRenderTextureScale(settings.RenderTextureScale);
        }

        _displacementFactor = settings.DisplacementFactor;
    }

    private void ApplyAllSettings()
    {
        ApplyRenderTextureScale(_renderTextureScale);
    }

    private void ApplyRenderTextureScale(float scale)
    {
        // The scale is stored first so a later UpdateSettings comparing against it sees the new
        // value.
        _renderTextureScale = scale;

        int width = Mathf.FloorToInt(Screen.width * scale);
        int height = Mathf.FloorToInt(Screen.height * scale);
        CreateRT(width, height, RenderTextureFormat.ARGB32);
        // After a size change the displacement camera must be pointed at the new texture, because
        // the old one was released.
        ApplyRTToCamera();
    }

    public override void Show()
    {
        base.Show();

        if( Scene.Exists() && Scene.PostEffects != null && Scene.PostEffects.displacement != null )
        {
            Scene.PostEffects.displacement.SetActive(true);
        }

        // The ENABLED and DISABLED keywords are set as a pair so exactly one shader variant is
        // selected.
        Shader.EnableKeyword("DISPLACEMENT_ENABLED");
        Shader.DisableKeyword("DISPLACEMENT_DISABLED");
    }

    public override void Hide()
    {
        base.Hide();

        if( Scene.Exists() && Scene.PostEffects != null && Scene.PostEffects.displacement != null )
        {
            Scene.PostEffects.displacement.SetActive(false);
        }

        Shader.EnableKeyword("DISPLACEMENT_DISABLED");
        Shader.DisableKeyword("DISPLACEMENT_ENABLED");
    }

    public override PipelineResetStatus Tick(PostEffectSettings settings)
    {
        UpdateSettings(settings as BlastWavePostEffectSettings);

        // Settings changes here never ask the pipeline to rebuild.
        return PipelineResetStatus.DontReset;
    }

    public override void PatchCompose(PostEffectSettings settings, Material composeMaterial)
    {
        // Null settings switch the effect off instead of binding a texture.
        if( settings == null )
        {
            Hide();
            return;
        }

        UpdateSettings(settings as BlastWavePostEffectSettings);
        // Texture and factor are bound on each compose call, so a texture recreated by a scale
        // change is picked up at once.
        composeMaterial.SetTexture("_DisplacementTex", _displacementRT);
        composeMaterial.SetFloat("_DisplacementFactor", _displacementFactor);
    }

    public override int GetPassCount()
    {
        return PASS_COUNT;
    }
}
