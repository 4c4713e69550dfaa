using UnityEngine;

/// <summary>
/// Flares the reward glow (the "RewardFx" prefab) over the object: the glow sits beside it at
/// shift, fades in and out, and stretches to twice its width, then is removed. Without the prefab
/// only the timing runs.
/// </summary>
public class UIAnimationRewardFx : UIAnimation
{
	public Vector3 shift;

	public Vector3 scale = Vector3.one;

	private Transform _fx;

	private UIWidget[] _fxWidgets;

	private Vector3 _fxScale;

	protected override void OnPlay()
	{
		GameObject fx = Util.CreateGameObject("RewardFx");
		if (fx == null)
		{
			return;
		}
		_fx = fx.transform;
		Util.SetParentAndReset(_fx, base.transform.parent, base.transform.localPosition + shift);
		_fxScale = new Vector3(_fx.localScale.x * scale.x, _fx.localScale.y * scale.y, _fx.localScale.z * scale.z);
		_fxWidgets = fx.GetComponentsInChildren<UIWidget>(true);
	}

	protected override void OnUpdate(float factor)
	{
		if (_fx == null)
		{
			return;
		}
		_fx.localScale = new Vector3(_fxScale.x * (1f + factor), _fxScale.y, _fxScale.z);
		float alpha = Mathf.Sin(factor * Mathf.PI);
		foreach (UIWidget widget in _fxWidgets)
		{
			widget.alpha = alpha;
		}
	}

	protected override void OnStop()
	{
		if (_fx != null)
		{
			Object.Destroy(_fx.gameObject);
			_fx = null;
		}
	}
}
