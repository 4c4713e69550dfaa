/*
 * Builds a tree of event nodes from XML and holds each node's settings plus the layout state an
 * editor view reads and writes through the properties below. ParseNode reads an optional debug
 * description and creates the condition and action data through the manager's factories, keyed by
 * their "type" value. It then reads the blocking, active and repeat flags and recursively parses
 * each "event" element under "events" into a child node. Every node in a parsed tree shares the
 * manager passed to the root.
 */
using System;
using System.Xml;
using UnityEngine;

public class HdEventData : BasicTree<HdEventData>
{
	// Data used to create and set up our HdEvent
	protected string mEventName = string.Empty;
	protected HdEventConditionData mConditionData = null;
	protected HdEventActionData mActionData = null;
	protected bool mBlockNextEvent = false;
	protected bool mActive = true;
	protected bool mRepeat = false;
	protected string mDebugDescription = string.Empty;

	protected Rect mBoundingRect = new Rect();
	protected Rect mBoundingRectForExpandButton = new Rect();
	protected Vector2 mOffset = Vector2.zero;
	protected Vector2 mClickedPosition = new Vector2();
	protected bool mDragEnable = false;
	protected bool mHideChildren = false;
	protected int mPositionInParent = 0;

	private HdEventManager mManager = null;

    public HdEventData(HdEventManager manager)
	{
		mManager = manager;
	}

	public void ParseNode(XmlNode node)
	{
		mDebugDescription = HdXmlUtils.GetString(node, "debug_description", string.Empty);

		// The owner is set before the data parses its own node; if the factory returns null for an
		// unregistered type, the condition stays null and is shown as "None." by
		// GetEventInformation.
		XmlNode conditionNode = node["condition"];
		if(conditionNode != null)
		{
			string type = HdXmlUtils.GetString(conditionNode, "type", null);
			HdDebug.Assert(type != null, string.Format("Missing condition type."));
			mConditionData = mManager.ConditionFactory.Create(type);
			if(mConditionData != null)
			{
				mConditionData.SetOwner(this);
				mConditionData.ParseNode(conditionNode);
			}
		}

		XmlNode actionNode = node["action"];
		if(actionNode != null)
		{
			// Unlike the condition, the action is built only when the action element has a child
			// named "type"; without one the action stays null and no assertion fires.
			if(actionNode["type"] != null)
			{
				string type = HdXmlUtils.GetString(actionNode, "type", null);
				HdDebug.Assert(type != null, string.Format("Missing action type."));
				mActionData = mManager.ActionFactory.Create(type);
				if(mActionData != null)
				{
					mActionData.SetOwner(this);
					mActionData.ParseNode(actionNode);
				}
			}
		}

		// Only the presence of the element matters, so <blocking>false</blocking> still turns
		// blocking on.
		if(node["blocking"] != null)
		{
			mBlockNextEvent = true;
		}

		// bool.Parse accepts "true" or "false" in any case with surrounding whitespace; any other
		// text throws FormatException.
		if(node["active"] != null)
		{
			mActive = bool.Parse(node["active"].InnerXml);
		}

		if(node["repeat"] != null)
		{
			mRepeat = bool.Parse(node["repeat"].InnerXml);
		}

		XmlNode childrenNode = node["events"];
		if(childrenNode != null)
		{
			// Children are parsed depth-first and appended in document order; comments and
			// elements other than "event" are skipped.
			for(var childNode = childrenNode.FirstChild;
				childNode != null;
				childNode = childNode.NextSibling)
			{
				if(childNode.NodeType == XmlNodeType.Comment)
				{
					continue;
				}

				if(childNode.Name != "event")
				{
					continue;
				}

				HdEventData newChild = new HdEventData(mManager);
				newChild.ParseNode(childNode);
				this.PushBack(newChild);
			}
		}
	}

	/// <summary>
	/// True only when this node and every ancestor up to the root are active; an active node under
	/// an inactive grandparent returns false.
	/// </summary>
	public bool IsParentActive()
	{
		if(!IsActive)
		{
			return false;
		}

		for(var parent = Parent; parent != null; parent = parent.Parent)
		{
			if(!parent.IsParentActive())
			{
				return false;
			}
		}

		return true;
	}

    /// <summary>
    /// Sets the flag on every descendant of the given node, depth-first, but leaves the node's own
    /// flag unchanged.
    /// </summary>
    public void setActiveForAllChildren(HdEventData node, bool activeValue)
    {
        if (node.FirstChild != null)
        {
            for (var child = node.FirstChild; child != null; child = child.NextSibling)
            {
                child.IsActive = activeValue;
                if (child.FirstChild != null)
                {
                    setActiveForAllChildren(child, activeValue);
                }
            }
        }
    }

	/// <summary>
	/// The offset is the mouse position relative to the rectangle's top-left corner: a rect at
	/// (100,50) and a mouse at (130,70) give (30,20).
	/// </summary>
	public void CalculateOffset(Vector2 mousePos)
	{
		mOffset = mousePos - new Vector2(BoundingRect.x, BoundingRect.y);
	}

	/// <summary>
	/// A non-empty debug description replaces the generated text entirely. Otherwise, with no
	/// condition and an action whose text is "X", the result is "Condition:None.\nAction:X.".
	/// </summary>
	public string GetEventInformation()
	{
		string eventInformation = string.Empty;
		if(!string.IsNullOrEmpty(mDebugDescription))
		{
			return mDebugDescription;
		}

		eventInformation += "Condition:";
		if(mConditionData != null)
		{
			eventInformation += mConditionData.GetDebugText();
			eventInformation += ".";
		}
		else
		{
			eventInformation += "None.";
		}

		eventInformation += "\n";

		eventInformation += "Action:";
		if(mActionData != null)
		{
			eventInformation += mActionData.GetDebugText();
			eventInformation += ".";
		}
		else
		{
			eventInformation += "None.";
		}

		return eventInformation;
	}

	/// <summary>
	/// Repeat has no setter, so outside parsing this is the only way to change it.
	/// </summary>
	public void SetRepeat(bool value)
	{
		mRepeat = value;
	}

	public bool BlockNextEvent
	{
		get { return mBlockNextEvent; }
		set { mBlockNextEvent = value; }
	}

	public HdEventConditionData GameConditonData
	{
		get { return mConditionData; }
		set { mConditionData = value; }
	}

	public HdEventActionData GameActionData
	{
		get { return mActionData; }
		set { mActionData = value; }
	}

	public bool IsActive
	{
		get { return mActive; }
		set { mActive = value; }
	}

	public string Name
	{
		get { return mEventName; }
		set { mEventName = value; }
	}

	public bool HideChildren
	{
		get { return mHideChildren; }
		set { mHideChildren = value; }
	}

	public Rect BoundingRect
	{
		get { return mBoundingRect; }
		set { mBoundingRect = value; }
	}

	public Rect BoundingRectForExpandButton
	{
		get { return mBoundingRectForExpandButton; }
		set { mBoundingRectForExpandButton = value; }
	}

	public bool DragEnable
	{
		get { return mDragEnable; }
		set { mDragEnable = value; }
	}

	public Vector2 Offset
	{
		get { return mOffset; }
		set { mOffset = value; }
	}

	public Vector2 ClickedPosition
	{
		get { return mClickedPosition; }
		set { mClickedPosition = value; }
	}

	public int PositionInParent
	{
		get { return mPositionInParent; }
		set { mPositionInParent = value; }
	}

	public bool Repeat
	{
		get { return mRepeat; }
	}

	public string DebugDescription
	{
		get { return mDebugDescription; }
		set { mDebugDescription = value; }
	}

	public HdEventManager Manager
	{
		get { return mManager; }
	}
}
