using System;
using UnityEngine;

public class BasePopup : NUIPopup {

    protected UIBaseButton _closeButton;
    protected UIPanel mBackPanel;
    protected UISprite _background;
    protected UISprite mInnerFill;

    private float _width;
    private float _height;

    public bool closeButtonEnabled {
        get { return _closeButton.gameObject.activeSelf; }
        set { _closeButton.gameObject.SetActive(value); }
    }
    /// <summary>
    /// Adds to the close handler set in OnActivate, so Close still runs; call it only after
    /// activation, since the button is created there.
    /// </summary>
    public void SetCloseButtonAction(System.Action onClick) {
        _closeButton.onClick += onClick;
    }
    public float width {
        get { return _width; }
        set { SetSize(value, height); }
    }
    public float height {
        get { return _height; }
        set { SetSize(width, value); }
    }

    /// <summary>
    /// Keeps the outline at the full size and the inner fill inset by 25 wide and 40 tall, so 1100
    /// by 800 gives 1075 by 760. Both width and height go through this method so the two sprites
    /// stay in step.
    /// </summary>
    public virtual void SetSize(float width, float height) {
        _width = width;
        _height = height;
        UIUtil.SetSize(_background, width, height);
        UIUtil.SetSize(mInnerFill, width - 25, height - 40);
    }

    /// <summary>
    /// Builds the popup frame each time it activates: the back panel, its two sprites, the default
    /// size, and a close button anchored to the outline's top-right corner and drawn in front of
    /// it.
    /// </summary>
    protected override void OnActivate() {
        CheckPanelExists();
        mBackPanel = AttachPrefab<UIPanel>("PopupBack", transform);
        _background = Util.FindChildInHierarchy(mBackPanel, "Outline").GetComponent<UISprite>();
        mInnerFill = Util.FindChildInHierarchy(mBackPanel, "InnerFill").GetComponent<UISprite>();
        SetSize(1100f, 800f);
        _closeButton = AttachPrefab<UIBaseButton>("CloseButton", transform);

		SetZOrder(_closeButton,-1);

        LayoutAbsolute(_closeButton, UIAnchorCustom.Side.TopRight, -60f, -50f, _background);
        _closeButton.onClick = Close;
        
        base.OnActivate();
    }
}
