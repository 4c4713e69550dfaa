/*
 * Tracks one NGUI touch area. It turns press and drag messages into a filtered delta, a total drag
 * from the press point, and tap, swipe, static-hold and press events, and it can move an on-screen
 * stick sprite. OnPress(true) and OnDrag both go through ProcessTouch, which stores positions in
 * local units per internal finger slot. OnPress(false) decides tap and swipe and then clears the
 * press state. The owner reads GetDelta and must call ResetDelta itself, since drags only add to
 * it, while Update checks each frame for a static hold.
 */
using UnityEngine;

public class HudTouchZone : MonoBehaviour
{
    public enum KeyboardType {
        None,
        WASD,
        Arrows
    }

    /// <summary>
    /// Drag from the press point of the current finger slot, in local units; cleared on release.
    /// </summary>
    private Vector2 _totalDelta = Vector2.zero;

    /// <summary>
    /// Speed threshold, in local units per second, for a drag step to count toward swipe time;
    /// compared squared.
    /// </summary>
    private const float MinDragSpeedToBeSwipe = 4000.0f;
    /// <summary>
    /// A release counts as a swipe when more than 70% of the press duration was spent in
    /// swipe-speed steps.
    /// </summary>
    private const float MinSwipedTimeFractionToBeSwipe = 0.7f;
    private const float MaxSqrMagnitudeToLookLikeTap = 12.0f * 12.0f;       //pixels
    private const float MaxPressDurationToLookLikeTap = 0.35f;

    private const float MaxSqrMagnitudeToLookLikeStaticHold = 12.0f * 12.0f;       //pixels
    private const float PressDurationToRecognizeStaticHold = 0.2f;
    
    /// <summary>
    /// Index 0 is for touch ID 0 and index 1 for any other ID, as mapped by GetInternalFingerId.
    /// </summary>
    private Vector2[] _pressPos = new Vector2[2];
    private Vector2[] _lastPos = new Vector2[2];
    private float[] _lastPosTime = new float[2];

    private float _pressTime;
    private Vector2 _delta = Vector2.zero;
    private bool _isTapping;

    /// <summary>
    /// True from the press until the drag leaves the radius or the hold event fires.
    /// </summary>
    private bool _isStaticHold = true;
    
	private bool _keyboardActive;
    private bool _pointerActive;
    private Vector2 _stickVector = Vector2.one;

    /// <summary>
    /// Sum of the time steps, since the press, whose speed exceeded the swipe threshold.
    /// </summary>
    private float _swipedTime;

    private const float stickMoveRadius = 16.0f; // in pixels
    private Vector3 _stickBasePosition = Vector3.zero;

    private Vector2 _screenPointToLocal;
    
    public KeyboardType keyboardType;
    public bool isDynamicStick = true;
    public bool IsSwipeAvailable = true;
    
    private Transform _stickSprite;

    private bool _visible = true;

    /// <summary>
    /// Weight applied to each drag step. It starts at DragFilterStart on a press, eases toward 1 on
    /// each drag, and is set to 0 on release.
    /// </summary>
    private float _dragFilterCoeff;

    public System.Action onTap;
    public System.Action<bool /*isPressed*/> onPress;
    public System.Action onStaticHold;
    public System.Action<Vector2> onSwipe;

    public bool IsPressed ()
    {
        return _pointerActive || _keyboardActive;
    }
    
    public bool Visible
    {
        get { return _visible; }
        set
        { 
            _visible = value;
            UpdateStickVisibility ();
        }
    }

    public Vector2 GetDelta ()
    {
        return _delta;
    }
    
    public void ResetDelta ()
    {
        _delta = Vector2.zero;
    }

    public Vector2 GetTotalDelta ()
    {
        return _totalDelta;
    }

    public float GetPressDuration ()
    {
        // Zero while not pressed, so the tap, swipe and hold checks measure only the current
        // press.
        return IsPressed () ? TimeControl.realTime - _pressTime : 0;
    }
    
    public Vector2 GetPressPos ()
    {
        return _pressPos [0];
    }
    
    public Vector2 GetNormalizedStickVector ()
    {
        return _stickVector;
    }

    private bool pointerActive
    {
        get { return _pointerActive; }
        // The setter also refreshes stick visibility.
        set { _pointerActive = value; UpdateStickVisibility (); }
    }

    private int GetInternalFingerId (int id)
    {
        //normally we get touch finger ID (first touch id=0, second id=1, third id=2, etc, up to RecognizeAsMultitouchStartingFromIndex)
        //here we just treat any touch as MAIN and any as AUX (robocop!)
        return id > 0 ? 1 : 0;
    }

    private void Awake ()
    {
        _pressPos [0] = _pressPos [1] = Vector2.zero;
        _lastPos [0] = _lastPos [1] = Vector2.zero;
        _lastPosTime [0] = _lastPosTime [1] = 0;
        
        // Per-axis scale from screen pixels to local units, applied to every touch position.
        _screenPointToLocal = new Vector2 (UIUtil.PixelsToLocal (), UIUtil.PixelsToLocal ());
        
        GameObject go = Util.QuickFindChild (this, "StickSprite");
        if (go)
        {
            _stickSprite = go.transform;
            _stickBasePosition = _stickSprite.localPosition;
        }
    }
    
    /// <summary>
    /// On first contact, resets all per-press state and, for a dynamic stick, moves the stick base
    /// to the touch. On a move, the step since the last position gives the speed. A step faster
    /// than the swipe threshold adds its time to _swipedTime, and if SwipeBlocksInput is set it is
    /// kept out of _delta.
    /// </summary>
    private void ProcessTouch (bool isFirst)
    {
        UICamera.MouseOrTouch touch = UICamera.currentTouch;
        
        Vector2 curPos = Vector2.Scale (touch.pos, _screenPointToLocal);
        
        int iFingerId = UICamera.currentTouchID;
        int internalFingerId = GetInternalFingerId (iFingerId);
        
        float nowTime = TimeControl.realTime;
        float dt = nowTime - _lastPosTime [internalFingerId];

        float pressDuration = GetPressDuration ();

        if (isFirst)
        {
            // If the zone is already held, the press time from the first finger is kept.
            if (!pointerActive)
            {
                _pressTime = nowTime;
            }

            if (isDynamicStick && _stickSprite)
            {
                _stickBasePosition = new Vector3 (curPos.x, curPos.y, _stickBasePosition.z);
            }

            _dragFilterCoeff = Main.Instance.RobocopSettings.DragFilterStart;
            _delta = Vector2.zero;
            _pressPos [internalFingerId] = curPos;
            _totalDelta = Vector2.zero;
            _swipedTime = 0;
            _isTapping = true;
            _isStaticHold = true;
            pointerActive = true;
        }
        else
        { //move
            _totalDelta = curPos - _pressPos [internalFingerId];
            Vector2 addDelta = curPos - _lastPos [internalFingerId];
            // The dt > 0 check guards against dividing by a zero time step. Example: a 50-unit
            // step over 0.01 s gives 2500/0.0001 = 25,000,000, which is above 4000 squared
            // (16,000,000), so the step counts as a swipe.
            float dst = addDelta.sqrMagnitude / (dt * dt);
            bool logicalSwipe = IsSwipeAvailable &&  (dt > 0 && dst > (MinDragSpeedToBeSwipe * MinDragSpeedToBeSwipe));
            if (logicalSwipe)
            {
                _swipedTime += dt;
            }
            
            if (_isTapping)
            {
                // Once false, it stays false until the next press.
                _isTapping = _totalDelta.sqrMagnitude < MaxSqrMagnitudeToLookLikeTap &&
                             pressDuration < MaxPressDurationToLookLikeTap;
            }
            
            if (_isStaticHold)
            {
                _isStaticHold = _totalDelta.sqrMagnitude < MaxSqrMagnitudeToLookLikeTap;
            }
            if (!logicalSwipe || !Main.Instance.RobocopSettings.SwipeBlocksInput)
            {
                _delta += addDelta * _dragFilterCoeff;
            }

            // Lerp moves the coefficient toward 1; for example, a start of 0.2 with damping 0.5
            // gives 0.6, then 0.8.
            _dragFilterCoeff = Mathf.Lerp (_dragFilterCoeff, 1, Main.Instance.RobocopSettings.DragFilterDamping);
        }
        
        _lastPos [internalFingerId] = curPos;
        _lastPosTime [internalFingerId] = nowTime;
        
        UpdateStick ();
    }
    
    /// <summary>
    /// On release, tap is checked first and then swipe, and both read the press duration while
    /// pointerActive is still true. onPress fires last, for both press and release.
    /// </summary>
    private void OnPress (bool isPressed)
    {
        if (isPressed)
        {
            ProcessTouch (true);
        }
        else
        {
            if (_isTapping && GetPressDuration () < MaxPressDurationToLookLikeTap)
            {
                if (onTap != null)
                {
                    onTap ();
                }
                _isTapping = false;
            }

            float pressDuration = GetPressDuration ();
            // Example: a 0.5 s press with 0.4 s of swipe-speed steps gives 0.8, which is above
            // 0.7, so onSwipe receives the total drag.
            if (pressDuration > 0 && _swipedTime / pressDuration > MinSwipedTimeFractionToBeSwipe)
            {
                if (onSwipe != null)
                {
                    onSwipe (_totalDelta);
                }
            }
            
            _dragFilterCoeff = 0;

            if (_stickSprite)
            {
                _stickSprite.localPosition = _stickBasePosition;
            }
            
            _totalDelta = Vector2.zero;
            
            pointerActive = false;
            
            ResetDelta ();
        }
        
        if (onPress != null)
        {
            onPress (isPressed);
        }
    }
    
    private void OnDrag (Vector2 delta)
    {
        ProcessTouch (false);
    }

    /// <summary>
    /// Clears the press flag without firing onPress, so a disabled zone is not left reporting a
    /// press.
    /// </summary>
    private void OnDisable ()
    {
        _pointerActive = false;
        ResetDelta ();
    }
    
    private void Update ()
    {
        UpdateStaticHold ();
    }
    
    /// <summary>
    /// Fires onStaticHold at most once per press, once the press has lasted more than 0.2 s with
    /// the finger still within the radius.
    /// </summary>
    private void UpdateStaticHold ()
    {
        if (_isStaticHold && GetPressDuration () > PressDurationToRecognizeStaticHold)
        {
            if (onStaticHold != null)
            {
                onStaticHold ();
            }

            _isStaticHold = false;
        }
    }
    
    /// <summary>
    /// The stick vector is the total drag divided by the 16-unit radius, capped at length 1.
    /// Example: a drag of (8,0) gives (0.5,0) and places the sprite 8 units right of its base; a
    /// drag of (40,0) gives (1,0) and places it at 16.
    /// </summary>
    private void UpdateStick ()
    {
        if (_stickSprite == null)
        {
            return;
        }

        float totalDeltaMagnitude = _totalDelta.magnitude;
        
        Vector3 clippedMove = (Vector3)_totalDelta.normalized;
        if (totalDeltaMagnitude > stickMoveRadius)
        {
            _stickVector = clippedMove;
        }
        else
        {
            _stickVector.x = clippedMove.x * totalDeltaMagnitude / stickMoveRadius;
            _stickVector.y = clippedMove.y * totalDeltaMagnitude / stickMoveRadius;
        }
        
        Vector3 pos = new Vector3 ();
        pos.x = _stickBasePosition.x + _stickVector.x*stickMoveRadius;
        pos.y = _stickBasePosition.y + _stickVector.y*stickMoveRadius;
        pos.z = _stickBasePosition.z;
        _stickSprite.localPosition = pos;
    }
    
    private void UpdateStickVisibility ()
    {
        if (_stickSprite == null)
        {
            return;
        }

        bool spriteRendererEnabled = false;
        // A dynamic stick is shown only while pressed; a fixed stick is shown whenever Visible is
        // true.
        if (isDynamicStick)
        {
            spriteRendererEnabled = Visible && pointerActive;
        }
        else
        {
            spriteRendererEnabled = Visible;
        }
        _stickSprite.renderer.enabled = spriteRendererEnabled;
    }

}
