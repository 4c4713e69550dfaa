/*
 * Drives the HUD weapon selector: a stack of ammo-clip widgets, one per carried weapon, that
 * rotates so the current weapon sits on top, plus ammo count and weapon name labels. When a player
 * is registered, it subscribes to shot and reload events, collects the child clips sorted top to
 * bottom, records each slot's position, scale and colour, and binds weapons to clips.
 * WeaponChanged only counts how many one-slot rotations are needed. Update then plays these one at
 * a time, each step tweening every clip into its neighbour's slot, and afterwards fades the
 * non-current clips during a hold period.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Ammunition display and interface
/// </summary>
public class HudWeaponSwitch : HudComponent
{
		List<HudAmmoClip> mWeaponInventory;
		
		/// <summary>
		/// Per-slot layout captured at setup and indexed by slot, where 0 is the top, not by clip.
		/// Update moves the clips between these slots.
		/// </summary>
		List<Vector3> mWeaponHUDPos;
		List<Vector3> mWeaponHUDScale;
		/// <summary>
		/// Per-clip fade progress, reset to 0 at each rotation step and advanced alongside the
		/// position tween.
		/// </summary>
		List<float> mWeaponHUDAlpha;	
		List<Color> mWeaponHudColor;
		HudAmmoClip mCurrentWeapon;

		Weapon mWeaponToSwitchTo;
		/// <summary>
		/// The scale and position tween groups each clear their own flag, and whichever finishes
		/// second re-arms mIsReadyToPlaySwitchAnim.
		/// </summary>
		bool mScaleAnimationPlaying;
		bool mPosAnimationPlaying;
		
		float mHoldTimeAfterSwitch = 0.5f;
		
		bool mIsReadyToPlaySwitchAnim;
		/// <summary>
		/// Rotation steps still to play; each step in Update takes one off.
		/// </summary>
		int mNumberOfSwitchNeeded;
		
		public UILabel mAmmoText;
		public UILabel mAmmoTextSniper;
		public UILabel mAmmoWeaponName;
		/// <summary>
		/// True when the equipped costume reports IsArnold or IsT800. In that case the non-current
		/// clips stay fully visible and keep their names.
		/// </summary>
		public bool mPlayerIsArnold;
		
		public HudAmmoClip CurrentHudAmmoClip {
			get { return mCurrentWeapon; }
		}

		public bool IsSwitchAnimPlaying {
			get { return mNumberOfSwitchNeeded > 0 || mScaleAnimationPlaying || mPosAnimationPlaying; }
		}
		
		void Awake ()
		{
				mWeaponInventory = new List<HudAmmoClip> ();
				mWeaponHUDPos = new List<Vector3> ();
				mWeaponHUDScale = new List<Vector3> ();
				mWeaponHUDAlpha = new List<float> ();
				mWeaponHudColor = new List<Color> ();
				mPlayerIsArnold = Main.Instance.PlayerInfo.costumes.GetEquippedCostumeData ().IsArnold || Main.Instance.PlayerInfo.costumes.GetEquippedCostumeData ().IsT800;
		}

		void Start ()
		{
		}
		
		public void WeaponChanged (Weapon newWeapon)
		{
			SwitchAnimation (newWeapon);
		}
		
		void SwitchAnimation (Weapon newWeapon)
		{
			// With these defaults, a weapon missing from the list still costs one step. For
			// example, the current clip at slot 0 and the new weapon at slot 2 give two steps.
			int newWeaponHudIndex = 1;
			int currentWeaponHudIndex = 0;
			
			mWeaponToSwitchTo = newWeapon;
			
			for (int i = 0; i < mWeaponInventory.Count; i++) {
				if (mWeaponInventory[i].WeaponId == mWeaponToSwitchTo.data.id) {
					newWeaponHudIndex = i;
				}
				if (mWeaponInventory[i].WeaponId == mCurrentWeapon.WeaponId) {
					currentWeaponHudIndex = i;
				}
			}
			mNumberOfSwitchNeeded = Mathf.Abs (newWeaponHudIndex - currentWeaponHudIndex);
			
			// Setting the ready flag lets the next Update start the first step.
			mIsReadyToPlaySwitchAnim = true;
			mHoldTimeAfterSwitch = 0f;
		}
		
		void SwitchAnimationComplete ()
		{
			// Runs at the start of the last step, before its tweens are launched, so the new
			// weapon is looked up in the list order at that moment. The old clip's animations are
			// stopped and reset before the new clip takes over.
			int newWeaponHudIndex = 1;

			for (int i = 0; i < mWeaponInventory.Count; i++) {
				if (mWeaponInventory[i].WeaponId == mWeaponToSwitchTo.data.id) {
					newWeaponHudIndex = i;
				}
			}
			if (mCurrentWeapon != null) {
				mCurrentWeapon.KillAllAnimationsAndResetLocation ();
				mCurrentWeapon = mWeaponInventory [newWeaponHudIndex];
				mCurrentWeapon.WeaponChanged (mWeaponToSwitchTo);
			}
			
			UpdateAmmoTexts (mWeaponToSwitchTo);
		}
		
		void Update ()
		{
			float animationDuration = Main.Instance.Data.common.weaponSwitchHUDAnimDuration;
			float timeDurForScale = animationDuration;
					
			// Plays one rotation step per pass, and only after the previous step's tweens have
			// re-armed the ready flag. On the last step, the current clip and the texts are
			// switched first.
			if (mNumberOfSwitchNeeded > 0 && mIsReadyToPlaySwitchAnim) {
						mIsReadyToPlaySwitchAnim = false;
						mNumberOfSwitchNeeded--;
						if (mNumberOfSwitchNeeded <= 0)
						{
							SwitchAnimationComplete ();
						}
						// Every clip except the bottom one is half-dimmed, all names are hidden,
						// and the fade progress restarts at 0.
						for (int i = 0; i < mWeaponInventory.Count; i++) {
							if (i < mWeaponInventory.Count - 1) {
								mWeaponInventory[i].SetVisiblity (0.5f);
							}
							mWeaponInventory[i].ToggleWeaponNameVisibility (false);
							mWeaponHUDAlpha[i] = 0f;
						}
			
						// scale the HUD objects so it feels like they're rotating
						for (int i = 0; i < mWeaponInventory.Count; i++) {
							Vector3 t;
						// Each clip takes the scale of the slot above it, and the top clip wraps
						// around to the bottom slot's scale.
						if (i == 0) {
							t = mWeaponHUDScale[mWeaponHUDScale.Count - 1]; 
						} else {
							t = mWeaponHUDScale[i - 1];
						}
							
						TweenScale tar = TweenScale.Begin (mWeaponInventory[i].gameObject, timeDurForScale, t);
						tar.to = t;
						tar.from = mWeaponInventory[i].transform.localScale;
						tar.method = UITweener.Method.EaseIn;
						tar.ignoreTimeScale = false ;
						mScaleAnimationPlaying = true;
							tar.onFinished = (tween) =>
							{
								if (i >= mWeaponInventory.Count) {
									mScaleAnimationPlaying = false;
									if (!mPosAnimationPlaying) {
										mIsReadyToPlaySwitchAnim = true;
									}
								}
							};
						}
							
						// reposition the HUD objects so they cycle to the next position
						for (int i = 0; i < mWeaponInventory.Count; i++) {
							Vector3 t;
						if (i == 0) {
							t = mWeaponHUDPos[mWeaponHUDPos.Count - 1]; 
						} else {
							t = (Vector3)mWeaponHUDPos[i - 1];
						}
							
						TweenPosition tap = TweenPosition.Begin (mWeaponInventory[i].gameObject, animationDuration, t);
						tap.to = t;
						tap.from = mWeaponInventory[i].transform.localPosition;
						tap.method = UITweener.Method.EaseIn;
						mPosAnimationPlaying = true;
						tap.ignoreTimeScale = false;
						tap.onFinished = (tween) =>
							{
								if (i >= mWeaponInventory.Count) {
									tween.gameObject.GetComponent<HudAmmoClip> ().ToggleWeaponNameVisibility (tween.gameObject.GetComponent<HudAmmoClip> ().WeaponId == mCurrentWeapon.WeaponId);
									// Re-sorting by height brings back index 0 as the topmost
									// clip, so slot indexes stay valid for the next step. Only the
									// clip that is now current shows its name.
									mWeaponInventory.Sort (delegate (HudAmmoClip x, HudAmmoClip y) {
										return y.transform.localPosition.y.CompareTo (x.transform.localPosition.y);
									});
									mPosAnimationPlaying = false;
									if (!mScaleAnimationPlaying) {									
										mIsReadyToPlaySwitchAnim = true;
									}
								}
							};
						}
						// recolor the HUD objects
						for (int i = 0; i < mWeaponInventory.Count; i++) {
							Color t;
						if (i == 0) {
							t = mWeaponHudColor[mWeaponHudColor.Count - 1]; 
						} else {
							t = (Color)mWeaponHudColor[i - 1];
						}
							// Colours are applied at once rather than tweened, using the same
							// shift by one slot as position and scale.
							mWeaponInventory[i].SetColor (t);	
						}
						mHoldTimeAfterSwitch = 0f;
				} else {
						// Outside a step, each clip goes through three phases: fading while its
						// position tween runs, a hold period after the tween ends, and a rest
						// state.
						for (int i = 0; i < mWeaponInventory.Count; i++) {
							float minAlphaValue = 0.35f;
							float maxAlphaValue = 1f;
							
							float currentAlphaValueForLast = 0.85f;
							float toAlphaValueForLast = 0.35f;
							
							float currentAlphaValueForMiddle = 0.75f;
							float toAlphaValueForMiddle = 0.65f;
							
							if (mPlayerIsArnold) {
								toAlphaValueForLast = 1f;
								toAlphaValueForMiddle = 1f;
							}
							
							float weaponSwitchHoldTime = 4 * Main.Instance.Data.common.weaponSwitchHUDAnimDuration;
							
							TweenPosition tmpPos = mWeaponInventory [i].gameObject.GetComponent<TweenPosition>();
							if (tmpPos != null && tmpPos.enabled) {
							float newAlpha = 0.5f;
							
							if (i == 1) {
								// amountPerDelta is the tween's progress per second, so this value
								// approaches 1 as the move ends. The clip arriving at the top
								// fades from 0.35 to 1, the clip leaving the top fades from 0.85
								// to 0.35, and the others fade from 0.75 to 0.65. With the Arnold
								// costume, both of the latter fade to 1.
								mWeaponHUDAlpha [i] += tmpPos.amountPerDelta * Time.deltaTime;
								newAlpha = Mathf.Lerp (minAlphaValue, maxAlphaValue, mWeaponHUDAlpha [i]);
							} else if (i == 0) {
								mWeaponHUDAlpha [i] += tmpPos.amountPerDelta * Time.deltaTime;
								newAlpha = Mathf.Lerp (currentAlphaValueForLast, toAlphaValueForLast, mWeaponHUDAlpha [i]);
							} else {
								mWeaponHUDAlpha [i] += tmpPos.amountPerDelta * Time.deltaTime;
								newAlpha = Mathf.Lerp (currentAlphaValueForMiddle, toAlphaValueForMiddle, mWeaponHUDAlpha [i]);
							}
							
							mWeaponInventory [i].gameObject.GetComponent<HudAmmoClip> ().SetVisiblity (newAlpha);
							mWeaponInventory [i].ToggleWeaponNameVisibility (false);
							// The hold is restarted at four animation durations on every frame the
							// tween runs, so the countdown only begins once the move ends.
							mHoldTimeAfterSwitch = weaponSwitchHoldTime;
						}
								else if (mHoldTimeAfterSwitch > 0) {
									mHoldTimeAfterSwitch -= Time.deltaTime;
							
									float halfWeaponHoldTime = weaponSwitchHoldTime / 2;
									// Mathf.Lerp clamps its factor to the 0 to 1 range. With a
									// duration of 0.25, the hold is 1.0 and its half is 0.5; with
									// 0.25 left the percentage is 0.5, so a lower clip fades from
									// 0.35 to 0.175.
									float weaponHoldTimePercentage = (float)mHoldTimeAfterSwitch / (float)halfWeaponHoldTime;
							
									if (i == 0) {
										mWeaponInventory [i].gameObject.GetComponent<HudAmmoClip> ().SetVisiblity (maxAlphaValue);
										mWeaponInventory [i].ToggleWeaponNameVisibility (true);
									} else if (i == 1) {
										// While more than half of the hold remains, the factor is
										// negative and clamps to 0, so this clip stays at its
										// middle alpha.
										if (mHoldTimeAfterSwitch > halfWeaponHoldTime) {
											float newAlpha = Mathf.Lerp (toAlphaValueForMiddle, 0f, 1f - weaponHoldTimePercentage);
											mWeaponInventory [i].gameObject.GetComponent<HudAmmoClip> ().SetVisiblity (newAlpha);
											mWeaponInventory [i].ToggleWeaponNameVisibility (mPlayerIsArnold ? true : false);
										}
									} else {
										if (mHoldTimeAfterSwitch < halfWeaponHoldTime) {
											float newAlpha = Mathf.Lerp (toAlphaValueForLast, 0f, 1f - weaponHoldTimePercentage);
											mWeaponInventory [i].gameObject.GetComponent<HudAmmoClip> ().SetVisiblity (newAlpha);
											mWeaponInventory [i].ToggleWeaponNameVisibility (mPlayerIsArnold ? true : false);
										}
									}
								} else if (mIsReadyToPlaySwitchAnim && mNumberOfSwitchNeeded <= 0) {
									// Rest state once no steps remain: only the top clip is shown
									// with its name, unless the Arnold costume keeps every clip
									// visible.
									if (i == 0) {
										mWeaponInventory[i].gameObject.GetComponent<HudAmmoClip>().SetVisiblity(maxAlphaValue);
										mWeaponInventory [i].ToggleWeaponNameVisibility (true);
									} else {
										if (mPlayerIsArnold)
										{
											mWeaponInventory[i].gameObject.GetComponent<HudAmmoClip>().SetVisiblity (1.0f);
											mWeaponInventory [i].ToggleWeaponNameVisibility (true);
										}
										else
										{
											mWeaponInventory[i].gameObject.GetComponent<HudAmmoClip>().SetVisiblity (0.0f);
											mWeaponInventory [i].ToggleWeaponNameVisibility (false);
										}
									}
								}
						}
				}
		}
		
		public void UpdateAmmoTexts (Weapon currentWeapon)
		{
				if (currentWeapon.IsAmmoInfinite ()) {
						if (mAmmoText != null) {
								mAmmoText.text = string.Empty;
						}
			
						if (mAmmoTextSniper != null) {
								mAmmoTextSniper.text = string.Empty;
						}
				} else {					
					// The format pads to three digits, so 7 rounds show as 007. Infinite ammo
					// blanks both labels instead.
					string ammoText = currentWeapon.GetAmmoInClip().ToString("000");
						if (mAmmoText != null) {
								mAmmoText.text = ammoText;
						}

						if (mAmmoTextSniper != null) {
								mAmmoTextSniper.text = ammoText;
						}
				}
		
		if (mAmmoWeaponName != null) {
			// In secondary fire mode the name is blanked and the method returns; the ammo labels
			// above have already been set.
			if(_player.IsInSecondaryFireMode)
			{
				mAmmoWeaponName.text = string.Empty;
						return;
			}
				WeaponShopItem item = Main.Instance.ShopData.GetWeaponShopItemByWeapon (currentWeapon.data.id);
				if (item == null) {
						mAmmoWeaponName.text = string.Empty;
				} else {
						mAmmoWeaponName.text = item.name;
				}
		}
		}
	
	public void SetColor (Color color)
	{
		// Terminator vision turns every clip white. Otherwise, each slot's recorded colour is
		// reapplied by list position. The color argument tints only the sniper label, which keeps
		// its own alpha.
		if(Scene.PostEffects.IsTerminatorVisionEnabled())
		{
			Color weaponHudColor = new Color(1f, 1f, 1f);
			for (int i = 0; i < mWeaponInventory.Count; i++) {
				mWeaponInventory[i].SetColor(weaponHudColor);
			}
		}
		else
		{
			for (int i = 0; i < mWeaponInventory.Count; i++) {
				Color weaponHudColor = mWeaponHudColor[i];
				mWeaponInventory[i].SetColor(weaponHudColor);
			}
		}
	
		if (mAmmoTextSniper != null) {
			mAmmoTextSniper.color = new Color(color.r, color.g, color.b, mAmmoTextSniper.alpha);
		}
	}

		
		private void OnWeaponShot (Character c)
		{
			if (mCurrentWeapon != null) {
				mCurrentWeapon.RefreshAmmoAndCapacity ();
			}
								
				Weapon weapon = _player.inventory.weapon;
				if (weapon != null) {
						UpdateAmmoTexts (weapon);
			}
		}
				
	private void OnReloadStarted (Character c)
	{
		if (mCurrentWeapon != null) {
			// Half-dims the current clip during a reload; OnReloadingFinished restores full
			// visibility and refreshes the counts.
			mCurrentWeapon.SetVisiblity (0.5f);
		}
	}

		private void OnReloadingFinished (Character c)
		{
			if (mCurrentWeapon != null) {
				mCurrentWeapon.SetVisiblity (1f);
				mCurrentWeapon.RefreshAmmoAndCapacity ();
			}
			
				Weapon weapon = _player.inventory.weapon;
				if (weapon != null) {
						UpdateAmmoTexts (weapon);
			}
				StopBlinkingWeaponHUDForReload ();
		}

		public void StartBlinkingWeaponHUDForReload ()
		{
			mCurrentWeapon.StartBlinkingWeaponHUDForReload ();
		}
		
		public void StopBlinkingWeaponHUDForReload ()
		{
			mCurrentWeapon.StopBlinkingWeaponHUDForReload (1f);
		}
		
		protected void SetupAmmoClipsForAllWeapons ()
		{
			// Weapon ids are bound to clips in list order, so the first id goes to the top clip.
			string[] weapons = Main.Instance.GetUpdatedWeaponsInInventory ();
			
		int usedWeaponCount = 0;
		int mainWeaponIndex = 0;
		foreach (HudAmmoClip weaponObject in mWeaponInventory) {
			mWeaponHUDPos.Add(weaponObject.transform.localPosition);
			mWeaponHUDScale.Add(weaponObject.transform.localScale);
			mWeaponHUDAlpha.Add (1f);
			Color color = weaponObject.GetColor();
			mWeaponHudColor.Add(new Color(color.r, color.g, color.b, color.a));
				// Layout is recorded before this check, so the slot lists stay as long as the clip
				// list even when there are more clips than weapons. The extra clips get no weapon.
				if (usedWeaponCount >= weapons.Length)
			{
				continue;
			}
			Weapon weapon = _player.inventory.GetWeapon (weapons [usedWeaponCount]);
			
			weaponObject.WeaponId = weapon.data.id;
			weaponObject.SetAmmoAndCapacity (weapon.GetAmmoInClip (), weapon.GetAmmoClipSize ());
					string weaponSpriteName = string.Empty;
					// The icon follows the weapon's range, and a range matching none of the three
					// leaves the sprite name empty.
					if (weapon.data.GetRange () == WeaponData.RangeType.Long) {
						weaponSpriteName = "sniper_icon";
					} else if (weapon.data.GetRange () == WeaponData.RangeType.Medium) {
						weaponSpriteName = "mid_range";
					} else if (weapon.data.GetRange () == WeaponData.RangeType.Short) {
						weaponSpriteName = "shot_gun";
					}
				weaponObject.SetWeaponSprite (weaponSpriteName);
					
					WeaponShopItem item = Main.Instance.ShopData.GetWeaponShopItemByWeapon (weapon.data.id);
					weaponObject.SetWeaponName(item.name);
					weaponObject.SetWeaponColor(weapon.ammunition, false);
			weaponObject.RegisterPlayer (_player);
			
			// The top clip starts visible with its name; the others start hidden unless the Arnold
			// costume is equipped.
			if (usedWeaponCount == mainWeaponIndex) {
						((HudAmmoClip)mWeaponInventory [usedWeaponCount]).gameObject.GetComponent<HudAmmoClip> ().SetVisiblity (1f);
						mWeaponInventory[usedWeaponCount].ToggleWeaponNameVisibility (true);
				} else {
					if (mPlayerIsArnold)
					{
						((HudAmmoClip)mWeaponInventory [usedWeaponCount]).gameObject.GetComponent<HudAmmoClip> ().SetVisiblity (1f);
						mWeaponInventory[usedWeaponCount].ToggleWeaponNameVisibility (true);
					}
					else
					{
						((HudAmmoClip)mWeaponInventory [usedWeaponCount]).gameObject.GetComponent<HudAmmoClip> ().SetVisiblity (0.0f);
						mWeaponInventory[usedWeaponCount].ToggleWeaponNameVisibility (false);
					}
				}
			usedWeaponCount++;
		}

			mCurrentWeapon = mWeaponInventory [mainWeaponIndex];
			UpdateAmmoTexts (_player.inventory.weapon);
		}

		protected override void OnPlayerRegistered ()
		{
				if (_player != null) {
						// events
						_player.onWeaponShot += OnWeaponShot;
						_player.onReloadingFinished += OnReloadingFinished;
						_player.onReloadingStarted += OnReloadStarted;
	
						mWeaponInventory.Clear ();

		HudAmmoClip[] hudAmmoObjects = GetComponentsInChildren<HudAmmoClip> ();
		if (hudAmmoObjects != null && hudAmmoObjects.Length > 0) {
			foreach (HudAmmoClip ammoScript in hudAmmoObjects) {
				mWeaponInventory.Add (ammoScript);
			}
			// Sorting by descending local y puts the topmost clip at index 0, and the slot lists
			// and the rotation depend on this order.
			mWeaponInventory.Sort (delegate (HudAmmoClip x, HudAmmoClip y) {
				return y.transform.localPosition.y.CompareTo (x.transform.localPosition.y);
			});
		}

						SetupAmmoClipsForAllWeapons ();
						
						mCurrentWeapon.RefreshAmmoAndCapacity ();
						StopBlinkingWeaponHUDForReload ();
						
				}
		}

		protected override void OnPlayerUnregistered ()
		{
				// Removes the same three handlers that were added at registration and drops the
				// clip references.
				if (_player != null) {
						// events
						_player.onWeaponShot -= OnWeaponShot;
						_player.onReloadingFinished -= OnReloadingFinished;
						_player.onReloadingStarted -= OnReloadStarted;
						
						mWeaponInventory.Clear();
						mCurrentWeapon = null;
				}
		}
}
