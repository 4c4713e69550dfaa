/// <summary>
/// Makes a Human that takes no damage, cowers and calls for help while staying, and, when rescued,
/// tells the score, thanks the player and walks to a point behind them. Specify swaps a plain
/// Staying state for Feared. Entering Feared starts the Fear animator action and leaving it
/// finishes that action, while each update may call out a random localized line.
/// </summary>
public class Hostage : Human
{
	public Hostage(UnityEngine.GameObject gameObject, LODObject characterPoolObject) : base(gameObject, characterPoolObject)
	{
	}

	protected override void OnEnter(Character.CharState state)
	{
		if (state is Hostage.Feared)
		{
			this.StartAnimatorAction(Human.AnimatorActions.Fear);
		}
		base.OnEnter(state);
	}

	protected override void OnLeave(Character.CharState state)
	{
		if (state is Hostage.Feared)
		{
			this.FinishAnimatorAction();
		}
		base.OnLeave(state);
	}

	protected override float ModifyDamage(float damage, DamageInfo info)
	{
		// Every hit is scaled to zero damage.
		return 0f;
	}

	public void OnWasRescued()
	{
		Scene.Score.OnHostageWasRescued(this);
		string[] strArrays = new string[] { Singleton<HdLocalizationManager>.Instance.Localize("Thanks!"), Singleton<HdLocalizationManager>.Instance.Localize("I am free!"), Singleton<HdLocalizationManager>.Instance.Localize("Freedom!"), Singleton<HdLocalizationManager>.Instance.Localize("Thanks for rescuing me!"), Singleton<HdLocalizationManager>.Instance.Localize("Thanks for saving me!"), Singleton<HdLocalizationManager>.Instance.Localize("Finally, I am free!") };
		this.Report(Util.RandomFrom<string>(strArrays));
		// The destination is 3 units from the player, against the mission's fighting direction.
		this.MoveTo(Scene.Player.transform.position - 3f * Scene.Mission.FightingDir());
	}

	protected override Character.CharState Specify(Character.CharState state)
	{
		// The exact type check lets subclasses of Staying, Feared included, pass through to base.
		if (state.GetType() == typeof(Character.Staying))
		{
			return new Hostage.Feared();
		}
		return base.Specify(state);
	}

	protected override void OnUpdate(Character.CharState state)
	{
		if (state is Hostage.Feared)
		{
			string[] item = new string[] { Singleton<HdLocalizationManager>.Instance.Localize("Help!"), Singleton<HdLocalizationManager>.Instance.Localize("Help me!"), Singleton<HdLocalizationManager>.Instance.Localize("Save me!") };
			// A line is reported only when Util.ChancePerTime passes under the "on_hurt_text" key.
			if (Util.ChancePerTime(20f, this, "on_hurt_text", 1f))
			{
				this.Report(Util.RandomFrom<string>(item));
			}
		}
		base.OnUpdate(state);
	}

	protected class Feared : Character.Staying
	{
		public Feared()
		{
		}
	}
}
