/*
 * Moves this object horizontally so it sits at the left edge, centre or right edge of a label's
 * text, as chosen by type, whatever the label's pivot. It recomputes only when the label text
 * changes, and also runs in edit mode.
 */
using UnityEngine;

[ExecuteInEditMode]
public class UIAutoTransformWidgetForText : MonoBehaviour
{
    public enum TypeTransformation
    {
        Left,
        Center,
        Right
    }

    public TypeTransformation type;
    public UILabel label;
    private string _lastText = string.Empty;

    void Start()	
	{
	    Update();
	}
	
	void Update()
	{
	    // Comparing against the last text skips work while the text is unchanged. A change of
	    // pivot alone is not picked up until the text changes.
	    if (label == null || _lastText == label.text)
	    {            
            return;
	    }

        _lastText = label.text;
        // The horizontal part of the pivot tells where label.x sits within the text: at its left
        // edge, centre or right edge.
        switch (label.pivot)
        {
            case UIWidget.Pivot.TopLeft:
            case UIWidget.Pivot.Left:
            case UIWidget.Pivot.BottomLeft:
                SetPosition(TypeTransformation.Left);
                break;
            case UIWidget.Pivot.Top:
            case UIWidget.Pivot.Center:
            case UIWidget.Pivot.Bottom:
                SetPosition(TypeTransformation.Center);
                break;
            case UIWidget.Pivot.TopRight:
            case UIWidget.Pivot.Right:
            case UIWidget.Pivot.BottomRight:
                SetPosition(TypeTransformation.Right);
                break;
            default:
                break;
        }
	}

    void SetPosition(TypeTransformation labelPos)
    {
		// This relies on the enum order Left=0, Center=1, Right=2. Example: text 200 wide, type
		// Right, centre pivot: offset = 200*(2-1)/2 = 100, which is the text's right edge.
		float	x	= label.transform.localPosition.x + UIUtil.GetTextSize(label).x * ((int)type - (int) labelPos) / 2f;

        Util.SetLocalX(transform, x);
    }
}
