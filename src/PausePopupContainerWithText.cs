/*
 * Builds a clipped, vertically scrolling page that holds one grey label sized from the width and
 * height given to Init. Subclasses call the base Init and then SetText.
 */
using UnityEngine;

public class PausePopupContainerWithText : PausePopupContainer
{
    private UILabel _textLabel;

    public override void Init(PausePopup parentWindow, float width, float height)
    {
        base.OnActivate();

        UIScrollController scroller = Util.CreateGameObject<UIScrollController>("SimpleScroll");
        Util.AddChildAndReset(cachedTransform, scroller.transform);

        scroller.panel.clipRange = new Vector4(0, 0,width+200, height);
        // The zero x scale keeps dragging vertical, and the 13000-high collider catches drags over
        // long text.
        scroller.draggablePanel.scale = new Vector3(0, 1, 0);
        Util.SetLocal(scroller.transform, 0,0,-7);
        scroller.inputCollider.size = new Vector3(width, 13000, 0);
        scroller.draggablePanel.disableDragIfFits = true;
        
        _textLabel = AttachLabel(34, (int)width);
        Util.AddChildAndReset(scroller.items, _textLabel.cachedTransform);
        _textLabel.pivot = UIWidget.Pivot.TopLeft;
        UIUtil.SetFontSize(_textLabel, 30);
        _textLabel.color = new Color(0.529f, 0.529f, 0.529f);
        // The top-left pivot plus a left shift of half the line width centres the label's column.
        Util.SetLocalX(_textLabel.cachedTransform, -_textLabel.lineWidth / 2);
        
        RegisterTempComponent(_textLabel.gameObject.AddComponent<UIDragPanelContents>());

        // Moves the label's top near the top of the clip area; for example, a height of 880 moves
        // it up by 390.
        scroller.draggablePanel.MoveRelative(new Vector3(0, height / 2 - 50, 0));
    }

    /// <summary>
    /// Init must run first, because Init creates the label.
    /// </summary>
    protected void SetText(string text)
    {
        _textLabel.text = text;
    }
}
