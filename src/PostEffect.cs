using UnityEngine;

/// <summary>
/// One effect of the post-process pipeline. PostProcessManager makes one for each enabled settings
/// of its configuration, shows or hides it with the settings, ticks it every frame and lets it
/// write its values into the compose material.
/// </summary>
public class PostEffect
{
	protected PostEffectSettings _settings;

	protected Camera _camera;

	protected RenderTextureManager _renderTextureManager;

	private bool _visible;

	public bool IsVisible
	{
		get
		{
			return _visible;
		}
	}

	public virtual void Init(PostEffectSettings settings, Camera postProcessManagerCamera, RenderTextureManager renderTextureManager)
	{
		_settings = settings;
		_camera = postProcessManagerCamera;
		_renderTextureManager = renderTextureManager;
	}

	public virtual void Destroy()
	{
		_settings = null;
		_camera = null;
		_renderTextureManager = null;
	}

	public virtual void Show()
	{
		_visible = true;
	}

	public virtual void Hide()
	{
		_visible = false;
	}

	public virtual PipelineResetStatus Tick(PostEffectSettings settings)
	{
		return PipelineResetStatus.DontReset;
	}

	public virtual void PatchCompose(PostEffectSettings settings, Material composeMaterial)
	{
	}

	/// <summary>
	/// Passes of its own that the effect draws before the compose; an effect that only patches the
	/// compose material has none.
	/// </summary>
	public virtual int GetPassCount()
	{
		return 0;
	}
}
