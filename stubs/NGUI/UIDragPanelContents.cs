// Stand-in for the UI widget library's (NGUI 2.x) drag forwarder: drags on its object scroll the
// scrolling panel above it.
using UnityEngine;

public class UIDragPanelContents : MonoBehaviour
{
	public UIDraggablePanel draggablePanel;

	private void Start()
	{
		if (this.draggablePanel == null)
		{
			for (Transform t = base.transform; t != null; t = t.parent)
			{
				this.draggablePanel = t.GetComponent<UIDraggablePanel>();
				if (this.draggablePanel != null)
				{
					break;
				}
			}
		}
	}

	private void OnDrag(Vector2 delta)
	{
		if (base.enabled && this.draggablePanel != null)
		{
			this.draggablePanel.Drag(delta);
		}
	}
}
