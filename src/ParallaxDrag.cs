using UnityEngine;

/// <summary>
/// A parallax layer inside a dragged map: when the map moves, this layer moves Ratio times as far,
/// so a Ratio above 1 seems nearer than the map.
/// </summary>
public class ParallaxDrag : MonoBehaviour
{
	public float Ratio = 1f;

	private Vector3 _startPosition;

	private Vector3 _startParentPosition;

	private void Start()
	{
		_startPosition = base.transform.localPosition;
		if (base.transform.parent != null)
		{
			_startParentPosition = base.transform.parent.localPosition;
		}
	}

	private void LateUpdate()
	{
		Transform parent = base.transform.parent;
		if (parent == null)
		{
			return;
		}
		// The layer already moves with its parent, so only the extra (Ratio - 1) part is added.
		Vector3 moved = parent.localPosition - _startParentPosition;
		Vector3 position = _startPosition + moved * (Ratio - 1f);
		position.z = _startPosition.z;
		base.transform.localPosition = position;
	}
}
