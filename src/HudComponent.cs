/*
 * Base for HUD widgets bound to one player. RegisterPlayer stores the player and calls
 * OnPlayerRegistered, and UnregisterPlayer clears it and calls OnPlayerUnregistered.
 */
using UnityEngine;

public abstract class HudComponent : MonoBehaviourExt
{
	protected Player _player;
	
	public void RegisterPlayer(Player player)
	{
		// A second registration is ignored until UnregisterPlayer is called.
		if (_player != null)
		{
			return;
		}
		
		_player = player;
		OnPlayerRegistered();
	}
	
	public void UnregisterPlayer()
	{
		_player = null;
		OnPlayerUnregistered();
	}
	
	public virtual void OnLayout()
	{
	}
	
	protected virtual void OnPlayerRegistered()
	{
	}
	
	protected virtual void OnPlayerUnregistered()
	{
	}
}
