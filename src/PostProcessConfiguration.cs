using System;
using UnityEngine;

/// <summary>
/// One set of post effect settings: the PostEffectSettings components of this object and its
/// children. A scene holds one, and PostProcessManager draws with the one it is given.
/// </summary>
public class PostProcessConfiguration : MonoBehaviour
{
	/// <summary>
	/// The settings drawn by the given PostEffect type, or null when the configuration has none.
	/// </summary>
	public PostEffectSettings GetSettings(Type postEffectType)
	{
		foreach (PostEffectSettings settings in GetComponentsInChildren<PostEffectSettings>(true))
		{
			if (settings.GetPostEffectType() == postEffectType)
			{
				return settings;
			}
		}
		return null;
	}
}
