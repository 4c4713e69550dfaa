/*
 * Draws a trailing fill behind the UIFilledProgressBar on the same object. When the bar's value
 * drops below _laggingValue, the second sprite keeps showing the old value for lagDelayTime
 * seconds. It then shrinks at lagSpeed per second and hides once it reaches the current value.
 * _laggingValue only moves down until Reset sets it back to 1.
 */
using UnityEngine;

[RequireComponent(typeof(UIFilledProgressBar))]
public class UIFilledLaggingProgressBar : MonoBehaviour
{
    public UIFilledProgressBar progressBar;

    public UISprite laggingBar;

    public float lagSpeed = 0.8f;

    public float lagDelayTime = 0.35f;

    private float _lagDelayTime;

    private float _laggingValue = 1f;

    private void Start()
    {
        progressBar = GetComponent<UIFilledProgressBar>();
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
            // On catching up, the trail is hidden, snapped to the current value and its delay is
            // rearmed for the next drop.
            if (_laggingValue <= progressValue)
            {
                laggingBar.enabled = false;
                _laggingValue = progressValue;
                _lagDelayTime = lagDelayTime;
            }
            else
            {
                laggingBar.enabled = true;
                laggingBar.fillAmount = Mathf.Clamp01(_laggingValue);
            }
        }
    }

    public void Reset()
    {
        // Starting from full means any value below 1 shows a trail, and the direct Update call
        // applies this in the same frame.
        _laggingValue = 1f;
        _lagDelayTime = lagDelayTime;
        Update();
    }
}
