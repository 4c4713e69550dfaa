/*
 * Shows a help tip over a HUD touch zone: a background panel sized to the zone's box collider, a
 * text label and a finger image that scale and fade in when shown. Awake looks up the three child
 * widgets, attaches reusable animation components to them and starts the tip hidden. Show lays the
 * tip out and replays the animations, and Update dims the whole tip while the zone is pressed.
 */
using UnityEngine;

/// <summary>
/// Joystick help
/// </summary>
public class HudTouchZoneTip : MonoBehaviour
{
		#region VARIABLES

		//---------------------------------
		private const float marginH = 100;
		private const float marginV = 100;
		private const float offsetV = -50;
		//---------------------------------
		public HudTouchZone touchZone;
		//---------------------------------

		UILabel _label;
		UISprite _back;
		UISprite _finger;

		UIAnimationScaleRelative _backScale;
		UIAnimationAlpha _labelAlpha;
		UIAnimationAlpha _fingerAlpha;

		//---------------------------------

		bool _isPressedCached;
		string _cachedText;

		#endregion

		#region Pulic API

		void Awake()
		{
				Util.GetComponent (this, ref _label, "Label");
				Util.GetComponent (this, ref _back, "Back");
				Util.GetComponent (this, ref _finger, "Finger");

				_backScale = _back.gameObject.AddComponent<UIAnimationScaleRelative> ();
				// The animation components are kept after they finish so that each later Show can
				// replay them instead of adding new ones.
				_backScale.destroyOnFinish = false;

				_labelAlpha = _label.gameObject.AddComponent<UIAnimationAlpha> ();
				_labelAlpha.destroyOnFinish = false;
				_labelAlpha.multiplyOriginal = false;

				_fingerAlpha = _finger.gameObject.AddComponent<UIAnimationAlpha> ();
				_fingerAlpha.destroyOnFinish = false;
				_fingerAlpha.multiplyOriginal = false;

				Hide ();
		}

		//---------------------------------

		public void Show (string text)
		{
				if (string.IsNullOrEmpty (text)) {
						Hide ();
				} else {
						// Calling again with the same text while the tip is visible returns early,
						// so the intro animation does not restart on every call.
						if (_cachedText == text && gameObject.activeSelf) {
								return;
						}

						gameObject.SetActive (true);

						_cachedText = text;
						_label.text = text;

						_backScale.Stop ();

						// Expects touchZone to carry a BoxCollider. The margins shrink the panel
						// by 100 on each side: a 600 by 400 collider gives a 400 by 200 back, and
						// the label then wraps at 370.
						BoxCollider collider = touchZone.collider as BoxCollider;
						transform.localPosition = new Vector3 (collider.center.x, collider.center.y + offsetV, collider.center.z);
						UIUtil.SetSize (_back, collider.size.x - marginH * 2, collider.size.y - marginV * 2);

						_label.lineWidth = Mathf.RoundToInt (UIUtil.GetWidth (_back) - 30);

						_backScale
								.Setup (new Vector2 (0.01f, 0.01f), Vector2.one, 0, 0.33f, Interpolators.EasingType.ExponentialOut)
								.Play ();

						_labelAlpha
								.Setup (0, 1, 0, 0.33f, Interpolators.EasingType.Linear)
								.Play ();

						_fingerAlpha
								.Setup (0, 1, 0, 0.33f, Interpolators.EasingType.Linear)
								.Play ();
				}
		}

		//---------------------------------

		public void Hide ()
		{
				gameObject.SetActive (false);
		}

		//---------------------------------

		void Update ()
		{
				bool isPressedNow = touchZone.IsPressed ();

				// Alpha is written only when the pressed state changes, dimming every widget to
				// 0.2 while the zone is held.
				if (isPressedNow != _isPressedCached) {
						_back.alpha = isPressedNow ? 0.2f : 1f;
						_label.alpha = isPressedNow ? 0.2f : 1f;
						_finger.alpha = isPressedNow ? 0.2f : 1f;
						_isPressedCached = isPressedNow;
				}
		}

		#endregion
}
