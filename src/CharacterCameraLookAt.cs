/*
 * Each late frame, after the base update, eases the camera toward a position and aim point given
 * in the character's local space and eases the field of view toward fov. It then fires the camera
 * late-update event when Main exists. Run adds an instance to the scene camera, initializes it
 * with the character and sets the offsets and fov. If the character or its object is null, Run
 * adds nothing and returns null.
 */
using UnityEngine;

public class CharacterCameraLookAt : CharacterCamera
{
    public Vector3 posLocal;
    public Vector3 lookAtLocal;
    public float posDamping = 5f;
    public float rotationDamping = 5f;

    protected override void LateUpdate()
    {
        base.LateUpdate();
        float realTimeDelta = TimeControl.realTimeDelta;
        if (_character != null && _character.gameObject != null)
        {
            Vector3 vector = _character.transform.TransformPoint(posLocal);
            Quaternion quaternion = Quaternion.LookRotation(_character.transform.TransformPoint(lookAtLocal) - vector);
            // Delta times damping closes a fixed share of the remaining gap each frame: a delta of
            // 0.02 with damping 5 covers 10 percent.
            base.transform.position = Vector3.Lerp(base.transform.position, vector, realTimeDelta * posDamping);
            base.transform.rotation = Quaternion.Lerp(base.transform.rotation, quaternion, realTimeDelta * rotationDamping);
            _camera.fieldOfView = Mathf.Lerp(_camera.fieldOfView, fov, realTimeDelta * 10f);
        }
        if (Main.Exists)
        {
            Main.Instance.Events.onCameraLateUpdate.Invoke();
        }
    }

    public static CharacterCameraLookAt Run(Character character, Vector3 posLocal, Vector3 lookAtLocal, float fov)
    {
        CharacterCameraLookAt result;
        if (character != null && character.gameObject != null)
        {
            CharacterCameraLookAt characterCameraLookAt = Scene.Camera.gameObject.AddComponent<CharacterCameraLookAt>();
            characterCameraLookAt.Init(character);
            characterCameraLookAt.posLocal = posLocal;
            characterCameraLookAt.lookAtLocal = lookAtLocal;
            characterCameraLookAt.fov = fov;
            result = characterCameraLookAt;
        }
        else
        {
            result = null;
        }
        return result;
    }
}
