using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Class with most standard functionality regarding element control
///  - element creation (via Create()) and deletion (Remove())
///  - attachment and detachment to other elements
///  - lifecycle (Activation and Deactivation)
///  - clean up algorithm (removing temporary custom components - TempComponents - on Remove)
///  - visibility control (via activity / hiding)
///  - pointer events
/// Each NUIElement is bound to some NUIElementPrefab which can be created via Create<T>() method
/// </summary>
public class NUIElement : MonoBehaviour
{
    private const float ZOrderDelta = 5f;

    // parent link
    private NUIElement parent { get; set; }

    private List<NUIElement> _childs = new List<NUIElement>();
    private List<Component> _tempComponents = new List<Component>();
    private bool _isActivated;
    private bool _hidden;
    private Transform _transform;

    //////////////////////////////////////////////////////////////////////////////////////////
    // caching
    //////////////////////////////////////////////////////////////////////////////////////////

    public string prefabPath { get; private set; }

    public virtual bool IsCached()
    {
        return Main.Exists && Main.Instance.QualitySetter != null && Main.Instance.QualitySetter.ScreenCachingEnabled;
    }

    /// <summary>
    /// By default each window caches its components when they are removed - next time they are created
    /// no instantiation is made - instead component components are reused
    /// This method can be used to disable this behaviour - usually to reset/refresh the window to its default state
    /// </summary>
    public void DisableCaching()
    {
        prefabPath = null;
    }

    //////////////////////////////////////////////////////////////////////////////////////////
    // lifetime management
    //////////////////////////////////////////////////////////////////////////////////////////

    protected virtual void OnActivate() { }
    protected virtual void OnDeactivate() { }

    /// <summary>
    /// Activity state of the element
    /// </summary>
    public bool isActivated
    {
        get
        {
            return _isActivated;
        }
        private set
        {
            _isActivated = value;
            RefreshActivity();
        }
    }

    /// <summary>
    /// Hiding state of the element
    /// </summary>
    public bool hidden
    {
        get
        {
            return _hidden;
        }
        set
        {
            _hidden = value;
            RefreshActivity();
        }
    }

    protected virtual bool IsActive()
    {
        return isActivated && !hidden;
    }

    protected void RefreshActivity()
    {
        gameObject.SetActive(IsActive());
    }

    /// <summary>
    /// Creates the element of type T and attaches it to nothing
    /// Element will have the same name as class
    /// E.g. Create<PopupSettings>() - creates new element with GameObject with "PopupSettings" name
    /// </summary>
    protected static T Create<T>() where T : NUIElement
    {
        return Create<T>(typeof(T).Name);
    }

    /// <summary>
    /// Creates the element of type T and attaches it to nothing
    /// Element will have the same name as class
    /// NOTE: uses caching by default
    // NOTE: elementPrefab should contain a GameObject with a component of type 'T'
    /// E.g. Create<PopupSettings>("PopupOptions") - creates new element with GameObject of "PopupOptions" name with PopupSettings component attached
    /// </summary>
    protected static T Create<T>(string elementPrefab) where T : NUIElement
    {
        // The element may come from the cache, so the prefab path, parent and activation state are
        // all reset here, even on a reused object.
        T elem = manager.CreateElement<T>(elementPrefab);
        elem.prefabPath = elementPrefab;
        elem.parent = null;
        // Setting isActivated makes the GameObject active before OnActivate runs, so overrides can
        // rely on being visible.
        elem.isActivated = true;
        elem.OnActivate();
        return elem;
    }

    private static NUIElementManager manager
    {
        get
        {
            return Main.Instance.Nui.elementManager;
        }
    }

    //////////////////////////////////////////////////////////////////////////////////////////
    // attaching - removing management
    //////////////////////////////////////////////////////////////////////////////////////////

    /// <summary>
    /// Removes the element and all elements attached to it (also recursively)
    /// If element is cacheable it is put back into cache instead of destroying - next time this element
    /// is requested for instantiating it is reused from the cache
    /// </summary>
    public virtual void Remove()
    {
        // The child's parent is cleared before its Remove runs, so the child does not call
        // DetachElement on this list while the foreach is still walking it.
        foreach (NUIElement e in _childs)
        {
            e.parent = null;
            e.Remove();
        }
        _childs.Clear();

        // Temp components are destroyed so that a cached element goes back to its prefab state.
        // Null entries, such as ones already destroyed elsewhere, are only dropped from the list.
        while (_tempComponents.Count > 0)
        {
            if (_tempComponents[0] != null)
            {
                UnityEngine.Object.Destroy(_tempComponents[0]);
            }
            _tempComponents.RemoveAt(0);
        }

        if (parent != null)
        {
            parent.DetachElement(this);
        }

        // OnDeactivate runs only if the element was active, so removing an element twice does not
        // deactivate it twice.
        bool wasActivated = isActivated;
        isActivated = false;
        if (wasActivated)
        {
            OnDeactivate();
        }

        // This must stay last: the manager may destroy the GameObject, or push it into the cache
        // where it can be handed out again.
        manager.RemoveElement(this);
    }

    /// <summary>
    /// Attaches element to itself
    /// </summary>
    public void AttachElement(NUIElement element)
    {
        // An element has at most one parent, so it is detached from any previous parent first.
        if (element.parent != null)
        {
            element.parent.DetachElement(element);
        }
        _childs.Add(element);
        element.parent = this;
    }

    public T AttachElement<T>(string prefabPath, Transform parent) where T : NUIElement
    {
        T elem = AttachElement<T>(prefabPath);
        Util.SetParentAndReset(elem.cachedTransform, parent);
        return elem;
    }

    public T AttachElement<T>(string prefabPath) where T : NUIElement
    {
        T elem = Create<T>(prefabPath);
        AttachElement(elem);
        return elem;
    }

    public T AttachElement<T>() where T : NUIElement
    {
        // This uses the full type name (ToString), while Create<T>() uses Name. The two only
        // differ for namespaced or nested types.
        return AttachElement<T>(typeof(T).ToString());
    }

    public T AttachElement<T>(Transform parent) where T : NUIElement
    {
        return AttachElement<T>(typeof(T).ToString(), parent);
    }

    public T AttachPrefab<T>(string prefabPath, Transform parent) where T : Component
    {
        NUIElement element = AttachElement<NUIElement>(prefabPath, parent);
        return element.GetComponent<T>();
    }

    /// <summary>
    /// Detaches attached element
    /// </summary>
    public void DetachElement(NUIElement element)
    {
        _childs.Remove(element);
        element.parent = null;
    }

    //////////////////////////////////////////////////////////////////////////////////////////
    // tempcomponent management
    //////////////////////////////////////////////////////////////////////////////////////////

    /// <summary>
    /// Attaches new component to NUIElement. If element is deactivated and reused from cache
    /// remembers to remove this element on the next element use.
    /// Needed because default caching use cache to reuse same GameObjects - we don't want cached NUIElement
    /// to have extra unnecessary components
    /// </summary>
    public T AddTempComponent<T>() where T : Component
    {
        T comp = this.gameObject.AddComponent<T>();
        RegisterTempComponent(comp);
        return comp;
    }

    /// <summary>
    /// Attaches already created component to NUIElement. If element is deactivated and reused from cache
    /// remembers to remove this element on the next element use.
    /// Needed because default caching use cache to reuse same GameObjects - we don't want cached NUIElement
    /// to have extra unnecessary components
    /// </summary>
    public void RegisterTempComponent(Component c)
    {
        _tempComponents.Add(c);
    }

    //////////////////////////////////////////////////////////////////////////////////////////
    // finding atached children in the element
    //////////////////////////////////////////////////////////////////////////////////////////

    protected void GetComponent<T>(ref T component, string path) where T : Component
    {
        Util.GetComponent<T>(this, ref component, path);
    }

    // The same lookup for the callers that pass out; the unused default parameter only keeps its
    // signature apart from the ref form.
    protected void GetComponent<T>(out T component, string path, bool outForm = true) where T : Component
    {
        Util.GetComponent<T>(this, out component, path);
    }

    /// <summary>
    /// Caches transform of the NUIElement (which is anyway very often requested and used)
    /// </summary>
    public Transform cachedTransform
    {
        get
        {
            if (_transform == null)
            {
                _transform = transform;
            }
            return _transform;
        }
    }

    //////////////////////////////////////////////////////////////////////////////////////////
    // utility methods for positioning NUIElements (in this case just rearrange some calls
    // to static Util method to class method)
    //////////////////////////////////////////////////////////////////////////////////////////

    protected void PositionObject(NUIElement obj, Transform parent, Vector3 localPos)
    {
        this.PositionObject(obj.transform, parent, localPos);
    }

    protected void PositionObject(Transform obj, Transform parent, Vector3 localPos)
    {
        Util.SetParentAndReset(obj, parent, localPos);
    }

    protected void SetZOrder(Component c, int zOrder)
    {
        // Mathf.Min(0, zOrder) clamps positive orders to 0, so z is always zero or negative. For
        // example, zOrder -1 gives z -5 and zOrder 3 gives 0.
        Util.SetLocalZ(c.transform, Mathf.Min(0, zOrder) * ZOrderDelta);
    }

    protected void LayoutRelative(Component c, UIAnchorCustom.Side side, float offsetX, float offsetY, UIWidget container)
    {
        Layout(c, side, offsetX, offsetY, UIAnchorCustom.OffsetType.Relative, container);
    }

    protected void LayoutAbsolute(Component c, UIAnchorCustom.Side side, float offsetX, float offsetY, UIWidget container)
    {
        Layout(c, side, offsetX, offsetY, UIAnchorCustom.OffsetType.Absolute, container);
    }

    protected void Layout(Component c, UIAnchorCustom.Side side, float offsetX, float offsetY, UIAnchorCustom.OffsetType offsetType, UIWidget container)
    {
        // The anchor is registered as a temp component so that it is stripped when the element is
        // removed or cached.
        UIAnchorCustom a = c.gameObject.AddComponent<UIAnchorCustom>();
        a.offset = new Vector2(offsetX, offsetY);
        a.offsetType = offsetType;
        a.widgetContainer = container;
        a.side = side;
        RegisterTempComponent(a);
    }

    //////////////////////////////////////////////////////////////////////////////////////////
    // label utility methods
    //////////////////////////////////////////////////////////////////////////////////////////

    protected UILabel AttachLabel(float textSize)
    {
        return AttachLabel(textSize, 0, cachedTransform);
    }

    protected UILabel AttachLabel(float textSize, int lineWidth)
    {
        return AttachLabel(textSize, lineWidth, cachedTransform);
    }

    protected UILabel AttachLabel(float textSize, int lineWidth, Transform parent)
    {
        NUIElement el = AttachElement<NUIElement>("SimpleLabel", parent);
        // Labels are never cached, because callers change their font size, width and pivot.
        el.DisableCaching();
        UILabel label = el.GetComponent<UILabel>();
        UIUtil.SetFontSize(label, textSize);
        label.lineWidth = lineWidth;

        label.pivot = UIWidget.Pivot.Center;
        SetZOrder(label, -1);

        return label;
    }
}
