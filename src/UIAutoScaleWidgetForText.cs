/*
 * Resizes the widget on this object to fit a label's text plus offsets on each side. It runs every
 * frame, also in edit mode, but only recomputes when the measured text size changes.
 */
using UnityEngine;

[ExecuteInEditMode]
public class UIAutoScaleWidgetForText : MonoBehaviour
{
    public bool width = true;
    public bool height = true;
    public UILabel label;
	
	private UIWidget _widget;
	private Vector2	_cachedSize;
    [Compact]
	public Vector2 offsets = Vector2.zero;

    void Awake()
    {
        _widget = GetComponent<UIWidget>();
    }
	
	void Start()
    {
		// Applies the fit once at start rather than waiting for the first Update.
		Update();
	}
	
	void Update()
	{
		if (label != null)
		{
			Vector2 size = UIUtil.GetTextSize(label);
			
			if (_cachedSize != size)
			{
				// Offsets pad both sides: text measuring 100x40 with offsets (10, 5) gives 120x50.
				Vector2 newSize = size + offsets * 2;
				
				// An axis whose flag is off keeps the widget's current size on that axis.
				UIUtil.SetSize(_widget,
				               !width ? UIUtil.GetWidth(_widget) : newSize.x,
				               !height ? UIUtil.GetHeight(_widget) : newSize.y);
				
				_cachedSize = size;
			}
		}
	}
}
