/*
 * Floating text label on the map that fades in, then plays a text distortion effect, and turns
 * each frame to face the map camera.
 */
using UnityEngine;

public class MapLabel : MonoBehaviour
{
	public const float WorldScale = 0.005f;

	private UILabel _label;

	/// <summary>
	/// Init writes to _label, so this lookup has to happen before Init is called.
	/// </summary>
	private void Awake()
	{
		Util.TryGetComponent(this, ref _label, "Label");
	}

	public void Init(string text)
	{
		_label.text = text;
		var alpha = Util.GetOrAddComponent<UIAnimationAlpha>(_label.gameObject)
			.Setup(0, 1, 0.4f, 0.5f, Interpolators.EasingType.Linear);

		alpha.multiplyOriginal = false;
		alpha.destroyOnFinish = false;
		alpha.Stop().Play();

		var shader = AnimationPresets.SetupPresetForText(Util.GetOrAddComponent<UIAnimationShaderDistortionTextureLabel>(_label.gameObject))
			.Stop();

		shader.delayBeforeStart = 0.5f;
		shader.duration = 0.4f;
		shader.destroyOnFinish = false;
		shader.Play();
	}

	/// <summary>
	/// LateUpdate runs after every Update, so the label copies the camera's facing after the camera
	/// has moved this frame. Home.instance.mapView must already exist.
	/// </summary>
	private void LateUpdate()
	{
		var mapCamera = Home.instance.mapView.mapCamera;
		transform.forward = mapCamera.transform.forward;
	}
}
