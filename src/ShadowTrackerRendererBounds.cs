using UnityEngine;

/// <summary>
/// Keeps the bounds of the renderers under trackedRoot, so the shadow light beside it can fit its
/// map around them. The renderers are gathered again on RecacheRenderers, which the scene calls
/// when shadow casters come or go.
/// </summary>
public class ShadowTrackerRendererBounds : MonoBehaviour
{
	private Transform _trackedRoot;

	private Renderer[] _renderers = new Renderer[0];

	public Transform trackedRoot
	{
		get
		{
			return _trackedRoot;
		}
		set
		{
			_trackedRoot = value;
			RecacheRenderers();
		}
	}

	public Bounds bounds
	{
		get;
		private set;
	}

	public void RecacheRenderers()
	{
		_renderers = _trackedRoot != null ? _trackedRoot.GetComponentsInChildren<Renderer>() : new Renderer[0];
	}

	/// <summary>
	/// Only visible renderers count; with none, the bounds shrink to the tracked root's position.
	/// </summary>
	private void LateUpdate()
	{
		if (_trackedRoot == null)
		{
			return;
		}
		Bounds result = new Bounds(_trackedRoot.position, Vector3.zero);
		bool first = true;
		foreach (Renderer r in _renderers)
		{
			if (r == null || !r.isVisible)
			{
				continue;
			}
			if (first)
			{
				result = r.bounds;
				first = false;
			}
			else
			{
				result.Encapsulate(r.bounds);
			}
		}
		bounds = result;
	}
}
