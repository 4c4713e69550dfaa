/*
 * Manages the visible weapon a human character holds. It builds the model pieces from the weapon's
 * prefab and hangs them on the character's hand dummies, moves magazines and RPG rockets for
 * reload animations, spins minigun barrels with their sounds, and drops or throws the pieces as
 * physics objects. InstantiateWeaponModel, reached through OnSwitchWeapon, fills the model,
 * magazine, barrel and minigun fields that most later calls read. Update must run each frame so
 * the laser follows the first muzzle and the minigun speed ramps. OnSwapLOD re-finds the hand
 * dummies on a new hierarchy and re-parents the current pieces onto them.
 */
using System;

using Zenmetor.SoundManager;

using UnityEngine;

public class HumanWeapon
{
  private const float HorizontalThrowVel = 15; //m/s
  /// <summary>
  /// DropObjectInDirection uses this to scale the drop direction into a spin impulse in the
  /// object's local space; a unit direction gives 0.2 units of torque impulse.
  /// </summary>
  private const float VerticalThrowRatio = 0.2f;
  private const float ThrowDistanceToVelocityRatio = 1.5f;

  /// <summary>
  /// Root transforms of the first and second weapon model, taken from the prefab's WeaponHelper and
  /// parented to the hand dummies; only DualWield sets the second one.
  /// </summary>
  private Transform _weaponModel1;
  private Transform _weaponModel2;
  /// <summary>
  /// On-gun magazines. For TwoHanded player weapons both fields end up pointing at the same clip.
  /// </summary>
  private Transform _magazineModel1;
  private Transform _magazineModel2;
  /// <summary>
  /// Muzzle transforms returned by GetMuzzle; cleared at the start of each model rebuild, since
  /// they belong to the old model.
  /// </summary>
  private Transform _barrel1;
  private Transform _barrel2;
  /// <summary>
  /// Set from the WeaponHelper on each rebuild; DropWeapon and DropWeaponInDirection destroy its
  /// object.
  /// </summary>
  private Transform particlePosition; // muzzle flash, projectile effect

  private Weapon _weapon;

  // Mini Gun Specific
  private Transform _miniGunBarrels;
  /// <summary>
  /// Target is the speed the barrels ramp toward (zero when stopping); current is the speed applied
  /// each frame. StartAnimatingMiniGunBarrels and StopAnimatingMiniGunBarrels set the target, and
  /// AnimateMiniGunBarrels moves the current value.
  /// </summary>
  private float _miniGunBarrelRotationTargetSpeed;
  private float _miniGunBarrelRotationCurrentSpeed;
  /// <summary>
  /// Spin-up sound played on start, and loop sound played once the barrels reach full speed. Both
  /// are created stopped in InstantiateWeaponModel and disposed in OnDestroy.
  /// </summary>
  private ISoundEffectInstance _miniGunBarrelRotationSound;
  private ISoundEffectInstance _miniGunBarrelRotationLoopSound;

  private Transform _magazineForReload1; // temporary instance of the magazine used for reload animations
  private Transform _magazineForReload2; // temporary instance of the magazine used for reload animations

  private bool _isPlayer;

  private Visual.Laser _laser;

  /// <summary>
  /// Shared by every instance: raised by SetupAnimationEvents and lowered, never below zero, in
  /// OnDestroy.
  /// </summary>
  private static int g_AnimationEventListeners = 0;

  // cached references, saves gc costs
  private Character _cachedOwnerCharacter;

  /// <summary>
  /// Hand bones found by name on the current hierarchy. The magazine dummies are looked up with the
  /// same names as the weapon dummies, so each magazine sits on the same bone as its weapon.
  /// </summary>
  private Transform _weaponDummy1;
  private Transform _magazineDummy1;
  private Transform _weaponDummy2;
  private Transform _magazineDummy2;
  private GameObject _bulletObject; // bullet object on the gun model ( for example rpgs )
  private GameObject _reloadBulletObject; // bullet object used for reload
  private Human _human;
  private GameObject gameObject;

  public HumanWeapon(GameObject gameObject, Human human)
  {
    this.gameObject = gameObject;
    _cachedOwnerCharacter = human;
    // Decided once from the owner type at construction. It selects the player-only reload copies
    // and the secondary-fire rule in OnSwitchWeapon.
    _isPlayer = _cachedOwnerCharacter is Player;
    _weaponDummy1 = Util.FindChildInHierarchy(gameObject.transform, "weapon1");
    _magazineDummy1 = Util.FindChildInHierarchy(gameObject.transform, "weapon1");
    _weaponDummy2 = Util.FindChildInHierarchy(gameObject.transform, "weapon2");
    _magazineDummy2 = Util.FindChildInHierarchy(gameObject.transform, "weapon2");
    _human = human;
  }

  public void OnSwapLOD(GameObject target)
  {
    // After an LOD switch the old dummies belong to the previous hierarchy, so they are re-found
    // before ResetWeaponParent moves the current pieces onto them.
    gameObject = target;
    _weaponDummy1 = Util.FindChildInHierarchy(gameObject.transform, "weapon1");
    _magazineDummy1 = Util.FindChildInHierarchy(gameObject.transform, "weapon1");
    _weaponDummy2 = Util.FindChildInHierarchy(gameObject.transform, "weapon2");
    _magazineDummy2 = Util.FindChildInHierarchy(gameObject.transform, "weapon2");

    ResetWeaponParent();
    if (_laser != null)
      _laser.SetParent(target);
  }

  public void Init()
  {
    // The laser is created only for owners with a laser sight; every later laser step checks
    // _laser for null.
    if (_cachedOwnerCharacter != null && _cachedOwnerCharacter.HasLaserSight())
    {
      _laser = Visual.CreateLaser(gameObject);
    }
  }

  public void Start()
  {
    SetupAnimationEvents();
  }

  private void OnDestroy()
  {
    g_AnimationEventListeners--;
    // Clamps at zero so a destroy without a matching SetupAnimationEvents cannot drive the shared
    // count negative.
    g_AnimationEventListeners = (g_AnimationEventListeners >= 0) ? g_AnimationEventListeners : 0;

    if (_miniGunBarrelRotationSound != null)
    {
      _miniGunBarrelRotationSound.Stop();
      _miniGunBarrelRotationSound.Dispose();
    }

    if (_miniGunBarrelRotationLoopSound != null)
    {
      _miniGunBarrelRotationLoopSound.Stop();
      _miniGunBarrelRotationLoopSound.Dispose();
    }
  }

  private void SetupAnimationEvents()
  {
    g_AnimationEventListeners++;
    // Only the first call across all instances gets past this check; later calls only raise the
    // count.
    if (g_AnimationEventListeners > 1) // enough, gets called twice, owner and third person
      return;
  }

  public void Update()
  {
    if (_laser != null && _laser.renderer != null)
    {
      // The laser is re-anchored to muzzle 0 every frame because the barrel transform changes
      // whenever the model is rebuilt. It is drawn as active only for a Bot whose laser is on; for
      // any other owner false is passed.
      _laser.barrel = GetMuzzle(_weapon, 0);
      Visual.UpdateLaser(_laser, _human is Bot && (_human as Bot).IsLaserActive(), 1f, _human.shootingTo);
    }

    // Runs every frame, and returns at once while the barrels are idle.
    AnimateMiniGunBarrels();
  }

  public void StartAnimatingMiniGunBarrels()
  {
    if (_miniGunBarrels != null)
    {
      _miniGunBarrelRotationTargetSpeed = Main.Instance.Data.common.minigunBarrelRotationSpeed;
      // The spin-up sound replays only when the barrels are at or below half the target. With a
      // target of 20 it plays from a current speed of 10 or less but not from 15, so a quick
      // re-trigger while still spinning does not restart it.
      if (_miniGunBarrelRotationSound != null && _miniGunBarrelRotationCurrentSpeed <= _miniGunBarrelRotationTargetSpeed * 0.5)
      {
        _miniGunBarrelRotationSound.position = _miniGunBarrels.position;
        _miniGunBarrelRotationSound.Play();
      }
    }
  }

  public void StopAnimatingMiniGunBarrels()
  {
    // Acts only once the barrels have reached the full configured speed. A call during spin-up
    // changes nothing, so the target stays set and the ramp continues.
    if (_miniGunBarrels != null && _miniGunBarrelRotationCurrentSpeed >= Main.Instance.Data.common.minigunBarrelRotationSpeed)
    {
      if (_miniGunBarrelRotationSound != null)
      {
        _miniGunBarrelRotationSound.Stop();
      }

      if (_miniGunBarrelRotationLoopSound != null)
      {
        _miniGunBarrelRotationLoopSound.Stop();
      }

      // A fresh one-shot instance of the stop sound is placed at the barrels; the using block
      // disposes it when it ends.
      using (ISoundEffectInstance soundEffect = SoundManager.Instance.GetEffect("Minigun_Stop").SpawnInstance())
      {
        if (soundEffect != null)
        {
          soundEffect.position = _miniGunBarrels.position;
          soundEffect.Play();
          soundEffect.Dispose();
        }
      }
      // A zero target switches AnimateMiniGunBarrels to its wind-down branch.
      _miniGunBarrelRotationTargetSpeed = 0;
    }
  }

  private void AnimateMiniGunBarrels()
  {
    // Fully idle: there is nothing to rotate and no ready flag to change.
    if (_miniGunBarrelRotationTargetSpeed <= 0 && _miniGunBarrelRotationCurrentSpeed <= 0)
      return;

    if (_miniGunBarrels != null)
    {
      if (_miniGunBarrelRotationTargetSpeed > 0)
      {
        float deltaSpeed = Mathf.Abs(_miniGunBarrelRotationTargetSpeed - _miniGunBarrelRotationCurrentSpeed);
        // Spin-up: the weapon is held not ready while the gap exceeds 0.1. Each frame the current
        // speed moves by the fraction deltaTime times acceleration of the remaining gap. For
        // example, current 0, target 20, acceleration 2 and deltaTime 0.02 give 0.8, so the
        // approach slows as it nears the target.
        if (deltaSpeed > 0.1f)
        {
          float acceleration = Main.Instance.Data.common.minigunBarrelRotationAcceleration;
          _weapon.miniGunReadyToFire = false;
          _miniGunBarrelRotationCurrentSpeed = Mathf.Lerp(_miniGunBarrelRotationCurrentSpeed, _miniGunBarrelRotationTargetSpeed,
                                                          Time.deltaTime * acceleration);
        }
        else
        {
          // The ready flag is still false only on the first frame the gap closes, so the loop
          // sound starts once per spin-up rather than every frame.
          if (!_weapon.miniGunReadyToFire)
          {
            _miniGunBarrelRotationLoopSound.position = _miniGunBarrels.position;
            _miniGunBarrelRotationLoopSound.Play();
          }

          _weapon.miniGunReadyToFire = true;
          // Snapping removes the small remaining gap, so later frames stay in this branch.
          _miniGunBarrelRotationCurrentSpeed = _miniGunBarrelRotationTargetSpeed;
        }
      }
      else
      {
        // Wind-down: the weapon cannot fire, and overheat smoke is emitted at muzzle 0 on each
        // frame while speed stays above 0.1.
        _weapon.miniGunReadyToFire = false;
        // update current speed if any
        if (_miniGunBarrelRotationCurrentSpeed > 0.1f)
        {
          float deacceleration = Main.Instance.Data.common.minigunBarrelRotationDeacceleration;
          _miniGunBarrelRotationCurrentSpeed = Mathf.Lerp(_miniGunBarrelRotationCurrentSpeed, 0,
                                                          Time.deltaTime * deacceleration);
          // update overheat smoke
          Transform muzzle = GetMuzzle(_weapon, 0);
          Scene.EffectsManager.OnWeaponOverheat(muzzle.position, muzzle.up.normalized);
        }
        else
        {
          // Snapping to zero lets the early return above take over from the next frame.
          _miniGunBarrelRotationCurrentSpeed = 0;
        }
      }

      // Rotates about the barrels' local up axis by the current value in degrees each frame, not
      // scaled by frame time.
      _miniGunBarrels.Rotate(Vector3.up, _miniGunBarrelRotationCurrentSpeed);
    }
  }

  /// <summary>
  /// Removes every piece this object created or reparented. Weapon models go immediately; reload
  /// magazines and barrels are removed at the end of the frame.
  /// </summary>
  public void Destroy()
  {
    if (_magazineForReload1 != null)
    {
      UnityEngine.Object.Destroy(_magazineForReload1.gameObject);
    }

    if (_magazineForReload2 != null)
    {
      UnityEngine.Object.Destroy(_magazineForReload2.gameObject);
    }

    if (_weaponModel1 != null)
    {
      UnityEngine.Object.DestroyImmediate(_weaponModel1.gameObject);
    }

    if (_weaponModel2 != null)
    {
      UnityEngine.Object.DestroyImmediate(_weaponModel2.gameObject);
    }

    if (_barrel1 != null)
    {
      UnityEngine.Object.Destroy(_barrel1.gameObject);
    }

    if (_barrel2 != null)
    {
      UnityEngine.Object.Destroy(_barrel2.gameObject);
    }
  }

  public void SetCameraAsParent()
  {
    if (_weaponModel1 != null)
    {
      // Only the first model moves; a second dual-wield model stays on its hand dummy.
      _weaponModel1.SetParent(Scene.Camera.transform);
    }
  }

  public void OnSwitchWeapon(Weapon weapon)
  {
    // Re-selecting the current weapon is a no-op, so the model is not rebuilt.
    if (_weapon == weapon)
    {
      return;
    }

    Player player = _cachedOwnerCharacter as Player;

    if (_isPlayer)
    {
      // For a player the model is rebuilt only in primary fire mode with a non-secondary weapon;
      // otherwise _weapon and the shown model stay as they were. The loop sound is stopped either
      // way.
      if (player != null && !player.IsInSecondaryFireMode && !weapon.isSecondary)
      {
        InstantiateWeaponModel(weapon);
      }

      if (_miniGunBarrelRotationLoopSound != null)
      {
        _miniGunBarrelRotationLoopSound.Stop();
      }
    }
    else
    {
      InstantiateWeaponModel(weapon);
    }
  }

  public void AttachDetachRPGRocket(bool detach, bool isRight)
  {
    // Only a launcher whose model has a child named rocket is affected; other weapons ignore the
    // call.
    if (_bulletObject != null && _weapon.data.cartridge == WeaponData.CartridgeType.LauncherCartridge)
    {
      if (detach)
      {
        DetachBulletObjectFromHand();
      }
      else
      {
        AttachBulletObjectToHand(isRight);
      }
    }
  }

  public void ShowReloadMagazine1(bool show)
  {
    if (_magazineForReload1 != null)
    {
      // The copy gets a fixed local pose relative to the magazine dummy before it is shown.
      // Showing it hides the on-gun magazine, and hiding it restores that one.
      _magazineForReload1.localPosition = new Vector3(0.007042764f, -0.01680592f, 0.100731f);
      _magazineForReload1.localEulerAngles = new Vector3(40f, 0, 55f);
      _magazineForReload1.gameObject.SetActive(show);
    }

    if (_magazineModel1 != null)
    {
      _magazineModel1.gameObject.SetActive(!show);
    }
  }

  public void ShowReloadMagazine2(bool show)
  {
    if (_magazineForReload2 != null)
    {
      // Same swap as ShowReloadMagazine1, with its own fixed pose, for the second magazine dummy.
      _magazineForReload2.localPosition = new Vector3(-0.01214886f, 0.01355579f, 0.1547878f);
      _magazineForReload2.localEulerAngles = new Vector3(40f, 0, 330f);
      _magazineForReload2.gameObject.SetActive(show);
    }

    if (_magazineModel2 != null)
    {
      _magazineModel2.gameObject.SetActive(!show);
    }
  }

  private void AttachBulletObjectToHand(bool isRight)
  {
    if (_reloadBulletObject == null)
    {
      // Loaded once and reused until DetachBulletObjectFromHand destroys it. It takes the weapon
      // model's first renderer material so it matches the launcher.
      _reloadBulletObject = UnityEngine.Object.Instantiate(Resources.Load("WeaponProjectiles/rpg_ap_rocket_01")) as GameObject;
      _reloadBulletObject.GetComponentInChildren<Renderer>().material =
          _weaponModel1.GetComponentInChildren<Renderer>().material;
    }

    // A true isRight places the rocket on the weapon2 dummy; false places it on weapon1.
    if (isRight)
    {
      Util.SetParentAndReset(_reloadBulletObject.transform, _weaponDummy2);
    }
    else
    {
      Util.SetParentAndReset(_reloadBulletObject.transform, _weaponDummy1);
    }

    if (_bulletObject != null)
    {
      // Hiding the rocket on the launcher makes it look as though it was pulled out into the hand.
      _bulletObject.SetActive(false);
    }
  }

  public void DetachBulletObjectFromHand()
  {
    // Does nothing for a rocket already removed, so drops, rebuilds and resets can call this
    // without checking state first.
    if (_reloadBulletObject != null)
    {
      UnityEngine.Object.Destroy(_reloadBulletObject);
      _reloadBulletObject = null;
    }

    if (_bulletObject != null)
    {
      _bulletObject.SetActive(true);
    }
  }

  private void InstantiateWeaponModel(Weapon weapon)
  {
    // The old weapon is told it is hidden before its pieces are destroyed; the destruction itself
    // is deferred to the end of the frame.
    if (_weapon)
    {
      _weapon.OnHide();
    }

    // Barrels are cleared because they belonged to the old model.
    _barrel1 = null;
    _barrel2 = null;

    if (_weaponModel1)
    {
      UnityEngine.Object.Destroy(_weaponModel1.gameObject);
    }

    if (_weaponModel2)
    {
      UnityEngine.Object.Destroy(_weaponModel2.gameObject);
      _weaponModel2 = null;
    }

    if (_magazineModel1)
    {
      UnityEngine.Object.Destroy(_magazineModel1.gameObject);
    }

    if (_magazineModel2)
    {
      UnityEngine.Object.Destroy(_magazineModel2.gameObject);
    }

    if (_magazineForReload1 != null)
    {
      UnityEngine.Object.Destroy(_magazineForReload1.gameObject);
    }

    if (_magazineForReload2 != null)
    {
      UnityEngine.Object.Destroy(_magazineForReload2.gameObject);
    }

    _weapon = weapon;

    if (weapon)
    {
      GameObject model = weapon.InstantiateModel();
      // May be null; AttachDetachRPGRocket and SetBulletObjectVisibility check for that.
      _bulletObject = HdGameObjectUtils.FindChildRecursively(model, "rocket");
      // Boss weapons are moved to the sub-hitable layer across the whole model; the delegate
      // returns true for every object.
      if (_cachedOwnerCharacter != null && _cachedOwnerCharacter.IsBoss())
      {
        Util.DoForHierarchy(model,
                            delegate(GameObject obj)
                                    {
                                      Util.SetLayer(obj, Const.LayerSubHitable);
                                      return true;
                                    });
      }

      WeaponHelper weaponHelper = Util.GetOrAddComponent<WeaponHelper>(model);
      // For non-player owners the helper's player-specific setup is undone.
      if (!_isPlayer)
      {
        weaponHelper.UnPrepareForPlayer();
      }

      switch (weapon.operation)
      {
        case WeaponData.OperationType.OneHanded:
          {
            // The main model is parented to the weapon1 dummy with a reset local transform and
            // takes the dummy's layer. A player keeps the magazine on the gun and gets a copy on
            // the magazine dummy for reload animations; other owners have the magazine itself
            // moved there.
            _weaponModel1 = weaponHelper.mainDummy1;
            Util.SetParentAndReset(_weaponModel1, _weaponDummy1);
            Util.SetLayer(_weaponModel1.gameObject, _weaponDummy1.gameObject.layer);

            particlePosition = weaponHelper.particlePosition;

            _magazineModel1 = weaponHelper.clipDummy1;
            if (_magazineModel1 != null)
            {
              if (_isPlayer)
              {
                GameObject magazine = UnityEngine.Object.Instantiate(_magazineModel1.gameObject) as GameObject;
                _magazineForReload1 = magazine.transform;
                Util.SetParentAndReset(_magazineForReload1, _magazineDummy1);
                Util.ResetAllChildTransforms(_magazineForReload1);
                Util.SetLayer(_magazineForReload1.gameObject, _magazineDummy1.gameObject.layer);
              }
              else
              {
                Util.SetParentAndReset(_magazineModel1, _magazineDummy1);
              }
            }

            _barrel1 = weaponHelper.barrelDummy1;
            break;
          }

        case WeaponData.OperationType.TwoHanded:
          {
            _weaponModel1 = weaponHelper.mainDummy1;
            Util.SetParentAndReset(_weaponModel1, _weaponDummy1);
            Util.SetLayer(_weaponModel1.gameObject, _weaponDummy1.gameObject.layer);
            particlePosition = weaponHelper.particlePosition;

            _magazineModel1 = weaponHelper.clipDummy1;
            if (_magazineModel1 != null)
            {
              if (_isPlayer)
              {
                GameObject ammoClip1 = UnityEngine.Object.Instantiate(_magazineModel1.gameObject) as GameObject;
                _magazineForReload1 = ammoClip1.transform;
                Util.SetParentAndReset(_magazineForReload1, _magazineDummy1);
                Util.SetLayer(_magazineForReload1.gameObject, _magazineDummy1.gameObject.layer);
                Util.ResetAllChildTransforms(_magazineForReload1);
              }
              else
              {
                Util.SetParentAndReset(_magazineModel1, _magazineDummy1);
              }
            }

            _barrel1 = weaponHelper.barrelDummy1;

            if (_isPlayer)
            {
              // TwoHanded players get a second reload copy on the weapon2 dummy, built from the
              // same clip as the first. As a result _magazineModel2 and _magazineModel1 refer to
              // one on-gun magazine.
              _magazineModel2 = weaponHelper.clipDummy1;
              if (_magazineModel2 != null)
              {
                GameObject ammoClip2 = UnityEngine.Object.Instantiate(_magazineModel2.gameObject) as GameObject;
                _magazineForReload2 = ammoClip2.transform;
                Util.SetParentAndReset(_magazineForReload2, _magazineDummy2);
                Util.SetLayer(_magazineForReload2.gameObject, _magazineDummy2.gameObject.layer);
                Util.ResetAllChildTransforms(_magazineForReload2);
              }
            }

            break;
          }

        case WeaponData.OperationType.DualWield:
          {
            _weaponModel1 = weaponHelper.mainDummy1;
            Util.SetParentAndReset(_weaponModel1, _weaponDummy1);
            Util.SetLayer(_weaponModel1.gameObject, _weaponDummy1.gameObject.layer);

            particlePosition = weaponHelper.particlePosition;

            _magazineModel1 = weaponHelper.clipDummy1;
            if (_magazineModel1 != null)
            {
              if (_isPlayer)
              {
                GameObject ammoClip = UnityEngine.Object.Instantiate(_magazineModel1.gameObject) as GameObject;
                _magazineForReload1 = ammoClip.transform;
                Util.SetParentAndReset(_magazineForReload1, _magazineDummy1);
                Util.SetLayer(_magazineForReload1.gameObject, _magazineDummy1.gameObject.layer);
                Util.ResetAllChildTransforms(_magazineForReload1);
              }
              else
              {
                Util.SetParentAndReset(_magazineModel1, _magazineDummy1);
              }
            }

            _barrel1 = weaponHelper.barrelDummy1;

            // DualWield repeats the same steps for the second gun on the weapon2 dummy, using the
            // helper's second main, clip and barrel dummies.
            _weaponModel2 = weaponHelper.mainDummy2;
            Util.SetParentAndReset(_weaponModel2, _weaponDummy2);
            Util.SetLayer(_weaponModel2.gameObject, _weaponDummy2.gameObject.layer);

            _magazineModel2 = weaponHelper.clipDummy2;
            if (_magazineModel2 != null)
            {
              if (_isPlayer)
              {
                GameObject ammoClip = UnityEngine.Object.Instantiate(_magazineModel2.gameObject) as GameObject;
                _magazineForReload2 = ammoClip.transform;
                Util.SetParentAndReset(_magazineForReload2, _magazineDummy2);
                Util.SetLayer(_magazineForReload2.gameObject, _magazineDummy2.gameObject.layer);
                Util.ResetAllChildTransforms(_magazineForReload2);
              }
              else
              {
                Util.SetParentAndReset(_magazineModel2, _magazineDummy2);
                Util.SetLayer(_magazineModel2.gameObject, _magazineDummy2.gameObject.layer);
              }
            }

            _barrel2 = weaponHelper.barrelDummy2;
            break;
          }
      }

      // Passes null for a missing second model, as with one- and two-handed weapons.
      weapon.SetupModel((_weaponModel1 != null ? _weaponModel1.gameObject : null),
                        (_weaponModel2 != null ? _weaponModel2.gameObject : null));

      _miniGunBarrels = weaponHelper.miniGunBarrels;
      if (_miniGunBarrels != null)
      {
        // Minigun sounds are spawned now and stopped at once, so the start, stop and loop steps
        // can play them without creating instances. The using blocks dispose the effect handles,
        // while the spawned instances are kept in fields.
        using (ISoundEffect minigunStartEffect = SoundManager.Instance.GetEffect("Minigun_Start"))
        {
          if (minigunStartEffect != null)
          {
            _miniGunBarrelRotationSound = minigunStartEffect.SpawnInstance();
            _miniGunBarrelRotationSound.Stop();
          }
        }

        using (ISoundEffect minigunLoopEffect = SoundManager.Instance.GetEffect("Minigun_Loop"))
        {
          if (minigunLoopEffect != null)
          {
            _miniGunBarrelRotationLoopSound = minigunLoopEffect.SpawnInstance();
            _miniGunBarrelRotationLoopSound.Stop();
          }
        }
      }

      // The prefab root is destroyed after the parts above were parented elsewhere, so only what
      // stayed under it goes with it.
      UnityEngine.Object.Destroy(model);
    }

    if (_weapon)
    {
      _weapon.OnDraw();
    }

    // for now hide the reload magazine
    ShowReloadMagazine1(false);
    // Every rebuild starts with both reload copies hidden, the on-gun magazines visible and no
    // rocket in hand.
    ShowReloadMagazine2(false);

    DetachBulletObjectFromHand();

    if (_cachedOwnerCharacter is Player || _cachedOwnerCharacter is GenericFighter)
    {
      // Players and generic fighters who are standing still re-pick their handedness from cover
      // for the new weapon.
      if (!_cachedOwnerCharacter.IsMoving())
      {
        (_cachedOwnerCharacter as Human).ChangeHandednessBasedOnCover(true);
      }
    }
  }

  /// <summary>
  /// Moves only the first model: true puts it on the weapon1 dummy, false on weapon2. With
  /// resetTranform false the model keeps its world pose under the new parent, and the player's
  /// IsWeaponInRightHand flag is left unchanged.
  /// </summary>
  public void ChangeHands(bool right, bool resetTranform = true)
  {
    if (right)
    {
      if (resetTranform)
      {
        Util.SetParentAndReset(_weaponModel1, _weaponDummy1);
      }
      else
      {
        _weaponModel1.SetParent(_weaponDummy1);
      }
    }
    else
    {
      if (resetTranform)
      {
        Util.SetParentAndReset(_weaponModel1, _weaponDummy2);
      }
      else
      {
        _weaponModel1.SetParent(_weaponDummy2);
      }
    }

    Player player = _cachedOwnerCharacter as Player;
    if (player != null)
    {
      if (resetTranform)
      {
        player.IsWeaponInRightHand = right;
      }
    }
  }

  public void ResetWeaponParent()
  {
    // Before any weapon is drawn there is nothing to re-parent.
    if (_weapon == null || _weaponModel1 == null)
    {
      return;
    }

    switch (_weapon.operation)
    {
      case WeaponData.OperationType.OneHanded:
        {
          Util.SetParentAndReset(_weaponModel1, _weaponDummy1);
          // Player magazines stay on the gun, so only other owners' magazines are put back on the
          // magazine dummy.
          if (_magazineModel1 != null && !_isPlayer)
          {
            Util.SetParentAndReset(_magazineModel1, _magazineDummy1);
          }

          break;
        }
      case WeaponData.OperationType.TwoHanded:
        {
          Util.SetParentAndReset(_weaponModel1, _weaponDummy1);
          if (_magazineModel1 != null && !_isPlayer)
          {
            Util.SetParentAndReset(_magazineModel1, _magazineDummy1);
          }

          break;
        }
      case WeaponData.OperationType.DualWield:
        {
          Util.SetParentAndReset(_weaponModel1, _weaponDummy1);
          if (_magazineModel1 != null && !_isPlayer)
          {
            Util.SetParentAndReset(_magazineModel1, _magazineDummy1);
          }

          Util.SetParentAndReset(_weaponModel2, _weaponDummy2);
          if (_magazineModel2 != null && !_isPlayer)
          {
            Util.SetParentAndReset(_magazineModel2, _magazineDummy2);
          }

          break;
        }
    }

    // for now hide the reload magazine
    ShowReloadMagazine1(false);
    ShowReloadMagazine2(false);

    DetachBulletObjectFromHand();
  }

  private void HideAmmoClip(GameObject ammoClipObject)
  {
    // Turns off renderers rather than deactivating the object, so the clip stays active and in
    // place.
    MeshRenderer[] renderers = ammoClipObject.GetComponentsInChildren<MeshRenderer>();
    foreach (MeshRenderer render in renderers)
    {
      render.enabled = false;
    }
  }

  private void ShowAmmoClip(GameObject ammoClipObject)
  {
    MeshRenderer[] renderers = ammoClipObject.GetComponentsInChildren<MeshRenderer>();
    foreach (MeshRenderer render in renderers)
    {
      render.enabled = true;
    }
  }

  private void OnChamberShell(int state)
  {
  }

  public void ShowWeapon(bool show)
  {
    // Toggles the models and on-gun magazines; the reload copies are not touched.
    if (_weaponModel1)
    {
      _weaponModel1.gameObject.SetActive(show);
    }
    if (_weaponModel2)
    {
      _weaponModel2.gameObject.SetActive(show);
    }
    if (_magazineModel1)
    {
      _magazineModel1.gameObject.SetActive(show);
    }
    if (_magazineModel2)
    {
      _magazineModel2.gameObject.SetActive(show);
    }
  }

  private void DropObject(GameObject obj, float mass, float drag)
  {
    // Only the first MeshRenderer's object becomes a loose physics body. If none is found, the
    // object is left in place and nothing is dropped.
    MeshRenderer render = obj.GetComponentInChildren<MeshRenderer>();
    if (render == null)
    {
      return;
    }

    DetachBulletObjectFromHand();
    GameObject renderableGO = render.gameObject;
    // The piece is detached from the hand, moved to the ragdoll layer, and given a box collider
    // and a rigid body with the given mass and drag.
    renderableGO.transform.parent = null;
    renderableGO.layer = Const.LayerRagdoll;
    renderableGO.AddComponent<BoxCollider>();

    Rigidbody rigidBody = renderableGO.AddComponent<Rigidbody>();
    rigidBody.mass = mass;
    rigidBody.drag = drag;
    rigidBody.interpolation = RigidbodyInterpolation.Extrapolate;

    // The body is handed to Scene.EffectsManager.Kill with a 5 second delay, then obj is destroyed
    // at the end of the frame.
    Scene.EffectsManager.Kill(rigidBody, 5.0f);
    UnityEngine.Object.Destroy(obj);
  }

  public bool DropWeapon()
  {
    // Returns true when at least one model or magazine existed. Magazines get a tenth of a weapon
    // model's mass (0.05 against 0.5). The muzzle effect point and the laser are destroyed too.
    bool isDropped = false;
    DetachBulletObjectFromHand();

    if (_weaponModel1)
    {
      DropObject(_weaponModel1.gameObject, 0.5f, 0.125f);
      isDropped = true;
    }

    if (_weaponModel2)
    {
      DropObject(_weaponModel2.gameObject, 0.5f, 0.125f);
      isDropped = true;
    }

    if (_magazineModel1)
    {
      DropObject(_magazineModel1.gameObject, 0.05f, 0.125f);
      isDropped = true;
    }

    if (_magazineModel2)
    {
      DropObject(_magazineModel2.gameObject, 0.05f, 0.125f);
      isDropped = true;
    }

    // Destroy particle position
    if (particlePosition != null)
    {
      UnityEngine.Object.Destroy(particlePosition.gameObject);
    }

    if (_laser != null)
      Visual.DestroyLaser(_laser);

    return isDropped;
  }

  private void DropObjectInDirection(GameObject obj, float mass, float drag, Vector3 direction)
  {
    MeshRenderer render = obj.GetComponentInChildren<MeshRenderer>();
    if (render == null)
    {
      return;
    }

    DetachBulletObjectFromHand();
    GameObject renderableGO = render.gameObject;
    renderableGO.transform.parent = null;
    renderableGO.layer = Const.LayerRagdoll;
    renderableGO.AddComponent<BoxCollider>();

    Rigidbody rigidBody = renderableGO.AddComponent<Rigidbody>();
    rigidBody.mass = mass;
    rigidBody.drag = drag;
    rigidBody.interpolation = RigidbodyInterpolation.Extrapolate;

    // The impulse adds an upward component to the direction. For example, direction (1,0,0) gives
    // an impulse of (0.3,0.3,0), which changes a 0.5 mass weapon's velocity by (0.6,0.6,0) and a
    // 0.05 mass magazine's by (6,6,0).
    rigidBody.AddForce((direction + Vector3.up) * 0.3f, ForceMode.Impulse);
    rigidBody.AddRelativeTorque(direction * VerticalThrowRatio, ForceMode.Impulse);

    Scene.EffectsManager.Kill(rigidBody, 5.0f);

    UnityEngine.Object.Destroy(obj);
  }

  public bool DropWeaponInDirection(Vector3 direction)
  {
    // Same as DropWeapon, except each piece is thrown along direction with a spin.
    bool isDropped = false;
    DetachBulletObjectFromHand();

    if (_weaponModel1)
    {
      DropObjectInDirection(_weaponModel1.gameObject, 0.5f, 0.125f, direction);
      isDropped = true;
    }

    if (_weaponModel2)
    {
      DropObjectInDirection(_weaponModel2.gameObject, 0.5f, 0.125f, direction);
      isDropped = true;
    }

    if (_magazineModel1)
    {
      DropObjectInDirection(_magazineModel1.gameObject, 0.05f, 0.125f, direction);
      isDropped = true;
    }

    if (_magazineModel2)
    {
      DropObjectInDirection(_magazineModel2.gameObject, 0.05f, 0.125f, direction);
      isDropped = true;
    }

    // Destroy particle position
    if (particlePosition != null)
    {
      UnityEngine.Object.Destroy(particlePosition.gameObject);
    }

    if (_laser != null)
      Visual.DestroyLaser(_laser);

    return isDropped;
  }

  public Transform GetMuzzle(Weapon weapon, int barrel)
  {
    // Falls back to the character's root transform when the barrel is not set or the index is not
    // 0 or 1.
    switch (barrel)
    {
      case 0:
        return (_barrel1 ? _barrel1.transform : gameObject.transform);
      case 1:
        return (_barrel2 ? _barrel2.transform : gameObject.transform);
    }

    return gameObject.transform;
  }

  public void SetBulletObjectVisibility(bool visible)
  {
    if (_bulletObject != null)
    {
      _bulletObject.SetActive(visible);
    }
  }

  public Transform GetParticlePosition()
  {
    return particlePosition;
  }

  public int GetNumWeapons()
  {
    // Counts existing models: 2 for dual wield, 1 for other drawn weapons, 0 before a weapon is
    // drawn.
    return (_weaponModel1 ? 1 : 0) + (_weaponModel2 ? 1 : 0);
  }

  public Transform GetWeaponModel(int index)
  {
    // Index 0 or 1 maps to the first or second model; any other index gives null.
    switch (index)
    {
      case 0:
        return _weaponModel1;
      case 1:
        return _weaponModel2;
    }

    return null;
  }

  public Weapon GetWeapon()
  {
    return _weapon;
  }
}
