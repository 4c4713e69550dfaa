using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The look of one character: its soft shadow, which the shadow anchors of its data throw, and the
/// dissolve it fades out with when it goes. A dissolve swaps the renderers to the dissolve shader
/// once its delay has passed; RestoreShader gives them back their own shaders.
/// </summary>
public class CharacterVisual
{
	private const float AnchorRadius = 0.3f;

	private Character _owner;

	private OcclusionController _shadow;

	private Dictionary<Material, Shader> _originalShaders = new Dictionary<Material, Shader>();

	private List<Renderer> _pendingRenderers = new List<Renderer>();

	private float _dissolveStart;

	private float _dissolveTime;

	private Color _dissolveColor;

	public bool Enabled
	{
		get;
		set;
	}

	public CharacterVisual(Character owner)
	{
		_owner = owner;
		Enabled = true;
		SetupShadow(owner.gameObject);
	}

	private void SetupShadow(GameObject obj)
	{
		_shadow = obj.GetComponentInChildren<OcclusionController>();
		if (_shadow == null)
		{
			return;
		}
		// The shadow is cleared first so a LOD swap drops the previous body's occluders. With no
		// OcclusionController, _shadow stays null and every shadow call does nothing.
		_shadow.Cleanup();
		if (_owner.shadowAnchors != null)
		{
			foreach (GameObject anchor in _owner.shadowAnchors)
			{
				if (anchor != null)
				{
					_shadow.AddOccluder(anchor.transform, AnchorRadius);
				}
			}
		}
	}

	public void SetShadowAdaptiveMode(bool flag)
	{
		if (_shadow != null)
		{
			_shadow.SetAdaptiveMode(flag);
		}
	}

	public void Dissolve(float disappearanceTime, float delay, Color color)
	{
		Dissolve<Renderer>(disappearanceTime, delay, color);
	}

	public void Dissolve<R>(float disappearanceTime, float delay, Color color) where R : Renderer
	{
		_pendingRenderers.Clear();
		// Renderers are picked now, but their shaders change only in Update once the delay has
		// passed.
		_pendingRenderers.AddRange(_owner.gameObject.GetComponentsInChildren<R>());
		_dissolveStart = Time.time + delay;
		_dissolveTime = disappearanceTime;
		_dissolveColor = color;
		// With no delay, the swap happens within this call.
		Update();
	}

	public void RestoreShader<R>() where R : Renderer
	{
		// This also cancels a dissolve whose delay has not yet passed.
		_pendingRenderers.Clear();
		foreach (R r in _owner.gameObject.GetComponentsInChildren<R>())
		{
			Shader shader;
			// Reading material gives the renderer its own instance, so Update stored the same key.
			if (_originalShaders.TryGetValue(r.material, out shader))
			{
				r.material.shader = shader;
				_originalShaders.Remove(r.material);
			}
		}
	}

	public void Update()
	{
		if (_pendingRenderers.Count == 0 || Time.time < _dissolveStart)
		{
			return;
		}
		foreach (Renderer r in _pendingRenderers)
		{
			if (r == null)
			{
				continue;
			}
			Material m = r.material;
			// Only the first shader seen is kept, so a second dissolve does not record the
			// dissolve shader as the original.
			if (!_originalShaders.ContainsKey(m))
			{
				_originalShaders[m] = m.shader;
			}
			m.shader = Main.Instance.Visual.characterDissolveShader;
			m.SetTexture("_Noise", Main.Instance.Visual.noiseTexture);
			m.SetFloat("_Time0", Time.timeSinceLevelLoad);
			// The dissolve runs on the level clock, from now until disappearanceTime later.
			m.SetFloat("_Time1", Time.timeSinceLevelLoad + _dissolveTime);
			m.SetColor("_BorderColor", _dissolveColor);
		}
		// The swap is one-shot: once applied, later Updates return at once.
		_pendingRenderers.Clear();
	}

	public void LateUpdate()
	{
	}

	public void OnSwapLOD(GameObject target)
	{
		SetupShadow(target);
	}

	public void Destroy()
	{
		if (_shadow != null)
		{
			_shadow.Cleanup();
		}
		_pendingRenderers.Clear();
		_originalShaders.Clear();
	}
}
