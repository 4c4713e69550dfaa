/*
 * A component that runs caller-supplied callbacks: init on Start, updater every frame, and timeout
 * once its timer expires. It then removes itself, but not its GameObject. It also removes itself
 * on any level load, and onDestroy always reports the removal. The RT variant counts on the
 * real-time clock.
 */
using System;
using UnityEngine;

public class MiniScript : MonoBehaviour
{
	public delegate void Action( MiniScript script );
	Action init;
	Action updater;
	Action timeout;
	CountdownTimer timer;
	object param;
	
	public event Action onDestroy;
	
	public CountdownTimer Timer{ get { return timer; } }
	
	/// <summary>
	/// An unboxing cast; asking for a type other than the stored one throws InvalidCastException.
	/// </summary>
	public T Param<T>() 
	{
		return (T)param;
	}
	
	/// <summary>
	/// Must run before the component's Start for init to fire. A time of 0 creates no timer, so the
	/// script lives until destroyed or a level loads.
	/// </summary>
	public void Charge(float time, object param_, Action init_, Action updater_, Action timeout_)
	{
		if ( time != 0 )
			this.timer = CreateTimer( time );
		this.param   = param_;
		this.init    = init_;
		this.updater = updater_;
		this.timeout = timeout_;
	}

	protected virtual CountdownTimer CreateTimer( float time )
	{
		return new CountdownTimer( time );
	}
	
	private void Start()
	{
		if ( init != null )
			init( this );
	}
	
	private void Update()
	{
		if ( updater != null )
			updater( this );
		
		if ( timer != null && !timer.IsRunning() )
		{
			if ( timeout != null )
				timeout( this );
			Destroy( this );
		}
	}
	
	private void OnLevelWasLoaded( int level )
	{
		Destroy( this );
	}
	
	private void OnDestroy()
	{
		if ( onDestroy != null )
			onDestroy( this );			
	}
}

public class RTMiniScript : MiniScript
{
	protected override CountdownTimer CreateTimer( float time )
	{
		return new RTCountdownTimer( time );
	}	
}
