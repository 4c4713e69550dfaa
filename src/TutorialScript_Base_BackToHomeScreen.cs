/*
 * This generic step waits for a window of type W to close, then hands over to step T. Start
 * subscribes to the window-close event, and onDestroyDelegate removes that subscription when the
 * component dies. If the home overlay is present, the tip points at its back button, with a
 * highlight around upgrade node 1 when the upgrade tree is open. Without the overlay, the step
 * moves straight to T.
 */
using UnityEngine;

public class TutorialScript_Base_BackToHomeScreen<T, W> : TutorialScript where T : TutorialScript where W : NUIWindow
{
	private void Start()
	{
		Main.Instance.Nui.windowManager.onWindowClose += OnWindowClose;
        // Without this unsubscribe, the window manager would keep calling OnWindowClose on a
        // destroyed step. Main.Exists guards the case where Main is already gone.
        onDestroyDelegate += delegate
		{
			if (Main.Exists)
			{
				Main.Instance.Nui.windowManager.onWindowClose -= OnWindowClose;
			}
		};


		var overlay = Main.Instance.Nui.windowManager.FindActiveWindowOfType<HomeOverlay>();
		if (overlay)
		{
			var upgradeScreen = Main.Instance.Nui.windowManager.FindActiveWindowOfType<UpgradeScreen>();
			UpgradeTreeNodePlate tutorialNodePlate = null;
			if (upgradeScreen)
			{
				var tree = upgradeScreen.transform.Find("Items/List/Tree");
				if (tree)
				{
					var count = tree.childCount;
					for (var index = 0; index < count; ++index)
					{
						var child = tree.GetChild(index);
						var plate = child.GetComponent<UpgradeTreeNodePlate>();
						if (plate)
						{
							// The search stops at the first plate whose node id converts to 1.
							var nodeIdInt = System.Convert.ToInt32(plate.node.nodeId);
							if (nodeIdInt == 1)
							{
								tutorialNodePlate = plate;
								break;
							}
						}
					}
				}
			}


			var backButton = overlay.transform.Find("TopLeft/BackButton");
			if (tutorialNodePlate != null)
			{
				Main.Instance.Tutorial.tip.SetTarget(null, Vector3.zero, backButton, TutorialTip.Side.Bottom, 20f,
					int.MaxValue, 80, Tutorial.Speakers.Kim, null, true, CalculatePlateWindow(tutorialNodePlate));
			}
			else
			{
				Main.Instance.Tutorial.tip.SetTarget(backButton, TutorialTip.Side.Bottom);
			}
		}
		else
		{
			Main.Instance.Tutorial.tip.Hide();
			Next<T>();
		}
	}

	private Vector4 CalculatePlateWindow(UpgradeTreeNodePlate plate)
	{
		var result = new Vector4(0,0,0,0);

		if (plate != null)
		{
			var collider = plate.transform.collider as BoxCollider;

			if (collider != null)
			{
				var p = Main.Instance.Nui.uiCamera.cachedCamera.WorldToViewportPoint(plate.transform.position);

				// The plate center is turned into viewport coordinates, and the collider size
				// becomes screen fractions. For example, p=(0.5,0.5), a 200x100 box and a 1000x500
				// screen give x=0.4, y=0.4, z=0.6, w=0.6. The result is zero when there is no
				// plate or no BoxCollider.
				result.x = p.x - collider.size.x / (2 * UIUtil.ScreenWidth());
				result.y = p.y - collider.size.y / (2 * UIUtil.ScreenHeight());

				result.z = result.x + collider.size.x / (UIUtil.ScreenWidth());
				result.w = result.y + collider.size.y / (UIUtil.ScreenHeight());
			}
		}

		return result;
	}

	private void OnWindowClose(NUIWindow window)
	{
		if (window is W)
		{
			Main.Instance.Tutorial.tip.Hide();
			Next<T>();
		}
	}
}
