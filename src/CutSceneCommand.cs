using UnityEngine;

/// <summary>
/// One step of a cut scene track. The track begins it, calls Next every frame while it returns
/// true, then ends it and begins the next one.
/// </summary>
public abstract class CutSceneCommand : MonoBehaviourExt
{
	public virtual void Begin()
	{
	}

	public abstract bool Next();

	public virtual void End()
	{
	}
}

/// <summary>
/// Takes the camera from the game and moves it to this object's place and facing over the duration,
/// or back to where the cut scene found it. The cut scene gives the camera back to the game when it
/// completes.
/// </summary>
public class CutSceneCommandMoveCamera : CutSceneCommand
{
	public float duration = 1f;

	public bool returnToStart;

	private static bool s_hasInitialTrackData;
	private static Vector3 s_initialPosition;
	private static Quaternion s_initialRotation;

	private Vector3 _fromPosition;
	private Quaternion _fromRotation;
	private float _time;

	/// <summary>
	/// Forgets where the camera was when the cut scene began, so the next cut scene records its own.
	/// </summary>
	public static void CleanupInitialTrackData()
	{
		s_hasInitialTrackData = false;
	}

	public override void Begin()
	{
		Transform camera = Scene.MainCameraTransform;
		if (!s_hasInitialTrackData)
		{
			s_initialPosition = camera.position;
			s_initialRotation = camera.rotation;
			s_hasInitialTrackData = true;
		}
		Scene.Camera.enabled = false;
		_fromPosition = camera.position;
		_fromRotation = camera.rotation;
		_time = 0f;
	}

	public override bool Next()
	{
		// Real time, so a paused game still plays its cut scene.
		_time += TimeControl.realTimeDelta;
		float t = duration > 0f ? Mathf.Clamp01(_time / duration) : 1f;
		float smooth = Mathf.SmoothStep(0f, 1f, t);

		Vector3 toPosition = returnToStart ? s_initialPosition : transform.position;
		Quaternion toRotation = returnToStart ? s_initialRotation : transform.rotation;
		Transform camera = Scene.MainCameraTransform;
		camera.position = Vector3.Lerp(_fromPosition, toPosition, smooth);
		camera.rotation = Quaternion.Slerp(_fromRotation, toRotation, smooth);
		return t < 1f;
	}
}
