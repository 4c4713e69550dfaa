/*
 * Shows a trailing segment after the filled part of the UIProgressBar on the same object when its
 * value drops. The segment holds the old value for lagDelayTime seconds, then shrinks at lagSpeed
 * per second until it meets the current value and is hidden. The widget is moved and scaled so it
 * covers only the gap between the two values.
 */
using UnityEngine;

[RequireComponent(typeof(UIProgressBar))]
public class UILaggingProgressBar : MonoBehaviour
{
    public UIProgressBar progressBar;

    public UIWidget laggingBar;

    public float lagSpeed = 0.8f;

    public float lagDelayTime = 0.35f;

    private float _lagDelayTime;

    private float _laggingValue = 1f;

    private void Start()
    {
        progressBar = GetComponent<UIProgressBar>();
        _lagDelayTime = lagDelayTime;
        laggingBar.enabled = false;
    }

    private void Update()
    {
        if (laggingBar == null)
        {
            base.enabled = false;
            return;
        }
        float progressValue = progressBar.progressValue;
        if (progressValue < _laggingValue)
        {
            if (_lagDelayTime > 0f)
            {
                _lagDelayTime -= Time.deltaTime;
            }
            else
            {
                _laggingValue -= Time.deltaTime * lagSpeed;
            }
            if (_laggingValue <= progressValue)
            {
                laggingBar.enabled = false;
                _laggingValue = progressValue;
                _lagDelayTime = lagDelayTime;
            }
            else
            {
                laggingBar.enabled = true;
                // The segment starts where the fill ends: the bar's local x plus GetBarWidth().
                // Its x scale is the gap, so lagging 0.8 with progress 0.5 gives 0.3.
                Util.SetLocalX(laggingBar.transform, (float)progressBar.bar.cachedTransform.localPosition.x + progressBar.GetBarWidth());
                Util.SetScaleX(laggingBar.transform, _laggingValue - progressValue);
            }
        }
    }

    public void Reset()
    {
        // Treats the previous value as full and runs Update at once, so the trail appears this
        // frame.
        _laggingValue = 1f;
        _lagDelayTime = lagDelayTime;
        Update();
    }
}
