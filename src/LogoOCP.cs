/*
 * Drives a menu logo built on a legacy Animation with "show" and "rotation" clips, plus a separate
 * text animation and optional smoke particles. Awake caches the three AnimationState objects, so
 * those clips must exist under those names before any other call. PlayShow and PlayRotation both
 * make the logo visible and restart the logo animation. PlayRotation also sets a rotating flag.
 * Every frame, Update rescales the clip speeds against Time.timeScale. While rotating, it stops
 * the rotation clip after rotatesCount passes, waits steadyTime on a countdown timer, then replays
 * it.
 */
using UnityEngine;

public class LogoOCP : NUIElement
{
    public Transform logo;
    public Camera logoCamera;
    public Animation logoAnimation;
    public ParticleSystem smoke;
    
    private AnimationState _showClip;
    
    private AnimationState _rotationClip;

    private AnimationState _textClip;

	public float showAnimSpeed = 3.0f;
    public float rotateAnimSpeed = 3.0f;
    public float textAnimSpeed = 3.0f;

    public Animation textAnimation;
    public Transform text;
    
    public int rotatesCount = 3;

    public bool rotaionLoop;
    private bool _isRotating;
    
    public float steadyTime = 2.0f;
    private RTCountdownTimer _steadyTimer = new RTCountdownTimer();

    public ShaderHelperShopScreen shaderHelperShopScreen { get; private set; }

    private void Awake()
	{
        _showClip = logoAnimation["show"];
        _rotationClip = logoAnimation["rotation"];
        _textClip = textAnimation["show"];
        ToggleSmoke(false);
        shaderHelperShopScreen = GetComponent<ShaderHelperShopScreen>();
    }

    public void ToggleSmoke(bool show)
    {
        if (smoke != null)
        {
            // Smoke is shown only when it is requested and the quality setting also allows smoke
            // in the main menu.
            smoke.gameObject.SetActive(show && Main.Instance.QualitySetter.smokeInMainMenu);
        }
    }

    protected override void OnActivate()
    {
        ShowText(false);
    }

    public void SetLogoPos(float x, float y, float z)
    {
        Util.SetLocal(logo, x, y, z);
    }

    public void PlayShow()
    {
        ShowLogo(true);
        logoAnimation.Play(_showClip.name, PlayMode.StopAll);
        // Playing the show clip ends any rotation cycle, so Update will not restart the rotation
        // once the show clip finishes.
        _isRotating = false;

        // The effect is disposed at the end of the using block, and a null from GetEffect just
        // skips playback.
        using (Zenmetor.SoundManager.ISoundEffect tapSound = Zenmetor.SoundManager.SoundManager.Instance.GetEffect("screen_swipe"))
        {
            if (tapSound != null)
            {
                tapSound.Play();
            }
        }
    }

    public void PlayTextShow()
    {
        ShowText(true);
        textAnimation.Play("show");
    }
    
    public void PlayRotation()
    {
        ShowLogo(true);
        logoAnimation.Play(_rotationClip.name, PlayMode.StopAll);
        _isRotating = true;        
    } 

    public void ShowLogo(bool show)
    {
        if (!show)
        {
            // Hiding stops every logo clip and clears the rotating flag, so Update does not replay
            // the rotation on a hidden logo.
            logoAnimation.Stop();
            _isRotating = false;
        }
        logo.gameObject.SetActive(show);
    }

    public void ShowText(bool show)
    {
        text.gameObject.SetActive(show);
    }

    public bool IsAnimationPlaying()
    {
        return logoAnimation.isPlaying || textAnimation.isPlaying;
    }

    private void Update()
    {
        // Dividing by Time.timeScale cancels the global time scale: at timeScale 0.5 and
        // showAnimSpeed 3, the clip speed becomes 6, which still plays at an effective 3.
        _showClip.speed = showAnimSpeed / Time.timeScale;
        _rotationClip.speed = rotateAnimSpeed / Time.timeScale;
        _textClip.speed = textAnimSpeed / Time.timeScale;

        if (_isRotating)
        {
            // Restarts the rotation once the steady pause has elapsed and no logo clip is playing.
            if (!_steadyTimer.IsRunning() && !logoAnimation.isPlaying)
            {
                PlayRotation();
            }
            else if (logoAnimation.isPlaying)
            {
                // normalizedTime grows by 1 for each pass through the clip, so with rotatesCount 3
                // the rotation is stopped just after its third full pass, unless rotaionLoop keeps
                // it going.
                if (_rotationClip.normalizedTime > rotatesCount && !rotaionLoop)
                {
                    logoAnimation.Stop();
                    // Rewinding makes the next PlayRotation start from the first frame, and the
                    // running timer blocks the restart branch above for steadyTime seconds.
                    _rotationClip.time = 0.0f;
                    _steadyTimer.Run(steadyTime);
                }
            }
        }
    }

}
