/*
 * Drives the sniper scope HUD: it shows or hides the scope, borders and zoom button, swaps in the
 * reticle overlay for the current ammo type, and places the rocket lock-on marker over a target.
 * Awake finds every child by a fixed hierarchy path and subscribes to the damage event, so the
 * prefab layout must match those paths. The zoom button toggles a value between 0 and 1, plays a
 * sound and broadcasts the value through onZoomSliderChanged. Update passes the clamped value to
 * the aiming behaviour, but only while the scope is shown. The Arnold side-bar arrows are used
 * only when an Arnold or T800 costume was equipped at Awake, and the shot feedback hooks onto the
 * registered player's onWeaponShot.
 */
using UnityEngine;

public class HudSniper : HudComponent
{
    private GameObject mScopeObject;
    private UISprite mScopeSpriteBg;
    /// <summary>
    /// Alpha read from the prefab in Awake; SetScopeBgAlpha restores the borders and background to
    /// it for any ammo other than rocket.
    /// </summary>
    private float mScopeSpriteDefaultAlpha;
    
    private GameObject mBorderObject;
    private UISprite mScopeBdrLeft;
    private UISprite mScopeBdrTop;
    private UISprite mScopeBdrRight;
    private UISprite mScopeBdrBtm;

    // For Arnold sniper side bar animation left.
    private UIAnimation mAnimSideBarLeftArrow1;
    private UIAnimation mAnimSideBarLeftArrow2;
    private UIAnimation mAnimSideBarLeftArrow4;
    
    private GameObject mSniperFlashEffectObject;
    private GameObject mLockOnObject;
    private GameObject mLockOnPositionObject;
    private GameObject mRocketSightsObject;
    private GameObject mRocketSightsCircleObject;
    
    private UIBaseButton mZoomButton;
    private UISprite mZoomInSprite;
    private UISprite mZoomOutSprite;
    private UILabel mZoomAmountLabel;
    private UILabel mZoomLabel;
    private UILabel mZoomText;
    /// <summary>
    /// 0 means zoomed out and 1 zoomed in; the button only ever sets these two values.
    /// </summary>
    private float mCurrentZoomValue = 0.0f;
    
    private UIAnimation mOnShotAnimation;
    private UIAnimation mOnShotFlashEffect;

	/// <summary>
	/// Holds the last visibility set and also gates the aiming update in Update.
	/// </summary>
	private bool mCanShowScope = false;
	/// <summary>
	/// Ammo type from the last SetScopeVisibility call, used to dismiss its overlay before the new
	/// one is brought in.
	/// </summary>
	private WeaponData.AmmoType mAmmoType = WeaponData.AmmoType.None;
    /// <summary>
    /// Fixed at Awake from the equipped costume; the side-bar arrow fields are assigned only when
    /// this is true.
    /// </summary>
    private bool	playerIsArnold	=		false;

    private PlayerAimingBehaviour mPlayerAimingBehaviour;
    private ControlStateController mLockOnControl;
    private ControlStateController mRocketSightsControl;
    /// <summary>
    /// Target currently counted as in the rocket sights; non-null means the circle has already been
    /// scaled up.
    /// </summary>
    private GameObject mSniperSightsTarget;
    /// <summary>
    /// Last target passed to SetSniperLock, compared on the next call to detect a change of target.
    /// </summary>
    private GameObject mSniperLockOnTarget;
    /// <summary>
    /// Prefab scale of the circle group, the base that the sights tweens grow from (x1.2) and
    /// return to.
    /// </summary>
    private Vector3 mRocketSightsCircleScale;

    private GameObject mDUObject;
    private ControlStateController mDUControl;
    private GameObject mHEObject;
    private ControlStateController mHEControl;
    private GameObject mPlasmaObject;
    private ControlStateController mPlasmaControl;
    private GameObject mElectricObject;
    private ControlStateController mElectricControl;
    private GameObject mContactObject;
    private ControlStateController mContactControl;

    void Awake ()
    {
        // Read once, so a costume change made later is not reflected by this HUD.
        playerIsArnold = Main.Instance.PlayerInfo.costumes.GetEquippedCostumeData().IsArnold
                        || Main.Instance.PlayerInfo.costumes.GetEquippedCostumeData().IsT800;

        // Get a handle to the scope and its background sprite.
        mScopeObject = transform.FindChild("Scope/Center").gameObject;
        mScopeSpriteBg = Util.FindChild(mScopeObject, "Sprite (SniperScope)").gameObject.GetComponent<UISprite>();
        mScopeSpriteDefaultAlpha = mScopeSpriteBg.alpha;    // Get its default transparency. This will be used as a reference when we modify it.

        if (playerIsArnold)
        {
            // Access the left sniper sight side bar arrows.
            mAnimSideBarLeftArrow1 = Util.FindChild(mScopeObject, "SideBarLeft/SideBarLeftArrow1").gameObject.GetComponent<UIAnimation>();
            mAnimSideBarLeftArrow2 = Util.FindChild(mScopeObject, "SideBarLeft/SideBarLeftArrow2").gameObject.GetComponent<UIAnimation>();
            mAnimSideBarLeftArrow4 = Util.FindChild(mScopeObject, "SideBarLeft/SideBarLeftArrow4").gameObject.GetComponent<UIAnimation>();
        }

        // Get a handle to the scope borders.
        mBorderObject = transform.FindChild("Scope/Borders").gameObject;
        mScopeBdrLeft = Util.FindChild(mBorderObject, "Left").gameObject.GetComponent<UISprite>();
        mScopeBdrRight = Util.FindChild(mBorderObject, "Right").gameObject.GetComponent<UISprite>();
        mScopeBdrTop = Util.FindChild(mBorderObject, "Top").gameObject.GetComponent<UISprite>();
        mScopeBdrBtm = Util.FindChild(mBorderObject, "Bottom").gameObject.GetComponent<UISprite>();
        
        // Get a handle to the zoom button and its components.
        mZoomButton = transform.FindChild("ZoomButton").gameObject.GetComponent<UIBaseButton>();
        mZoomInSprite = transform.FindChild("ZoomButton/ZoomIn").gameObject.GetComponent<UISprite>();
        mZoomOutSprite = transform.FindChild("ZoomButton/ZoomOut").gameObject.GetComponent<UISprite>();
        mZoomAmountLabel = transform.FindChild("ZoomAmnt").gameObject.GetComponent<UILabel>();
        mZoomLabel = transform.FindChild("Label").gameObject.GetComponent<UILabel>();
        mZoomText = transform.FindChild("X").gameObject.GetComponent<UILabel>();
        
        mSniperFlashEffectObject = transform.FindChild("Scope/Center/FlashEffect").gameObject;
        mLockOnObject = transform.FindChild("Scope/Center/rocket_LockOn").gameObject;
        mLockOnPositionObject = transform.FindChild("Scope/Center/rocket_LockOn/LockOnPosition").gameObject;
        mRocketSightsObject = transform.FindChild("Scope/Center/rocket_sights").gameObject;
        mRocketSightsCircleObject = transform.FindChild("Scope/Center/rocket_sights/CircleGroup").gameObject;
        
        mDUObject = transform.FindChild("Scope/Center/du").gameObject;
        mHEObject = transform.FindChild("Scope/Center/he").gameObject;
        mPlasmaObject = transform.FindChild("Scope/Center/plasma").gameObject;
        mElectricObject = transform.FindChild("Scope/Center/electric").gameObject;
        mContactObject = transform.FindChild("Scope/Center/contact").gameObject;
        
        // Kick animation on the HUD object itself; destroyOnFinish is turned off so the component
        // survives and OnWeaponShot can replay it on every shot.
        mOnShotAnimation = gameObject.AddComponent<UIAnimationScaleRelative>().Setup(1.20f, 1.00f, 0.0f, 0.2f, Interpolators.EasingType.Linear);
        mOnShotAnimation.destroyOnFinish = false;
        
        // Flash overlay alpha animation from 0.75 towards 0 with cubic ease-out, also kept alive
        // for replay.
        mOnShotFlashEffect = mSniperFlashEffectObject.AddComponent<UIAnimationAlpha>().Setup(0.75f, 0.0f, 0.0f, 0.2f, Interpolators.EasingType.CubicOut);
        mOnShotFlashEffect.destroyOnFinish = false;
        
        // Paired with the removal in OnDestroy.
        Main.Instance.Events.onDamage += OnDamage;
        mZoomButton.onClick = OnSniperZoomButtonPress;
        
        // Created per HUD and exposed through AimingBehaviour; it receives Update calls only while
        // the scope is shown.
        mPlayerAimingBehaviour = new PlayerAimingBehaviour();
        
        mLockOnControl = mLockOnObject.GetComponent<ControlStateController> ();
        mRocketSightsControl = mRocketSightsObject.GetComponent<ControlStateController> ();
        // Cached before any tween touches the circle, so later tweens have a stable base scale.
        mRocketSightsCircleScale = mRocketSightsCircleObject.transform.localScale;
        
        mDUControl = mDUObject.GetComponent<ControlStateController> ();
        mHEControl = mHEObject.GetComponent<ControlStateController> ();
        mPlasmaControl = mPlasmaObject.GetComponent<ControlStateController> ();
        mElectricControl = mElectricObject.GetComponent<ControlStateController> ();
        mContactControl = mContactObject.GetComponent<ControlStateController> ();
        
        // Starts zoomed out, so the button shows the zoom-in sprite and the amount label reads 2.
        ResetSniperZoomSlider();

        mZoomLabel.text = Singleton<HdLocalizationManager>.Instance.Localize ("loc_zoom");
        mZoomText.text = "x";
    }
    
    private void OnDestroy()
    {
        // Main may already be gone during teardown, so the unsubscribe is skipped in that case.
        if (Main.Exists)
        {
            Main.Instance.Events.onDamage -= OnDamage;
        }
    }
    
    void Start ()
    {
        // Hides the scope and dismisses every ammo overlay.
        SetScopeVisibility (false);
        
        // With no earlier lock target, this only records null as the current target.
        SetSniperLock (null, 0);
    }
    
    private void ResetSniperZoomSlider()
    {
        mCurrentZoomValue = 0.0f;
        UpdateZoomButtonSprite();
    }
    
    /// <summary>
    /// Any value above 0 counts as zoomed. At 0 the zoom-in sprite is opaque, zoom-out is
    /// transparent and the label reads 2; at 1 it is the reverse and the label reads 1.
    /// </summary>
    void UpdateZoomButtonSprite()
    {
        mZoomInSprite.alpha = (mCurrentZoomValue <= 0.0f) ? 1.0f : 0.0f;
        mZoomOutSprite.alpha = (mCurrentZoomValue > 0.0f) ? 1.0f : 0.0f;
        mZoomAmountLabel.text = (mCurrentZoomValue <= 0.0f) ? "2" : "1";
    }
    
    public override void OnLayout ()
    {
        
    }
    
    public PlayerAimingBehaviour AimingBehaviour
    {
        get { return mPlayerAimingBehaviour; }
    }
    
    private void OnDamage (Character damager, Character victim, DamageInfo info)
    {
    }
    public Transform ZoomBarThumb
    {
        get { return mZoomButton.transform; }
    }
    
    public bool ScopeVisible
    {
        get { return mCanShowScope; }
        set
        { 
            mCanShowScope = value;
        }
    }
    
    private void OnSniperZoomSliderValueChange (float val)
    {
        Main.Instance.Events.onZoomSliderChanged.Invoke (val);
    }

    /// <summary>
    /// Toggles the zoom: a value at or below 0 becomes 1 with the scope-on sound, and anything else
    /// becomes 0 with scope-off. Listeners on onZoomSliderChanged then receive the new value.
    /// </summary>
    private void OnSniperZoomButtonPress()
    {
        if (mCurrentZoomValue <= 0.0f) 
        {
            mCurrentZoomValue = 1;
            Scene.EffectsManager.PlayCachedSound ("P_Scope_on", transform.position);
        }
        else
        {
            mCurrentZoomValue = 0;
            Scene.EffectsManager.PlayCachedSound ("P_Scope_off", transform.position);
        }
        
        UpdateZoomButtonSprite();
        Main.Instance.Events.onZoomSliderChanged.Invoke (mCurrentZoomValue);
    }
    
    /// <summary>
    /// The clamp keeps the value within 0..1 for the aiming behaviour.
    /// </summary>
    public float GetSniperZoomValue ()
    {
        return Mathf.Clamp(mCurrentZoomValue, 0 , 1);
    }
    
    /// <summary>
    /// AmmoType.None falls into the default branches, so showing through this overload brings in
    /// the DU overlay.
    /// </summary>
    public void SetScopeVisibility (bool visible)
    {
        SetScopeVisibility (visible, WeaponData.AmmoType.None);
    }
    
    /// <summary>
    /// The button, amount label, caption and "x" label are toggled together.
    /// </summary>
    void SetZoomButtonVisibility (bool visible)
    {
        mZoomButton.gameObject.SetActive (visible);
        mZoomAmountLabel.gameObject.SetActive (visible);
        mZoomLabel.gameObject.SetActive (visible);
        mZoomText.gameObject.SetActive (visible);
    }
    
    /// <summary>
    /// Rocket ammo uses a fixed alpha of 100/255 (about 0.39) on the background and all four
    /// borders; any other ammo uses the default alpha read in Awake.
    /// </summary>
    void SetScopeBgAlpha (WeaponData.AmmoType ammoType)
    {
        float alpha;
        
        if (ammoType == WeaponData.AmmoType.Rocket)
        {
            alpha = 100.0f / 255.0f;
        }
        else
        {
            alpha = mScopeSpriteDefaultAlpha;
        }

        mScopeBdrLeft.alpha = alpha;
        mScopeBdrRight.alpha = alpha;
        mScopeBdrTop.alpha = alpha;
        mScopeBdrBtm.alpha = alpha;

        mScopeSpriteBg.alpha = alpha;
    }

    /// <summary>
    /// Does nothing unless the Arnold flag was set in Awake, since the arrow fields are only
    /// assigned then. Play is called only on arrows not already playing, and Stop only on arrows
    /// that are playing.
    /// </summary>
    public void PlayArnoldSideBarAnimLeft(bool flagPlay = true)
    {
        if (playerIsArnold)
        {
            if (flagPlay)
            {
                // Play the animations.
                if (!mAnimSideBarLeftArrow1.isPlaying) mAnimSideBarLeftArrow1.Play();
                if (!mAnimSideBarLeftArrow2.isPlaying) mAnimSideBarLeftArrow2.Play();
                if (!mAnimSideBarLeftArrow4.isPlaying) mAnimSideBarLeftArrow4.Play();
            }
            else
            {
                // Stop the animations.
                if (mAnimSideBarLeftArrow1.isPlaying) mAnimSideBarLeftArrow1.Stop();
                if (mAnimSideBarLeftArrow2.isPlaying) mAnimSideBarLeftArrow2.Stop();
                if (mAnimSideBarLeftArrow4.isPlaying) mAnimSideBarLeftArrow4.Stop();
            }
        }
    }
    
    /// <summary>
    /// The overlay swap runs only when showing and either the ammo type changed or the scope was
    /// hidden before. It dismisses the previous type's overlay and then brings in the new one.
    /// Hiding dismisses the rocket, DU, HE, plasma and electric overlays immediately instead.
    /// </summary>
    public void SetScopeVisibility (bool visible, WeaponData.AmmoType ammoType)
    {
        // Captured before it is overwritten, so re-showing with the same ammo still replays the
        // overlay BringIn.
        bool wasShown = mCanShowScope;
        mCanShowScope = visible;
        mScopeObject.SetActive(mCanShowScope);
        mBorderObject.SetActive (mCanShowScope);
        
        // False only when a player with an inventory holds a weapon exclusive to Arnold; a null
        // player or inventory leaves the button usable.
        bool playerCanUseZoomButton = !(_player != null && _player.inventory != null
                                    && _player.inventory.weapon.data.exclusiveTo == WeaponData.Exclusivity.Arnold);
        
        // The zoom button is also hidden while the player is in secondary fire mode.
        SetZoomButtonVisibility (mCanShowScope && !_player.IsInSecondaryFireMode && playerCanUseZoomButton);

        if (playerIsArnold)
        {
            // Set the transparency of for the rocket ammo sniper sight.
            SetScopeBgAlpha(ammoType);

            // If the player is arnold, make the side bar of the sniping sight animate.
            PlayArnoldSideBarAnimLeft(mCanShowScope);
        }
        
        if (mCanShowScope)
        {
            if (mAmmoType != ammoType || !wasShown)
            {
                // Dismisses the previous ammo's overlay. Incendiary and HEI share the HE overlay;
                // Plasma, PLM and PLP share the plasma one; Electric, EMP, ELE and HV share the
                // electric one; every other type, None included, uses DU.
                switch (mAmmoType)
                {
                case WeaponData.AmmoType.Rocket:
                    mRocketSightsControl.Dismiss();
                    break;
                case WeaponData.AmmoType.Incendiary:
                case WeaponData.AmmoType.HEI:
                    mHEControl.Dismiss();
                    break;
                case WeaponData.AmmoType.Plasma:
                case WeaponData.AmmoType.PLM:
                case WeaponData.AmmoType.PLP:
                    mPlasmaControl.Dismiss();
                    break;
                case WeaponData.AmmoType.Electric:
                case WeaponData.AmmoType.EMP:
                case WeaponData.AmmoType.ELE:
                case WeaponData.AmmoType.HV:
                    mElectricControl.Dismiss();
                    break;
                default:
                    mDUControl.Dismiss();
                    break;
                }
                
                // Uses the same grouping for the new type; for example, switching from HEI to EMP
                // dismisses the HE overlay and brings in the electric one.
                switch (ammoType)
                {
                case WeaponData.AmmoType.Rocket:
                    mRocketSightsControl.BringIn();
                    break;
                case WeaponData.AmmoType.Incendiary:
                case WeaponData.AmmoType.HEI:
                    mHEControl.BringIn();
                    break;
                case WeaponData.AmmoType.Plasma:
                case WeaponData.AmmoType.PLM:
                case WeaponData.AmmoType.PLP:
                    mPlasmaControl.BringIn();
                    break;
                case WeaponData.AmmoType.Electric:
                case WeaponData.AmmoType.EMP:
                case WeaponData.AmmoType.ELE:
                case WeaponData.AmmoType.HV:
                    mElectricControl.BringIn();
                    break;
                default:
                    mDUControl.BringIn();
                    break;
                }
            }
        }
        else
        {
            mRocketSightsControl.DismissImmediate();
            mDUControl.DismissImmediate();
            mHEControl.DismissImmediate();
            mPlasmaControl.DismissImmediate();
            mElectricControl.DismissImmediate();
        }

        // The held weapon model is hidden while the scope shows and shown again when it hides,
        // except while reloading or for robot players.
        if (Scene.Exists () && Scene.Player != null && !Scene.Player.IsReloading () && !Scene.Player.isRobot)
        {
            Scene.Player.humanWeapon.ShowWeapon (!visible);
        }

        // The scene is notified only when the scope hides, not when it shows.
        if (!visible && Scene.Exists ()) 
        {
            Scene.inst.OnPlayerScopeVisibilityChanged (visible);
        }

        // Recorded last so that the next call compares against this call's ammo.
        mAmmoType = ammoType;

        // Robot players also get terminator vision toggled along with the scope.
        if (_player != null && _player.isRobot)
        {
            Scene.PostEffects.EnableTerminatorVision (visible);
        }

    }
    
    /// <summary>
    /// Acts only while the rocket sights overlay is Active. The first non-null target tweens the
    /// circle to 1.2x its base scale over 0.2 s, and further targets are ignored until a null
    /// clears it. A null tweens the circle back to base over 0.1 s. If the sights are not Active, a
    /// non-null target is not recorded.
    /// </summary>
    public void SetSniperInSights (GameObject target)
    {
        if (target != null)
        {
            if (mSniperSightsTarget == null && mRocketSightsControl.State == ControlStateController.ControlState.Active)
            {
                Vector3 scaleTo = mRocketSightsCircleScale * 1.2f;
                float timeFactor = 0.2f;

                TweenScale tb = TweenScale.Begin (mRocketSightsCircleObject.gameObject, timeFactor, scaleTo);
                tb.to = scaleTo;
                // Starting from the current scale lets a tween that was interrupted midway
                // continue from where it is.
                tb.from = mRocketSightsCircleObject.transform.localScale;
                tb.method = UITweener.Method.Linear;
                tb.ignoreTimeScale = false;
                
                mSniperSightsTarget = target;
            }
        }
        else
        {
            if (mRocketSightsControl.State == ControlStateController.ControlState.Active)
            {
                Vector3 scaleTo = mRocketSightsCircleScale;
                float timeFactor = 0.1f;

                TweenScale tb = TweenScale.Begin (mRocketSightsCircleObject.gameObject, timeFactor, scaleTo);
                tb.to = scaleTo;
                tb.from = mRocketSightsCircleObject.transform.localScale;
                tb.method = UITweener.Method.Linear;
                tb.ignoreTimeScale = false;
            }
            
            mSniperSightsTarget = null;
        }
    }
    
    /// <summary>
    /// Projects the target point, raised by height on Y, from the game camera into screen space and
    /// back into UI world space, keeping the marker's own z. A different target forces an immediate
    /// dismiss so the marker replays BringIn. The same target is brought in only if it is neither
    /// Active nor already coming in. A null target dismisses the marker only if something was
    /// locked.
    /// </summary>
    public void SetSniperLock (GameObject target, float height)
    {
        if (target != null)
        {
            Vector3 worldPos = target.gameObject.transform.position;
            worldPos.y += height;
            Vector3 screenPos = Scene.Camera.camera.WorldToScreenPoint (worldPos);
            // Screen z is zeroed before unprojecting through the UI camera, and the marker's real
            // depth is restored just below.
            screenPos.z = 0;
            
            Vector3 ret = UICamera.currentCamera.ScreenToWorldPoint (screenPos);
            ret.z = mLockOnPositionObject.transform.position.z;
            
            mLockOnPositionObject.transform.position = ret;
            
            if(mSniperLockOnTarget != target)
                mLockOnControl.DismissImmediate();
            
            if (mLockOnControl.State != ControlStateController.ControlState.Active && mLockOnControl.State != ControlStateController.ControlState.BringIn)
            {
                mLockOnControl.BringIn ();
            }
        }
        else
        {
            if (mSniperLockOnTarget != null)
            {
                mLockOnControl.DismissImmediate();
            }
        }
        // Stored on every call, including null.
        mSniperLockOnTarget = target;
    }
    
    /// <summary>
    /// SetScopeVisibility never dismisses this contact overlay.
    /// </summary>
    public void SniperMadeContact ()
    {
        mContactControl.BringIn ();
    }
    public bool IsFlashEffectPlaying ()
    {
        return mOnShotFlashEffect.isPlaying;
    }
    
    void Update ()
    {
        // Without a registered player there is no aiming update.
        if (_player == null)
        {
            return;
        }
        
        if (mCanShowScope)
        {
            // Aiming follows the zoom value only while the scope is shown.
            mPlayerAimingBehaviour.Update (GetSniperZoomValue ());
        }
    }
    
    private void OnWeaponShot (Character c)
    {
        // Both animations were kept alive in Awake, so they can be forced to play again on every
        // shot.
        mOnShotAnimation.ForcePlay ();
        mOnShotFlashEffect.ForcePlay ();
    }
    
    /// <summary>
    /// Hooks shot feedback to the new player and resets zoom to 0 without raising
    /// onZoomSliderChanged.
    /// </summary>
    protected override void OnPlayerRegistered ()
    {
        if (_player != null)
        {
            _player.onWeaponShot += OnWeaponShot;
        }
        ResetSniperZoomSlider();
    }
    
    /// <summary>
    /// Unhooks from the same player so shot feedback stops for it.
    /// </summary>
    protected override void OnPlayerUnregistered ()
    {
        if (_player != null)
        {
            _player.onWeaponShot -= OnWeaponShot;
        }
    }
    
}
