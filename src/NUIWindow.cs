public abstract class NUIWindow : NUIElement
{
    /// <summary>
    /// Higher values are drawn above lower ones, whatever order the windows were opened in.
    /// </summary>
    public enum DepthOrderPriority
    {
        Screen = 0,
        RegularWindow = 1,
        Popup = 2,
        Overlay = 3
    };

    /// <summary>
    /// -1 means the window has not been opened yet. OpenWindow always assigns a value of 1 or more.
    /// </summary>
    private int _depthOrder = -1;
    private bool _overlapped;
    private static NUIWindowManager manager
    {
        get
        {
            return Main.Instance.Nui.windowManager;
        }
    }

    private UIPanel _panel;

    //////////////////////////////////////////////////////////////////////////////////////////
    // window depth order
    //////////////////////////////////////////////////////////////////////////////////////////

    public virtual DepthOrderPriority GetDepthOrderPriority()
    {
        return DepthOrderPriority.RegularWindow;
    }

    public int depthOrder
    {
        get { return _depthOrder; }
        set
        {
            _depthOrder = value;
            // Any change to this value re-sorts and re-positions every active window.
            manager.RefreshOrder();
        }
    }

    public bool overlapped
    {
        get
        {
            return _overlapped;
        }
        set
        {
            _overlapped = value;
            RefreshActivity();
        }
    }

    //////////////////////////////////////////////////////////////////////////////////////////
    // activation/deactivation
    //////////////////////////////////////////////////////////////////////////////////////////

    protected override bool IsActive()
    {
        // A window hidden by a full-screen window above it is deactivated without being closed.
        return base.IsActive() && !overlapped;
    }

    //////////////////////////////////////////////////////////////////////////////////////////
    // window opening/closing management
    //////////////////////////////////////////////////////////////////////////////////////////

    /// <summary>
    /// Should be overrided to provide custom window-specific input blocking option
    /// </summary>
    /// <returns>True if window should block input on screens below that window.</returns>
    public virtual bool IsBlockingInput()
    {
        return true;
    }

    /// <summary>
    /// Should be overrided to provide custom window-specific full screen
    /// overlapping option
    /// </summary>
    /// <returns>true if window should hide screens below that window.</returns>
    public virtual bool IsFullScreenOverlap()
    {
        return false;
    }

    //////////////////////////////////////////////////////////////////////////////////////////
    // positioning and general layouting
    //////////////////////////////////////////////////////////////////////////////////////////

    /// <summary>
    /// Allows window to define UI layout independent of client screen size
    /// E.g. by default all UIAnchorCustom centered components should re-position themselves to
    /// accommodate new client screen size
    /// </summary>
    protected virtual void OnLayout()
    {

    }

    protected static T Open<T>() where T : NUIWindow
    {
        return Open<T>(typeof(T).Name);
    }

    protected static T Open<T>(string prefab) where T : NUIWindow
    {
        // Create activates the window before OpenWindow, so OnActivate runs before the window has
        // a depth or a layout.
        NUIWindow window = Create<T>(prefab);
        manager.OpenWindow(window);
        // Layout runs after ordering and before the panel refresh, so the first drawn frame
        // already uses the final positions.
        window.OnLayout();
        window.RefreshPanel();
        return window as T;
    }

    /// <summary>
    /// Closes window
    /// </summary>
    public void Close()
    {
        Remove();
    }

    /// <summary>
    /// Use this method if you want to close window that calls this metod
    /// </summary>
    public sealed override void Remove()
    {
        // The window is taken out of the window list before the element teardown, so the
        // re-ordering never sees a half-removed window.
        manager.CloseWindow(this);
        base.Remove();
    }

    //////////////////////////////////////////////////////////////////////////////////////////
    // panel mechanism
    // ONLY NUIWindow INSTANCE CREATES UIPanel INSTANCE - not any child NUIElement element
    // (children never create UIPanel themselves since they inherit panel from the container window)
    //////////////////////////////////////////////////////////////////////////////////////////

    public UIPanel panel
    {
        get
        {
            CheckPanelExists();
            return _panel;
        }
    }

    protected void CheckPanelExists()
    {
        if (_panel == null)
        {
            _panel = Util.GetOrAddComponent<UIPanel>(gameObject);
        }
    }

    public void RefreshPanel()
    {
        panel.Refresh();
    }

    //////////////////////////////////////////////////////////////////////////////////////////
    // screen size mechanism
    //////////////////////////////////////////////////////////////////////////////////////////

    /// <summary>
    /// Notifies window that client screen size has changed
    /// </summary>
    public void OnScreenSizeChanged()
    {
        OnLayout();
    }
}
