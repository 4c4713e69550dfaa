using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Xml;
using UnityEngine;
using Xunit;

public class MissionScriptTests
{
	private static string MissionFile([CallerFilePath] string testFile = "")
	{
		// CallerFilePath is filled at compile time with this source file's path. The XML is
		// therefore found beside the test sources, not in the build output.
		return Path.Combine(Path.GetDirectoryName(testFile), "MissionScripts", "AllEventTypes.xml");
	}

	/// <summary>
	/// Yields descendants parent before children, the same order as the XPath below, so index i
	/// pairs an event with its source node.
	/// </summary>
	private static IEnumerable<HdEvent> DepthFirst(HdEvent parent)
	{
		for (HdEvent child = parent.FirstChild; child != null; child = child.NextSibling)
		{
			yield return child;
			foreach (HdEvent grandChild in DepthFirst(child))
			{
				yield return grandChild;
			}
		}
	}

	private static HdEventManager Load(XmlNode missionNode)
	{
		HdEventManager manager = new HdEventManager();
		// Registration comes before the mission is read so the factories know every type.
		GameEvents.Register(manager);
		new MissionDataAndEventInfo(missionNode, manager);
		manager.Reset();
		return manager;
	}

	[Fact]
	public void AMissionUsingEveryConditionAndActionLoadsThroughTheFactoriesAndEmitsTheSameXml()
	{
		XmlDocument source = new XmlDocument();
		source.Load(MissionFile());
		HdEventManager manager = Load(source["mission"]);

		// Skips the root event itself, which DepthFirst never yields.
		List<XmlNode> sourceEvents = source.SelectNodes("/mission/event/events//event").Cast<XmlNode>().ToList();
		List<HdEvent> events = DepthFirst(manager.RootEvent).ToList();
		Assert.Equal(sourceEvents.Count, events.Count);

		XmlDocument emitted = new XmlDocument();
		HashSet<string> conditionTypes = new HashSet<string>();
		HashSet<string> actionTypes = new HashSet<string>();
		for (int i = 0; i < events.Count; ++i)
		{
			HdEventData data = events[i].GameEventData;
			XmlNode condition = sourceEvents[i]["condition"];
			XmlNode action = sourceEvents[i]["action"];
			// A condition or action is built exactly when its element is present.
			Assert.Equal(condition != null, data.GameConditonData != null);
			Assert.Equal(action != null, data.GameActionData != null);
			if (condition != null)
			{
				// Emitting must reproduce the source element exactly, including the order of its
				// children.
				Assert.Equal(condition.OuterXml, data.GameConditonData.EmitXml(emitted).OuterXml);
				Assert.NotNull(events[i].GameCondition);
				conditionTypes.Add(data.GameConditonData.Type);
			}
			if (action != null)
			{
				Assert.Equal(action.OuterXml, data.GameActionData.EmitXml(emitted).OuterXml);
				// The built action holds the very data object that was parsed.
				Assert.Same(data.GameActionData, events[i].GameAction.Data);
				actionTypes.Add(data.GameActionData.Type);
			}
		}

		// The file holds every type the game registers.
		Assert.Equal(Enumerable.Range(0, manager.ConditionFactory.TypeCount).Select(manager.ConditionFactory.GetType).OrderBy(t => t), conditionTypes.OrderBy(t => t));
		Assert.Equal(Enumerable.Range(0, manager.ActionFactory.TypeCount).Select(manager.ActionFactory.GetType).OrderBy(t => t), actionTypes.OrderBy(t => t));
	}

	[Fact]
	public void ARepeatedEventWaitsItsWholeDelayAgainAndItsChildWaitsItsOwnAfterIt()
	{
		XmlDocument source = new XmlDocument();
		source.LoadXml(
			"<mission><event><events>" +
			"<event><repeat>true</repeat><condition><type>DelayCondition</type><delay>1</delay></condition>" +
			"<events><event><condition><type>DelayCondition</type><delay>0.5</delay></condition></event></events></event>" +
			"</events></event></mission>");
		HdEventManager manager = Load(source["mission"]);
		HdEvent parent = manager.RootEvent.FirstChild;
		HdEvent child = parent.FirstChild;

		List<string> log = new List<string>();
		// Ten frames of 0.25 s cover 2.5 s.
		for (int frame = 1; frame <= 10; ++frame)
		{
			manager.Update(0.25f);
			// One entry per frame: P when the parent has run, C when the child has.
			log.Add(string.Format("{0}{1}", parent.IsEventExecuted() ? "P" : "-", child.IsEventExecuted() ? "C" : "-"));
		}

		// The parent fires after 1 s and its child 0.5 s later; once both are done the parent
		// starts over and must wait the full second again.
		Assert.Equal(new[] { "--", "--", "--", "P-", "PC", "--", "--", "--", "--", "P-" }, log);
	}
}
