/*
 * Wraps a filled sprite as a 0–1 progress bar. Awake finds the sprite and records its full width.
 * Setting progressValue clamps the value and, only when it changes, updates fillAmount through the
 * overridable UpdateState.
 */
using UnityEngine;

public class UIFilledProgressBar : MonoBehaviour
{
    public UISprite bar;

    private float _progressValue = 0f;

    public float barMaxWidth
    {
        get;
        set;
    }

    protected virtual void Awake()
    {
        if (bar == null)
        {
            Util.GetComponent<UISprite>(this, ref bar, "Bar");
        }
        barMaxWidth = UIUtil.GetWidth(bar);
    }

    public float progressValue
    {
        get
        {
            return _progressValue;
        }
        set
        {
            float num = Mathf.Clamp01(value);
            if (Mathf.Abs(num - _progressValue) > 0f)
            {
                _progressValue = num;
                UpdateState();
            }
        }
    }

    public virtual void SetColor(Color c)
    {
        bar.color = c;
    }

    protected virtual void UpdateState()
    {
        bar.fillAmount = Mathf.Clamp01(_progressValue);
    }

    public virtual float GetBarWidth()
    {
        // Width of the filled part. For example, barMaxWidth 200 at progress 0.25 gives 50.
        return barMaxWidth * _progressValue;
    }
}
