/*
 * Shows a full-screen loading overlay with a progress bar and a status label, and waits for a
 * touch before handing over. Callers reset it with Init and drive the bar with SetProgress. They
 * then call StartInputWaiting, which fills the bar, starts the blinking prompt and arms input
 * after a few frames via Update. A press on the input-block button then closes the window, starts
 * a fade out on the shared fader and raises onLoadingClosed. SimulateTapOnTheScreen takes the same
 * path at once. Activation stops the music.
 */
using System;
using UnityEngine;

/// <summary>
/// Shows loading level screen
/// </summary>
public class LoadingWindow : NUIWindow
{
    //////////////////////////////////////////////////////////////////////////////////////////
    // delegate methods
    //////////////////////////////////////////////////////////////////////////////////////////

    public event Action onLoadingClosed;

    // Duration for fade in animation at start of loading window
    public const float FadeInTime = 0.5f;
    // Duration for fade out animation at close of loading window
    public const float FadeOutTime = 1.5f;
    
    //////////////////////////////////////////////////////////////////////////////////////////
    // private attributes
    //////////////////////////////////////////////////////////////////////////////////////////
    private bool _isWaitingForInput = false;
    /// <summary>
    /// Countdown state for StartInputWaiting. While _waitFewUpdates is set, Update decrements the
    /// counter and turns on _isWaitingForInput only when the counter reaches zero.
    /// </summary>
    private bool _waitFewUpdates = false;
    private int _updatesBeforeTakingInput = 0;
    private UISprite _bar;
    private UILabel _infoLabel;
    private UIBaseButton _inputBlockButton;
    private TweenAlpha _infoLabelTween;

    public static LoadingWindow Open()
    {
        return NUIWindow.Open<LoadingWindow>();
    }

    //////////////////////////////////////////////////////////////////////////////////////////
    // NUIWindow methods
    //////////////////////////////////////////////////////////////////////////////////////////

    public override DepthOrderPriority GetDepthOrderPriority()
    {
        return DepthOrderPriority.Overlay;
    }

    public override bool IsFullScreenOverlap()
    {
        return true;
    }

    //////////////////////////////////////////////////////////////////////////////////////////
    // loading method
    //////////////////////////////////////////////////////////////////////////////////////////
    
    // Find all internal controls
    void Awake()
    {
        _bar = transform.Find("Left/LoadingBar").GetComponent<UISprite>();
        _infoLabel = transform.Find("Center/InfoLabel").GetComponent<UILabel>();
        _inputBlockButton = transform.Find("Center/InputBlock").GetComponent<UIBaseButton>();
        _inputBlockButton.onPress += OnPress;
        // The label pulses between alpha 0 and 1 once per second, regardless of time scale. The
        // tween runs from here until SetInfoText switches it off, as Init does.
        _infoLabelTween = TweenAlpha.Begin(_infoLabel.gameObject, 1f, 1);
        _infoLabelTween.from = 0;
        _infoLabelTween.to = 1;
        _infoLabelTween.style = UITweener.Style.PingPong;
        _infoLabelTween.ignoreTimeScale = true;
    }
    
    // Reset all internal setting like loading bar progress and labels
    public void Init(string sceneName)
    {
        SetInfoText(string.Empty);
        SetProgress(0f);
    }

    protected override void OnActivate()
    {
        App.Instance.StopMusic();
    }
    
    public bool IsReadyToStartLoading()
    {
        return true;
    }
    
    private void SetInfoText(string text)
    {
        SetInfoText(text, false);
    }

    private void SetInfoText(string text, bool blink)
    {
        _infoLabel.text = text;

        _infoLabelTween.enabled = blink;
    }

    // progress = [0.0, 1.0]
    public void SetProgress(float progress)
    {
        // Lerp clamps the input, so 1.3 becomes 1 and -0.2 becomes 0. The bar's x scale is then
        // that share of the screen width, e.g. 0.5 on a 1024-wide screen gives 512.
        progress = Mathf.Lerp(0f, 1f, progress);
        float maxWidth = UIUtil.ScreenWidth();
        float width = maxWidth * progress;
        Vector3 localScale = _bar.transform.localScale;
        localScale.x = width;
        _bar.transform.localScale = localScale;
        Util.SetLocalX(_bar.transform, 0);
    }
    
    private void Update()
    {
        // With a count of 5, the fifth Update sets _isWaitingForInput. Presses before that are
        // ignored by OnPress.
        if (_waitFewUpdates && _updatesBeforeTakingInput > 0)
        {
            _updatesBeforeTakingInput--;
            if (_updatesBeforeTakingInput <= 0)
            {
                _isWaitingForInput = true;
                _waitFewUpdates = false;
            }
        }
    }
    
    /// <summary>
    /// Skips the frame countdown and closes immediately, after showing the full bar and the prompt.
    /// </summary>
    public void SimulateTapOnTheScreen()
    {
        SetProgress(1);
        SetInfoText(HdLocalizationManager.Instance.Localize("Touch to continue"), true);
        RefreshPanel();
        _waitFewUpdates = false;
        _isWaitingForInput = true;
        OnPress(true);
    }
    
    private void OnPress(bool isPressed)
    {
        if (_isWaitingForInput)
        {
            // Flags are cleared first so further presses on the closing window do nothing.
            _isWaitingForInput = false;
            _waitFewUpdates = false;
            Close();
            // Game scenes fade out over 0.495 seconds, other scenes over 1.5.
            if (SceneLoader.IsGameScene())
            {
                // Fot game Scene we have less time to fade out, cause user would like to checkout the game as soon as possible.
                Main.Instance.Nui.fader.FadeOut(FadeInTime - 0.005f, Color.black);
            }
            else
            {
                Main.Instance.Nui.fader.FadeOut(FadeOutTime, Color.black);
            }
            if (onLoadingClosed != null)
            {
                onLoadingClosed();
            }
        }
    }

    public void StartInputWaiting()
    {
        SetProgress(1);
        SetInfoText(HdLocalizationManager.Instance.Localize("Touch to continue"), true);
        _updatesBeforeTakingInput = 5;
        _waitFewUpdates = true;
    }
}
