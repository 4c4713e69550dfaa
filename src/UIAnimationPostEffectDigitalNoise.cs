using UnityEngine;

/// <summary>
/// Turns on the digital noise of the camera's post-process configuration for the animation and
/// jitters its random texture every frame; the noise is turned off again at the end.
/// </summary>
public class UIAnimationPostEffectDigitalNoise : UIAnimation
{
	private DigitalNoisePostEffectSettings _settings;

	protected override void OnPlay()
	{
		PostProcessManager postProcessManager = GetComponent<PostProcessManager>();
		if (postProcessManager == null || postProcessManager.CurrentConfiguration == null)
		{
			return;
		}
		_settings = postProcessManager.CurrentConfiguration.GetSettings(typeof(DigitalNoisePostEffect)) as DigitalNoisePostEffectSettings;
		if (_settings != null)
		{
			_settings.enabled = true;
		}
	}

	protected override void OnUpdate(float factor)
	{
		if (_settings != null)
		{
			Vector4 projection = _settings.randomUVProjection;
			projection.x = Random.value;
			projection.y = Random.value;
			_settings.randomUVProjection = projection;
		}
	}

	protected override void OnStop()
	{
		if (_settings != null)
		{
			_settings.enabled = false;
			_settings = null;
		}
	}
}
