/*
 * This abstract step guides the player to upgrade one node of the upgrade tree. Subclasses supply
 * the node id, the tip text, the completion test and an optional analytics step. Each throttled
 * scan fetches the UpgradeScreen again and, until a plate is held, looks for the plate with the
 * target id. A missing plate logs the step and moves to T. Every frame while the screen exists,
 * the tip follows button1 or the plate, and IsUpgraded decides when to move on.
 */
using System;
using UnityEngine;

public abstract class TutorialScript_Base_Upgrade<T> : TutorialScript where T : TutorialScript
{
	private UpgradeScreen _upgradeScreen;
	private UpgradeTreeNodePlate _targetNodePlate;
	private float _dragForceFactor;

	protected abstract string GetUpgradeTip();
	protected abstract bool IsUpgraded(UpgradeTreeNodePlate upgradeTreeNodePlate);
	/// <summary>
	/// A null step means no analytics event is logged when the target plate is missing.
	/// </summary>
	protected abstract Tutorial.Step? GetTutorialStep();
	protected abstract int GetTargetNodeId();

	private void Awake()
	{
		_dragForceFactor = 0;
	}

	private void Start()
	{
	}

	private void Update()
	{
		if (Util.DoRarely(this, "WaitForUpgradeScreen", 1.0f/15))
		{
			// Because the screen is fetched again on every scan, this reference turns false once
			// the screen closes. Tip updates then stop until a screen is found again.
			_upgradeScreen = Main.Instance.Nui.windowManager.FindActiveWindowOfType<UpgradeScreen>();
			if (_upgradeScreen && !_targetNodePlate)
			{
				// The back action is cleared on each scan until the target plate is found.
				_upgradeScreen.SetBackButtonAction(null);
				var tree = _upgradeScreen.transform.Find("Items/List/Tree");
				if (tree)
				{
					var count = tree.childCount;
					for (var index = 0; index < count; ++index)
					{
						var child = tree.GetChild(index);
						var plate = child.GetComponent<UpgradeTreeNodePlate>();
						if (plate)
						{
							var nodeIdInt = Convert.ToInt32(plate.node.nodeId);
							if (nodeIdInt == GetTargetNodeId())
							{
								_targetNodePlate = plate;
								break;
							}
						}
					}
				}
				if (!_targetNodePlate)
				{
					Main.Instance.Tutorial.tip.Hide();
					if (GetTutorialStep() != null)
					{
						GameAnalytics.LogTutorialStepCompleted(GetTutorialStep().Value);
					}
					Next<T>();
					return;
				}
			}
		}

		if (_upgradeScreen)
		{
			if (_dragForceFactor > 0.0f)
			{
				var localOffset = Main.Instance.Tutorial.tip.transform.localPosition;
				_upgradeScreen.dragPanel.MoveRelative(Vector3.right * -localOffset.x * Time.deltaTime * _dragForceFactor);
				_upgradeScreen.dragPanel.MoveRelative(Vector3.up * -localOffset.y * Time.deltaTime * _dragForceFactor);

				var offsetLen = Mathf.Sqrt(localOffset.x * localOffset.x + localOffset.y * localOffset.y);
				var minLen = 0.0f;
				var maxD = 1.0f;
				var maxLen = Mathf.Sqrt(UIUtil.ScreenWidth() * UIUtil.ScreenWidth() + UIUtil.ScreenHeight() * UIUtil.ScreenHeight());
				var minD = 0.0f;

				var lerp = (offsetLen - minLen) / (maxLen - minLen);
				var modifier = maxD * (1 - lerp) + minD * lerp;

				_dragForceFactor -= modifier * Time.deltaTime;
				_dragForceFactor = Mathf.Clamp01(_dragForceFactor);
			}

			// When button1 is showing, the tip points at it and passes the plate's rectangle as
			// the highlight. Otherwise the tip points at the plate itself.
			if (_upgradeScreen.button1.gameObject.activeSelf)
			{
				Main.Instance.Tutorial.tip.SetTarget(
					GetUpgradeTip(),
					Vector3.zero,
					_upgradeScreen.button1.transform,
					TutorialTip.Side.Top,
					20f,
					int.MaxValue,
					80,
					Tutorial.Speakers.Kim,
					null,
					true,
					CalculatePlateWindow(_targetNodePlate));
			}
			else
			{
				// A destroyed plate tests false in Unity, so the step ends here instead of
				// pointing at nothing.
				if (_targetNodePlate)
				{
					Main.Instance.Tutorial.tip.SetTarget(_targetNodePlate.transform, TutorialTip.Side.Right);
				}
				else
				{
					Main.Instance.Tutorial.tip.Hide();
					Next<T>();
					return;
				}
			}

			// This is reached with a false plate only on the button1 branch. In that case the
			// subclass receives a null or destroyed plate.
			if (IsUpgraded(_targetNodePlate))
			{
				if (GetTutorialStep() != null)
				{
				}
				_targetNodePlate = null;
				Next<T>();
			}
		}
	}

	/// <summary>
	/// The rectangle is computed as in the back-to-home step and holds viewport minimum and maximum
	/// corners. It is all zeros when no plate or BoxCollider is found.
	/// </summary>
	private Vector4 CalculatePlateWindow(UpgradeTreeNodePlate plate)
	{
		var result = new Vector4(0,0,0,0);

		if (plate != null)
		{
			var collider = plate.transform.collider as BoxCollider;

			if (collider != null)
			{
				var p = Main.Instance.Nui.uiCamera.cachedCamera.WorldToViewportPoint(plate.transform.position);

				result.x = p.x - collider.size.x / (2 * UIUtil.ScreenWidth());
				result.y = p.y - collider.size.y / (2 * UIUtil.ScreenHeight());

				result.z = result.x + collider.size.x / (UIUtil.ScreenWidth());
				result.w = result.y + collider.size.y / (UIUtil.ScreenHeight());
			}
		}

		return result;
	}
}
