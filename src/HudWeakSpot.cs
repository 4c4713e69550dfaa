/*
 * Keeps a weak-spot marker sprite on the HUD over a target collider, projects the collider's
 * centre to screen space each frame and destroys itself once the target is gone or dead. Setting
 * targetCollider resolves the owning character and seeds a hit count. LateUpdate compares the
 * character's weak-spot hit count with that seed and briefly swaps to a hit sprite with a bounce
 * when the count rises.
 */
using UnityEngine;

/// <summary>
/// Weak spot marker
/// </summary>
public class HudWeakSpot : MonoBehaviour
{
		private const float HIT_TIMER_DURATION = 0.125f;

		public Collider targetCollider { 
				get { return _targetCollider; }
				set {
						_targetCollider = value;
						_targetCharacter = Util.FindComponentUpwards<CharacterData> (targetCollider.gameObject).Owner;
						_targetBot = _targetCharacter as Bot;
						_targetChicken = _targetCharacter as Chicken;
						// Seeds the count with the hits already landed so they do not trigger a
						// flash. A target that is neither Bot nor Chicken starts at 0, and
						// LateUpdate then keeps reusing the stored value, so it never flashes.
						_prevWeakSpotHits = _targetBot != null ? _targetBot.GetWeakSpotHits () : _targetChicken == null ? 0 : _targetChicken.GetWeakSpotHits ();

						_masterUiSprite.color = Color.white;
				}
		}

		private Collider _targetCollider;
		
		private Character _targetCharacter;
		private Bot _targetBot;
		private Chicken _targetChicken;
		
		private UISprite _masterUiSprite;
		private int _prevWeakSpotHits;
		private Vector3 _initialLocalScale;
		private GTCountdownTimer _weakSpotHighlightTimer = new GTCountdownTimer ();

		public Color spriteColor {
				set { _masterUiSprite.color = value; }
				get { return _masterUiSprite.color; }
		}

		private void Awake ()
		{
				_masterUiSprite = GetComponent<UISprite> ();
				// Once reparented under the HUD, the localPosition written in LateUpdate is
				// relative to the HUD root.
				_masterUiSprite.transform.SetParent (Main.Instance.Nui.hud.transform);
				_masterUiSprite.transform.localScale = new Vector3 (80f, 80f, 0f);
				_initialLocalScale = transform.localScale;
				gameObject.AddComponent<UIAnimationScaleRelative> ()
						.Setup (3f, 1f, 0f, 0.5f, Interpolators.EasingType.BounceOut)
						.Play ();
		}

		private void LateUpdate ()
		{
				if (targetCollider == null || _targetCharacter == null || (_targetCharacter != null && !_targetCharacter.IsAlive ())) {
						Destroy (gameObject);
						return;
				}
				
				var targetCenter = targetCollider.bounds.center;
				// After subtracting 0.5 the origin sits at the screen centre: viewport (0.75, 0.5)
				// becomes (0.25, 0), which is a quarter of the screen width right of the HUD
				// centre.
				Vector2 pos = Scene.Camera.camera.WorldToViewportPoint (targetCenter);

				// normalized viewport center
				pos -= Vector2.one * 0.5f;
				_masterUiSprite.transform.localPosition = new Vector3 (
						pos.x * UIUtil.ScreenWidth (), 
						pos.y * UIUtil.ScreenHeight (), 
						-5);

				int weakSpotHits = _targetBot != null ? _targetBot.GetWeakSpotHits () : _targetChicken == null ? _prevWeakSpotHits : _targetChicken.GetWeakSpotHits ();
				if (_prevWeakSpotHits < weakSpotHits) {
						// The stored count advances even while the highlight timer runs, so hits
						// landing within those 0.125 seconds do not start another flash.
						_prevWeakSpotHits = weakSpotHits;
						if (!_weakSpotHighlightTimer.IsRunning ()) {
								_masterUiSprite.spriteName = "WeakspotHit";
								_weakSpotHighlightTimer.Run (HIT_TIMER_DURATION);
								
								// reset the scale so it'll look like the weakspot effect is replayed
								transform.localScale = _initialLocalScale;
								gameObject.AddComponent<UIAnimationScaleRelative> ()
										.Setup (2f, 1f, 0f, 0.5f, Interpolators.EasingType.BounceOut)
										.Play ();
						}
				} else {
						if (!_weakSpotHighlightTimer.IsRunning ())
								_masterUiSprite.spriteName = "Weakspot";
				}
		}
}
