/*
 * Holds inspector settings for rotating a camera around a character: curves, duration, angle and
 * slope factor. Every method body is empty.
 */
using UnityEngine;

public class CharacterCameraRotateAround : MonoBehaviour
{
    private void Awake()
    {
    }

    public void Play(Character character)
    {
    }

    private void OnEnable()
    {
    }

    private void LateUpdate()
    {
    }

    public void Finish()
    {
    }

    public AnimationCurve rotationCurve;

    public AnimationCurve distance;

    public float duration;

    public float angle = 360f;

    public float onEnableCurveSlopeFactor = 2f;
}
