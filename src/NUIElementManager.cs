using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Takes care of caching of NUIElements instanciated by the 'Create' method
/// </summary>
public class NUIElementManager
{
    private UICamera _uiCamera;

    /// <summary>
    /// Inactive elements are keyed by prefab path. Elements created with a null or empty path are
    /// never stored here.
    /// </summary>
    private Dictionary<string, Stack<NUIElement>> _inactiveElements = new Dictionary<string, Stack<NUIElement>>();

    public NUIElementManager(UICamera uiCamera)
    {
        _uiCamera = uiCamera;
    }

    //////////////////////////////////////////////////////////////////////////////////////////
    // element instanciation
    //////////////////////////////////////////////////////////////////////////////////////////

    public T CreateElement<T>(string elementPrefab) where T : NUIElement
    {
        return CreateElement(elementPrefab, typeof(T)) as T;
    }

    public NUIElement CreateElement(string elementPrefab, Type type)
    {
        NUIElement el = null;
        // A null or empty path skips the cache and builds a bare GameObject named after the type.
        if (!string.IsNullOrEmpty(elementPrefab))
        {
            Stack<NUIElement> elements;
            _inactiveElements.TryGetValue(elementPrefab, out elements);
            if (elements != null && elements.Count > 0)
            {
                el = elements.Pop();
                if (elements.Count == 0)
                {
                    // Empty stacks are dropped so the dictionary holds only paths that have
                    // something to reuse.
                    _inactiveElements.Remove(elementPrefab);
                }
            }
        }

        if (el == null)
        {
            GameObject go = null;
            if (string.IsNullOrEmpty(elementPrefab))
            {
                go = new GameObject(type.Name);
                go.layer = Const.LayerGui;
            }
            else
            {
                go = Util.CreateGameObject(elementPrefab);
                if (go == null)
                {
                    // If the prefab cannot be instantiated, null is returned. Create<T>
                    // dereferences the result straight away.
                    return null;
                }
            }
            // New objects live under the UI camera until someone reparents them. RemoveElement
            // puts them back there too.
            go.transform.SetParent(_uiCamera.transform);

            Util.Reset(go.transform);
            // The prefab's own component is preferred. The type is added only if the prefab lacks
            // it.
            el = go.GetComponent(type) as NUIElement;
            if (el == null)
            {
                el = go.AddComponent(type) as NUIElement;
            }
        }
        return el;
    }

    /// <summary>
    /// Removes NUIElement either by destroying it (when caching is disabled) or putting it back into the cache
    /// </summary>
    /// <param name="element"></param>
    public void RemoveElement(NUIElement element)
    {
        RemoveElement(element, false);
    }

    /// <summary>
    /// Removes NUIElement either by destroying it (if caching is disabled for the element) or putting it back into the cache.
    /// This method can be also used to destroy the element regardless of its cache settings (e.g. forceDestroy set to true)
    /// </summary>
    /// <param name="element"></param>
    /// <param name="forceDestroy">Should be set to true if element needs to be destroyed regardless of its cache settings</param>
    public void RemoveElement(NUIElement element, bool forceDestroy)
    {
        string p = element.prefabPath;
        // The element is moved back under the camera before being cached, so a destroyed former
        // parent cannot take the cached object with it.
        if (element.transform.parent != _uiCamera.transform)
        {
            element.transform.SetParent(_uiCamera.transform);
            Util.Reset(element.transform);
        }

        // if element is not cached or the caching is disabled
        if (forceDestroy || !element.IsCached() || string.IsNullOrEmpty(p))
        {
            GameObject.Destroy(element.gameObject);
        }
        // otherwise put into cache
        else
        {
            if (_inactiveElements.ContainsKey(p))
            {
                _inactiveElements[p].Push(element);
            }
            else
            {
                _inactiveElements[p] = new Stack<NUIElement>(new[] { element });
            }
        }
    }

    /// <summary>
    /// Clears cache
    /// E.g. when client resize is needed to make sure that cached elments are reloaded and updated acordingly
    /// </summary>
    public void ClearCache()
    {
        // Entries are checked for null because cached objects may already have been destroyed by
        // Unity, for example when a scene unloads.
        foreach (KeyValuePair<string, Stack<NUIElement>> p in _inactiveElements)
        {
            foreach (NUIElement elem in p.Value)
            {
                if (elem != null && elem.gameObject != null)
                {
                    GameObject.Destroy(elem.gameObject);
                }
            }
        }
        _inactiveElements.Clear();
    }
}
