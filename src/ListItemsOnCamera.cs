/*
 * Runs a horizontally dragged item strip clipped by a panel whose size comes from the screen width
 * and a mask size scaled by the grid. Awake finds the grid, the draggable panel and its clip
 * panel, then sets the clip range. Elements added under the grid are tracked in _showedElements so
 * that Clear can remove them all. While _scrollToEndPlate is set and an end plate exists, Update
 * eases the panel toward that plate. It stops when the user drags, when the content hits its
 * bounds, or once the plate is close enough.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Assertions;

public class ListItemsOnCamera : NUIElement
{
	public float maskTextureSize = 200;

	public UILabel itemNameLabel;
	public float scrollSpeed = 300;

	/// <summary>
	/// maskTextureSize is in grid-local units, and the grid's scale converts it to panel units; a
	/// size of 200 at scale 0.5 gives 100.
	/// </summary>
	float realMaskTextureWidth
	{
		get { return maskTextureSize * _shopGrid.transform.localScale.x; }
	}
	float realMaskTextureHeight
	{
		get { return maskTextureSize * _shopGrid.transform.localScale.y; }
	}

	float _width = 1200;
    Transform _shopGrid;
	UIDraggablePanel _dragPanel;
	UIPanel _itemsClipPanel;
	List<NUIElement> _showedElements;
	List<int> _ExclusiveItem;
	Transform _endPlate;

    void Awake()
    {
        GetComponent(ref _shopGrid, "Grid");
		_dragPanel = transform.GetComponent<UIDraggablePanel>();
		_itemsClipPanel = _dragPanel.GetComponent<UIPanel>();
		_showedElements = new List<NUIElement>();
		// The strip spans the screen minus half a mask, so a 1280-wide screen with mask 200 gives
		// 1180.
		_width = UIUtil.ScreenWidth() - maskTextureSize / 2f;

		_itemsClipPanel.clipRange = new Vector4(0, 0, _width, realMaskTextureHeight);
    }

	public void SetItemsToCamera(List<CommonShopItem> items, List<bool> exclusive)
	{
		Clear();
	}

	void AddZeroExtender(Vector3 pos)
	{
		NUIElement el = AttachElement<NUIElement>(null, _shopGrid);
		el.name = "Extender";
		el.cachedTransform.localPosition = pos;
		el.gameObject.layer = Const.LayerGui;
		UITexture rect = el.gameObject.AddComponent<UITexture>();
		// The spacer's width is half of the view width in grid units minus one mask, so _width
		// 1180 at scale 1 with mask 200 gives 490.
		UIUtil.SetSize(rect, (_width / _shopGrid.transform.localScale.x - maskTextureSize) / 2, maskTextureSize);
		_showedElements.Add(el);
	}

	public void Clear()
	{
		_showedElements.ForEach(e => e.Remove());
		_showedElements.Clear();
	}

	bool _scrollToEndPlate = false;
	void Update()
	{
		if (_endPlate != null && _scrollToEndPlate)
		{
			Vector3 momentum = _dragPanel.currentMomentum;
			// Any horizontal momentum above 0.005 is taken as the user dragging, and the automatic
			// scroll gives up.
			if (Mathf.Abs(momentum.x) > 0.005f)
			{
				_scrollToEndPlate = false;
				return;
			}
			else
			{
                // dx is the gap between the end plate in panel units and the clip centre, as a
                // fraction of the view width; its sign sets the direction and its size sets the
                // speed.
                float dx = (_endPlate.localPosition.x * realMaskTextureWidth - _itemsClipPanel.clipRange.x) / _width;
                float maxMove = _endPlate.localPosition.x * realMaskTextureWidth;

				// The interpolation input is |dx| times 1.3 clamped to 0..1, so any gap beyond
				// about 0.77 of the view saturates it.
				float scrollSpeedMulti = Interpolators.cubicOut(Mathf.Clamp01(Mathf.Abs(dx) * 1.3f), 40f, scrollSpeed - 40f);
				// The frame time is capped at 0.1s so a long frame cannot cause a jump, and the
				// step is clamped to within the plate's own offset.
				_dragPanel.MoveRelative(new Vector3(Mathf.Clamp(-Mathf.Sign(dx) * Mathf.Min(Time.deltaTime, 0.1f) * scrollSpeedMulti, -maxMove, maxMove), 0));
				Vector3 constraint = _dragPanel.GetComponent<UIPanel>().CalculateConstrainOffset(_dragPanel.bounds.min, _dragPanel.bounds.max);
				// A non-zero constraint means the step passed the content bounds, so the panel is
				// pushed back and scrolling ends.
				if (constraint.x != 0)
				{
					_dragPanel.MoveRelative(constraint);
					_scrollToEndPlate = false;
				}
				
				if (Mathf.Abs(dx) < .01f)
				{
					_scrollToEndPlate = false;
				}
			}
		}
	}
}
