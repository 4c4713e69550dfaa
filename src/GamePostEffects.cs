/*
 * Game-side front end to the post-processing stack on the main camera object. Awake wires a
 * configuration into the PostProcessManager and caches the displacement controller. Gameplay then
 * triggers UI-driven aberration and noise animations, toggles the Terminator vision effect, and
 * blends color-correction presets for low health, overload and boss cutscenes through cached
 * factors. Blast-wave requests are reference-counted, and when enabled a half-resolution depth
 * texture is rendered before each frame by a hidden camera using a replacement shader.
 */
using System.Linq;
using UnityEngine;

public class GamePostEffects : MonoBehaviour
{
    /// <summary>
    /// Seconds during which further PlayNoise calls are ignored after one plays.
    /// </summary>
    const float minDelayBetweenNoise = 3f;

	private PostProcessManager _postProcessManager = null;

	public UIAnimation levelStartAnimation;
	public UIAnimationPostEffectAberration aberrationAnimation;
	public UIAnimationPostEffectDigitalNoise noiseAnimation;

	public ColorCorrectionPostEffectSettings colorCorrectionNormal;
	public ColorCorrectionPostEffectSettings colorCorrectionLowHealth;
	public ColorCorrectionPostEffectSettings colorCorrectionOverloaded;
	public ColorCorrectionPostEffectSettings colorCorrectionBossCutScene;

    /// <summary>
    /// Number of active blast requests; HasBlasts reports whether any remain.
    /// </summary>
    private int _blastsCount = 0;

    public bool shouldRenderDepth = false;
    private RenderTexture _depthNormalTex;
    private Camera _depthNormalCam;
    private Shader _depthShader;
    public LayerMask depthMask;

    private DisplacementCameraController _displacementCameraController = null;

    private CountdownTimer _noiseDelay = new CountdownTimer();
    // Sanity check for unnecessary color correction updates
    private float _cachedBossCutsceneFactor = -1f;
    private float _cachedLowHealthFactor = -1f;
    private float _cachedOverloadedFactor = -1f;

    void Awake()
	{
        // A PostProcessConfiguration already in the scene is preferred over the default prefab.
        PostProcessConfiguration postProcessConfiguration = GameObject.FindObjectOfType<PostProcessConfiguration>();

        // If a configuration is not found use the default one
        if( postProcessConfiguration == null )
        {
            // The default prefab is instantiated into the scene and its configuration component
            // used.
            postProcessConfiguration = ( Instantiate( Resources.Load("PostEffects/Configurations/PostEffectDefault") ) as GameObject ).GetComponent<PostProcessConfiguration>();
        }

        _postProcessManager = GetComponent<PostProcessManager>();
        _postProcessManager.defaultConfiguration = postProcessConfiguration;
        // The manager is turned on here, and every Play and Enable method checks this flag before
        // touching effects.
        _postProcessManager.enabled = true;
        _displacementCameraController = GetComponent<DisplacementCameraController>();
    }

    void OnDestroy()
    {
        CleanUpDepthTexture();
    }

	void OnPreRender()
	{
		// Runs just before this camera renders, so the depth texture matches the current frame.
		RenderDepth();
	}

	public UIAnimation PlayLevelStart()
	{
		if( _postProcessManager.enabled && levelStartAnimation != null  )
		{
			return levelStartAnimation.Play();
		}

		return null;
    }

	public void PlayAberration( float duration )
	{
		if( _postProcessManager.enabled && aberrationAnimation != null )
		{
			aberrationAnimation.duration = duration;
			aberrationAnimation.Play();
		}
    }

	public void PlayNoise( float duration )
	{        
        // The countdown throttles noise: a second call within 3 seconds of one that played is
        // dropped, not queued.
        if( _postProcessManager.enabled && noiseAnimation != null && !_noiseDelay.IsRunning() )
        {        
			noiseAnimation.duration = duration;
			noiseAnimation.Play();

            // The timer starts only when the animation actually plays.
            _noiseDelay.Run(minDelayBetweenNoise);
        }
	}

	public bool IsTerminatorVisionEnabled()
	{
		// With post-processing on, the state lives in the settings component; otherwise it is read
		// from the HUD's TVisionOverlay object.
		if( _postProcessManager.enabled )
		{         
            TVisionPostEffectSettings settings =  _postProcessManager.defaultConfiguration.GetComponent<TVisionPostEffectSettings>();
            if( settings != null && settings.enabled )
            {
                return true;
            }

        }
        else
        {
            GameObject tVisionOverlay = Util.FindChild(Main.Instance.Nui.hud.gameObject, "TVisionOverlay");
            if( tVisionOverlay != null )
            {
                return tVisionOverlay.activeSelf;
            }
        }

        return false;
	}

	public void EnableTerminatorVision(bool enabled)
	{
		if( _postProcessManager.enabled )
		{         
            TVisionPostEffectSettings settings =  _postProcessManager.defaultConfiguration.GetComponent<TVisionPostEffectSettings>();
            // enabled is only written when it differs from the requested value.
            if( settings != null && settings.enabled != enabled )
            {
                settings.enabled = enabled;
            }
            else if( settings == null )
            {
                Debug.Log("Can not find TVisionPostEffectSettings in PostProcessManager");
            }            
        }
		else
		{
            Debug.Log("PostProcessManager is disabled");

            GameObject tVisionOverlay = Util.FindChild(Main.Instance.Nui.hud.gameObject, "TVisionOverlay");
            if( tVisionOverlay != null )
            {
                tVisionOverlay.SetActive(enabled);
            }
		}
    }

    public void SetBossCutsceneColorCorrectionFactor(float factor)
    {
        // Repeated calls with the same factor are skipped, and while an overload factor above zero
        // is active the boss cutscene correction is blocked.
        if( Mathf.Abs( _cachedBossCutsceneFactor - factor ) < float.Epsilon ||
             _cachedOverloadedFactor > 0.0f )
        {
            return;
        }
        _cachedBossCutsceneFactor = factor;
        SetColorCorrectionFactor(colorCorrectionBossCutScene, factor);
    }

    public void SetLowHealthColorCorrectionFactor(float factor)
	{
        // Low health is also blocked while overloaded, so overload correction takes priority.
        if( Mathf.Abs( _cachedLowHealthFactor - factor ) < float.Epsilon ||
             _cachedOverloadedFactor > 0.0f )
        {
            return;
        }
        _cachedLowHealthFactor = factor;
        SetColorCorrectionFactor(colorCorrectionLowHealth, factor);
    }

	public void SetOverloadedColorCorrectionFactor(float factor)
	{
        if( Mathf.Abs( _cachedOverloadedFactor - factor ) < float.Epsilon )
        {
            return;
        }

        // Sets contribution of lowhealth colorcorrect to 0
        SetLowHealthColorCorrectionFactor(0.0f);
        _cachedOverloadedFactor = factor;
        SetColorCorrectionFactor(colorCorrectionOverloaded, factor);
	}

    private void SetColorCorrectionFactor(ColorCorrectionPostEffectSettings alternativeColorCorrection, float factor)
    {
        if( _postProcessManager.enabled )
        {
            // The color correction of the currently active configuration is blended between the
            // normal preset and the given alternative by factor.
            PostEffectSettings colorCorrection = _postProcessManager.CurrentConfiguration.GetSettings(typeof(ColorCorrectionPostEffect));

            if( colorCorrection != null && colorCorrectionNormal != null && alternativeColorCorrection != null )
            {
                colorCorrection.Blend(colorCorrectionNormal, alternativeColorCorrection, factor);
            }
        }
    }

    public void AddBlast()
    {
        _blastsCount++;
    }

    public void RemoveBlast()
    {
        // Extra removals stop at zero, so the count never goes negative.
        _blastsCount = Mathf.Max(_blastsCount - 1, 0);
    }

    public bool HasBlasts()
    {
        // When Main exists the quality setting must also allow blast waves; without Main only the
        // count decides.
        return ( !Main.Exists || Main.Instance.QualitySetter.BlastWaveEnabled ) && _blastsCount > 0;
    }

    public Texture DepthTexture
    {
        get { return _depthNormalTex; }
    }

    private void CleanUpDepthTexture()
    {
        // The texture is pooled, so it is handed back with ReleaseTemporary and the field cleared.
        if(_depthNormalTex)
        {
            RenderTexture.ReleaseTemporary(_depthNormalTex);
            _depthNormalTex = null;
        }
    }

    private void RenderDepth()
    {
        // Nothing is rendered unless depth rendering is requested and this component and its
        // object are active.
        if( !shouldRenderDepth || !enabled || !gameObject.activeInHierarchy)
        {
            return;
        }

        if (_depthNormalTex == null)
        {
            // Half the camera's pixel size with a 16-bit depth buffer; an 800x600 view gives
            // 400x300.
            _depthNormalTex = RenderTexture.GetTemporary((int)camera.pixelWidth / 2, (int)camera.pixelHeight / 2, 16, RenderTextureFormat.ARGB32);
            _depthNormalTex.wrapMode = TextureWrapMode.Clamp;
        }

        if (!_depthNormalCam)
        {
            _depthNormalCam = new GameObject("DepthCamera").AddComponent<Camera>();
            // Disabled so it draws only when RenderWithShader is called below.
            _depthNormalCam.enabled = false;
        }

        if (_depthShader == null)
        {
            _depthShader = Shader.Find("PostEffect/DepthTexture");
        }

        // Settings are copied from the main camera each frame before the overrides below, so
        // position and projection follow it.
        _depthNormalCam.CopyFrom(Scene.MainCamera);
        // White solid clear fills pixels no object covers with white.
        _depthNormalCam.backgroundColor = new Color(1f, 1f, 1f, 1f);
        _depthNormalCam.clearFlags = CameraClearFlags.SolidColor;
        // Only layers in depthMask are drawn into the depth texture.
        _depthNormalCam.cullingMask = depthMask.value;
        _depthNormalCam.targetTexture = _depthNormalTex;
        _depthNormalCam.RenderWithShader(_depthShader, null);
    }

    public DisplacementCameraController displacement
    {
        get { return _displacementCameraController; }
        private set { }
    }
}
