/*
 * Shows a 0–1 progress value as a horizontal row of dots. The first rounded share of the dots gets
 * colorFilled and the rest get colorEmpty. Awake builds the row from one template sprite, spaces
 * the dots evenly across width and paints the starting state. Later writes to progressValue
 * repaint only when the clamped value changes.
 */
using UnityEngine;

public class UIDotsProgressBar : MonoBehaviourExt
{
    public UISprite dot;

    public int dotsCounts;

    public int width = 100;

    public Color colorFilled = Color.white;

    public Color colorEmpty = Color.white;

    private float _progressValue = 0f;

    private UISprite[] _dots;

    protected virtual void Awake()
    {
        if (dot == null)
        {
            Util.GetComponent<UISprite>(this, ref dot, "Dot");
        }
        // At least two dots are kept, so a count of 0 or 1 still gives a row. The template fills
        // slot 0 and clones parented to this transform fill the rest.
        dotsCounts = Mathf.Max(2, dotsCounts);
        _dots = new UISprite[dotsCounts];
        _dots[0] = dot;
        for (int i = 1; i < _dots.Length; i++)
        {
            _dots[i] = (Instantiate(dot.gameObject) as GameObject).GetComponent<UISprite>();
            _dots[i].cachedTransform.SetParent(base.transform);
            _dots[i].cachedTransform.localScale = dot.cachedTransform.localScale;
        }
        RefreshDotsLayout();
        UpdateState();
    }

    private void RefreshDotsLayout()
    {
        // width / _dots.Length is integer division done before the float conversion, so width 100
        // with 3 dots gives a spacing of 33.
        float num = width / _dots.Length;
        for (int i = 0; i < _dots.Length; i++)
        {
            // Each dot is centred half a slot in from its edge, around the parent's origin. With
            // width 100 and 4 dots (spacing 25), x is -37.5, -12.5, 12.5 and 37.5.
            float x = num * ((float)i + 0.5f) - (float)width * 0.5f;
            Util.SetLocal(_dots[i].transform, x, 0f, 0f);
        }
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
            if (Mathf.Abs(num - _progressValue) > float.Epsilon)
            {
                _progressValue = num;
                UpdateState();
            }
        }
    }

    protected virtual void UpdateState()
    {
        // The filled count is progress times dot count, rounded. Mathf.RoundToInt sends halves to
        // the even integer, so 0.5 with 5 dots gives 2.5, which rounds to 2.
        int num = Mathf.RoundToInt(progressValue * (float)_dots.Length);
        for (int i = 0; i < _dots.Length; i++)
        {
            _dots[i].color = ((i < num) ? colorFilled : colorEmpty);
        }
    }
}
