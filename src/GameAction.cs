/*
 * Base class for actions that move from Created to Started and then to Finished or Terminated.
 * Start may run only once. Finish and Terminate both call Release before they set the state and
 * raise their event.
 */
using System;

public abstract class GameAction
{
	public event Action<GameAction> OnFinish;

	public event Action<GameAction> OnTerminate;

	public ActionState actionState
	{
		get
		{
			return this._state;
		}
		protected set
		{
			this._state = value;
		}
	}

	public virtual void Start()
	{
		// Throws for any state at or after Started in ActionState order, so a second Start fails.
		if (this._state >= ActionState.Started)
		{
			throw new Exception(string.Format("Action '{0}' has been yet started.", GetType().Name));
		}
		this._state = ActionState.Started;
	}

	public virtual void Pause()
	{
	}

	public virtual void Resume()
	{
	}

	public virtual void Terminate()
	{
		this.Release();
		this._state = ActionState.Terminated;
		if (this.OnTerminate != null)
		{
			this.OnTerminate(this);
		}
	}

	protected void Finish(GameAction action)
	{
		this.Release();
		this._state = ActionState.Finished;
		if (this.OnFinish != null)
		{
			this.OnFinish(this);
		}
	}

	protected void Finish()
	{
		this.Finish(null);
	}

	protected virtual void Release()
	{
	}

	private ActionState _state = ActionState.Created;
}
