using UnityEngine;

/// <summary>
/// The health bar over a destructible, shown once it has been hurt (or when the tag info asks for
/// it) and turned to the camera whenever the object is drawn.
/// </summary>
public class DestructibleStatus
{
	private const float ReferenceHitPoints = 1000f;

	private Destructible _owner;

	private CharacterStatus.CharInfo _info;

	private bool _showHealth;

	public DestructibleStatus(Destructible owner)
	{
		_owner = owner;
		_info = CharacterStatus.CharInfo.Create("DestructibleInfo");
		_info.transform.parent = owner.transform;
		_info.transform.position = owner.center + Vector3.up * owner.GetBounds().extents.y;
		_info.charName.gameObject.SetActive(false);
		Update();
	}

	public void SetHealthBarWidth()
	{
		_info.SetHealthBarWidth(_owner.maxHitPoints, ReferenceHitPoints);
	}

	public void Update()
	{
		float ratio = (_owner.maxHitPoints <= 0) ? 0f : Mathf.Clamp01(_owner.hitPoints / _owner.maxHitPoints);
		_info.healthBar.sliderValue = ratio;
		_info.healthBar.gameObject.SetActive(!_owner.IsDestroyed() && (_showHealth || ratio < 1f));
	}

	public void OnWillRenderObject()
	{
		if (Scene.Exists() && Scene.MainCameraTransform != null)
		{
			_info.transform.rotation = Scene.MainCameraTransform.rotation;
		}
	}

	public void Reset()
	{
		_showHealth = false;
		Update();
	}

	public void UpdateTagInfo(bool showHealth, bool showNormalTag, bool showTargetTag, bool showFriendlyTag, bool showName)
	{
		_showHealth = showHealth;
		_info.statusLabel.color = showTargetTag ? Color.red : (showFriendlyTag ? Color.green : Color.white);
		_info.statusLabel.enabled = showNormalTag || showTargetTag || showFriendlyTag || showName;
		Update();
	}
}
