using UnityEngine;

/// <summary>
/// Shows a base module's model in the UI: the model goes under its parent on the parent's layer,
/// shows the look of the base tier (its "Tier" + n children), and plays its effect and animation
/// when an upgrade completes.
/// </summary>
public class BaseDefenseModuleUI : MonoBehaviour
{
	private GameObject _model;

	private ParticleSystem _fx;

	public GameObject Model
	{
		get
		{
			return _model;
		}
	}

	/// <summary>
	/// Replaces the model shown before, which is destroyed.
	/// </summary>
	public void SetModel(GameObject model, GameObject parent, ParticleSystem fx = null)
	{
		if (_model != null && _model != model)
		{
			Object.Destroy(_model);
		}
		_model = model;
		_fx = fx;
		if (model != null && parent != null)
		{
			Util.SetParentAndReset(model.transform, parent.transform);
			Util.SetLayer(model, parent.layer);
		}
	}

	/// <summary>
	/// Only the child named for the tier stays on; a model without tier children is left as it is.
	/// </summary>
	public void SetBaseTier(int tier)
	{
		if (_model == null)
		{
			return;
		}
		foreach (Transform child in _model.transform)
		{
			if (child.name.StartsWith("Tier"))
			{
				child.gameObject.SetActive(child.name == "Tier" + tier);
			}
		}
	}

	public void PlayAnimation()
	{
		if (_fx != null)
		{
			_fx.Play();
		}
		if (_model != null && _model.animation != null)
		{
			_model.animation.Play();
		}
	}
}
