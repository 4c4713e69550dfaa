using UnityEngine;

/// <summary>
/// Copies the grading values from its settings each Tick and binds them at compose time.
/// </summary>
public class ColorCorrectionPostEffect : PostEffect
{
	private Color _tint = Color.white;
	private float _saturation = 1f;
	private float _contrast = 1f;
	private float _brightness = 1f;

	public override void Show()
	{
		base.Show();

		// These are global keywords, kept opposite to each other, so every shader using them
		// switches together.
		Shader.EnableKeyword("COLOR_GRADING_ENABLED");
		Shader.DisableKeyword("COLOR_GRADING_DISABLED");
	}

	public override void Hide()
	{
		base.Hide();

		Shader.DisableKeyword("COLOR_GRADING_ENABLED");
		Shader.EnableKeyword("COLOR_GRADING_DISABLED");
	}

	public override PipelineResetStatus Tick(PostEffectSettings settingsBase)
	{
		ColorCorrectionPostEffectSettings settings = settingsBase as ColorCorrectionPostEffectSettings;

		_tint = settings.tint;
		_saturation = settings.saturation;
		_contrast = settings.contrast;
		_brightness = settings.brightness;

		// Only material values change here, so the pipeline is left as it is.
		return PipelineResetStatus.DontReset;
	}

	public override void PatchCompose(PostEffectSettings settings, Material composeMaterial)
	{
		composeMaterial.SetColor("_GradingTint", _tint);
		composeMaterial.SetFloat("_GradingSaturation", _saturation);
		composeMaterial.SetFloat("_GradingContrast", _contrast);
		composeMaterial.SetFloat("_GradingBrightness", _brightness);
	}
}
