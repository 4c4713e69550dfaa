using UnityEngine;

/// <summary>
/// Updates camera fov depending on client resize to better handle different resolutions
/// </summary>
public class CameraFovCorrecter : MonoBehaviour
{
    private Camera _camera;
    private float _fovBase;

    private void Awake()
    {
        _camera = GetComponent<Camera>();
        _fovBase = _camera.fieldOfView;
        CorrectFov();
    }

    private void CorrectFov()
    {
        // The horizontal view is kept equal to the base field of view at a 4:3 aspect. At 16:9 the
        // ratio is 1.333, so a base of 60° becomes 2*atan(tan 30° / 1.333), about 46.8° vertical.
        float referenceAspect = 4f/3f;
        // A wider screen gives a ratio above 1 and a smaller vertical field of view. A narrower
        // screen gives a larger one.
        float currentAspect = UIUtil.ScreenAspect()/referenceAspect;
        _camera.fieldOfView = Mathf.Rad2Deg * Mathf.Atan(Mathf.Tan(Mathf.Deg2Rad * _fovBase / 2) / currentAspect) * 2;
    }

    private void OnDestroy()
    {

    }
}
