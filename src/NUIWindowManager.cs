using System;
using System.Collections.Generic;
using UnityEngine;

public class NUIWindowManager
{
    /// <summary>
    /// This list is kept sorted topmost first after every RefreshOrder.
    /// </summary>
    private List<NUIWindow> _activeWindows = new List<NUIWindow>(32);
    private Vector2 _lastScreenSize = Vector2.one;

    //////////////////////////////////////////////////////////////////////////////////////////
    // delegates for window events
    //////////////////////////////////////////////////////////////////////////////////////////

    public event Action<NUIWindow> onWindowOpen;
    public event Action<NUIWindow> onWindowClose;
    public event Action onScreenSizeChanged;
    //////////////////////////////////////////////////////////////////////////////////////////
    // constants
    //////////////////////////////////////////////////////////////////////////////////////////
    private const float windowMaxDepth = 500;
    private const float windowMinDepth = -500;

    public List<NUIWindow> activeWindows
    {
        get { return _activeWindows; }
    }

    public T FindActiveWindowOfType<T>() where T : NUIWindow
    {
        return _activeWindows.Find(x => x is T) as T;
    }

    /// <summary>
    /// Starting from a size of (1,1) means the first check always differs from the real screen
    /// size. With no windows open yet, it only fires the event and records the size.
    /// </summary>
    public NUIWindowManager(UICamera uiCamera)
    {
        CheckScreenSizeChanged();
    }

    //////////////////////////////////////////////////////////////////////////////////////////
    // window opening
    //////////////////////////////////////////////////////////////////////////////////////////

    /// <summary>
    /// Opens window, and creates collider that blocks input on screens below this window
    /// (depending on window IsBlockingInput implementation)
    /// </summary>
    /// <param name="window">Window that hast to be opened.</param>
    public void OpenWindow(NUIWindow window)
    {
        GameObject go = window.gameObject;
        BoxCollider collider = go.GetComponent<BoxCollider>();

        if (window.IsBlockingInput() && collider == null)
        {
            collider = go.AddComponent<BoxCollider>();
            // The collider covers a fixed 3000x2000 area so that input cannot reach anything
            // beneath the window. A collider that already exists on the prefab is left as it is.
            collider.size = new Vector3(3000, 2000, 0.01f);
            collider.center = Vector3.zero;
        }

        _activeWindows.Add(window);
        // The new window always gets the highest depth order in its group. The first window opened
        // gets 1, because the maximum starts at 0.
        window.depthOrder = GetTopDepthOrder() + 1;

        if (onWindowOpen != null)
        {
            onWindowOpen(window);
        }
    }

    /// <summary>
    /// Closes certain window
    /// </summary>
    /// <param name="window">Window that needs to be closed.</param>
    public void CloseWindow(NUIWindow window)
    {
        _activeWindows.Remove(window);
        // The overlapped flag is cleared so that a window which is closed and then cached is not
        // left hidden.
        window.overlapped = false;
        RefreshOrder();

        if (onWindowClose != null)
        {
            onWindowClose(window);
        }
    }

    //////////////////////////////////////////////////////////////////////////////////////////
    // window counting
    //////////////////////////////////////////////////////////////////////////////////////////

    /// <summary>
    /// Should be used to calculate number of active windows.
    /// </summary>
    /// <returns>Active windows count.</returns>
    public int GetActiveWindowsCount()
    {
        return _activeWindows.Count;
    }

    /// <summary>
    /// Should be used to calculate number of active windows, that fits provided filter.
    /// </summary>
    /// <returns>Active windows count that fits provided filter.</returns>
    /// <param name="match">Filter, that which window should be counted.</param>
    public int GetActiveWindowsCount(Predicate<NUIWindow> match)
    {
        int count = 0;
        foreach (NUIWindow window in _activeWindows)
        {
            if (match(window))
            {
                count++;
            }
        }

        return count;
    }

    //////////////////////////////////////////////////////////////////////////////////////////
    // NUIWindow order control - the order determines which window should be shown on top
    // of others
    // there are 3 different types of windows right now (with PopupPane being the most important):
    // - NUIScreen - e.g. Lobby, Battle screen
    // - NUIWindow - most windows
    // - PopupPane - for popup windows
    //////////////////////////////////////////////////////////////////////////////////////////

    private int GetTopDepthOrder()
    {
        // Starting from 0 also ignores windows still at -1, the unset value.
        int topDepthOrder = 0;
        foreach (NUIWindow window in _activeWindows)
        {
            topDepthOrder = Mathf.Max(window.depthOrder, topDepthOrder);
        }
        return topDepthOrder;
    }

    /// <summary>
    /// Refreshes windows depth order, based on windows type and previous order
    /// </summary>
    public void RefreshOrder()
    {
        if (_activeWindows.Count == 0)
        {
            return;
        }

        // The result is sorted by priority, highest first, and then by depthOrder, highest first.
        // The first entry is the topmost window.
        _activeWindows.Sort((x, y) =>
            (x != y) ? ((((int)(x.GetDepthOrderPriority()) <= (int)(y.GetDepthOrderPriority()))) && (x.GetDepthOrderPriority() != y.GetDepthOrderPriority() || (x.depthOrder <= y.depthOrder)) ? 1: -1) : 0);

        float targetZ = windowMinDepth;
        // The z range from -500 to 500 is split evenly between the windows. With 4 windows the z
        // values are -500, -250, 0 and 250, so the topmost window is nearest the camera.
        float windowDistance = (windowMaxDepth - windowMinDepth) / _activeWindows.Count;
        bool overlapWindow = false;

        foreach (NUIWindow window in _activeWindows)
        {
            Util.SetLocalZ(window.transform, targetZ);
            targetZ += windowDistance;

            // Every window after the first full-screen one in the list lies beneath it, so it is
            // hidden. The full-screen window itself stays visible.
            window.overlapped = overlapWindow;

            if (window.IsFullScreenOverlap())
            {
                overlapWindow = true;
            }
        }
    }

    //////////////////////////////////////////////////////////////////////////////////////////
    // screen size mechanism
    //////////////////////////////////////////////////////////////////////////////////////////

    public void CheckScreenSizeChanged()
    {
        Vector2 size = new Vector2(Screen.width, Screen.height);
        if (_lastScreenSize != size)
        {
            foreach (NUIWindow window in _activeWindows)
            {
                window.OnScreenSizeChanged();
            }

            if (onScreenSizeChanged != null)
            {
                onScreenSizeChanged();
            }

            // The size is recorded only after the handlers run, so a handler reading the previous
            // size still sees the old one.
            _lastScreenSize = size;
        }
    }
}
