/*
 * Row of dots cloned from a hidden template child named "Dot" and centred on this transform. The
 * dot at currentDot shows the full sprite and the rest show the empty one. Setting either property
 * calls Refresh. Refresh grows or shrinks the clone list to the requested count, then repositions
 * and re-skins every dot.
 */
using System.Collections.Generic;
using UnityEngine;

public class UIDotsIndicator : NUIElement
{
    public string dotFullSpriteName;
    public string dotEmptySpriteName;

    public float spacingX = 30;

    private UISprite _dot;

    private int _dotsCount;
    private int _selectedDot;

    private List<UISprite> _dots = new List<UISprite>();

    private void Awake()
    {
        GetComponent(ref _dot, "Dot");
        _dot.gameObject.SetActive(false);
    }
    
    public int dotsCount
    {
        get { return _dots.Count; }
        set
        {
            // A negative count is clamped to zero, which removes all dots.
            _dotsCount = Mathf.Max(0, value);
            Refresh();
        }
    }

    public int currentDot
    {
        get { return _selectedDot; }
        set
        {
            // The index is not range-checked. A value outside 0..count-1 leaves every dot showing
            // the empty sprite.
            _selectedDot = value;
            Refresh();
        }
    }

    private void Refresh()
    {
        while (_dots.Count < _dotsCount)
        {
            // Clones are activated explicitly because the template was deactivated in Awake.
            UISprite sprite = ((GameObject) Object.Instantiate(_dot.gameObject)).GetComponent<UISprite>();

            sprite.gameObject.SetActive(true);
            sprite.transform.SetParent(cachedTransform);
            sprite.transform.localScale = _dot.transform.localScale;
            _dots.Add(sprite);
        }
        while (_dots.Count > _dotsCount)
        {
            UISprite last = _dots[_dots.Count - 1];
            _dots.RemoveAt(_dots.Count - 1);
            Destroy(last.gameObject);
        }

        for (int j = 0; j < _dots.Count; j++)
        {
            UISprite dot = _dots[j];
            // Dots are centred on zero: 3 dots with spacing 30 sit at -30, 0 and 30.
            float x = (j - (_dotsCount - 1) * 0.5f) * spacingX;
            dot.transform.localPosition = new Vector3(x, 0, 0);
            dot.spriteName = j == _selectedDot ? dotFullSpriteName : dotEmptySpriteName;
        }
    }
}
