/*
 * Turns the two HudTouchZone children into player input: camera rotation deltas, tap-to-cover,
 * swipe-to-change-cover and point-shooting touches. Awake wires up the zone events and sizes both
 * zone colliders to the screen, then resizes them on every screen size change until OnDestroy
 * unsubscribes. With TwoZonesControls the screen splits into halves and both zones feed the
 * camera; otherwise the right zone covers the full width. pointShootingMode diverts presses to
 * OnShootingPointTouch and suppresses cover taps and swipes.
 */
using UnityEngine;

public sealed class HudTouch : HudComponent
{
    private HudTouchZone _leftTouchZone;
    private HudTouchZone _rightTouchZone;

    /// <summary>
    /// Receives the UI touch position of each press in either zone while point shooting is on.
    /// </summary>
    public System.Action<Vector2> OnShootingPointTouch;

    public bool pointShootingMode { get; set; }

    private void Awake ()
    {
		// left and right touch zones from the prefab
        _leftTouchZone = transform.Find ("Left/LeftTouchZone").GetComponent ("HudTouchZone") as HudTouchZone;
        _rightTouchZone = transform.Find ("Right/RightTouchZone").GetComponent ("HudTouchZone") as HudTouchZone;
        
        _rightTouchZone.onTap += OnRightZoneTap;
        _rightTouchZone.onPress += OnAnyZonePress;
        _rightTouchZone.onSwipe += OnRightZoneSwipe;
        
        _leftTouchZone.onPress += OnAnyZonePress;
		
        UpdateTouchZones ();

        Main.Instance.Nui.windowManager.onScreenSizeChanged += UpdateTouchZones;
        
        UpdateSetup ();

        pointShootingMode = false;
    }

    public bool IsPlayerLookingAround ()
    {
        return _leftTouchZone.IsPressed () || _rightTouchZone.IsPressed ();
    }

    public bool IsPlayerAiming ()
    {
        return _leftTouchZone.IsPressed () || _rightTouchZone.IsPressed ();
    }

    public Vector2 GetPlayerMovementInput ()
    {
        return Vector2.zero;
    }

    /// <summary>
    /// Reads and clears the accumulated deltas, so each caller gets only the movement since the
    /// previous call. Example: a right delta of (3,2) and a left delta of (1,-1), with two zones
    /// and inverted Y, give (4,-1).
    /// </summary>
    public Vector2 GetCameraRotationDeltaAndReset ()
    {
		// get the delta from the right zone
		Vector2 result = _rightTouchZone.GetDelta();
		_rightTouchZone.ResetDelta();

		// if there are two zones enabled, get the delta from the left
		if (Main.Instance.RobocopSettings.TwoZonesControls)
		{
			result += _leftTouchZone.GetDelta ();
			_leftTouchZone.ResetDelta ();
		}
		
		// invert the Y axis
		if (Main.Instance.RobocopSettings.InvertYAxis){
			result.y = -result.y;
		}
		return result;
    }
    
	// is the user has their finger on the right hand size
    public bool IsRightZonePressed()
    {
        return _rightTouchZone.IsPressed ();
    }
    
	// is the user has their finger on the left hand size
    public bool IsLeftZonePressed ()
    {
        return _leftTouchZone.IsPressed ();
    }
    

    public bool isRightZoneEnabled
    {
        get { return _rightTouchZone.gameObject.activeSelf; }
        set	{ _rightTouchZone.gameObject.SetActive(value);}
    }
    
    public bool isLeftZoneEnabled
    {
        get { return _leftTouchZone.gameObject.activeSelf; }
        set { _leftTouchZone.gameObject.SetActive(value);}
    }

    public Vector2 GetRightZonePressPos ()
    {
        return _rightTouchZone.GetPressPos ();
    }

    /// <summary>
    /// A tap toggles cover only when the setting is on, a player exists and point shooting is off.
    /// </summary>
    private void OnRightZoneTap ()
    {
        if (Main.Instance.RobocopSettings.TapToCover && _player != null && !pointShootingMode)
        {
            _player.TryCoverInOut ();
        }
    }

    /// <summary>
    /// Only presses, not releases, are reported, and only in point shooting mode.
    /// </summary>
    private void OnAnyZonePress (bool isPressed)
    {
        if (pointShootingMode)
        {
            if (isPressed)
            {
                if (OnShootingPointTouch != null)
                {
                    OnShootingPointTouch (UICamera.currentTouch.pos);
                }
            }
        }
    }

    private void OnRightZoneSwipe (Vector2 swipeDelta)
    {
        if (_player == null)
        {
            return;
        }
        
        if (pointShootingMode)
        {
            return;
        }
        
        // Uses the normalized direction, so swipe length does not matter. For example, (30,10)
        // normalizes to x of about 0.95, which is past 0.6, so the player covers right. Mostly
        // vertical swipes do nothing.
        float x = swipeDelta.normalized.x;
        
        if (x > 0.6f)
        {
            _player.CoverRight ();
        }
        else if (x < -0.6f)
        {
            _player.CoverLeft ();
        }
    }

    private void SwitchCoverState (bool cover)
    {
        if (_player != null)
        {
            if (!cover && (_player.IsCoveredIn () || _player.IsCoveringIn ()))
            {
				_player.TryCoverOut (false);
            }
            
            if (cover && (_player.IsCoveredOut () || _player.IsCoveringOut ()))
            {
                _player.TryCoverIn ();
            }
        }
    }
	
    /// <summary>
    /// Copies the swipe setting into the right zone and resizes both zones; call it after settings
    /// change.
    /// </summary>
    public void UpdateSetup ()
    {
		_rightTouchZone.IsSwipeAvailable = Main.Instance.RobocopSettings.SwipeToChangeCover;
		UpdateTouchZones ();
    }
    
    /// <summary>
    /// The collider centers are offset by half their width in opposite directions, so the right
    /// zone extends leftward and the left zone rightward from their anchors. Example: on a
    /// 1000-pixel-wide screen with two zones, each box is 500 wide and centered 250 from its
    /// anchor. With one zone, the right box is 1000 wide and the left box is 0 wide.
    /// </summary>
    private void UpdateTouchZones ()
    {
        float screenWidth = UIUtil.ScreenWidth ();
        float screenHeight = UIUtil.ScreenHeight ();

        float rightZoneSize = Main.Instance.RobocopSettings.TwoZonesControls ? 0.5f : 1;
        float rightZoneWidthPixels = screenWidth * rightZoneSize;
        float leftZonewidthPixels = screenWidth * (1 - rightZoneSize);
        
		BoxCollider rightBC = _rightTouchZone.collider as BoxCollider;
        rightBC.center = new Vector3 (-rightZoneWidthPixels / 2, 0, 0);
        rightBC.size = new Vector3 (rightZoneWidthPixels, screenHeight, 0);
        
		BoxCollider leftBC = _leftTouchZone.collider as BoxCollider;
        leftBC.center = new Vector3 (leftZonewidthPixels / 2, 0, 0);
        leftBC.size = new Vector3 (leftZonewidthPixels, screenHeight, 0);
    }
    
    private void Update ()
    {
    }
    
    /// <summary>
    /// Unsubscribing stops the window manager from calling into this component after it is
    /// destroyed.
    /// </summary>
    private void OnDestroy ()
    {
        if (Main.Exists)
        {
            Main.Instance.Nui.windowManager.onScreenSizeChanged -= UpdateTouchZones;
        }
    }
	
	
}
