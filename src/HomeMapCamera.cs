/*
 * Moves the home map camera: each LateUpdate eases its position and rotation toward an anchor
 * transform, then pulls it aside by a smoothed, clamped offset taken from the current drag. Press
 * and drag events reach OnPress and OnDrag once OnEnable has made this object NGUI's generic event
 * handler. ProcessTouch turns each event into a delta scaled to local units, sums it and keeps a
 * running mean of drag speed. On release, a fast and long enough horizontal drag raises
 * onChangeTier with a direction, and all drag state is cleared.
 */
using UnityEngine;

public class HomeMapCamera : MonoBehaviour
{
    public float positionDamping = 10;

    public float rotationDamping = 10;

    public float shiftDamping = 10;

    public float changeTierDragThreshold = 0.1f;

    public float maxDrag = 1;
    public float dragSensitivity = 1;

    public bool dragEnabled = true;
    /// <summary>
    /// Compared against the length of the summed drag in local units, not against speed.
    /// </summary>
    private const float minDragToChangeTier = 50;

    public System.Action<bool> onPress;
    public System.Action<int> onChangeTier;

    private Transform _anchor;

    /// <summary>
    /// Pixel-to-local scale applied to touch positions, the same on both axes.
    /// </summary>
    private Vector2 _screenPointToLocal;

    private float _lastTouchTime;
    private Vector2 _lastTouchPos;

    private float _dragTime;
    private Vector3 _shiftSmoothed;

    private Vector2 _dragSpeedMean;
    private int _dragSpeedN;

    private Vector2 _dragDelta;

    private Vector3 _position;
    private Quaternion _rotation;

    public PostProcessManager postProcessManager
    {
        get;
        private set;
    }

    /// <summary>
    /// Starts the eased position and rotation from the current transform, so the first frames don't
    /// glide in from elsewhere. The camera anchors to itself until SetAnchor is called. A
    /// PostProcessManager is expected among the children, as its enabled flag is set straight from
    /// the quality setting.
    /// </summary>
    private void Awake()
    {
        this._screenPointToLocal = new Vector2(UIUtil.PixelsToLocal(), UIUtil.PixelsToLocal());
        this._position = transform.position;
        this._rotation = transform.rotation;
        this._anchor = transform;

        postProcessManager = transform.GetComponentInChildren<PostProcessManager>();
        postProcessManager.enabled = Main.Instance.QualitySetter.PostEffects;
    }

    public void SetAnchor(Transform anchor)
    {
        this._anchor = anchor;
    }

    private void LateUpdate()
    {
        // The lerp factor is a share of the remaining gap per frame: with positionDamping 10 at 60
        // fps, about 0.17 of the distance is covered each frame, so the approach slows near the
        // anchor.
        _position = Vector3.Lerp(this._position, this._anchor.position, Time.deltaTime * this.positionDamping);
        _rotation = Quaternion.Lerp(this._rotation, this._anchor.rotation, Time.deltaTime * this.rotationDamping);

        // Each axis is clamped on its own: with dragSensitivity 1 and maxDrag 1, a summed drag of
        // 3 on x gives a shift of 1, so the limit is a square, not a circle.
        float shiftX = Mathf.Clamp(this._dragDelta.x * this.dragSensitivity, -this.maxDrag, this.maxDrag);
        float shiftY = Mathf.Clamp(this._dragDelta.y * this.dragSensitivity, -this.maxDrag, this.maxDrag);
        Vector3 shiftMax = transform.right * shiftX + transform.up * shiftY;

        _shiftSmoothed = Vector3.Lerp(this._shiftSmoothed, shiftMax, Time.deltaTime * this.shiftDamping);

        // The shift is subtracted, so the camera moves opposite to the drag along its own right
        // and up axes, while _position stays on the eased path to the anchor.
        transform.position = this._position - this._shiftSmoothed;
        transform.rotation = this._rotation;
    }

    public bool InMove()
    {
        // True while any axis of the eased position still differs from the anchor beyond
        // Mathf.Approximately's tolerance; the drag shift is not counted.
        return !Mathf.Approximately(this._position.x, this._anchor.position.x) || !Mathf.Approximately(this._position.y, this._anchor.position.y) || !Mathf.Approximately(this._position.z, this._anchor.position.z);
    }

    private void OnEnable()
    {
        UICamera.genericEventHandler = gameObject;
    }

    private void OnDisable()
    {
        UICamera.genericEventHandler = null;
    }

    private void OnPress(bool isPressed)
    {
        if (isPressed)
        {
            ProcessTouch(true);
        }
        else
        {
            // A tier change needs all four: mean horizontal speed beyond changeTierDragThreshold,
            // summed drag longer than minDragToChangeTier, a listener, and no running tutorial. A
            // positive mean x (rightward drag) sends -1; a leftward drag sends 1.
            if (Mathf.Abs(this._dragSpeedMean.x) > this.changeTierDragThreshold && this._dragDelta.magnitude > minDragToChangeTier && onChangeTier != null && !Tutorial.IsRunning())
            {
                onChangeTier.Invoke(this._dragSpeedMean.x > 0 ? -1 : 1);
            }

            _dragSpeedMean = Vector2.zero;
            _dragSpeedN = 0;
            _dragDelta = Vector2.zero;
        }

        if (onPress != null)
            onPress(isPressed);
    }

    private void OnDrag(Vector2 drag)
    {
        ProcessTouch(false);
    }

    private void ProcessTouch(bool first)
    {
        UICamera.MouseOrTouch curTouch = UICamera.currentTouch;
        Vector2 posInCamSpace = Vector2.Scale(curTouch.pos, this._screenPointToLocal);

        float now = TimeControl.realTime;
        float dt = now - this._lastTouchTime;

        // With drag disabled, every drag event resets the sums, so the shift stays zero and the
        // tier check in OnPress can never pass.
        if (first || !dragEnabled)
        {
            _dragSpeedMean = Vector2.zero;
            _dragSpeedN = 0;
            _dragDelta = Vector2.zero;
            _dragTime = 0;
        }
        else
        {
            Vector2 delta = posInCamSpace - this._lastTouchPos;
            Vector2 speed = delta / dt;
            // Running mean: after speeds 2 and 4 the mean is 3, and a third speed of 6 gives
            // (3*2+6)/3 = 4.
            _dragSpeedMean = (_dragSpeedMean * _dragSpeedN + speed) / (_dragSpeedN + 1);
            _dragSpeedN++;

            _dragDelta += delta;
            _dragTime += dt;

        }

        // Stored for every event, including the press, so the first drag measures its delta and dt
        // from the press point.
        _lastTouchPos = posInCamSpace;
        _lastTouchTime = now;
    }


}
