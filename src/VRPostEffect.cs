using UnityEngine;

/// <summary>
/// Binds the VR camera's texture into the compose material.
/// </summary>
public class VRPostEffect : PostEffect
{
	private Texture _alternativeTexture;

	public override void Show()
	{
		base.Show();

		// Keywords are global, so they stay set for every shader until Hide swaps them back.
		Shader.EnableKeyword("VR_ENABLED");
		Shader.DisableKeyword("VR_DISABLED");
	}

	public override void Hide()
	{
		base.Hide();

		Shader.DisableKeyword("VR_ENABLED");
		Shader.EnableKeyword("VR_DISABLED");
	}

	public override PipelineResetStatus Tick(PostEffectSettings settings)
	{
		// settings must be a VRPostEffectSettings. Any other type makes the cast null, and this
		// line then throws.
		_alternativeTexture = (settings as VRPostEffectSettings).alternativeTexture;

		return PipelineResetStatus.DontReset;
	}

	public override void PatchCompose(PostEffectSettings settings, Material composeMaterial)
	{
		composeMaterial.SetTexture("_AlternativeTex", _alternativeTexture);
	}
}
