/*
 * Binds a HUD button to the player's consumable named by consumableId. Pressing the button
 * consumes it if ready and plays a click sound. Each frame the button's enabled state, label alpha
 * and count text are refreshed only when the cached values change.
 */
using UnityEngine;

public class HudConsumable : HudComponent
{
	public string consumableId;
	
	protected Consumable _consumable;
	
	private UIBaseButton _button;
	private UILabel _label;
	
	private bool _isReadyCached = true;
	private int _countCached = -1;
	private float _rechargeProgressCached = -1.0f;

	private void Awake()
	{
		// The Button child is required. The Button/Label child is optional, so every later use of
		// _label checks it for null.
		Util.GetComponent<UIBaseButton>(this, ref _button, "Button");
		Util.TryGetComponent<UILabel>(this, ref _label, "Button/Label");
		
		_button.onClick += OnButton;
	}
	
	protected override void OnPlayerRegistered()
	{
		_consumable = _player.consumables.GetConsumable(consumableId);
		// Hides the whole widget when the player has no such consumable or it is unavailable.
		gameObject.SetActive(_consumable != null && _consumable.IsAvailable());
	}
	
	protected override void OnPlayerUnregistered()
	{	
		_consumable = null;
	}
	
	protected virtual bool IsReadyToConsume()
	{
		return _consumable != null
			&& _consumable.IsReadyToConsume()
			&& _player != null
			&& _player.IsAlive()
			&& (!_player.IsMoving() && !_player.IsCoveringIn() || _consumable.CanBeUsedDuringMovement());
	}
	
	private void OnButton()
	{
		if (IsReadyToConsume())
		{
			_consumable.Consume();

            using(Zenmetor.SoundManager.ISoundEffect effect = Zenmetor.SoundManager.SoundManager.Instance.GetEffect("chance_click"))
            {
                if (effect != null)
                {
                    effect.Play();
                }
            }
		}
	}
	
	protected virtual void Update()
	{
		if (_consumable == null)
		{
			return;
		}
		
		// _isReadyCached starts true, so a consumable that is ready on the first frame leaves the
		// button untouched.
		if (_isReadyCached != IsReadyToConsume())
		{
			_isReadyCached = IsReadyToConsume();
			_button.isDisabled = !_isReadyCached;

			if (_label != null)
			{
				_label.alpha = _isReadyCached ? 1.0f : 0.33f;
			}
		}
		
		// _countCached starts at -1, so the first frame always writes the text. A count of 5 shows
		// as "05 ".
		if (_label != null && _consumable.count != _countCached)
		{
			_countCached = _consumable.count;
			_label.text = string.Format("{0:00} ", _countCached);
		}
		
		if (_rechargeProgressCached != _consumable.GetRechargeProgress())
		{
			_rechargeProgressCached = _consumable.GetRechargeProgress();
		}
	}
}
