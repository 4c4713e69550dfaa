/*
 * Drives the weapon panel of the heads-up display: the ammo counter, the weapon icon, name and
 * ammo-type colour, and a reload animation. The animation slides a panel in from off-screen, then
 * fades the bullet sprites in a loop until it is stopped. That loop is driven by a coroutine and
 * the mIsPlayingReloadAnimation flag. The flag is cleared only by the outro coroutine or by
 * KillAllAnimationsAndResetLocation. Child widgets are found by name in Awake and on each call, so
 * the prefab must contain TotalAmmo, ReloadAnimation, WeaponTexture, WeaponName, WeaponColor and
 * BackPanel.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System;

public class HudAmmoClip : HudComponent
{
	/// <summary>
	/// Bullet sprites faded in sequence by the reload loop, ordered so the last entry fades first.
	/// </summary>
	public List<UISprite> mBullets;

	UIAnimation mOnShotAnimation;
	GameObject mReloadAnimation;
	/// <summary>
	/// Set by PlayReloadAnimation and cleared by the outro or KillAllAnimationsAndResetLocation.
	/// StopReloadAnimation(false) alone leaves it true.
	/// </summary>
	bool mIsPlayingReloadAnimation = false;
	UILabel mTotalAmmo;

	string mWeaponId;
	public string WeaponId
	{
		get { return mWeaponId; }
		set { mWeaponId = value; }
	}

	public bool PlayingReloadAnimation
	{
		get
		{
			return mIsPlayingReloadAnimation;
		}
	}

	/// <summary>
	/// Disabling the object stops the coroutines, so the panel is reset here rather than left
	/// mid-slide or half faded.
	/// </summary>
	void OnDisable()
	{
		KillAllAnimationsAndResetLocation();
	}

	/// <summary>
	/// Touches only direct children, not grandchildren. A child that has a label, a texture and a
	/// sprite gets all three alphas set. The blink tween on the weapon sprite is removed first so
	/// it does not keep changing that sprite's alpha.
	/// </summary>
	public void ToggleVisiblity(bool on)
	{
		StopBlinkingWeaponHUDForReload(on == true ? 1.0f : 0.0f);

		for (int kk = 0; kk < transform.childCount; kk++)
		{
			GameObject childObject = transform.GetChild(kk).gameObject;
			
			UILabel label = childObject.GetComponent<UILabel>();
			if (label != null)
			{
				label.color = Util.SetA(label.color, on == true ? 1.0f : 0.0f);
			}

			UITexture tex = childObject.GetComponent<UITexture>();
			if(tex != null)
			{
				tex.color = Util.SetA(tex.color, on == true ? 1.0f : 0.0f);
			}

			UISprite sprite = childObject.GetComponent<UISprite>();
			if(sprite != null)
			{
				sprite.color = Util.SetA(sprite.color, on == true ? 1.0f : 0.0f);
			}
		}
	}

	/// <summary>
	/// Same as ToggleVisiblity, but with any alpha value, for partial fades.
	/// </summary>
	public void SetVisiblity(float val)
	{
		StopBlinkingWeaponHUDForReload(val);

		for(int kk = 0; kk < transform.childCount; kk++)
		{
			GameObject childObject = transform.GetChild(kk).gameObject;

			UILabel label = childObject.GetComponent<UILabel>();
			if (label != null)
			{
				label.color = Util.SetA(label.color, val);
			}

			UITexture tex = childObject.GetComponent<UITexture>();
			if (tex != null)
			{
				tex.color = Util.SetA(tex.color, val);
			}

			UISprite sprite = childObject.GetComponent<UISprite>();
			if (sprite != null)
			{
				sprite.color = Util.SetA(sprite.color, val);
			}
		}
	}

	public void ToggleWeaponNameVisibility(bool on)
	{
		for (int kk = 0; kk < transform.childCount; kk++)
		{
			GameObject childObject = transform.GetChild(kk).gameObject;
			
			UILabel label = childObject.GetComponent<UILabel>();
			// Only a direct child named WeaponName that carries a UILabel is affected.
			if (label != null && label.transform.name == "WeaponName")
			{
				label.color = Util.SetA(label.color, on == true ? 1.0f : 0.0f);
			}
		}	
	}

	public void SetWeaponSprite(string spriteName)
	{
		Transform childTransform = transform.FindChild("WeaponTexture");
		// A null or empty name leaves the current sprite unchanged.
		if (!string.IsNullOrEmpty( spriteName ) && childTransform != null)
		{
			childTransform.gameObject.GetComponent<UISprite>().spriteName = spriteName;
		}
	}

	public UISprite GetWeaponSprite()
	{
		Transform childTransform = transform.FindChild("WeaponTexture");
		if (childTransform != null)
		{
			return childTransform.gameObject.GetComponent<UISprite>();
		}
		return null;
	}

    public void StartBlinkingWeaponHUDForReload()
	{
		UISprite weaponSprite = GetWeaponSprite();

		if (weaponSprite != null)
		{
			float durationTime = 0.5f;
            
			// Begin adds or reuses a TweenAlpha on the sprite. Its from and to are then
			// overridden, so the icon swings between full and half alpha, half a second each way,
			// until the tween is destroyed. With ignoreTimeScale false it follows Time.timeScale.
			TweenAlpha tweenAlpha = TweenAlpha.Begin(weaponSprite.gameObject, durationTime, 0.0f);
			tweenAlpha.style = UITweener.Style.PingPong;
			tweenAlpha.from = 1.0f;
			tweenAlpha.to = 0.5f;
			tweenAlpha.ignoreTimeScale = false;
			tweenAlpha.duration = durationTime;

			tweenAlpha.Play(true);
		}
	}

    public void StopBlinkingWeaponHUDForReload(float val)
    {
        UISprite weaponSprite = GetWeaponSprite();

        if (weaponSprite != null)
        {

			// Destroying the tween component is what ends the endless ping-pong started by
			// StartBlinkingWeaponHUDForReload.
			TweenAlpha tweenAlpha = weaponSprite.GetComponent<TweenAlpha>();

            if (tweenAlpha != null)
            {
                GameObject.Destroy(weaponSprite.GetComponent<TweenAlpha>());
                tweenAlpha = null;
            }

            Color col = weaponSprite.color;
            Util.SetA(col, val);
        }
    }

	public void SetWeaponName(string name)
	{
        Transform childTransform = transform.FindChild("WeaponName");
        if (childTransform != null)
        {
            childTransform.gameObject.GetComponent<UILabel>().text = name;
        }
    }

	public void SetWeaponColor(WeaponData.AmmoType ammotype, bool isSecondary = false)
	{
		string colorSpriteName = string.Empty;
		
		// With isSecondary true, or an ammo type not listed, the name stays empty and the else
		// branch only logs an error.
		if (!isSecondary)
		{
			switch (ammotype)
			{
				case WeaponData.AmmoType.ArmorPiercing: colorSpriteName = "ReloadAmmoColor"; break;				
				case WeaponData.AmmoType.Cannon: colorSpriteName = "ReloadAmmoColor"; break;
				case WeaponData.AmmoType.Cryo: colorSpriteName = "HE"; break;
				case WeaponData.AmmoType.Electric: colorSpriteName = "electric"; break;
				case WeaponData.AmmoType.Explosive: colorSpriteName = "HE"; break;
				case WeaponData.AmmoType.Grenade: colorSpriteName = "ReloadAmmoColor"; break;
				case WeaponData.AmmoType.Incendiary: colorSpriteName = "DU"; break;
				case WeaponData.AmmoType.Jacketed: colorSpriteName = "ReloadAmmoColor"; break;
				case WeaponData.AmmoType.Laser: colorSpriteName = "ReloadAmmoColor"; break;
				case WeaponData.AmmoType.Plasma: colorSpriteName = "Plasma"; break;
				case WeaponData.AmmoType.Railgun: colorSpriteName = "ReloadAmmoColor"; break;
				case WeaponData.AmmoType.Rocket: colorSpriteName = "ReloadAmmoColor"; break;
				case WeaponData.AmmoType.Tesla: colorSpriteName = "ReloadAmmoColor"; break;
				case WeaponData.AmmoType.EMP: colorSpriteName = "electric"; break;
				case WeaponData.AmmoType.DU: colorSpriteName = "DU"; break;
				case WeaponData.AmmoType.HEI: colorSpriteName = "HE"; break;
				case WeaponData.AmmoType.ELE: colorSpriteName = "electric"; break;
				case WeaponData.AmmoType.HV: colorSpriteName = "electric"; break;
				case WeaponData.AmmoType.PLM: colorSpriteName = "Plasma"; break;
				case WeaponData.AmmoType.PLP: colorSpriteName = "Plasma"; break;

			}
		}
		
		if (!string.IsNullOrEmpty( colorSpriteName ))
		{
			// Assumes a WeaponColor child exists. MakePixelPerfect then resizes the sprite to the
			// chosen sprite's size.
			UISprite colorSprite = transform.FindChild("WeaponColor").GetComponent<UISprite>();
			colorSprite.spriteName = colorSpriteName;
			colorSprite.MakePixelPerfect();
		}
		else
		{
			Debug.LogError("Could not find fire button sprite for the ammo type : " + ammotype);
		}
    }

	public void SetAmmoAndCapacity(int ammo, int capacity)
	{
		// Nothing is written until a player is registered, or while that player is in secondary
		// fire mode.
		if (_player != null && !_player.IsInSecondaryFireMode)
		{
			// Pads to at least three digits: 7 shows as "007", 1234 as "1234".
			mTotalAmmo.text = ammo.ToString("000");
		}
	}

	public void WeaponChanged(Weapon newWeapon)
	{
		int capacity = newWeapon.GetAmmoClipSize();
		int ammo = newWeapon.GetAmmoInClip();
		SetAmmoAndCapacity(ammo, capacity);
	}

	public void PlayReloadAnimation()
	{
		if (gameObject.activeInHierarchy)
		{
			// Stops any earlier reload or outro coroutine so two do not drive the same sprites at
			// once.
			StopAllCoroutines();
			mTotalAmmo.color = Color.red;
			mIsPlayingReloadAnimation = true;
			StartCoroutine(ReloadAnimation());
		}
	}

	IEnumerator ReloadAnimation()
	{
		float duration = 0.5f;

		UISprite[] sprites = mReloadAnimation.GetComponentsInChildren<UISprite>();
		for (int ii = 0; ii < sprites.Length; ii++)
		{
			UISprite s = sprites[ii];
			s.color = Util.SetA(s.color, 1.0f);
		}
		
		foreach (var b in mBullets)
		{
			b.color = Util.SetA(b.color, 0.0f);
		}
		
		// Slides the reload panel from x 800 to x 220 at y -80. KillAllAnimationsAndResetLocation
		// and the outro put it back at 800.
		TweenPosition tween = TweenPosition.Begin(mReloadAnimation, duration, new Vector3(220, -80, 0));
		tween.method = UITweener.Method.EaseIn;
		tween.style = UITweener.Style.Once;
		tween.from = new Vector3(800, -80, 0);
		tween.to = new Vector3(220, -80, 0);
		tween.ignoreTimeScale = false;
		tween.duration = duration;
		tween.Play(true);
	
		yield return new WaitForSeconds(duration);
		
		duration = 0.35f;
		// With 0.35 s per fade, each bullet starts 0.04375 s after the one before it.
		float interval = duration / 8.0f;
		float totalTime = 0.0f;
		
		while (mIsPlayingReloadAnimation)
		{
			totalTime = 0.0f;
			
			for (int ii = mBullets.Count - 1; ii >= 0; --ii)
			{
				TweenAlpha bullet = TweenAlpha.Begin(mBullets[ii].gameObject, duration, 0.0f);

				bullet.style = UITweener.Style.Once;
				bullet.from = 1.0f;
				bullet.to = 0.0f;
				bullet.ignoreTimeScale = false;
				bullet.duration = duration;
				// The last bullet gets delay 0 and the first gets the longest, so the fade runs
				// from the end of the list to the start.
				bullet.delay = interval * (mBullets.Count - ii - 1);
				
				// A running sum of each bullet's duration plus delay. For 8 bullets that is 8 ×
				// 0.35 + 0.04375 × 28 = 4.025 s before the next pass.
				totalTime = totalTime + bullet.duration + bullet.delay;
				
				bullet.Play(true);
			}
			
			yield return new WaitForSeconds(totalTime);
		}
	}

	public void StopReloadAnimation(bool playOutro)
	{	
		// The counter returns to white even when the object is inactive and no outro runs.
		mTotalAmmo.color = Color.white;		
        
		if (gameObject.activeInHierarchy)
		{			
			if (playOutro)
			{		    
				StartCoroutine(ReloadAnimationOutro());                
			}
		}
	}

	public void KillAllAnimationsAndResetLocation()
	{
		// The order matters: StopAllCoroutines also ends any outro just started, and the flag and
		// position are then reset directly.
		StopReloadAnimation(false);
		StopAllCoroutines();
		mIsPlayingReloadAnimation = false;
		if (mReloadAnimation != null)
		{
			mReloadAnimation.transform.localPosition = new Vector3(800, -80, 0);
		}

		// Restores full alpha on the direct children and removes the weapon-icon blink.
		SetVisiblity(1.0f);
	}

	IEnumerator ReloadAnimationOutro()
	{
		float duration = 0.2f;

		TweenAlpha tween = null;

		UISprite[] sprites  = mReloadAnimation.GetComponentsInChildren<UISprite>();
		for( int ii = 0; ii < sprites.Length; ii++)
		{
			UISprite s = sprites[ii];

			tween = TweenAlpha.Begin(s.gameObject, duration, 0.0f);
			tween.method = UITweener.Method.EaseIn;
			tween.style = UITweener.Style.Once;
			tween.to = 0.0f;
			tween.from = 1.0f;
			tween.ignoreTimeScale = false;
            tween.duration = duration;
            tween.Play(true);
		}

		yield return new WaitForSeconds(duration);

		// Here tween holds only the TweenAlpha made for the last sprite in the loop.
		if (tween != null)
		{
			Destroy(tween);
			tween = null;
		}
		
		// Bullet children under the reload panel lose their fade tweens and are left fully
		// transparent.
		var bullets = Util.FindCustomChildren(mReloadAnimation, delegate(GameObject o) 
                                              { return o.name.Contains("Bullet"); });
		foreach (var bullet in bullets)
		{
			var tweenAlpha = bullet.GetComponent<TweenAlpha>();
			Destroy(tweenAlpha);
			tweenAlpha = null;
			var oldColor = bullet.GetComponent<UISprite>().color;
			bullet.GetComponent<UISprite>().color = Util.SetA(oldColor, 0f);
		}
		mIsPlayingReloadAnimation = false;
		mReloadAnimation.transform.localPosition = new Vector3(800, -80, 0);
	}

	public override void OnLayout()
	{
	}

	void Awake()
	{
		mOnShotAnimation = gameObject.AddComponent<UIAnimationScaleRelative>()
			.Setup(1.2f, 1.0f, 0.0f, 0.2f, Interpolators.EasingType.Linear);
		// Keeps the animation component on the object after it finishes.
		mOnShotAnimation.destroyOnFinish = false;
		
		mTotalAmmo = transform.FindChild("TotalAmmo").GetComponent<UILabel>();
		mReloadAnimation = transform.FindChild("ReloadAnimation").gameObject;
	}

	public void RefreshAmmoAndCapacity()
	{
        // Reads _player directly, so a player must already be registered.
        int capacity = _player.inventory.weapon.GetAmmoClipSize();
        int ammo = _player.inventory.weapon.GetAmmoInClip();
        SetAmmoAndCapacity(ammo, capacity);
	}

	void SetWidgetColor(UIWidget widget, Color color)
	{
		// Saves and restores alpha so a recolour does not undo a current fade. A hidden widget
		// stays hidden.
		float alpha = widget.alpha;
		widget.color = color;
		widget.alpha = alpha;
	}

	public void SetColor(Color color)
	{
		SetWidgetColor(transform.FindChild("BackPanel").gameObject.GetComponent<UISprite>(), color);
		SetWidgetColor(transform.FindChild("WeaponName").gameObject.GetComponent<UILabel>(), color);
	}

	public Color GetColor()
	{
		return transform.FindChild("BackPanel").gameObject.GetComponent<UISprite>().color;
	}

	// Update is called once per frame
	void Update()
	{
	}
}
