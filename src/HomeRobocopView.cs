/*
 * Holds the home-screen scene's anchors, camera, background textures, particle systems and touch
 * settings. Awake subscribes to costume-equip events and turns smoke and atmospherics on or off
 * from the quality setting for menu smoke. OnDestroy drops the scene references and unsubscribes
 * only while Main still exists.
 */
using UnityEngine;

public class HomeRobocopView : MonoBehaviour 
{
	private HomeScreen _home;
    private HomeScreen _homeScreen
    {
        get
        {
            // The home screen window is found lazily and cached; while none is active the lookup
            // repeats on each access.
            if (_home == null)
            {
                _home = Main.Instance.Nui.windowManager.FindActiveWindowOfType<HomeScreen>();
            }
            return _home;
        }
    }
	
	public Transform homeAnchor;
	public Transform robocopAnchor;
	
	public HomeRobocopCamera robocopCamera;
	public UIPanel backPanel;
	
	public ParticleSystem smoke;
	public ParticleSystem atmospherics;
	
	public UITexture bgTexture;
	public UITexture bgOverlayLines;
	
    /// <summary>
    /// Static, so it is shared by every instance; HomeRobocop reads it to decide whether to follow
    /// weapon-equip events.
    /// </summary>
    public static bool enabledFullRobocop = true;

	void Awake()
	{
		Main.Instance.PlayerInfo.costumes.onCostumeEquipped += OnCostumeEquipped;

		if (smoke != null)
		{
			smoke.gameObject.SetActive(Main.Instance.QualitySetter.smokeInMainMenu);
		}
		if(atmospherics != null)
		{
			atmospherics.gameObject.SetActive(Main.Instance.QualitySetter.smokeInMainMenu);
		}
	}

	public void ShowRobocop(bool show)
	{
	}
	
	public void SetBackgroundTexture(Texture texture)
	{
		if (texture != null)
		{
			bgTexture.mainTexture = texture;
		}
	}
	
	void OnDestroy()
	{
		bgTexture = null;
		smoke = null;
		atmospherics = null;
		bgTexture = null;
		bgOverlayLines = null;
		if (Main.Exists)
		{
			Main.Instance.PlayerInfo.costumes.onCostumeEquipped -= OnCostumeEquipped;
		}
	}
	
	private void OnCostumeEquipped(string costume)
	{
	}
	
	private void CheckReloadRobocop()
	{
	}
	
	private void ReloadRobocop()
	{
		
	}
	
	public void LookAtRobocop(Transform newpos)
	{
	}

	public void SetCameraPos(bool standard)
	{
	}
	
	/// <summary>
	/// Seconds since the press began, measured with TimeControl.realTime, or 0 when nothing is
	/// pressed.
	/// </summary>
	public float GetPressDuration()
	{
		return _isPressed ? TimeControl.realTime - _pressTime : 0.0f;
	}
	
	/// <summary>
	/// 576 is 24 squared, so a tap may move at most 24 units, compared without a square root; 0.7
	/// seconds is the longest press still counted as a tap.
	/// </summary>
	private const float MaxSqrMagnitudeToLookLikeTap = 576.0f;
	private const float MaxPressDurationToLookLikeTap = 0.7f;
	
	public float TimeBeforeHideAll = 10.0f;
	
	private bool _isPressed = false;
	private float _pressTime = 0.0f;

	public Vector2 leftShift = Vector2.zero;
	public Vector2 rightShift = Vector2.zero;
	public Vector2 upShift = Vector2.zero;
	public Vector2 downShift = Vector2.zero;
	public Vector2 documentationShift = Vector2.zero;

	public float dragSpeed = 0.01f;
	
	private Quaternion _baseRobocopRotation;

	public float rotationDamping = 10.0f;
	public float swipeDamping = 10.0f;
	
	void OnPress(bool isPressed)
	{
	}
	
	void OnDrag(Vector2 drag)
	{
	}
	
	private void ProcessTouch(bool isFirst)
	{
	}
	
	void LateUpdate()
	{
	}
}
