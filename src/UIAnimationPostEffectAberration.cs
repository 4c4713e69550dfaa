using UnityEngine;

/// <summary>
/// Animates the chromatic aberration of the screen: the global aberration offset grows from zero
/// to aberration with the factor and is cleared at the end.
/// </summary>
public class UIAnimationPostEffectAberration : UIAnimation
{
	[Compact]
	public Vector2 aberration;

	protected override void OnUpdate(float factor)
	{
		Shader.SetGlobalVector("_AberrationDirection", new Vector4(aberration.x * factor, aberration.y * factor, 0f, 0f));
	}

	protected override void OnStop()
	{
		Shader.SetGlobalVector("_AberrationDirection", Vector4.zero);
	}
}
