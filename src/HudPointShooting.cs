using System;

/// <summary>
/// Follows the player's point shooting and tells its listeners when it ends.
/// </summary>
public class HudPointShooting : HudComponent
{
	public event Action onDeactivate;

	private bool _active;

	private void Update()
	{
		bool active = _player != null && _player.isPointShooting;
		if (_active && !active && onDeactivate != null)
		{
			onDeactivate();
		}
		_active = active;
	}
}
