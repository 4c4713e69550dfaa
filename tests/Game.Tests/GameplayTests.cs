using System.Collections.Generic;
using System.Linq;
using Xunit;

public class GameplayTests
{
	private class Step : State
	{
		public string name = "idle";

		public Step()
		{
		}

		public Step(string name)
		{
			this.name = name;
		}
	}

	private class Stun : Step
	{
		public Stun() : base("stun")
		{
		}
	}

	[Fact]
	public void StatesRunAsPlannedAnInterruptedOneResumesAndAnEmptyPlanFallsBackToTheFirstKind()
	{
		List<string> log = new List<string>();
		// The first callback logs entries and marks resumed states with "*". The third callback
		// logs exits.
		StateMachine<Step> machine = new StateMachine<Step>(new Step(),
			s => log.Add("+" + s.name + (s.interrupted ? "*" : string.Empty)), s => { }, s => log.Add("-" + s.name));

		machine.Plan(new Step("a"), new Step("b"));
		// Plan leaves the current state alone, and this Done leaves idle and enters a.
		machine.Done();
		machine.Interrupt(new Stun());
		machine.Done();
		// After b the plan is empty, so the machine falls back to idle.
		machine.Done();
		machine.Done();

		Assert.Equal(new[] { "+idle", "-idle", "+a", "-a", "+stun", "-stun", "+a*", "-a", "+b", "-b", "+idle" }, log);
		// xhistory lists the states left, newest first.
		Assert.Equal(new[] { "b", "a", "stun", "a", "idle" }, machine.xhistory.Select(s => s.name));

		machine.Plan(new Step("c"), new Step("d"));
		machine.Change(1, new Step("x"), new Step("y"));
		Assert.Equal(new[] { "x", "y", "c" }, machine.xplan.Select(s => s.name));
		machine.Change(new Step("z"));
		Assert.Equal(new[] { "z" }, machine.xplan.Select(s => s.name));
	}

	[Fact]
	public void AStateLeftFromItsOwnCallbackIsLeftOnceAndIgnoredKindsAreNeverTaken()
	{
		List<string> log = new List<string>();
		StateMachine<Step> machine = null;
		// machine is declared first so the entry callback can capture it and call Done.
		machine = new StateMachine<Step>(new Step(),
			s =>
			{
				log.Add("+" + s.name);
				if (s.name == "pass")
				{
					machine.Done();
				}
			},
			s => { }, s => log.Add("-" + s.name), null, new Step[] { new Stun() });

		machine.Change(new Step("pass"), new Step("stay"));
		machine.Interrupt(new Stun());
		machine.Plan(new Stun());

		Assert.Equal(new[] { "+idle", "-idle", "+pass", "-pass", "+stay" }, log);
		Assert.Equal(new[] { "stay" }, machine.xplan.Select(s => s.name));
	}
}
