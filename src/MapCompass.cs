/*
 * Spins the compass about its Z axis at rotationSpeed degrees per second, keeping X and Y.
 */
using UnityEngine;

public class MapCompass : MonoBehaviour
{
    public float rotationSpeed = 1f;

    private void LateUpdate()
    {
        Vector3 angles = transform.eulerAngles;
        angles.z = Mathf.Repeat(Time.time * rotationSpeed, 360);
        transform.eulerAngles = angles;
    }
}
