/*
 * A GameAction that finishes once its predicate returns true. It polls the predicate on each
 * TimeControl update after Start and unsubscribes in Release.
 */
using System;

public class ActionTrigger : GameAction
{
	public ActionTrigger(Func<bool> predicate)
	{
		this.predicate = predicate;
	}

	private void Handle_Update()
	{
		if (this.predicate())
		{
			this.Finish();
		}
	}

	public override void Start()
	{
		base.Start();
		Main.Instance.TimeControl.onUpdate += this.Handle_Update;
		// Checks once right away, so a predicate that is already true finishes without waiting for
		// an update.
		this.Handle_Update();
	}

	protected override void Release()
	{
		if (Main.Exists)
		{
			Main.Instance.TimeControl.onUpdate -= this.Handle_Update;
		}
		base.Release();
	}

	private Func<bool> predicate;
}
