/*
 * Holds the health bar's spinning-wheel bar and plus sprite, both found in Awake, so other code
 * can recolour the bar or reach the sprite.
 */
using UnityEngine;

public class HudHealthBar : HudComponent
{
    private UI.SpinningWheel _bar;
    private UISprite _plus;

    public void ChangeBarColor(Color foregroundColor, Color backgroundColor)
    {
        if (_bar != null)
            _bar.ChangeColor(foregroundColor, backgroundColor);
    }
    public UISprite plusSprite { get { return _plus; } }

    private void Awake()
    {
        GetComponent(out _bar);
        GetComponent(out _plus, "Plus");
    }
}
