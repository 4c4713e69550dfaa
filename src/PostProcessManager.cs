using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Runs the post effects of its camera: one PostEffect for each enabled settings of the current
/// configuration that names an effect, shown and hidden with the settings, ticked every frame and
/// patched into the compose material. The engine draws nothing here, so the compose material only
/// holds the values the frame would be drawn with.
/// </summary>
public class PostProcessManager : MonoBehaviour
{
	public PostProcessConfiguration defaultConfiguration;

	private PostProcessConfiguration _pipelineConfiguration;

	private Dictionary<PostEffectSettings, PostEffect> _effects = new Dictionary<PostEffectSettings, PostEffect>();

	private RenderTextureManager _renderTextureManager;

	private Material _composeMaterial;

	private bool _resetPipeline;

	/// <summary>
	/// The configuration the camera draws with; its settings are the live ones that the game
	/// changes and blends.
	/// </summary>
	public PostProcessConfiguration CurrentConfiguration
	{
		get
		{
			return defaultConfiguration;
		}
	}

	private void OnEnable()
	{
		_renderTextureManager = new RenderTextureManager();
		if (_composeMaterial == null)
		{
			_composeMaterial = new Material(Shader.Find("PostEffect/Compose"));
		}
	}

	private void OnDisable()
	{
		DestroyPipeline();
	}

	/// <summary>
	/// Runs after every Update, so the values that animations and the game set this frame are
	/// the ones composed.
	/// </summary>
	private void LateUpdate()
	{
		// A new or destroyed configuration, or an effect that asked for it, builds the pipeline
		// again.
		PostProcessConfiguration configuration = CurrentConfiguration;
		if (configuration == null || configuration != _pipelineConfiguration || _resetPipeline)
		{
			DestroyPipeline();
			_pipelineConfiguration = configuration;
			_resetPipeline = false;
		}
		if (configuration == null)
		{
			return;
		}

		foreach (PostEffectSettings settings in _pipelineConfiguration.GetComponentsInChildren<PostEffectSettings>(true))
		{
			PostEffect effect;
			if (!_effects.TryGetValue(settings, out effect))
			{
				// An effect is made the first time its settings are enabled, and kept while the
				// configuration stays.
				Type effectType = settings.GetPostEffectType();
				if (!settings.enabled || effectType == null)
				{
					continue;
				}
				effect = (PostEffect)Activator.CreateInstance(effectType, true);
				effect.Init(settings, GetComponent<Camera>(), _renderTextureManager);
				_effects.Add(settings, effect);
			}

			if (settings.enabled && !effect.IsVisible)
			{
				effect.Show();
			}
			else if (!settings.enabled && effect.IsVisible)
			{
				effect.Hide();
			}

			if (effect.IsVisible)
			{
				if (effect.Tick(settings) == PipelineResetStatus.Reset)
				{
					_resetPipeline = true;
				}
				effect.PatchCompose(settings, _composeMaterial);
			}
		}
	}

	private void DestroyPipeline()
	{
		foreach (PostEffect effect in _effects.Values)
		{
			if (effect.IsVisible)
			{
				effect.Hide();
			}
			effect.Destroy();
		}
		_effects.Clear();
		_pipelineConfiguration = null;
	}
}
