/*
 * Drives two in-game HUD pieces: a crosshair that follows an auto-snapped aim point, turns red and
 * kicks outward when the player fires, and a damage-feedback layer that flashes corner and edge
 * indicators when the player is hit. HudCrossHair subscribes to the global damage event in Awake
 * and to the player's shot and cover events when the player is registered. OnWeaponShot and
 * OnAimAtTarget start the color and arrow timers, and Update counts them down and repaints every
 * frame. LateUpdate computes the snapped viewport point, and the next Update turns it into a pixel
 * offset using the screen size that OnLayout stored. HudDamageFeedback listens to the player's
 * damage event, posts localized alerts through the HudInfo passed to Init, and plays alpha fades
 * chosen from where the damage source lands in the viewport.
 */
using System;
using UnityEngine;

public class HudCrossHair : HudComponent
{
    /// <summary>
    /// Upper bound in seconds for arrowShowTimer in OnWeaponShot, which uses 1/rateOfFire capped
    /// here: a rate of 1 gives 1 s, capped to 0.5 s, while a rate of 4 gives 0.25 s.
    /// </summary>
    private const float arrowShowTimeMax = 0.5f;

    private UISprite mCrossHairTop;
    private UISprite mCrossHairRight;
    private UISprite mCrossHairBottom;
    private UISprite mCrossHairLeft;
    private UISprite mSecondaryCrossHair;
    private UISprite mCrossHairCenter;
    private UISprite mArrowLeftTop;
    private UISprite mArrowRightTop;
    private UISprite mArrowLeftBottom;
    private UISprite mArrowRightBottom;
    private UISprite mShortLeftTop;
    private UISprite mShortRightTop;
    private UISprite mShortLeftBottom;
    private UISprite mShortRightBottom;
    /// <summary>
    /// The D sprites are the short-range pieces that move in AnimateCrossHair, and
    /// SetCrossHairColor paints them a darkened variant; the plain short sprites only get the full
    /// color.
    /// </summary>
    private UISprite mShortLeftTopD;
    private UISprite mShortRightTopD;
    private UISprite mShortLeftBottomD;
    private UISprite mShortRightBottomD;

    /// <summary>
    /// Viewport coordinates in the 0..1 range, with (0.5, 0.5) when nothing is snapped; written by
    /// AutoSnapUpdate in LateUpdate and read by Update.
    /// </summary>
    private Vector2 _sightViewportPosition = Vector2.zero;
    /// <summary>
    /// Squared viewport distance from the screen centre within which an enemy is snapped to: 0.005
    /// is a radius of about 0.0707 of the viewport.
    /// </summary>
    public float autoSnapSqrDist = 0.005f;
    /// <summary>
    /// Multiplies the snap threshold for humans in cover: 0.25 on the squared value halves the
    /// radius, to about 0.035.
    /// </summary>
    public float autoSnapInCoverSqrFactor = 0.25f;
    /// <summary>
    /// The current target's squared distance is divided by this factor squared, so a value above 1
    /// keeps it snapped further out; at 2 it holds to twice the radius, and at 1.0 there is no
    /// extra hold.
    /// </summary>
    public float autoSnapExitFactor = 1.0f;
    public float autoSnapSightDamping = 10.0f;
    private Transform _aim;
    /// <summary>
    /// Set only in OnLayout, with z at 0 so that Vector3.Scale drops depth; until then it is zero
    /// and the aim offset in Update stays zero.
    /// </summary>
    private Vector3 _screenSize;
    private Vector4 _sharpness;
    private Vector4 _threshold;
    /// <summary>
    /// Enemy snapped in the previous LateUpdate, compared in AutoSnapUpdate to give that enemy the
    /// exit-factor advantage.
    /// </summary>
    private GameObject _snappedTarget;
    /// <summary>
    /// Played from OnDamage and only restarted when it has finished playing.
    /// </summary>
    private UIAnimationList _onHitAnimations = new UIAnimationList(4);
    /// <summary>
    /// Seconds left in the red "on target" window: set to 0.15–0.35 by SwitchOnCrossHairColor,
    /// counted down in Update, and also required by CanShowArrows.
    /// </summary>
    private float mCrossHairColorSwitchTimer;
    /// <summary>
    /// Written by OnAimAtTarget and read by OnWeaponShot to decide whether a shot shows the hit
    /// arrows.
    /// </summary>
    private bool aimingAtEnemy;
    private bool aimingAtDestructible;
    /// <summary>
    /// Seconds the arrows stay up after a qualifying shot; when it reaches zero, Update hides them.
    /// </summary>
    private float arrowShowTimer;

    // animations
    UIAnimationMoveAbsolute mCrossHairTopAnim;
    UIAnimationMoveAbsolute mCrossHairRightAnim;
    UIAnimationMoveAbsolute mCrossHairBottomAnim;
    UIAnimationMoveAbsolute mCrossHairLeftAnim;

    UIAnimationScaleAbsolute mCrossHairScaleAnimTop;
    UIAnimationScaleAbsolute mCrossHairScaleAnimRight;
    UIAnimationScaleAbsolute mCrossHairScaleAnimBottom;
    UIAnimationScaleAbsolute mCrossHairScaleAnimLeft;
    
    UIAnimationMoveAbsolute mShortAnimLeftTop;
    UIAnimationMoveAbsolute mShortAnimRightTop;
    UIAnimationMoveAbsolute mShortAnimLeftBottom;
    UIAnimationMoveAbsolute mShortAnimRightBottom;

    UIAnimationMoveAbsolute mArrowAnimLeftTop;
    UIAnimationMoveAbsolute mArrowAnimLeftBottom;
    UIAnimationMoveAbsolute mArrowAnimRightTop;
    UIAnimationMoveAbsolute mArrowAnimRightBottom;

    public Vector2 GetSightViewportPosition()
    {
        return _sightViewportPosition;
    }

    private void Awake()
    {
        // Every crosshair part except the secondary crosshair is looked up under the Aim
        // transform, which Update moves and ChangeAimSize scales.
        Util.GetComponent(this, ref _aim, "Aim");
        Util.GetComponent(_aim, ref mCrossHairTop, "Top");
        Util.GetComponent(_aim, ref mCrossHairRight, "Right");
        Util.GetComponent(_aim, ref mCrossHairBottom, "Bottom");
        Util.GetComponent(_aim, ref mCrossHairLeft, "Left");
        Util.GetComponent(_aim, ref mCrossHairCenter, "Cross2");
        Util.GetComponent(_aim, ref mArrowLeftBottom, "ArrowLeftBottom");
        Util.GetComponent(_aim, ref mArrowLeftTop, "ArrowLeftTop");
        Util.GetComponent(_aim, ref mArrowRightBottom, "ArrowRightBottom");
        Util.GetComponent(_aim, ref mArrowRightTop, "ArrowRightTop");
        Util.GetComponent(_aim, ref mShortLeftBottom, "ShortLeftBottom");
        Util.GetComponent(_aim, ref mShortLeftBottomD, "ShortLeftBottomD");
        Util.GetComponent(_aim, ref mShortLeftTop, "ShortLeftTop");
        Util.GetComponent(_aim, ref mShortLeftTopD, "ShortLeftTopD");
        Util.GetComponent(_aim, ref mShortRightBottom, "ShortRightBottom");
        Util.GetComponent(_aim, ref mShortRightBottomD, "ShortRightBottomD");
        Util.GetComponent(_aim, ref mShortRightTop, "ShortRightTop");
        Util.GetComponent(_aim, ref mShortRightTopD, "ShortRightTopD");

        Util.GetComponent(this, ref mSecondaryCrossHair, "Secondary");

        // Paired with the unsubscribe in OnDestroy.
        Main.Instance.Events.onDamage += OnDamage;

        // animations
        mCrossHairTopAnim = mCrossHairTop.gameObject.AddComponent<UIAnimationMoveAbsolute>();
        mCrossHairTopAnim.destroyOnFinish = false;
        mCrossHairRightAnim = mCrossHairRight.gameObject.AddComponent<UIAnimationMoveAbsolute>();
        mCrossHairRightAnim.destroyOnFinish = false;
        mCrossHairBottomAnim = mCrossHairBottom.gameObject.AddComponent<UIAnimationMoveAbsolute>();
        mCrossHairBottomAnim.destroyOnFinish = false;
        mCrossHairLeftAnim = mCrossHairLeft.gameObject.AddComponent<UIAnimationMoveAbsolute>();
        mCrossHairLeftAnim.destroyOnFinish = false;

        mCrossHairScaleAnimTop = mCrossHairTop.gameObject.AddComponent<UIAnimationScaleAbsolute>();
        mCrossHairScaleAnimTop.destroyOnFinish = false;
        mCrossHairScaleAnimRight = mCrossHairRight.gameObject.AddComponent<UIAnimationScaleAbsolute>();
        mCrossHairScaleAnimRight.destroyOnFinish = false;
        mCrossHairScaleAnimBottom = mCrossHairBottom.gameObject.AddComponent<UIAnimationScaleAbsolute>();
        mCrossHairScaleAnimBottom.destroyOnFinish = false;
        mCrossHairScaleAnimLeft = mCrossHairLeft.gameObject.AddComponent<UIAnimationScaleAbsolute>();
        mCrossHairScaleAnimLeft.destroyOnFinish = false;

        // The short-range move animations go on the D sprites only, so only those pieces slide in.
        mShortAnimLeftBottom = mShortLeftBottomD.gameObject.AddComponent<UIAnimationMoveAbsolute>();
        mShortAnimLeftBottom.destroyOnFinish = false;
        mShortAnimLeftTop = mShortLeftTopD.gameObject.AddComponent<UIAnimationMoveAbsolute>();
        mShortAnimLeftTop.destroyOnFinish = false;
        mShortAnimRightBottom = mShortRightBottomD.gameObject.AddComponent<UIAnimationMoveAbsolute>();
        mShortAnimRightBottom.destroyOnFinish = false;
        mShortAnimRightTop = mShortRightTopD.gameObject.AddComponent<UIAnimationMoveAbsolute>();
        mShortAnimRightTop.destroyOnFinish = false;

        mArrowAnimLeftBottom = mArrowLeftBottom.gameObject.AddComponent<UIAnimationMoveAbsolute>();
        mArrowAnimLeftBottom.destroyOnFinish = false;
        mArrowAnimLeftTop = mArrowLeftTop.gameObject.AddComponent<UIAnimationMoveAbsolute>();
        mArrowAnimLeftTop.destroyOnFinish = false;
        mArrowAnimRightBottom = mArrowRightBottom.gameObject.AddComponent<UIAnimationMoveAbsolute>();
        mArrowAnimRightBottom.destroyOnFinish = false;
        mArrowAnimRightTop = mArrowRightTop.gameObject.AddComponent<UIAnimationMoveAbsolute>();
        mArrowAnimRightTop.destroyOnFinish = false;

        // Hides all four arrows at start; because `on` is false, CanShowArrows is short-circuited
        // and _player is not read here.
        EnableArrows(false);
    }

    private void OnDestroy()
    {
        // The unsubscribe is skipped when Main no longer exists, so Main.Instance is not reached
        // for then.
        if (Main.Exists)
        {
            Main.Instance.Events.onDamage -= OnDamage;
        }
    }

    public override void OnLayout()
    {
        _screenSize = new Vector3(UIUtil.ScreenWidth(), UIUtil.ScreenHeight(), 0);
    }

    /// <summary>
    /// Enemy wins over destructible if both flags are set. Either of those restarts the red window,
    /// while a friend or no target only clears the flags and lets the current red window run out on
    /// its own.
    /// </summary>
    public void OnAimAtTarget(bool isTargetEnemy, bool isTargetDestructible, bool isTargetFriend)
    {
        if (isTargetEnemy)
        {
            SwitchOnCrossHairColor();
            aimingAtEnemy = true;
            aimingAtDestructible = false;
        }
        else if (isTargetDestructible)
        {
            SwitchOnCrossHairColor();
            aimingAtEnemy = false;
            aimingAtDestructible = true;
        }
        else if (isTargetFriend)
        {
            aimingAtEnemy = false;
            aimingAtDestructible = false;
        }
        else
        {
            aimingAtEnemy = false;
            aimingAtDestructible = false;
        }
    }

    /// <summary>
    /// All four conditions must hold: not in secondary fire mode, covered out, red window running,
    /// and no sniper equipped.
    /// </summary>
    private bool CanShowArrows() {
        return !_player.IsInSecondaryFireMode
               && _player.IsCoveredOut()
               && mCrossHairColorSwitchTimer > 0
               && !_player.HasEquippedSniper();
    }

    private void EnableArrows(bool on) {
        var enable = on && CanShowArrows();
        // The lower-left arrow's alpha stands in for all four, since they are always set together,
        // so AnimateArrows runs only on the hidden-to-shown change and not on every call.
        var animationJustStarted = enable && mArrowLeftBottom.alpha == 0;
        mArrowLeftBottom.alpha = enable ? 1f : 0f;
        mArrowLeftTop.alpha = enable ? 1f : 0f;
        mArrowRightBottom.alpha = enable ? 1f : 0f;
        mArrowRightTop.alpha = enable ? 1f : 0f;

        if (animationJustStarted) {
            AnimateArrows();
        }
    }

    private void AnimateArrows() {
    }

    /// <summary>
    /// Called every frame from Update and repaints only the sprite set that matches the current
    /// weapon's range; with no weapon the colors stay as they were.
    /// </summary>
    private void SetCrossHairColor(bool inSight) {
        var weapon = _player.inventory.weapon;
        if (weapon == null)
        {
            return;
        }

        var c = !inSight ? Color.white : Color.red;

        if (weapon.data.GetRange() == WeaponData.RangeType.Short) {
            // Halfway to black: white becomes (0.5, 0.5, 0.5) and red becomes (0.5, 0, 0), with
            // alpha staying 1.
            var inactiveColorD = Color.Lerp(Color.white, Color.black, 0.5f);
            var activeColorD = Color.Lerp(Color.red, Color.black, 0.5f);

            mShortLeftBottom.color = c;
            mShortLeftBottomD.color = !inSight ? inactiveColorD : activeColorD;
            mShortLeftTop.color = c;
            mShortLeftTopD.color = !inSight ? inactiveColorD : activeColorD;
            mShortRightBottom.color = c;
            mShortRightBottomD.color = !inSight ? inactiveColorD : activeColorD;
            mShortRightTop.color = c;
            mShortRightTopD.color = !inSight ? inactiveColorD : activeColorD;

        } else {

            mCrossHairTop.color = c;
            mCrossHairRight.color = c;
            mCrossHairBottom.color = c;
            mCrossHairLeft.color = c;
            mCrossHairCenter.color = c;
        }
    }

    private void OnDamage(Character damager, Character victim, DamageInfo info)
    {
        // Reacts to any damage dealt by a Player, but only while the primary long crosshair is
        // active and the hit animation is not already playing.
        if (damager is Player && mCrossHairTop.gameObject.activeSelf && !_onHitAnimations.IsPlaying())
        {
            _onHitAnimations.Play();
        }
    }

    /// <summary>
    /// Picks the enemy nearest the screen centre within the snap radius, or the centre itself. For
    /// example, an enemy at viewport (0.55, 0.52) is 0.0025 + 0.0004 = 0.0029 away squared, under
    /// 0.005, so it is snapped; the same enemy in cover faces 0.00125 and is not. With AutoSnap
    /// off, the result is the centre and no target.
    /// </summary>
    private void AutoSnapUpdate()
    {
        Vector2 screenMid = new Vector2(0.5f, 0.5f);
        Vector2 closest = screenMid;
        GameObject closestEnemy = null;

        if (Main.Instance.RobocopSettings.AutoSnap)
        {
            float minDist = float.MaxValue;

            foreach (var enemy in Scene.Enemies)
            {
                var v = Scene.MainCamera.WorldToViewportPoint(enemy.PartialHeight(0.7f));
                float sqrDist = Vector2.SqrMagnitude(screenMid - new Vector2(v.x, v.y));

                if (_snappedTarget == enemy.gameObject)
                {
                    // This adjusted distance is also the one ranked against minDist, so the
                    // previous target is favoured over nearby rivals as well as against the
                    // threshold.
                    sqrDist /= autoSnapExitFactor * autoSnapExitFactor;
                }

                float coverFactor = enemy is Human && (enemy as Human).IsCoveredIn() ? autoSnapInCoverSqrFactor : 1;

                if (sqrDist < autoSnapSqrDist * coverFactor && sqrDist < minDist)
                {
                    closest = v;
                    closestEnemy = enemy.gameObject;
                    minDist = sqrDist;
                }
            }
        }

        // Written every LateUpdate, so the snap is cleared as soon as no enemy qualifies.
        _sightViewportPosition = closest;
        _snappedTarget = closestEnemy;
    }

    /// <summary>
    /// Running in LateUpdate lets enemy and camera movement for the frame settle first; the
    /// resulting position is applied by the next Update.
    /// </summary>
    private void LateUpdate()
    {
        AutoSnapUpdate();
    }

    private void Update()
    {
        if (_player == null) return;
        
        // While the timer runs the crosshair is repainted red each frame; when it runs out it is
        // clamped to 0 and painted white.
        if (mCrossHairColorSwitchTimer > 0.0f)
        {
            mCrossHairColorSwitchTimer -= Time.deltaTime;
            SetCrossHairColor(true);
        }
        else if (mCrossHairColorSwitchTimer <= 0.0f)
        {
            mCrossHairColorSwitchTimer = 0.0f;
            SetCrossHairColor(false);
        }
        else
        {
            mCrossHairColorSwitchTimer = 0.0f;
        }

        if (arrowShowTimer > 0.0f)
        {
            // Unscaled time makes the arrow timer run in real time, so slow motion does
            // not keep the arrows up longer.
            arrowShowTimer -= Time.unscaledDeltaTime;
        }
        else if (arrowShowTimer <= 0.0f)
        {
            arrowShowTimer = 0.0f;
            // Runs every frame once the timer has expired, which keeps the arrows hidden even if
            // something else showed them.
            EnableArrows(false);
        }

        // Converts viewport coordinates to a pixel offset from the screen centre: (0.55, 0.52) on
        // a 1920×1080 screen gives (0.05·1920, 0.02·1080) = (96, 21.6).
        Vector2 aimPos = GetSightViewportPosition();
        aimPos.x -= 0.5f;
        aimPos.y -= 0.5f;

        _aim.localPosition = Vector3.Scale(aimPos, _screenSize);
    }

    /// <summary>
    /// Re-applies crosshair visibility for the current fire mode. In secondary mode the secondary
    /// crosshair shows unless path assist or rocket sights are showing, and the primary crosshair
    /// and arrows are hidden. Outside it, the primary crosshair comes back. With a sniper equipped,
    /// scope visibility decides last.
    /// </summary>
    public void ToggleSecondaryAim()
    {
        if (_player != null)
        {
            bool on = _player.IsInSecondaryFireMode;
            if (on)
            {
                UIUtil.SetActive(mSecondaryCrossHair, !_player.CanShowPathAssist() && !_player.CanShowRocketSights());
            }
            else
            {
                UIUtil.SetActive(mSecondaryCrossHair, on);
            }

            SetPrimaryCrossHairVisibility(!on);
            EnableArrows(!on);

            if (_player != null && _player.HasEquippedSniper())
            {
                // These calls come after the general ones and override them, hiding the primary
                // crosshair and arrows while the scope is shown.
                SetPrimaryCrossHairVisibility(!Main.Instance.Nui.hud.SniperHUD.ScopeVisible);
                EnableArrows(!Main.Instance.Nui.hud.SniperHUD.ScopeVisible);
            }
        }
    }

    public void SetSecondaryCrossHairVisibility(bool on)
    {
        UIUtil.SetActive(mSecondaryCrossHair, on);
    }

    /// <summary>
    /// With `on`, shows the set matching the weapon's range (short pieces or long arms plus centre)
    /// and hides the other set; without it, hides both. With no player or weapon, nothing changes.
    /// </summary>
    private void SetPrimaryCrossHairVisibility(bool on) {
        if (_player == null) return;
        
        var weapon = _player.inventory.weapon;
        if (weapon == null)
        {
            return;
        }

        if (on)
        {

            if (weapon.data.GetRange() == WeaponData.RangeType.Short)
            {
                UIUtil.SetActive(mShortLeftBottom, on);
                UIUtil.SetActive(mShortLeftBottomD, on);
                UIUtil.SetActive(mShortLeftTop, on);
                UIUtil.SetActive(mShortLeftTopD, on);
                UIUtil.SetActive(mShortRightBottom, on);
                UIUtil.SetActive(mShortRightBottomD, on);
                UIUtil.SetActive(mShortRightTop, on);
                UIUtil.SetActive(mShortRightTopD, on);

                UIUtil.SetActive(mCrossHairLeft, !on);
                UIUtil.SetActive(mCrossHairTop, !on);
                UIUtil.SetActive(mCrossHairBottom, !on);
                UIUtil.SetActive(mCrossHairRight, !on);
                UIUtil.SetActive(mCrossHairCenter, !on);
            }
            else
            {
                UIUtil.SetActive(mCrossHairLeft, on);
                UIUtil.SetActive(mCrossHairTop, on);
                UIUtil.SetActive(mCrossHairBottom, on);
                UIUtil.SetActive(mCrossHairRight, on);
                UIUtil.SetActive(mCrossHairCenter, on);

                UIUtil.SetActive(mShortLeftBottom, !on);
                UIUtil.SetActive(mShortLeftBottomD, !on);
                UIUtil.SetActive(mShortLeftTop, !on);
                UIUtil.SetActive(mShortLeftTopD, !on);
                UIUtil.SetActive(mShortRightBottom, !on);
                UIUtil.SetActive(mShortRightBottomD, !on);
                UIUtil.SetActive(mShortRightTop, !on);
                UIUtil.SetActive(mShortRightTopD, !on);
            }
        }
        else
        {
            UIUtil.SetActive(mShortLeftBottom, on);
            UIUtil.SetActive(mShortLeftBottomD, on);
            UIUtil.SetActive(mShortLeftTop, on);
            UIUtil.SetActive(mShortLeftTopD, on);
            UIUtil.SetActive(mShortRightBottom, on);
            UIUtil.SetActive(mShortRightBottomD, on);
            UIUtil.SetActive(mShortRightTop, on);
            UIUtil.SetActive(mShortRightTopD, on);
            
            UIUtil.SetActive(mCrossHairLeft, on);
            UIUtil.SetActive(mCrossHairTop, on);
            UIUtil.SetActive(mCrossHairBottom, on);
            UIUtil.SetActive(mCrossHairRight, on);
            UIUtil.SetActive(mCrossHairCenter, on);
        }
    }

    /// <summary>
    /// Scales the whole Aim group from weapon spread. For example, spread 2, crossHairSize 1, field
    /// of view 60 and height 1080 give 2/60·1080/0.95 ≈ 37.9 px; with a top sprite 35 px tall, sz ≈
    /// 1.08. The 25 px floor and the 1.25 cap bound the result.
    /// </summary>
    public void ChangeAimSize()
    {
        if (_player == null) return;

        Weapon weapon = _player.inventory.weapon;
        float crossHairSize = Main.Instance.Data.common.crossHairSize;

        float newSize = Mathf.Max(25, (weapon.GetSpreadAngle() * crossHairSize) / Scene.MainCamera.fieldOfView * UIUtil.ScreenHeight() / 0.95f);
        float sz = newSize / UIUtil.GetHeight(mCrossHairTop);
        // With sz as its own minimum this only caps the scale at 1.25; for example, 1.6 becomes
        // 1.25 and 1.08 is unchanged.
        sz = Mathf.Clamp(sz, sz, 1.25f);
        _aim.localScale = new Vector3(sz, sz, 1.0f);
    }

    /// <summary>
    /// The red window lasts one shot interval, clamped: rate 10 gives 0.1, raised to 0.15; rate 2
    /// gives 0.5, lowered to 0.35; rate 0 uses 0.25. With no weapon the timer is left as it was.
    /// </summary>
    public void SwitchOnCrossHairColor()
    {
        Weapon weapon = _player.inventory.weapon;
        if (weapon != null)
        {
            mCrossHairColorSwitchTimer = weapon.rateOfFire > 0.0f ? (1.0f / weapon.rateOfFire) : 0.25f;
            mCrossHairColorSwitchTimer = Mathf.Clamp(mCrossHairColorSwitchTimer, 0.15f, 0.35f);
        }
    }

    /// <summary>
    /// Does nothing in secondary fire mode. With a sniper it skips the arrow logic but still kicks
    /// and recolors the crosshair. EnableArrows runs before SwitchOnCrossHairColor here, so arrows
    /// appear only if the red window is already running, for example from OnAimAtTarget.
    /// </summary>
    private void OnWeaponShot(Character c)
    {
        if (!_player.IsInSecondaryFireMode)
        {
            if (!_player.HasEquippedSniper())
            {
                if (aimingAtEnemy || aimingAtDestructible)
                {
                    Player player = c as Player;
                    if (player != null)
                    {
                        float rateOfFire = player.inventory.weapon.rateOfFire;
                        // With a rate of 0 the arrow timer keeps its earlier value instead of
                        // dividing by zero.
                        if (rateOfFire > 0.0f)
                        {
                            arrowShowTimer = Mathf.Min((1.0f / rateOfFire), arrowShowTimeMax);
                        }
                        EnableArrows(true);
                    }
                }
                else
                {
                    EnableArrows(false);
                }
            }

            AnimateCrossHair();
            SwitchOnCrossHairColor();
        }
    }

    /// <summary>
    /// Only sniper users are affected: the primary crosshair follows scope visibility and the
    /// arrows are hidden.
    /// </summary>
    private void OnCoverStateChange(Character c)
    {
        if (_player != null && _player.HasEquippedSniper())
        {
            SetPrimaryCrossHairVisibility(!Main.Instance.Nui.hud.SniperHUD.ScopeVisible);
            EnableArrows(false);
        }
    }

    /// <summary>
    /// Snaps the crosshair pieces outward and lets them settle back over crossHairSettleTime. With
    /// a recoil distance of 15, the long arms start 50 px from centre and ease to 35 px; the short
    /// pieces start 70 px out and ease to 45 px at ±20 px vertically.
    /// </summary>
    private void AnimateCrossHair() {
        Weapon weapon = _player.inventory.weapon;
        if (weapon == null)
        {
            return;
        }

        // where it starts
        float offsetPixel = Main.Instance.Data.common.crossHairRecoilDistance;

        // margins
        float nicePixel = offsetPixel;
        float minPixel = 35f;
        float settleTime = Main.Instance.Data.common.crossHairSettleTime;

        // these are the coordinates
        float topOffset = minPixel + nicePixel;

        float shortPixel = 20f;
        float shortCrosshairOffset = 45f;
        // nicePixel is reused here as a fixed 25 px kick for the short set, independent of the
        // configured recoil distance that the long arms use.
        nicePixel = 25f;
        float shortCrosshairOuterOffset = shortCrosshairOffset + nicePixel;
        var shortLeftTopStart = new Vector2(-shortCrosshairOuterOffset, shortPixel);
        var shortLeftTopEnd = new Vector2(-shortCrosshairOffset, shortPixel);
        var shortLeftBottomStart = new Vector2(-shortCrosshairOuterOffset, -shortPixel);
        var shortLeftBottomEnd = new Vector2(-shortCrosshairOffset, -shortPixel);
        var shortRightTopStart = new Vector2(shortCrosshairOuterOffset, shortPixel);
        var shortRightTopEnd = new Vector2(shortCrosshairOffset, shortPixel);
        var shortRightBottomStart = new Vector2(shortCrosshairOuterOffset, -shortPixel);
        var shortRightBottomEnd = new Vector2(shortCrosshairOffset, -shortPixel);
        
        var rightStart = new Vector2(topOffset, 0f);
        var rightEnd = new Vector2(minPixel, 0f);
        var leftStart = new Vector2(-topOffset, 0f);
        var leftEnd = new Vector2(-minPixel, 0f);
        var topStart = new Vector2(0, topOffset);
        var topEnd = new Vector2(0, minPixel);
        var bottomStart = new Vector2(0, -topOffset);
        var bottomEnd = new Vector2(0, -minPixel);

        // set up the animations and eventually play them
        if (weapon.data.GetRange() == WeaponData.RangeType.Short) {
            mShortAnimLeftBottom.Setup(shortLeftBottomStart, shortLeftBottomEnd, 0.0f, settleTime, Interpolators.EasingType.ExponentialIn);
            mShortAnimLeftTop.Setup(shortLeftTopStart, shortLeftTopEnd, 0.0f, settleTime, Interpolators.EasingType.ExponentialIn);
            mShortAnimRightBottom.Setup(shortRightBottomStart, shortRightBottomEnd, 0.0f, settleTime, Interpolators.EasingType.ExponentialIn);
            mShortAnimRightTop.Setup(shortRightTopStart, shortRightTopEnd, 0.0f, settleTime, Interpolators.EasingType.ExponentialIn);

            mShortAnimLeftBottom.ForcePlay();
            mShortAnimLeftTop.ForcePlay();
            mShortAnimRightBottom.ForcePlay();
            mShortAnimRightTop.ForcePlay();
        } else {
            mCrossHairRightAnim.Setup(rightStart, rightEnd, 0.0f, settleTime, Interpolators.EasingType.Linear);
            mCrossHairTopAnim.Setup(topStart, topEnd, 0.0f, settleTime, Interpolators.EasingType.Linear);
            mCrossHairBottomAnim.Setup(bottomStart, bottomEnd, 0.0f, settleTime, Interpolators.EasingType.Linear);
            mCrossHairLeftAnim.Setup(leftStart, leftEnd, 0.0f, settleTime, Interpolators.EasingType.Linear);

            mCrossHairTopAnim.ForcePlay();
            mCrossHairRightAnim.ForcePlay();
            mCrossHairBottomAnim.ForcePlay();
            mCrossHairLeftAnim.ForcePlay();
        }

        // The long arms' scale goes from 3×35 to 3×25, shrinking their length back, and plays for
        // every range, including when those arms are hidden.
        Vector2 thick_cross = new Vector2(3, 35);
        Vector2 thin_cross = new Vector2(3, 25);

        mCrossHairScaleAnimTop.Setup(thick_cross, thin_cross, 0.0f, settleTime, Interpolators.EasingType.ElasticOut);
        mCrossHairScaleAnimRight.Setup(thick_cross, thin_cross, 0.0f, settleTime, Interpolators.EasingType.ElasticOut);
        mCrossHairScaleAnimBottom.Setup(thick_cross, thin_cross, 0.0f, settleTime, Interpolators.EasingType.ElasticOut);
        mCrossHairScaleAnimLeft.Setup(thick_cross, thin_cross, 0.0f, settleTime, Interpolators.EasingType.ElasticOut);

        mCrossHairScaleAnimBottom.ForcePlay();
        mCrossHairScaleAnimLeft.ForcePlay();
        mCrossHairScaleAnimRight.ForcePlay();
        mCrossHairScaleAnimTop.ForcePlay();
    }

    /// <summary>
    /// Besides subscribing, it plays an initial kick and applies the visibility for the current
    /// fire mode, so a newly registered player gets a correct crosshair before the first shot.
    /// </summary>
    protected override void OnPlayerRegistered()
    {
        if (_player != null)
        {
            _player.onWeaponShot += OnWeaponShot;
            _player.onCoverStateChange += OnCoverStateChange;
            AnimateCrossHair();
            ToggleSecondaryAim();
        }
    }

    /// <summary>
    /// Removes exactly the handlers added on registration.
    /// </summary>
    protected override void OnPlayerUnregistered()
    {
        if (_player != null)
        {
            _player.onWeaponShot -= OnWeaponShot;
            _player.onCoverStateChange -= OnCoverStateChange;
        }
    }
}

/// <summary>
/// Flashes damage feedback: four corner textures on every qualifying hit and one edge arrow toward
/// an off-screen damage source, all as one-shot alpha fades.
/// </summary>
public class HudDamageFeedback : HudComponent
{
    /// <summary>
    /// Shared by every fade created in Awake, so it must be assigned on the component before Awake
    /// runs.
    /// </summary>
    public AnimationCurve damageIndicatorCurve;

    UISprite mDamageDirectionTop;
    UIAnimationAlpha mDamageDirectionTopAnim;
    UISprite mDamageDirectionRight;
    UIAnimationAlpha mDamageDirectionRightAnim;
    UISprite mDamageDirectionBottom;
    UIAnimationAlpha mDamageDirectionBottomAnim;
    UISprite mDamageDirectionLeft;
    UIAnimationAlpha mDamageDirectionLeftAnim;

    private UITexture _damageIndicatorTopLeft;
    private UIAnimationAlpha _damageIndicatorTopLeftAnim;
    private UITexture _damageIndicatorTopRight;
    private UIAnimationAlpha _damageIndicatorTopRightAnim;
    private UITexture _damageIndicatorBottomLeft;
    private UIAnimationAlpha _damageIndicatorBottomLeftAnim;
    private UITexture _damageIndicatorBottomRight;
    private UIAnimationAlpha _damageIndicatorBottomRightAnim;

    private CountdownTimer _grenadeTimer;
    private CountdownTimer _sniperTimer;

    private HudInfo _hudInfo;

    /// <summary>
    /// Every indicator starts at alpha 0 through its setup method; edge arrows fade over 1.2 s and
    /// corner textures over 1.5 s.
    /// </summary>
    private void Awake()
    {
        Util.GetComponent(this, ref mDamageDirectionBottom, "Center/DamageDirectionIndicators/BottomDir");
        Util.GetComponent(this, ref mDamageDirectionLeft, "Center/DamageDirectionIndicators/LeftDir");
        Util.GetComponent(this, ref mDamageDirectionRight, "Center/DamageDirectionIndicators/RightDir");
        Util.GetComponent(this, ref mDamageDirectionTop, "Center/DamageDirectionIndicators/TopDir");

        Util.GetComponent(this, ref _damageIndicatorTopLeft, "TopLeft/DamageIndicatorTopLeft");
        Util.GetComponent(this, ref _damageIndicatorTopRight, "TopRight/DamageIndicatorTopRight");
        Util.GetComponent(this, ref _damageIndicatorBottomLeft, "BottomLeft/DamageIndicatorBottomLeft");
        Util.GetComponent(this, ref _damageIndicatorBottomRight, "BottomRight/DamageIndicatorBottomRight");

        mDamageDirectionBottomAnim = SetupDamageDirectionIndicatorAnim(mDamageDirectionBottom);
        mDamageDirectionLeftAnim = SetupDamageDirectionIndicatorAnim(mDamageDirectionLeft);
        mDamageDirectionRightAnim = SetupDamageDirectionIndicatorAnim(mDamageDirectionRight);
        mDamageDirectionTopAnim = SetupDamageDirectionIndicatorAnim(mDamageDirectionTop);

        _damageIndicatorTopLeftAnim = SetupDamageIndicatorAnim(_damageIndicatorTopLeft);
        _damageIndicatorTopRightAnim = SetupDamageIndicatorAnim(_damageIndicatorTopRight);
        _damageIndicatorBottomLeftAnim = SetupDamageIndicatorAnim(_damageIndicatorBottomLeft);
        _damageIndicatorBottomRightAnim = SetupDamageIndicatorAnim(_damageIndicatorBottomRight);
    }

    private void OnDestroy()
    {
    }

    /// <summary>
    /// Must be called before the player takes damage, because OnPlayerDamage uses _hudInfo without
    /// a null check.
    /// </summary>
    public void Init(HudInfo hudInfo, HudPointShooting hudPointShooting)
    {
        _hudInfo = hudInfo;
    }

    /// <summary>
    /// Builds a looping ping-pong alpha animation between 0.2 and 1.0 that stays on the object
    /// between runs.
    /// </summary>
    UIAnimationAlphaPanel SetupAlertAnim(GameObject alert)
    {
        UIAnimationAlphaPanel anim = alert.AddComponent<UIAnimationAlphaPanel>().Setup(0.2f, 1.0f, 0.0f, 1.0f, Interpolators.EasingType.Linear);
        anim.pingPong = true;
        anim.looped = true;
        anim.destroyOnFinish = false;
        return anim;
    }

    /// <summary>
    /// Same as the texture overload except for the 0.6 s fade instead of 1.5 s; multiplyOriginal is
    /// off, so the curve sets alpha directly.
    /// </summary>
    UIAnimationAlpha SetupDamageIndicatorAnim(UISprite damageIndicator)
    {
        damageIndicator.alpha = 0.0f;
        UIAnimationAlpha anim = damageIndicator.gameObject.AddComponent<UIAnimationAlpha>().Setup(0.0f, 1.0f, 0.0f, 0.6f, Interpolators.EasingType.Linear);
        anim.animationCurve = damageIndicatorCurve;
        anim.multiplyOriginal = false;
        anim.looped = false;
        anim.destroyOnFinish = false;
        return anim;
    }

    UIAnimationAlpha SetupDamageIndicatorAnim(UITexture damageIndicator)
    {
        damageIndicator.alpha = 0.0f;
        UIAnimationAlpha anim = damageIndicator.gameObject.AddComponent<UIAnimationAlpha>().Setup(0.0f, 1.0f, 0.0f, 1.5f, Interpolators.EasingType.Linear);
        anim.animationCurve = damageIndicatorCurve;
        anim.multiplyOriginal = false;
        anim.looped = false;
        anim.destroyOnFinish = false;
        return anim;
    }

    UIAnimationAlpha SetupDamageDirectionIndicatorAnim(UISprite damageIndicator)
    {
        damageIndicator.alpha = 0.0f;
        UIAnimationAlpha anim = damageIndicator.gameObject.AddComponent<UIAnimationAlpha>().Setup(0.0f, 1.0f, 0.0f, 1.2f, Interpolators.EasingType.Linear);
        anim.animationCurve = damageIndicatorCurve;
        anim.multiplyOriginal = false;
        anim.looped = false;
        anim.destroyOnFinish = false;
        return anim;
    }

    /// <summary>
    /// Keeps the object's active state and its animation in step, then relays out the alerts.
    /// </summary>
    void SwitchAlert(GameObject alert, UIAnimation alertAnim, bool toggle)
    {
        alert.SetActive(toggle);

        if (toggle)
        {
            alertAnim.Play();
        }
        else
        {
            alertAnim.Stop();
        }

        UpdateAlertsLayout();
    }

    void UpdateAlertsLayout()
    {
    }

    void UpdateGrenadeAlert()
    {
    }

    void UpdateCoverAlert(Character character)
    {
    }

    void UpdateSniperAlert()
    {
    }

    void UpdateAllAlerts()
    {
    }

    void Update()
    {
    }

    /// <summary>
    /// Without a damage source nothing is shown. An explosion posts a rockets alert for a Chicken
    /// source and a grenades alert for any other source, and a sniper Bot adds a sniper alert, so
    /// one hit can post both.
    /// </summary>
    private void OnPlayerDamage(Character c, DamageInfo info)
    {
        if (info.source != null)
        {
            if (info is ExplosionInfo)
            {
                if (info.source is Chicken)
                {
                    _hudInfo.ShowAlertMessage(Singleton<HdLocalizationManager>.Instance.Localize("AVOID ROCKETS"));
                }
                else
                {
                    _hudInfo.ShowAlertMessage(Singleton<HdLocalizationManager>.Instance.Localize("AVOID GRENADES"));
                }
            }

            if (info.source is Bot && (info.source as Bot).IsSniper())
            {
                _hudInfo.ShowAlertMessage(Singleton<HdLocalizationManager>.Instance.Localize("AVOID SNIPER FIRE"));
            }

            // Damage Indicators
            if (info.type != DamageInfo.Type.Witness && info.source != null && info.source.transform != null)
            {
                _damageIndicatorTopLeftAnim.Play();
                _damageIndicatorTopRightAnim.Play();
                _damageIndicatorBottomLeftAnim.Play();
                _damageIndicatorBottomRightAnim.Play();

                Vector3 viewportPos = Scene.MainCamera.WorldToViewportPoint(info.source.transform.position);

                // Only one edge arrow plays, and x is tested first: a source left of and above the
                // view lights only the left arrow. A source inside the view shows none, and the
                // bottom arrow needs y below -0.85, so y = -0.5 shows nothing while y = -1 shows
                // bottom.
                if (viewportPos.x < 0f)
                {
                    mDamageDirectionLeftAnim.Play();
                }
                else if (viewportPos.x > 1f)
                {
                    mDamageDirectionRightAnim.Play();
                }
                else if (viewportPos.y > 1f)
                {
                    mDamageDirectionTopAnim.Play();
                }
                else if (viewportPos.y < -0.85f)
                {
                    mDamageDirectionBottomAnim.Play();
                }
            }
        }
    }

    /// <summary>
    /// Paired with the unsubscribe in OnPlayerUnregistered.
    /// </summary>
    protected override void OnPlayerRegistered()
    {
        if (_player != null)
        {
            _player.onDamage += OnPlayerDamage;
        }
    }

    protected override void OnPlayerUnregistered()
    {
        if (_player != null)
        {
            _player.onDamage -= OnPlayerDamage;
        }

        if (Scene.Exists())
        {
        }
    }
}
