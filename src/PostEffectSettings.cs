using System;
using UnityEngine;

/// <summary>
/// The values of one post effect, a component of a PostProcessConfiguration; enabled turns the
/// effect on. GetPostEffectType names the PostEffect that draws them, or null where no effect of
/// this build does and the game reads the values itself.
/// </summary>
public abstract class PostEffectSettings : MonoBehaviour
{
	/// <summary>
	/// Copies these values onto other, a settings of the same type.
	/// </summary>
	public abstract void Clone(PostEffectSettings other);

	public abstract Type GetPostEffectType();

	/// <summary>
	/// Writes into this instance the mix of two settings of its type: lerpTime 0 gives
	/// fromSettings, 1 gives toSettings.
	/// </summary>
	public abstract void Blend(PostEffectSettings fromSettings, PostEffectSettings toSettings, float lerpTime);
}
