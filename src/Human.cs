/*
 * Gives a character cover-based shooting, reloading, stunning, turning, jumping and grenade
 * throwing on top of Character. A second state machine, upperStates, runs upper-body actions
 * (reload, throw, weapon change, fidget, move-stun) beside the base states, and both machines
 * share the same OnEnter, OnUpdate and OnLeave callbacks. Those callbacks write Animator
 * parameters, and the animator layer callbacks feed back by ending states through states.Done or
 * upperStates.Done, so code state and animation drive each other in a loop. For bots, LateUpdate
 * adds procedural spine and chest rotation toward targetAimPoint after animation and sets
 * procAimingReadyToShoot, which CanActuallyShoot reports. Cover-to-cover moves walk an ordered
 * list given by SetCoverList, and a grenade is first held as a kinematic copy in the hand, then
 * launched or dropped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using static Hive;
using UnityEngine;

public class Human : Character, IShooter
{
	/// <summary>
	/// Index last computed by GetCoverLeftRight as the current cover's position plus delta; it is
	/// stored even when it falls outside the list.
	/// </summary>
	protected int mCoverIndex;
	/// <summary>
	/// Ordered covers for left and right moves; null until SetCoverList is called, and
	/// CanCoverLeftRight reports no neighbour while it is null.
	/// </summary>
	private List<Cover> covers;

	// Cover/do-not-cover flag.
	protected bool mWillTakeCover = true;

	/// <summary>
	/// Fallback target for cover states and root matching when mWillTakeCover is false or no cover
	/// is found in the previous state.
	/// </summary>
	protected Vector3 mTargetShootPosition;
	
	/// <summary>
	/// Released by FreeCurrentLocator on dying: an HdPen removes this character, a Cover is marked
	/// as not occupied.
	/// </summary>
	protected Locator mCurrentLocator;

	// IK procedural animations
	public float procAimingAnimWeightV { get { return _procAimingAnimWeightV; } }
	public float procAimingAnimWeightH { get { return _procAimingAnimWeightH; } }

	protected float _aimingIKWeight = 0.0f;
	/// <summary>
	/// Procedural aim blend weights in the range 0 to 1, moved toward their goal at 15 per second
	/// and reset to zero on entering Stunned.
	/// </summary>
	private float _procAimingAnimWeightV = 0.0f;
	private float _procAimingAnimWeightH = 0.0f;
	/// <summary>
	/// Last vertical aim error in degrees, clamped to plus or minus 60.
	/// </summary>
	private float mVerticalRotation = 0.0f;
	/// <summary>
	/// Last horizontal aim error in degrees, clamped to plus or minus 180.
	/// </summary>
	private float mHorizontalRotation = 0.0f;

	/// <summary>
	/// Resolved by UpdateSpineAndChestBones on PostInit and on every LOD swap, because each model
	/// has its own bone hierarchy.
	/// </summary>
	private Transform _spine;
	private Transform _chest;

	/// <summary>
	/// float.MaxValue unless moving to a cover (distance to its position) or a non-heavy bot in
	/// another full state (0); pushed to the animator each update.
	/// </summary>
	protected float _distanceToCover = float.MaxValue;
	/// <summary>
	/// Set only when the muzzle points within about 25 degrees of the target (dot above 0.9) and
	/// each active weight has reached 0.9.
	/// </summary>
	protected bool procAimingReadyToShoot;
	/// <summary>
	/// Cover that last became current with an empty destructible list; it makes
	/// onCurrentCoverDestroyed fire once per such cover change.
	/// </summary>
	private Cover _currentCover;
	protected string mCachedPrimaryWeaponId = string.Empty;
	protected WeaponData.Type mCachedPrimaryWeaponType;
	protected bool mIsInSecondaryFireMode;

	public float DistanceToCover => _distanceToCover;
	public bool IsInSecondaryFireMode => mIsInSecondaryFireMode;
	
	/// <summary>
	/// Each event starts with an empty handler, so it can be invoked without a null check.
	/// </summary>
	public event Action<Character> onReloadingStarted = (a) => {};
	public event Action<Character> onReloadingFinished = (a) => {};
	public event Action<Character> onCoverStateChange = (a) => {};
	public event Action<Character> onWeaponShot = (a) => {};
	public event Action<Character> onCoverStateLeave = (a) => {};

	/// <summary>
	/// Written as integers to the animator "action" parameter; None is 0, the value
	/// FinishAnimatorAction writes, so the numeric order must match the animator's conditions.
	/// </summary>
	protected enum AnimatorActions
	{
		None = 0,
		Reload,
		ChangeWeapon,
		Throw,
		Stun,
		Fear,
		Win,
		Pain,
		LoodAround,
		MoveStun,
		Fidget,
		Hack,
		PlantBomb,
	}

	/// <summary>
	/// While this is Win, OnUpdate stops writing isCovered and OnLeave does not clear the action.
	/// </summary>
	protected Human.AnimatorActions mCurrentAnimAction = Human.AnimatorActions.None;

	protected class Standing : Character.Staying { }

	/// <summary>
	/// Hit reaction: Stun freezes the animator for the damage's stun time, Pain plays at normal
	/// speed for one second.
	/// </summary>
	protected class Stunned : Character.Staying
	{
		public enum Mode
		{
			Stun, Pain
		}
		public Human.Stunned.Mode mode;
		public Stunned(Human.Stunned.Mode mode)
		{
			this.mode = mode;
		}

		/// <summary>
		/// Cover from the first state in history that had one, so GetCoverAny still finds it while
		/// stunned and covering in can return there.
		/// </summary>
		public Cover oldCover;
	}

	/// <summary>
	/// Base for every in-cover state; OnEnter fills targetPosition with the cover's inside position
	/// or mTargetShootPosition.
	/// </summary>
	protected class CoverAny : Character.Staying
	{
		public Cover cover;
		public Vector3 targetPosition;
	}

	protected class CoveredIn : CoverAny { }
	protected class CoveredOut : CoverAny { }
	protected class CoveringIn : CoverAny { }
	protected class CoveringOut : CoverAny { }
	
	/// <summary>
	/// In-place turn that bots play before covering in; TryTurningTowardsTarget fills it and
	/// LateUpdate spreads targetAngle over blendDuration.
	/// </summary>
	protected class Turning : CoverAny
	{
		public Vector3 initialDirection;
		public Vector3 targetDirection;
		public float targetAngle;
		public int enterDirection;
		public float differenceAngle;
		public float rotatedAngle;
		public float blendDuration;
	}

	/// <summary>
	/// Movement toward a cover, or toward a bare position when cover is null.
	/// </summary>
	protected class MovingToCover : Character.Moving
	{
		public Cover cover;
		public Vector3 position;
		public Vector3 forwardDirection;

		public HdPath travelPath = null;
		public int nextPointIndex=0;
		public List<HdPathLocator> pathLocators = null;
		
		public MovingToCover(Cover cover, Vector3 position) : base(position, false, -1f)
		{
			this.cover = cover;
			this.position = position;
			
			// With neither a cover nor a player, forwardDirection stays the zero vector.
			if (this.cover != null)
			{
				forwardDirection = cover.inside.forward;
			} else if (Scene.Player != null)
			{
				// Faces the player on the horizontal plane from the destination.
				forwardDirection = Util.ZeroY(Scene.Player.transform.position - position).normalized;
			}
		}
	}

	protected class UpperNone : Character.UpperState { }
	protected class Firing : Character.UpperState { }
	protected class Reloading : Character.UpperState { }
	protected class ChangeWeapon : Character.UpperState { }
	protected class Fidget : Character.UpperState { }
	/// <summary>
	/// Upper-body throw toward `to`; thrown turns true in ActuallyThrow, and while it is false
	/// OnLeave drops the held grenade instead.
	/// </summary>
	protected class Throwing : Character.UpperState
	{
		public Vector3 to;
		public bool thrown = false;

		public GameObject preThrownProjectile;

		public Throwing(Vector3 to)
		{
			this.to = to;
		}
	}

	protected class MoveStunned : Character.UpperState { }


	/// <summary>
	/// Created in Init and ticked by Update before the base machine.
	/// </summary>
	protected StateMachine<Character.UpperState> upperStates { get; private set; }
	/// <summary>
	/// Reading this before Init fails because upperStates is still null; IsInFidget checks that
	/// first.
	/// </summary>
	protected Character.UpperState upperState => upperStates.current;

	public HumanInventory inventory { get; private set; }

	public HumanWeapon humanWeapon { get; private set; }

	public System.Collections.Generic.List<Cover> Covers => covers;

	protected void SetCoverList(List<Cover> list)
	{
		covers = list;
	}

	public int CurrentCoverIndex => mCoverIndex;

	/// <summary>
	/// The weapon helper is built here, so it already exists when Init calls humanWeapon.Init.
	/// </summary>
	public Human(GameObject gameObject, LODObject characterPoolObject) : base(gameObject, characterPoolObject)
	{
		humanWeapon = new HumanWeapon(this.gameObject, this);
	}

	public bool wantToShoot { get; protected set; }
	protected bool isShooting { get; set; }
	public Vector3 shootingTo { get; protected set; }
	public Vector3 targetAimPoint { get; protected set; }
	public GameObject shootingToObject { get; protected set; }
	public Character shootingToCharacter { get; protected set; }

	protected bool wantToReload { get; private set; }

	public bool IsInFidget() => upperStates != null && upperState != null && upperState is Human.Fidget;

	/// <summary>
	/// Sets the movement type, then runs the base setup. The inventory is built only on the first
	/// Init, so a reinitialised character keeps it and skips humanWeapon.Init. The upper machine is
	/// rebuilt each call and the gizmo callbacks are added again each call.
	/// </summary>
	public override void Init(EnemyInfo newEnemyInfo)
	{
		_movementType = MovementType.AgentAnimator;
		base.Init(newEnemyInfo);
		HdDebug.Log("Char.Human");
		if (inventory == null)
		{
			inventory = new HumanInventory(this);
			humanWeapon.Init();
		}
		
		// The same enter, update and leave callbacks as the base machine, so upper states such as
		// Reloading and Throwing arrive in OnEnter, OnUpdate and OnLeave too.
		upperStates = new StateMachine<Character.UpperState>(
			first: new Human.UpperNone(),
			onEnter: OnEnter, 
			onUpdate: OnUpdate, 
			onLeave: OnLeave, 
			specify: (s) => (Character.UpperState)Specify(s));
		
		gizmoText += c => upperState is Human.UpperNone ? string.Empty : Util.ToStringShort(upperState);
		gizmoSelected += c => "u-plan: " + upperStates.planStr;
		gizmoSelected += c => "u-history: " + upperStates.historyStr;
	}

	/// <summary>
	/// Bones are looked up on the incoming model before the base swap; inventory is given both the
	/// old gameObject and the target.
	/// </summary>
	public override void OnSwapLOD(GameObject target, CharacterData targetData)
	{
		UpdateSpineAndChestBones(target);
		base.OnSwapLOD(target, targetData);
		inventory.OnSwapLOD(gameObject, target);
		humanWeapon.OnSwapLOD(target);		
	}

	/// <summary>
	/// Bones must exist before base.PostInit, since later procedural aiming rotates them; weapon
	/// and inventory start afterwards.
	/// </summary>
	protected override void PostInit()
	{
		UpdateSpineAndChestBones(gameObject);
		
		base.PostInit();
		if (humanWeapon != null)
		{
			humanWeapon.Start();
		}

		if (inventory != null)
		{
			inventory.Start();
		}
	}

	/// <summary>
	/// Upper states update before the base states, so an upper change made this frame is visible to
	/// the base update.
	/// </summary>
	public override void Update()
	{
		upperStates.Update();
		base.Update();
		if (humanWeapon != null)
		{
			humanWeapon.Update();
		}

		if (inventory != null)
		{
			inventory.Update();
		}
	}

	/// <summary>
	/// Copies Human's parameters from the old animator to the new one, so a swapped model keeps its
	/// cover, aiming, jump and action values mid-animation.
	/// </summary>
	protected override void SetAnimatorHashes(Animator prevAnimator)
	{
		base.SetAnimatorHashes(prevAnimator);
		_animator.SetInteger(_actionHash, prevAnimator.GetInteger(_actionHash));
		_animator.SetInteger(_aimingPlaceDistanceHash, prevAnimator.GetInteger(_aimingPlaceDistanceHash));
		_animator.SetFloat(_distanceToCoverHash, prevAnimator.GetFloat(_distanceToCoverHash));
		_animator.SetInteger(_enterDirectionHash, prevAnimator.GetInteger(_enterDirectionHash));
		_animator.SetBool(_isAimingHash, prevAnimator.GetBool(_isAimingHash));
		_animator.SetBool(_isAimingPlaceLowHash, prevAnimator.GetBool(_isAimingPlaceLowHash));
		_animator.SetBool(_isCoveredHash, prevAnimator.GetBool(_isCoveredHash));
		_animator.SetBool(_isCoverLowHash, prevAnimator.GetBool(_isCoverLowHash));
		_animator.SetBool(_isCoverNakedHash, prevAnimator.GetBool(_isCoverNakedHash));
		_animator.SetBool(_isCoverRightHash, prevAnimator.GetBool(_isCoverRightHash));
		_animator.SetBool(_jumpHash, prevAnimator.GetBool(_jumpHash));
		_animator.SetFloat(_jumpRangeHash, prevAnimator.GetFloat(_jumpRangeHash));
		_animator.SetBool(_makeShotHash, prevAnimator.GetBool(_makeShotHash));
		_animator.SetFloat(_randomPercentHash, prevAnimator.GetFloat(_randomPercentHash));
		_animator.SetBool(_strongDamageHash, prevAnimator.GetBool(_strongDamageHash));
		_animator.SetBool(_isTurningInPlaceHash, prevAnimator.GetBool(_isTurningInPlaceHash));
	}
	
	/// <summary>
	/// Hashed once per type; they are compared against tagHash, nameHash or transition
	/// userNameHash, or used as parameter IDs.
	/// </summary>
	protected static int _coveredInHash = Animator.StringToHash("CoveredIn"); 
	protected static int _coveredOutHash = Animator.StringToHash("CoveredOut");
	
	private static int _actionHash = Animator.StringToHash("action");
	private static int _aimingPlaceDistanceHash = Animator.StringToHash("aimingPlaceDistance");
	private static int _distanceToCoverHash = Animator.StringToHash("distanceToCover");
	private static int _enterDirectionHash = Animator.StringToHash("enterDirection");
	private static int _fearedHash = Animator.StringToHash("Feared");
	private static int _isAimingHash = Animator.StringToHash("isAiming");
	private static int _isAimingPlaceLowHash = Animator.StringToHash("isAimingPlaceLow");
	private static int _isCoveredHash = Animator.StringToHash("isCovered");
	private static int _isCoverLowHash = Animator.StringToHash("isCoverLow");
	private static int _isCoverNakedHash = Animator.StringToHash("isCoverNaked");
	private static int _isCoverRightHash = Animator.StringToHash("isCoverRight");
	private static int _jumpHash = Animator.StringToHash("jump");
	private static int _jumpingEndHash = Animator.StringToHash("Jumping.End");
	private static int _jumpingMiddleHash = Animator.StringToHash("Jumping.Middle");
	private static int _jumpingStartHash = Animator.StringToHash("Jumping.Start");
	private static int _jumpRangeHash = Animator.StringToHash("jumpRange");
	private static int _makeShotHash = Animator.StringToHash("makeShot");
	private static int _matchCoverOutHash = Animator.StringToHash("MatchCoverOut");
	private static int _randomPercentHash = Animator.StringToHash("randomPercent");
	private static int _reloadedHash = Animator.StringToHash("reloaded");
	private static int _returningInCoverHash = Animator.StringToHash("ReturningInCover");
	private static int _shootingHash = Animator.StringToHash("Shooting");
	private static int _stunHash = Animator.StringToHash("Stun");
	private static int _takingCoverHash = Animator.StringToHash("TakingCover");
	private static int _wasThrownHash = Animator.StringToHash("WasThrown");
	private static int _winHash = Animator.StringToHash("Win");
	private static int _changeWeaponHash = Animator.StringToHash("changeWeapon");

	
	private static int _strongDamageHash = Animator.StringToHash("strongDamage");
	private static int _isTurningInPlaceHash = Animator.StringToHash("isTurningInPlace");
	private static int _moveStunnedHash = Animator.StringToHash("moveStunned");
	private static int _isStunningHash = Animator.StringToHash("Stunning");
	private static int _turnedHash = Animator.StringToHash("turned");

	private static int _isFidgetHash = Animator.StringToHash("IsFidget");
	private static int _isHeavyDamage = Animator.StringToHash("isHeavyDamage");

	private static int _isInSecondaryFire = Animator.StringToHash("isInSecondaryFire");
	private static int _hasEquippedShotGunHash = Animator.StringToHash("isShotGun");
	private static int _reloadIncompleteHash = Animator.StringToHash("reloadIncomplete");
	private static int _hasEquippedShotGunLeverActionHash = Animator.StringToHash("isShotGunLeverAction");
	private static int _leverActionReloadPelletLeft = Animator.StringToHash("leverActionReloadPeletLeft");
	private static int _reloadedPelletHash = Animator.StringToHash("reloadedpellet");
	
	/// <summary>
	/// Exposed so other classes can drive the same parameters without hashing names again.
	/// </summary>
	public int IsCoverLowHash => _isCoverLowHash;
	public int ReloadedHash => _reloadedHash;
	public int IsFidgetHash => _isFidgetHash;
	public int IsInSecondaryFireHash => _isInSecondaryFire;
	public int ChangeWeaponHash => _changeWeaponHash;
	public int IsCoverRightHash => _isCoverRightHash;
	public int IsHeavyDamageHash => _isHeavyDamage;
	public int HasEquippedShotGunHash => _hasEquippedShotGunHash;
	public int HasEquippedShotgunLeverActionHash => _hasEquippedShotGunLeverActionHash;
	public int LeverActionPelletCountForReloadHash => _leverActionReloadPelletLeft;
	public int ReloadedPelletHash => _reloadedPelletHash;
	public int ReloadIncompleteHash => _reloadIncompleteHash;
	public int TakingCoverHash => _takingCoverHash;
	public int ShootingHash => _shootingHash;

	/// <summary>
	/// Forwards to the weapon helper and returns the argument unchanged.
	/// </summary>
	public virtual Weapon OnSwitchWeapon(Weapon weapon)
	{
		humanWeapon.OnSwitchWeapon(weapon);
		return weapon;
	}

	/// <summary>
	/// Tries a second bone name when the first is absent, covering two rig naming schemes; if
	/// neither is found, reading transform from null throws.
	/// </summary>
	private void UpdateSpineAndChestBones(GameObject body)
	{
		GameObject spineBone = Util.FindChildInHierarchy(body, "Bip_Spine");
		if (spineBone == null)
		{
			spineBone = Util.FindChildInHierarchy(body, "spine_Bone");
		}
		this._spine = spineBone.transform;
		
		GameObject chestBone = Util.FindChildInHierarchy(body, "Bip_Spine1");
		if (chestBone == null)
		{
			chestBone = Util.FindChildInHierarchy(body, "chest_Bone");
		}
		this._chest = chestBone.transform;
	}

	/// <summary>
	/// True when any of the first three animator layers plays a state tagged Shooting.
	/// </summary>
	public virtual bool IsDuringShooting()
	{
		return _animatorHelper.IsFirstLayerPlayingAnimWithTag(_shootingHash)
		       || _animatorHelper.IsSecondLayerPlayingAnimWithTag(_shootingHash) || _animatorHelper.IsThirdLayerPlayingAnimWithTag(_shootingHash);
	}

	/// <summary>
	/// Runs from LateUpdate after animation, so rotations are added on top of this frame's pose.
	/// Horizontal readiness needs canShoot and wantToShoot; vertical readiness also needs
	/// CoveredOut. At 15 per second a weight goes from 0 to 1 in about 1/15 s, roughly four frames
	/// at 60 fps.
	/// </summary>
	private void UpdateProceduralAimingAnimation(bool canShoot)
	{
		bool doAimingAnimation = false;
		bool readyVertical = canShoot && wantToShoot && state is Human.CoveredOut;
		bool readyHorizontal = canShoot && wantToShoot;

		_procAimingAnimWeightV = Mathf.MoveTowards(_procAimingAnimWeightV, readyVertical ? 1 : 0, (readyVertical ? 15 : 15) * Time.deltaTime);
		_procAimingAnimWeightH = Mathf.MoveTowards(_procAimingAnimWeightH, readyHorizontal ? 1 : 0, (readyHorizontal ? 15 : 15) * Time.deltaTime);

		if (state is Character.Alive)
		{
			if (_procAimingAnimWeightH > 0.0f || _procAimingAnimWeightV > 0.0f)
			{ //if we are to do some aiming animation
				if (humanWeapon != null)
				{
					// The muzzle of barrel 0 of the current weapon is the aiming reference.
					Transform muzzleTransform = GetMuzzle(inventory.weapon, 0);
					Vector3 normalisedWeaponToTargetVector = (targetAimPoint - muzzleTransform.position).normalized;

					// The muzzle's negative up axis is taken as the barrel direction.
					Vector3 currentAimingVector = muzzleTransform.up*-1;

					// Compute angles between current vector towards target and 
					mVerticalRotation = Firearm.GetAngle(normalisedWeaponToTargetVector, currentAimingVector, muzzleTransform.right);
					if (Mathf.Abs(mVerticalRotation) > 60)
					{
						mVerticalRotation = Math.Sign(mVerticalRotation)* 60;
					}
					//Spine must always be aiming towards objective.
					//Spine1 aims [wep-up-rel-to-spine]*_procAimingAnimWeightV*0.5 towards objective [this aiming happens through Bip_R_UpperArmTwist]
					
					mHorizontalRotation = Firearm.GetAngle(normalisedWeaponToTargetVector, currentAimingVector, muzzleTransform.forward);
					// Angle around the muzzle's forward axis gives the horizontal error, clamped
					// at 180.
					if (Mathf.Abs(mHorizontalRotation) > 180)
					{
						mHorizontalRotation = Math.Sign(mHorizontalRotation)* 180;
					}
					
					// Spine and chest each take half of the weighted error, so at full weight they
					// turn by the whole error together; a 40 degree error turns each by 20.
					if (_procAimingAnimWeightH > 0.0f)
					{
						_spine.Rotate(muzzleTransform.forward, _procAimingAnimWeightH * -mHorizontalRotation / 2);	
					}
					if (_procAimingAnimWeightV > 0.0f)
					{
						_spine.Rotate(muzzleTransform.right, _procAimingAnimWeightV * (-mVerticalRotation) / 2);
					}
					
					if (_procAimingAnimWeightH > 0.0f)
					{
						_chest.Rotate(muzzleTransform.forward, _procAimingAnimWeightH *  -mHorizontalRotation / 2);	
					}
					if (_procAimingAnimWeightV > 0.0f)
					{
						_chest.Rotate(muzzleTransform.right, _procAimingAnimWeightV *  (-mVerticalRotation) / 2);
					}

					// When the target is more than 2 m above or below the muzzle, the chest also
					// yaws around world up, scaled by the horizontal weight.
					if((Mathf.Abs(targetAimPoint.y - muzzleTransform.position.y) > 2))
					{ // Rotate torso to watch target if target is more than two meter higher or lower than character 
						float deltaTorsoAngle = Firearm.GetAngle(muzzleTransform.up * -1f, normalisedWeaponToTargetVector, Vector3.up);
						_chest.Rotate(Vector3.up, _procAimingAnimWeightH * deltaTorsoAngle);
					}
                    
					// Measured after the bone rotations above, which already moved the muzzle, so
					// this corrects what remains vertically.
					float wAngle = Firearm.GetAngle(muzzleTransform.up * -1, normalisedWeaponToTargetVector, muzzleTransform.right);
					_chest.Rotate(muzzleTransform.right, _procAimingAnimWeightV * wAngle);

					// Read again because rotating parent bones moves the muzzle transform straight
					// away.
					currentAimingVector = muzzleTransform.up * -1;
					doAimingAnimation = Vector3.Dot(currentAimingVector, normalisedWeaponToTargetVector) > 0.9f; 
					
					Debug.DrawLine(muzzleTransform.position, muzzleTransform.position + normalisedWeaponToTargetVector, Color.cyan);
					Debug.DrawLine(muzzleTransform.position, muzzleTransform.position + muzzleTransform.up * -1, Color.magenta);
				}
			}
		}

		// With neither flag ready, only the alignment test counts. With horizontal ready, weight
		// 0.95 and dot 0.93 gives true; weight 0.5 gives false.
		procAimingReadyToShoot = doAimingAnimation &&
					(!readyHorizontal || _procAimingAnimWeightH >= 0.9f) && 
					(!readyVertical || _procAimingAnimWeightV >= 0.9f);
	}

	public override void LateUpdate()
	{
		// Only living, non-ragdolled bots get procedural aim and turning; every other Human goes
		// straight to base.LateUpdate.
		if (this is Bot && state is Character.Alive && !ragdolled)
		{
			if (!(state is Turning))
			{
				AnimatorStateInfo baseLayerState = _animator.GetCurrentAnimatorStateInfo(0);
				AnimatorStateInfo shootingLayerState = _animator.GetCurrentAnimatorStateInfo(1);
				// A Stunning tag on either the base or the shooting layer counts as stunned, and
				// aiming is skipped while stunned or in transition.
				bool shootingLayerIsStunned   = baseLayerState.tagHash == _isStunningHash || shootingLayerState.tagHash == _isStunningHash;
				bool isInAnimationTransition = _animator.IsInTransition(0) || _animator.IsInTransition(1);

				UpdateProceduralAimingAnimation(!shootingLayerIsStunned && !isInAnimationTransition);

				// While stunned, the action parameter is cleared as soon as the stun animation
				// plays or a Stun-named transition is under way.
				if(state is Human.Stunned || upperState is Human.MoveStunned)
				{
					AnimatorTransitionInfo transitionInfoBaseLayer 	 = _animator.GetAnimatorTransitionInfo(0);
					AnimatorTransitionInfo transitionInfoShootingLayer = _animator.GetAnimatorTransitionInfo(1);
					// If we are not in transition, and stun is playing, then it means that all of the actions has been ended
					if (shootingLayerIsStunned 
					    || 
					    (isInAnimationTransition && 
					     (transitionInfoBaseLayer.userNameHash == _stunHash || transitionInfoShootingLayer.userNameHash == _stunHash)) )
					{ // We are after damage - end all
						FinishAnimatorAction();
					}
				}
			}

			if (state is Turning turning)
			{
				// Time.deltaTime divided by timeScale is unscaled time, so the turn spans
				// blendDuration real seconds. For targetAngle 30, blendDuration 1.14 and 60 fps,
				// each frame turns about 0.44 degrees.
				float deltaRotatedAngle = turning.targetAngle * Time.deltaTime / (turning.blendDuration * Time.timeScale);
				turning.rotatedAngle += deltaRotatedAngle;

				// Stop if we are on correct place
				float angleFromDeltaTarget = Vector3.Angle(transform.forward, turning.targetDirection);
				// More than 1 degree away it keeps the constant rate; closer in, forward is eased
				// toward targetDirection by MoveTowards at 10 per second.
				if (angleFromDeltaTarget > 1)
				{
					transform.Rotate(Vector3.up, deltaRotatedAngle);
				}
				else
				{
					transform.rotation = Quaternion.LookRotation( Vector3.MoveTowards(transform.forward, turning.targetDirection, 10 * Time.deltaTime) );
				}
			}
		}
		base.LateUpdate();
	}

	public override void Destroy()
	{
		// Both helpers are destroyed and nulled before the base, so the null checks in Update and
		// PostInit skip them afterwards.
		if (inventory != null)
		{
			inventory.Destroy();
			inventory = null;
		}

		if (humanWeapon != null)
		{
			humanWeapon.Destroy();
			humanWeapon = null;
		}

		base.Destroy();
	}

	protected override Character.CharState Specify(Character.CharState state)
	{
		// Only the exact Staying type is replaced; subclasses of it pass to the base.
		if(state.GetType() == typeof(Character.Staying))
			return new Human.Standing();
		return base.Specify(state);
	}

	protected override void OnEnter(Character.CharState state)
	{
		// Entering any not-alive state drops the upper action back to UpperNone.
		if (state is Character.NotAlive && upperState is Human.UpperNone == false)
		{
			upperStates.Change(new Human.UpperNone());
		}

		if (state is Human.CoverAny coverAny)
		{
			// A cover state without a cover takes one from the previous state, for example the
			// cover of a MovingToCover. Without one, or with mWillTakeCover false,
			// mTargetShootPosition is used.
			if (mWillTakeCover && coverAny.cover == null)
			{
				var cover = GetCoverAny(states.previous);
				if (cover != null)
				{
					coverAny.cover = cover;
					coverAny.targetPosition = cover.inside.position;
				}
				else
				{
					coverAny.targetPosition = mTargetShootPosition;
				}
			}
			else
			{
				coverAny.targetPosition = mTargetShootPosition;
			}

			// Players set the cover flags on entry as well; OnUpdate sets them again each frame
			// for full states.
			if (this is Player)
			{
				var coverOnWhichPlayerIs = GetCoverAny();
				if (coverOnWhichPlayerIs != null)
				{
					_animator.SetBool(_isCoverNakedHash, !coverOnWhichPlayerIs.IsCovered());
					_animator.SetBool(_isCoverLowHash, coverOnWhichPlayerIs.IsSittingIn());
					_animator.SetBool(_isCoverRightHash, coverOnWhichPlayerIs.side == Cover.Side.Right);
				}
			}

			UpdateColliderSizes();
		}

		if (state is Human.Turning turning)
		{
			_animator.SetBool(_isTurningInPlaceHash, true);
			_animator.SetInteger(_enterDirectionHash, turning.enterDirection);
		}
		
		// Any move clears the pending animator action, and bots stop turning in place.
		if (state is Character.Moving)
		{
			if (this is Bot)
			{
				_animator.SetBool(_isTurningInPlaceHash, false);
			}
			FinishAnimatorAction();

			if (this is Player)
			{
				// Cancel reload timer on all weapons, reload on them is done on leaving cover.
				// Timer works in case player starts reloading and then does not take cover so it never finishes - he will then have unlimited ammo on player.
				
				// i start a little too many timers and i have to stop all of them
				foreach (var w in inventory.weapons)
				{
					if (w.data.GetRange() != WeaponData.RangeType.Secondary)
					{
						w.OnReloadCompleted(); // stops reload timer
					}
				}
				OnReloadFinished();
			}
		}

		// Reload begins: listeners are told, the weapon starts its reload and the animator action
		// is set.
		if (state is Human.Reloading)
		{
			onReloadingStarted(this);
			inventory.weapon.OnReloadBegins();

			mCurrentAnimAction = Human.AnimatorActions.Reload;
			StartAnimatorAction(mCurrentAnimAction);

			if (this is Player)
			{
				var player = this as Player;
				var currentWeapon = player.inventory.weapon;

				// For a robot player with a non-secondary weapon a voice line plays: one for
				// long-range weapons exclusive to that robot, another otherwise.
				if (player.isRobot && !currentWeapon.isSecondary)
				{
					var shouldSayOutOfAmmo = currentWeapon.data.IsLongRange() &&
					                         currentWeapon.data.exclusiveTo == WeaponData.Exclusivity.Arnold;
					
					if (shouldSayOutOfAmmo)
					{
						App.Instance.PlayArnoldVoiceOver("ArnoldOutOfAmmo", this.transform.position, App.VOPlayMethod.Normal);
					}
					else
					{
						App.Instance.PlayArnoldVoiceOver("ArnoldReloading", this.transform.position, App.VOPlayMethod.Normal);
					}
				}
			}
		}
		
		if (state is Human.Throwing)
		{
			mCurrentAnimAction = Human.AnimatorActions.Throw;
			StartAnimatorAction(mCurrentAnimAction);
		}

		if (state is Human.Stunned stunned)
		{
			bool isStun = stunned.mode == Human.Stunned.Mode.Stun;
			// Keeps the cover of the first history state that had one, so the stunned character
			// can return to it.
			stunned.oldCover = GetCoverAny(states.xhistory.FirstOrDefault(s => GetCoverAny(s) != null));
			mCurrentAnimAction = isStun ? AnimatorActions.Stun : AnimatorActions.Pain;
			_animator.SetBool(_strongDamageHash, lastDamageInfo.type == DamageInfo.Type.StrongBullet);
			StartAnimatorAction(mCurrentAnimAction);

			procAimingReadyToShoot = false;
			_procAimingAnimWeightH = 0.0f;
			_procAimingAnimWeightV = 0.0f;
			
			// A stun freezes the animator at speed 0 for the damage's stun time; OnLeave restores
			// speed 1.
			if (mCurrentAnimAction == AnimatorActions.Stun)
			{
				state.duration = lastDamageInfo.stunTime;
				_animator.speed = 0;
				OnEmpStun(lastDamageInfo.stunTime);
			}
			else
			{
				state.duration = 1.0f;
				_animator.speed = 1;
			}
		}

		// Move-stun uses the second layer at full weight for one second while the base layer keeps
		// moving.
		if (state is Human.MoveStunned moveStunned)
		{
			state.duration = 1.0f;
			mCurrentAnimAction = Human.AnimatorActions.MoveStun;
			_animatorHelper.secondLayerWeight = 1.0f;
			_animator.SetBool(_strongDamageHash, lastDamageInfo.type == DamageInfo.Type.StrongBullet);
			StartAnimatorAction(mCurrentAnimAction);
			_animator.speed = 1;
		}

		if (state is Human.Throwing)
		{
			// The held grenade is created only after the throw action is set.
			PreThrow();
		}

		if (state is Human.CoverAny)
		{
			onCoverStateChange(this);
		}

		// Dying is disabled for the jump and restored in OnLeave; the character faces the landing
		// point on the horizontal plane, and jumpRange starts at float.MaxValue.
		if (state is Character.Jumping)
		{
			_dyingEnabled = false;
			var jump = state as Character.Jumping;
			jump.move = false;
			transform.forward = Util.ZeroY(jump.to - transform.position);
			
			_animator.SetBool(_jumpHash, true);
			_animator.SetFloat(_jumpRangeHash, float.MaxValue);
		}

		base.OnEnter(state);
	}

	protected override void OnUpdate(Character.CharState state)
	{
		// if we have no ammo in clip we always want to reload 
		if (inventory != null && inventory.weapon != null && inventory.weapon.GetAmmoClipSize() > 0)
		{
			if (this is Player)
			{
				WantToReload();
			}
			else
			{
				if (inventory.weapon.GetAmmoInClip() == 0)
				{
					WantToReload();
				}
			}
		}

		// A reload from CoveredOut first covers in, and the reload begins on a later frame in
		// CoveredIn. In secondary fire mode the wish is dropped but the character still covers in.
		if (wantToReload && states.current is Human.CoveredOut && !(this is Player && Scene.Player.IsInMelee) && !ragdolled)
		{
			if(IsInSecondaryFireMode)
			{
				wantToReload = false; // Can't have secondary weapon loaded
			}
			CoverIn();
			return;
		}
		else if (wantToReload && states.current is Human.CoveredIn && !IsReloading() && !ragdolled)
		{
			wantToReload = false;
			
			if(this is Player && Scene.Player.IsInMelee)
				return;
			
			// Reloading runs on the upper machine, so the base cover state is kept.
			var reloading = new Human.Reloading();
			upperStates.Change(reloading);
			return;
		} 

		// Stunned, MoveStunned and Turning each end once their progress reaches 1.
		if (state is Human.Stunned && !ragdolled && state.progress >= 1.0f)
		{
			FinishAnimatorAction();
			states.Done();
		}

		if (upperState is Human.MoveStunned && !ragdolled && upperState.progress >= 1.0f)
		{
			FinishAnimatorAction();
			upperStates.Done();
		}

		if (state is Human.Turning && !ragdolled && state.progress >= 1.0f)
		{
			_animator.SetBool(_isTurningInPlaceHash, false);
			states.Done();
		}

		// Animator parameters are refreshed only in full states while not ragdolled.
		if (state is Character.FullState && !ragdolled)
		{
			_distanceToCover = float.MaxValue;
			if (state is Human.MovingToCover movingToCover)
			{
				_distanceToCover = Vector3.Distance(transform.position, movingToCover.position);
			}
			else
			{
				if (this is Bot && !IsHeavy())
				{
					_distanceToCover = 0.0f;
				}
			}

			if (mCurrentAnimAction != Human.AnimatorActions.Win)
			{
				_animator.SetBool(_isCoveredHash, IsInCoverAny());
			}
			
			Cover c = GetCoverAny();
			
			if (c != null)
			{
				_animator.SetBool(_isCoverNakedHash, !c.IsCovered());
				_animator.SetBool(_isCoverLowHash, c.IsSittingIn());
				_animator.SetBool(_isCoverRightHash, c.side == Cover.Side.Right);
				_animator.SetBool(_isAimingPlaceLowHash, c.IsSittingOut());
				_animator.SetInteger(_aimingPlaceDistanceHash, c.OutRangeAsInt());
				
				// Only a newly current cover with no destructibles is recorded, and the event
				// fires once for it.
				if (_currentCover != c && c != null && c.GetDestructibles().Count == 0)
				{
					_currentCover = c;
					if (onCurrentCoverDestroyed != null)
					{
						onCurrentCoverDestroyed(this);
					}
				}
			}

			if (state is Character.Moving)
			{
				// While moving, the aiming flag follows wantToShoot; otherwise it follows covering
				// or covered out. Crawling clears it either way.
				_animator.SetBool(_isAimingHash, !IsCrawling && wantToShoot);
			}
			else
			{
				_animator.SetBool(_isAimingHash, !IsCrawling && (state is Human.CoveringOut || state is Human.CoveredOut));
			}
			_animator.SetFloat(_distanceToCoverHash, _distanceToCover);

			var makeShot = inventory != null && inventory.weapon && inventory.weapon.IsShooting();
			_animator.SetBool(_makeShotHash, makeShot);

			if (state is Character.Moving)
			{
				// Shooting while walking without strafing scales speed by the walk multiplier
				// times the "walk_shoot_speed" setting; 1.2 times 0.5 gives 0.6.
				if ((makeShot || wantToShoot) && !_isStrafe)
				{
					_animator.speed = data.walkSpeedMultiplier *
					                  Main.Instance.Settings.GetFloat("walk_shoot_speed").Value;
				}
				else
				{
					if (this is Bot)
					{
						_animator.speed = data.walkSpeedMultiplier;
					}
					else
					{
						_animator.speed = 1;
					}
				}
			}
		}

		if (state is Character.Jumping && !ragdolled)
		{
			var jump = state as Character.Jumping;
			// The jump trigger is released once the base layer reaches Jumping.Start.
			if(jump.state == Character.Jumping.State.Start)
			{
				AnimatorStateInfo base0 = _animator.GetCurrentAnimatorStateInfo(_animatorHelper.baseLayerIndex);
				if (base0.nameHash == _jumpingStartHash)
				{
					_animator.SetBool(_jumpHash, false);
				}
			}

			if (jump.state == Character.Jumping.State.Start)
			{
				AnimatorStateInfo base0 = _animator.GetCurrentAnimatorStateInfo(_animatorHelper.baseLayerIndex);
				if (base0.nameHash == _jumpingMiddleHash 
				    || 
				    (base0.nameHash == _jumpingStartHash && _animator.IsInTransition(_animatorHelper.baseLayerIndex)))
				{
					jump.state = Character.Jumping.State.Middle;
					jump.move = true;

					// Flight time is the rise time plus the fall through the height. With upward
					// speed 10 and acceleration 20, rise is 0.5 s and the extra term is 5; for a 2
					// m height the time is sqrt(9/20)+0.5, about 1.17 s, and 6 m of ground needs
					// about 5.1 m/s.
					Vector3 deltaPos = jump.to - transform.position;
					float jumpXVectorHeight = deltaPos.y;
					deltaPos.y = 0.0f;

					// Add initial upwards velocity to deltaPos.y 
					float preJumpVelocity = jump.jumpVelocityUpwards;
					float acceleration = 20.0f;
					float timeToReachApexVelocity = preJumpVelocity / acceleration;
					float distanceTraveledUntilReachingApexVelocity = preJumpVelocity * timeToReachApexVelocity;
					float finalHeight = Mathf.Abs(jumpXVectorHeight);
					float time = Mathf.Sqrt((2 * finalHeight + distanceTraveledUntilReachingApexVelocity) / acceleration) + timeToReachApexVelocity;
					
					// Horizontal travel for pre-jump time + regular jump time
					float horizontalVelocityMagnitude = deltaPos.magnitude / time;

					jump.gravity = -acceleration;
					jump.velocity = horizontalVelocityMagnitude * deltaPos.normalized + preJumpVelocity * Vector3.up;
					// Two seconds of slack are added; the timeLeft check below ends a jump that
					// overruns by half a second.
					state.duration = state.time + time + 2;
					HdDebug.Log("gravity = " + time + "  velocity x  =" + horizontalVelocityMagnitude);
				}
			}

			if (jump.state == Character.Jumping.State.Middle)
			{
				var range = Vector3.Distance(transform.position, jump.to);
				_animator.SetFloat(_jumpRangeHash, range);

				// check if we would jump over the target
				var dist = jump.velocity.magnitude * Time.deltaTime;
				// The character snaps to the landing point when progress is full or the next step
				// would pass it; at 6 m/s and 60 fps a step is 0.1 m, so a range of 0.08 snaps.
				if (state.progress >= 1.0f || range < dist)
				{
					jump.move = false;
					transform.position = jump.to;
					_animator.SetFloat(_jumpRangeHash, 0);
				}
				else
				{
					_animator.SetFloat(_jumpRangeHash, range);
				}
			}

			if ((jump.state == Character.Jumping.State.Middle))
			{
				AnimatorStateInfo base0 = _animator.GetCurrentAnimatorStateInfo(_animatorHelper.baseLayerIndex);
				// Entering Jumping.End starts landing: root matching, smoke, a camera shake when
				// the player is within the configured distance, and a landing sound.
				if (base0.nameHash == _jumpingEndHash)
				{
					jump.state = Character.Jumping.State.End;
					jump.move = false;
					_animator.MatchTarget(jump.to, Quaternion.identity, AvatarTarget.Root, new MatchTargetWeightMask(Vector3.one, 0f), 0f, 0.2f);
					var ps = Singleton<ParticlePool>.Instance.GetParticleObject("FxLandingSmoke");
					ps.SetPosition(jump.to);
					ps.gameObject.SetActive(true);
					ps.Emit(50);
					
					float dstToPlayer = Vector3.Distance(Scene.Player.transform.position, transform.position);
					if (dstToPlayer < Main.Instance.Data.common.cameraShakeMinDistanceOnEndoDrop)
					{
						Scene.Camera.Shake(amplitude: .8f, time: .1f, frequency: 20f, decrease: 3f);
					}
					
					// Play landing sound
					Scene.EffectsManager.PlayCachedSound("Endos_land", this.transform.position);
				}
			}

			if ((jump.state == Character.Jumping.State.Middle || jump.state == Character.Jumping.State.End))
			{
				AnimatorStateInfo base0 = _animator.GetCurrentAnimatorStateInfo(_animatorHelper.baseLayerIndex);
				// Once the base layer is outside all three jumping states, the jump is done.
				if (base0.nameHash != _jumpingStartHash && base0.nameHash != _jumpingMiddleHash 
					&&
					_animator.GetCurrentAnimatorStateInfo(_animatorHelper.baseLayerIndex).nameHash != _jumpingEndHash)
				{
					states.Done();
					return;
				}
			}

			if (state.duration != 0 && state.timeLeft < -0.5f)
			{ // jump has to be interrupted
				states.Done();
				return;
			}
		}

		base.OnUpdate(state);
	}

	protected void OnReloadFinished()
	{
		onReloadingFinished(this);
	}

	protected override void OnLeave(Character.CharState state)
	{
		// Leaving CoveredIn mid-reload counts the reload as done only when its progress is at
		// least 0.8; the upper reload ends either way.
		if (state is Human.CoveredIn && upperState is Human.Reloading)
		{
			// quick reload
			if (upperState.progress >= 0.8f)
			{
				inventory.weapon.OnReloadCompleted();
			}
			
			upperStates.Done();
		}
		
		if (state is Human.Reloading)
		{
			// if this is player - shotgun reloader should do its job
			if (this is Player)
			{
				var player = this as Player;
				var weapon = player.inventory.weapon;
				WeaponData data = weapon.data;
				// A robot player's short-range exclusive weapon has its pending pellets cleared
				// instead of a full reload; pellets are added one by one through
				// ReloadedLeverActionShotgun.
				if (player.isRobot && data.exclusiveTo == WeaponData.Exclusivity.Arnold && data.IsShortRange())
				{
					player.ClearLeverActionShotgunPelletsToReload();
					
				}
				else
				{
					inventory.weapon.OnReloadCompleted();
				}
			}
			else
			{
				inventory.weapon.OnReloadCompleted();	
			}
			
			onReloadingFinished(this);
			if (this is Player)
			{
				_animator.speed = 1;
			}
		}

		// Speed is restored only if the stun froze the animator; the action set to Pain is cleared
		// by the next block because it is not Win.
		if (state is Human.Stunned)
		{
			var stunnedState = state as Human.Stunned;
			bool isStun = stunnedState.mode == Human.Stunned.Mode.Stun;
			if (isStun && _animator.speed == 0.0f)
			{
				_animator.speed = 1;
			}
			this.mCurrentAnimAction = Human.AnimatorActions.Pain;
			OnEmpStunFinish();
		}

		if(state is Human.Reloading || state is Human.Stunned || IsInFidget())
		{
			if(mCurrentAnimAction != Human.AnimatorActions.Win)
				FinishAnimatorAction();
		}

		// A throw left before release drops the held grenade; a stun ending while an unreleased
		// throw is active does the same.
		if (state is Human.Throwing && (state as Human.Throwing).thrown == false)
		{
			DropThrown();
		}

		if (state is Human.Stunned && upperState is Human.Throwing && (upperState as Human.Throwing).thrown == false)
		{
			DropThrown();
		}

		// Jump parameters are reset and dying is allowed again.
		if (state is Character.Jumping)
		{
			_animator.SetBool(_jumpHash, false);
			_animator.SetFloat(_jumpRangeHash, 0);
			_dyingEnabled = true;
		}

		if (state is Human.CoverAny)
		{
			onCoverStateLeave(this);
		}

		base.OnLeave(state);
	}

	/// <summary>
	/// The locator is freed before the base dying logic runs.
	/// </summary>
	protected override void OnDying()
	{
		FreeCurrentLocator();
		base.OnDying();
	}

	protected override void OnWeaponDrop(bool canBeAlive = true)
	{
		base.OnWeaponDrop(canBeAlive);
	}

	protected override float ModifyDamage(float damage, DamageInfo info)
	{
		// Damage from the same group is zeroed unless it is an explosion. SpiderBomb damage to a
		// character covered in behind an intact destructible is scaled by 0.2, so 50 becomes 10.
		if (info.source != null)
		{
			if (!(info is ExplosionInfo))
			{
				if (IsSameGroupAs(info.source))
				{
					damage = 0;
				}
			}

			if (info.source is SpiderBomb)
			{
				if (IsCoveredIn())
				{
					Cover cover = GetCover();
					if (cover != null)
					{
						Destructible d = cover.GetDestructibles().FirstOrDefault();
						if (d != null && !d.IsDestroyed())
						{
							damage *= 0.2f;
						}
					}
				}
			}
		}
		return base.ModifyDamage(damage, info);
	}

	protected override bool CanBeStunned(DamageInfo info)
	{
		return base.CanBeStunned(info);
	}

	/// <summary>
	/// For bots, a hit during a Stun-mode stun that carries a stun adds its time to the duration. A
	/// hit while the stun animation already plays skips a new reaction.
	/// </summary>
	protected override void OnHurt()
	{
		DamageInfo info = lastDamageInfo;
		if (CanBeStunned(info))
		{
			if (this is Bot)
			{
				if (state is Human.Stunned stunned && stunned.mode == Human.Stunned.Mode.Stun)
				{
					if (info.stunned)
					{
						state.duration += info.stunTime;
					}
				}
				else
				{
					AnimatorStateInfo baseLayerState = _animator.GetCurrentAnimatorStateInfo(0);
					AnimatorStateInfo shootingLayerState = _animator.GetCurrentAnimatorStateInfo(1);
					bool shootingLayerIsStunned   = baseLayerState.tagHash == _isStunningHash || shootingLayerState.tagHash == _isStunningHash;
					bool isInAnimationTransition = _animator.IsInTransition(0) || _animator.IsInTransition(1);
				
					if((state is Stunned || upperState is Human.MoveStunned))
					{
						AnimatorTransitionInfo transitionInfoBaseLayer 	 = _animator.GetAnimatorTransitionInfo(0);
						AnimatorTransitionInfo transitionInfoShootingLayer = _animator.GetAnimatorTransitionInfo(1);
						// If we are not in transition, and stun is playing, then it means that all of the actions has been ended
						if (shootingLayerIsStunned 
						    || 
						    (isInAnimationTransition && 
						     (transitionInfoBaseLayer.userNameHash == _stunHash || transitionInfoShootingLayer.userNameHash == _stunHash)) )
						{ // We are after damage - end all
							base.OnHurt();
							return;
						}
					}
				
					// A turning bot, or a moving bot hit by a Bullet, gets a MoveStunned upper
					// action that keeps its legs going; any other hit interrupts with a full
					// Stunned and plays a damage sound.
					if (!(upperState is Human.MoveStunned) && (state is Human.Turning || (state is Character.Moving && info.type == DamageInfo.Type.Bullet)))
					{
						upperStates.Interrupt(new Human.MoveStunned());
					}
					else
					{
						states.Interrupt(new Human.Stunned(info.stunned ? Human.Stunned.Mode.Stun : Human.Stunned.Mode.Pain));
						Scene.EffectsManager.PlayCachedSound("E_take_damage", gameObject.transform.position);
					}
				}
			}
			else
			{
				// Hp is taken in Player.Damage
				if (state is Human.CoveredOut && !GetCover().IsSittingOut())
				{	//they just ducked
					states.Interrupt(new Human.Stunned(info.stunned ? Human.Stunned.Mode.Stun : Human.Stunned.Mode.Pain));
				}
				else
				{
					state.duration += info.stunTime - state.timeLeft;
				}
			}
		}

		base.OnHurt();
	}

	enum CoverEnterDirection
	{
		Right = 1,
		FrontBack = 2,
		Left = 3
	}

	/// <summary>
	/// Maps an angle in degrees: between -90 and -60 exclusive is Right, -60 to 60 is FrontBack, 60
	/// up to 90 is Left; anything else, such as 120, is FrontBack.
	/// </summary>
	private static CoverEnterDirection EnterDirectionFromAngle(float angle)
	{
		if (angle > -90f && angle < -60f)
		{
			return CoverEnterDirection.Right;
		}
		if (angle >= -60f && angle <= 60f)
		{
			return CoverEnterDirection.FrontBack;
		}
		if (angle >= 60f && angle < 90f)
		{
			return CoverEnterDirection.Left;
		}
		return CoverEnterDirection.FrontBack;
	}
	
	protected override void OnBaseLayerStateChanged(AnimatorStateInfo from, AnimatorStateInfo to)
	{
		// When a TakingCover state starts and covering in is allowed, non-bots match the root to
		// the cover or shoot position on X and Z only, over normalized time 0.1 to 0.99; an active
		// match is not replaced.
		if (to.tagHash == _takingCoverHash && CanCoverIn())
		{ // I'm going to cover
			if (!(this is Bot))
			{
				if (mWillTakeCover)
				{
					var cover = GetCoverAny();
					if ((this as GenericFighter) != null)
					{
						(this as GenericFighter).MatchTargetForAction();
					}
					else if (!_animator.isMatchingTarget)
					{
						_animator.MatchTarget(cover.insideCharacterPosition,
							GetCoverRotation(cover), AvatarTarget.Root,
							new MatchTargetWeightMask(new Vector3(1, 0, 1), 1), 0.1f, 0.99f);
					}
				}
				else if (!(this is GenericFighter) && !_animator.isMatchingTarget)
				{
					_animator.MatchTarget(mTargetShootPosition, GetCoverRotation(null),  AvatarTarget.Root, new MatchTargetWeightMask(new Vector3(1,0,1), 1), 0.1f, 0.99f);
				}
			}

			// Covering in is planned for every character here, bots included, after the alignment.
			CoverIn();
		}
		else if (to.tagHash == _returningInCoverHash && (state is Human.CoveringIn || state is Human.CoveredIn))
		{
			if (!(this is Bot) && !(this is GenericFighter))
			{
				if (mWillTakeCover)
				{
					var cover = GetCover();
					if (!_animator.isMatchingTarget)
					{
						_animator.MatchTarget(cover.insideCharacterPosition, GetCoverRotation(cover), AvatarTarget.Root, new MatchTargetWeightMask(new Vector3(1, 0, 1), 0.99f), 0, 0.99f);
					}
				}
				else if (!_animator.isMatchingTarget)
				{
					_animator.MatchTarget(mTargetShootPosition, GetCoverRotation(null), AvatarTarget.Root, new MatchTargetWeightMask(new Vector3(1,0,1), 0.99f), 0, 0.99f);
				}
			}
		}
		else if (to.tagHash == _coveredInHash && (state is Human.CoveringIn || state is Human.CoveredIn))
		{
			{
				// The CoveredIn tag ends CoveringIn, and the CoveredOut tag ends CoveringOut,
				// handing control to the planned covered state.
				if (state is Human.CoveringIn)
				{
					states.Done();
				}
			}
		}
		else if (to.tagHash == _coveredOutHash)
		{
			if (state is Human.CoveringOut)
			{	states.Done();				
			}
		}
		else if (to.tagHash == _matchCoverOutHash && !(this is Bot) && !(this is GenericFighter))
		{
			if (state is Human.CoveringOut)
			{
				if (mWillTakeCover)
				{
					if (!(this is Player))
					{
						Cover cover = GetCoverAny();
						// Prisoners take the cover's outside rotation; other characters that reach
						// here face the camera's yaw.
						Quaternion outsideRot = (this is GenericFighter || this is Prisoner) ? cover.outside.rotation : Quaternion.Euler(0, Scene.Camera.transform.rotation.eulerAngles.y, 0);
						if (!_animator.isMatchingTarget)
						{
							_animator.MatchTarget(cover.outside.position, outsideRot, AvatarTarget.Root,
								new MatchTargetWeightMask(new Vector3(1, 0, 1), 1), 0.1f, 0.99f);
						}
					}
				}
				else
				{
					if (!_animator.isMatchingTarget)
					{
						_animator.MatchTarget(mTargetShootPosition, GetCoverRotation(null), AvatarTarget.Root, new MatchTargetWeightMask(new Vector3(1,0,1), 1), 0.1f, 0.99f);
					}
				}
			}
		}
		else if (to.tagHash == _fearedHash)
		{
			// Feared sets the action parameter to -1, a value outside AnimatorActions.
			_animator.SetInteger(_actionHash, -1);
		}
		else if (IsInFidget() && state is Human.CoveringOut)
		{
			upperStates.Done();
		}

		base.OnBaseLayerStateChanged(from, to);
	}
	protected override void OnSecondLayerStateChanged(AnimatorStateInfo from, AnimatorStateInfo to)
	{
		// Reaching WasThrown releases the grenade, and leaving it ends the throw state.
		if (to.tagHash == _wasThrownHash)
		{
			FinishAnimatorAction();
			if (upperState is Human.Throwing)
			{
				ActuallyThrow();
			}
		}
		if (from.tagHash == _wasThrownHash && upperState is Human.Throwing)
		{
			upperStates.Done();
		}

		base.OnSecondLayerStateChanged(from, to);
	}

	protected override void OnBaseLayerTransitionStarted(AnimatorTransitionInfo transitionInfo)
	{
		// A TakingCover transition also covers in and matches the root over 0.2, to the cover's
		// inside position or the shoot position.
		if (transitionInfo.userNameHash == _takingCoverHash && CanCoverIn())
		{
			CoverIn();
			if (mWillTakeCover)
			{
				_animatorHelper.MatchRootTarget(GetCover().insideCharacterPosition, GetCoverRotation(GetCover()), 0.2f);
			}
			else
			{
				_animatorHelper.MatchRootTarget(mTargetShootPosition, GetCoverRotation(null), 0.2f);
			}
		}
		else if (transitionInfo.userNameHash == _turnedHash)
		{
			if (state is Human.Turning)
			{
				_animator.SetBool(_isTurningInPlaceHash, false);
				states.Done();
			}
		}
		else if (transitionInfo.userNameHash == _stunHash)
		{
			// A Stun transition clears the action, and a reloadedpellet transition adds one pellet
			// for the player.
			FinishAnimatorAction();
		}
		else if (transitionInfo.userNameHash == _winHash)
		{ // Humans don't have to finish animation to do another
		} 
		else if (transitionInfo.userNameHash == _reloadedPelletHash && this is Player)
		{
			(this as Player).ReloadedLeverActionShotgun(1);
		}

		base.OnBaseLayerTransitionStarted(transitionInfo);
	}
	
	protected override void OnSecondLayerTransitionStarted(AnimatorTransitionInfo transitionInfo)
	{
		// A reloaded or changeWeapon transition ends Reloading or ChangeWeapon, clears the action
		// and sets the second layer weight to 0.
		if (transitionInfo.userNameHash == _reloadedHash || transitionInfo.userNameHash == _changeWeaponHash)
		{
			if (upperState is Human.Reloading)
			{
				upperStates.Done();
			}

			if (upperState is Human.ChangeWeapon)
			{
				upperStates.Done();
				
				if (this is Player)
				{
					((Player) this).OnSwitchWeaponAnimDone();
				}
			}
			
			FinishAnimatorAction();
			
			_animatorHelper.secondLayerWeight = 0.0f;
		}
		else if (transitionInfo.userNameHash == _moveStunnedHash)
		{
			FinishAnimatorAction();
			_animatorHelper.secondLayerWeight = 1.0f;
		}
		
		base.OnSecondLayerTransitionStarted(transitionInfo);
	}

	protected override void PlaceOnNavMesh(bool canSetPos)
	{
		// Called after the end of animation
		base.PlaceOnNavMesh(canSetPos && (state is Human.CoveringIn || state is Human.CoveringOut || state is Moving));
	}

	protected void StartAnimatorAction(AnimatorActions action)
	{
		mCurrentAnimAction = action;
		// A random 0 to 100 value lets the animator choose among variants of the action.
		_animator.SetFloat(_randomPercentHash, Util.Range(0f, 100f));
		_animator.SetInteger(_actionHash, (int)action);
	}

	protected void SetRandomPercentHash(float percent)
	{
		// Zero or negative asks for a random value; any positive percent is passed through.
		if(percent <= 0)
			_animator.SetFloat(_randomPercentHash, Util.Range(0f, 100f));
		else
			_animator.SetFloat(_randomPercentHash, percent);
	}
	
	protected void FinishAnimatorAction()
	{
		mCurrentAnimAction = Human.AnimatorActions.None;
		_animator.SetInteger(_actionHash, 0);
	}

	/// <summary>
	/// Returns the cover's inside character rotation; subclasses may override it.
	/// </summary>
	protected virtual Quaternion GetCoverRotation(Cover cover)
	{
		if (cover != null)
		{
			return cover.insideCharacterRotation;
		}
		return new Quaternion(0, 0, 0, 0);
	}

	public virtual void OnCoverWasChanged(Cover cover, Cover.Change change)
	{
	}

	/// <summary>
	/// Releases the locator's claim on this character but leaves mCurrentLocator set.
	/// </summary>
	public void FreeCurrentLocator()
	{
		if (mCurrentLocator != null)
		{
			if (mCurrentLocator is HdPen pen)
			{
				pen.RemoveCharacter(this);
			} else if (mCurrentLocator is Cover cover)
			{
				cover.MarkAsOccupied = false;
			}
		}
	}

	// cover

	public void TryCoverInOut()
	{
		// Toggles: in or going in tries to cover out, out or going out tries to cover in.
		if (state is Human.CoveredIn || state is Human.CoveringIn)
		{
			TryCoverOut();
		}
		else if (state is Human.CoveredOut || state is Human.CoveringOut)
		{
			TryCoverIn();
		}
	}
	
	public virtual bool CanCoverIn() => state is Human.CoveredOut || state is Human.MovingToCover || state is Human.Stunned;
	public void TryCoverIn()
	{
		if (CanCoverIn())
		{
			CoverIn();
		}
	}
	/// <summary>
	/// Bots may plan a Turning toward their target and never plan CoveringIn; others plan
	/// CoveringIn. Every caller then plans CoveredIn, and Done ends the current state so the plan
	/// follows.
	/// </summary>
	protected void CoverIn()
	{
		var bot = this as Bot;
		if (bot != null)
		{
			if (!bot.IsMeleeWalker && Scene.WarStateEnabled && !_isStrafe && !(bot.IsInterrupted))
			{
				TryTurningTowardsTarget();
			}
		}
		else
		{
			states.Plan(new Human.CoveringIn());
		}
		
		states.Plan(new Human.CoveredIn());
		states.Done();
	}

	/// <summary>
	/// Only for bots. Below 10 degrees nothing is planned. Up to 67.5 the 45 clip with blend 1.14
	/// is used; above it the 90 clip with blend 1.34 and enterDirection plus 2. Odd enterDirection
	/// negates the remainder, so 80 degrees with cross.y positive gives direction 3 and targetAngle
	/// 10.
	/// </summary>
	protected bool TryTurningTowardsTarget(bool change = false)
	{
		Vector3 targetDirn = (this as Bot).GetTargetCoverDirection();
		float angle = Vector3.Angle(targetDirn, transform.forward);	
		if (angle > 10)
		{
			float targetAngle = 45;

			Vector3 cross = Vector3.Cross(targetDirn, transform.forward);
			var turning = new Human.Turning();
			turning.initialDirection = this.transform.forward;
			turning.targetDirection = targetDirn;
			turning.rotatedAngle = 0;
			turning.differenceAngle = angle;
			turning.enterDirection = cross.y > 0.0f ? 1 : 0;
			turning.duration = 2.5f;
			turning.blendDuration = 1.14f; // Time.timeScale is < 1.0 in components that inherit Human - time which should be in LateUpdate.
			if (angle > 67.5)
			{
				turning.blendDuration = 1.34f;
				targetAngle = 90;
				turning.enterDirection += 2;
			}
			turning.targetAngle = (angle - targetAngle);

			if (turning.enterDirection % 2 != 0)
			{
				turning.targetAngle *= -1;
			}
			states.Plan(turning);

			if (change)
			{
				states.Plan(new Human.CoveredIn());
				states.Done();
			}

			return true;
		}

		return false;
	}

	/// <summary>
	/// Covering out is blocked while reloading unless forced.
	/// </summary>
	public bool CanCoverOut() => state is Human.CoveredIn || state is Human.Stunned;
	public void TryCoverOut(bool force = false)
	{
		if ((CanCoverOut() && !IsReloading()) || force)
		{
			CoverOut(force);
		}
	}
	/// <summary>
	/// Forcing switches straight to CoveringOut, but only from CoveringIn or CoveredIn; otherwise
	/// the states are planned, with bots skipping CoveringOut.
	/// </summary>
	protected void CoverOut(bool force = false)
	{
		if (force)
		{
			if (state is Human.CoveringIn || state is Human.CoveredIn)
			{
				states.Change(new Human.CoveringOut());
				states.Plan(new Human.CoveredOut());
			}
		}
		else
		{
			if (!(this is Bot))
			{
				states.Plan(new Human.CoveringOut());
			}
			states.Plan(new Human.CoveredOut());
			states.Done();
		}
	}

	public bool CanCoverLeft() => CanCoverLeftRight(-1);
	public bool CanCoverRight() => CanCoverLeftRight(1);
	/// <summary>
	/// From a cover, not on the way to one, whether the ordered list holds a cover delta places
	/// from it.
	/// </summary>
	public bool CanCoverLeftRight(int delta)
	{
		int index = IsInCoverAny() && covers != null ? covers.IndexOf(GetCoverAny()) : -1;
		return index >= 0 && 0 <= index + delta && index + delta < covers.Count;
	}
	public void CoverLeft() => CoverLeftRight(-1);
	public void CoverRight() => CoverLeftRight(1);
	/// <summary>
	/// The plan is kept while covering in (keepPlan 1) and dropped otherwise.
	/// </summary>
	public void CoverLeftRight(int delta)
	{
		Cover current = GetCoverAny();
		Cover target = GetCoverLeftRight(delta);
		if (target != null && target != current)
		{
			MoveToCover(target, IsCoveringIn() ? 1 : 0);
		}
	}

	private Cover GetCoverLeftRight(int delta)
	{
		Cover current = GetCoverAny();
		// A current cover missing from the list gives IndexOf -1, so delta 1 returns the first
		// cover.
		mCoverIndex = covers.IndexOf(current) + delta;
		if (0 <= mCoverIndex && mCoverIndex < covers.Count)
		{
			return covers[mCoverIndex];
		}
		return null;
	}

	public override void Surrender()
	{
		base.Surrender();
		humanWeapon.DropWeapon();
	}

	/// <summary>
	/// Each overload replaces the current state with a MovingToCover, keeping the plan according to
	/// keepPlan.
	/// </summary>
	protected void MoveToCover(Vector3 position, int keepPlan = 0)
	{
		states.Change(keepPlan, new Human.MovingToCover(null, position));
	}
	
	protected void MoveToCover(Cover cover, int keepPlan = 0)
	{
		states.Change(keepPlan, new Human.MovingToCover(cover, cover.inside.position));
	}
	
	protected void MoveToCover(Cover cover, HdPath path, int keepPlan = 0)
	{
		var move = new Human.MovingToCover(cover, cover.inside.position);
		// A path starts at point 0, with both the previous and the next point set to it.
		if (path != null)
		{
			move.travelPath = path;
			move.isUsingPath = true;
			move.nextPointIndex = 0;
			move.previousPoint = move.travelPath.GetPointPositionByIndex(0);
			move.nextPoint = move.previousPoint;
		}
		states.Change(keepPlan, move);
	}

	/// <summary>
	/// A reload is wanted only when the clip size is not negative, the clip is not full, the ammo
	/// is unlimited (max -1) or the backpack has ammo, and no reload is running.
	/// </summary>
	public virtual void WantToReload()
	{
		if (inventory.weapon.GetAmmoClipSize() < 0) return;
		
		if (inventory.weapon.GetAmmoInClip() == inventory.weapon.GetAmmoClipSize()) return;
		
		if (inventory.weapon.GetMaxAmmo() != -1 && inventory.weapon.GetAmmoInBackpack() <= 0) return;
		
		if (IsReloading()) return;
		
		wantToReload = true;
	}

	protected void Throw()
	{
		Character target;
		if (this is Bot)
		{
			target = (this as Bot).Target;
		}
		else
		{
			target = Hive.GetTarget(this);
		}

		// A Human target with a cover is aimed at its cover's inside position; any other target at
		// its own position.
		Vector3 throwTo = target != null && target is Human && ((Human) target).GetCoverAny() ?
			 ((Human) target).GetCoverAny().inside.position
			: target.transform.position;

		upperStates.Change(new Human.Throwing(throwTo));
	}
	
	/// <summary>
	/// The held grenade is parented to the right hand, with its projectile script disabled and its
	/// body kinematic; MotionCapture records its motion for DropThrown.
	/// </summary>
	private void PreThrow()
	{
		Human.Throwing throwing = (upperState as Human.Throwing);
		GameObject rightHand = Util.FindChildInHierarchy(this.gameObject, "R_hand_Bone");

		if (rightHand == null)
		{
			rightHand = Util.FindChildInHierarchy(this.gameObject, "Bip_R_Hand");
		}
		GameObject projectile =  (UnityEngine.Object.Instantiate(Resources.Load("WeaponProjectiles/GrenadeBeacon"), rightHand.transform.position, Quaternion.identity) as
			GameObject);
		Util.SetParent(projectile, rightHand);
		projectile.transform.localPosition = Vector3.zero;
		
		projectile.GetComponent<AbstractProjectile>().enabled = false;
		projectile.GetComponent<Rigidbody>().isKinematic = true;
		projectile.AddComponent<MotionCapture>();

		throwing.preThrownProjectile = projectile;
	}

	/// <summary>
	/// Speed along the throw line is 8, and the upward speed is chosen so the rise takes half of
	/// distance/8. For a level target 16 m away with gravity 9.81, the upward speed is 9.81, giving
	/// a 1 s rise and a 2 s flight.
	/// </summary>
	private void ActuallyThrow()
	{
		var throwing = upperState as Human.Throwing;
		float gravity = Physics.gravity.y;

		throwing.thrown = true;
		GameObject preThrownProjectile = throwing.preThrownProjectile;
		Vector3 throwingTo = throwing.to;
		Vector3 position = preThrownProjectile.transform.position;

		// Calculate referentionally correct throw angle
		Vector3 throwingVector = (throwingTo - position) + 0 * Util.RandomInCircle();
		float throwUpVelocity = throwingVector.magnitude / 2 / 8 * -gravity;
		Vector3 velocity = 8 * throwingVector.normalized + throwUpVelocity * Vector3.up;

		GameObject projectile = AbstractProjectile.Create(Resources.Load("WeaponProjectiles/GrenadeBeacon") as GameObject, position, velocity, (this as Character), null);
		projectile.GetComponent<Rigidbody>().position = preThrownProjectile.transform.position;
		projectile.GetComponent<Rigidbody>().rotation = preThrownProjectile.transform.rotation;
		projectile.GetComponent<Rigidbody>().angularVelocity = new Vector3(Util.Range(0f, 360f), Util.Range(0f, 360f), Util.Range(0f, 360f));

		projectile.GetComponent<GrenadeBeacon>().flyingTo = throwingTo;
		
		// Collisions with the thrower's own colliders are ignored, so the grenade cannot hit the
		// thrower on release.
		projectile.layer = LayerMask.NameToLayer("Ignore Raycast");

		gameObject.GetComponentsInChildren<Collider>().Concat(new Collider[] {this.gameObject.GetComponent<Collider>()}).ToList().ForEach(c =>
			{
				Physics.IgnoreCollision(c, projectile.GetComponent<Collider>());
			});
		
		// Charged with the flight time distance/8 and a callback that pins the projectile at
		// throwingTo with zero velocity.
		projectile.AddComponent<MiniScript>().Charge(throwingVector.magnitude / 8, null, null, null, s =>
		{
			s.transform.position = throwingTo;
			s.rigidbody.velocity = Vector3.zero;
			s.rigidbody.angularVelocity = Vector3.zero;
			s.rigidbody.isKinematic = true;
		});

		UnityEngine.Object.Destroy(preThrownProjectile);
		
		PostActuallyThrow(projectile);
		
		humanWeapon.ShowWeapon(true);
	}
	protected virtual void PostActuallyThrow(GameObject projectile)
	{
		if (upperState is Human.Throwing)
			upperStates.Done();
	}
	
	/// <summary>
	/// Releases the held grenade with its recorded velocities and makes it explode on contact.
	/// Unity destroys objects at the end of the frame, so the held copy's transform is still
	/// readable after Destroy.
	/// </summary>
	private void DropThrown()
	{
		// Called if AI should stop throwing
		var throwing = upperState as Human.Throwing;
		GameObject preThrownProjectile = throwing.preThrownProjectile;
		if (!preThrownProjectile)
			return;

		UnityEngine.Object.Destroy(preThrownProjectile);
		throwing.preThrownProjectile = null;
		
		GameObject projectile = AbstractProjectile.Create(Resources.Load("WeaponProjectiles/GrenadeBeacon") as GameObject, Vector3.zero, Vector3.zero, (this as Character), null);

		projectile.GetComponent<Rigidbody>().position = preThrownProjectile.transform.position;
		projectile.GetComponent<Rigidbody>().rotation = preThrownProjectile.transform.rotation;
		projectile.GetComponent<Rigidbody>().velocity = preThrownProjectile.GetComponent<MotionCapture>().Velocity();
		projectile.GetComponent<Rigidbody>().angularVelocity = preThrownProjectile.GetComponent<MotionCapture>().AngularVelocity();

		projectile.GetComponent<GrenadeBeacon>().explodeOnContanct = true;
		
		PostActuallyThrow(projectile);
	}

	/// <summary>
	/// Empty hook for subclasses; right-handedness follows the cover side, or the reverse in the
	/// method below.
	/// </summary>
	public virtual void ChangeHandedness(bool right, bool resetTranfrom = true)
	{
	}
	
	public virtual void ChangeHandednessBasedOnCover(bool resetTranfrom = true)
	{
		var cover = GetCoverAny();
		if (cover != null)
		{
			ChangeHandedness(cover.side == Cover.Side.Right, resetTranfrom);
		}
	}
	
	public virtual void ChangeHandednessToReverseToCover(bool resetTranfrom = true)
	{
		var cover = GetCoverAny();
		if (cover != null)
		{
			ChangeHandedness(cover.side != Cover.Side.Right, resetTranfrom);
		}
	}
	
	/// <summary>
	/// Ragdolled bots never shoot; otherwise this reports procedural aim readiness.
	/// </summary>
	public virtual bool CanActuallyShoot()
	{
		if (this is Bot && ragdolled)
		{
			return false;
		}
		return this.procAimingReadyToShoot;
	}

	/// <summary>
	/// Fires the local event first, then the global one with the current weapon.
	/// </summary>
	public virtual void OnWeaponShot()
	{
		onWeaponShot(this);
		Main.Instance.Events.onWeaponShot(this, inventory.weapon);
	}
	public bool IsActuallyShooting(Weapon weapon) => isShooting && CanActuallyShoot();
	public Vector3 ShootingTo() => shootingTo;
	public Transform GetMuzzle(Weapon weapon, int barrel = 0) => humanWeapon.GetMuzzle(weapon, barrel);

	protected override void UpdateColliderSizes()
	{
	}

	/// <summary>
	/// IsInCover leaves out CoveredOut, which is the only state CanFire accepts.
	/// </summary>
	public bool IsInCoverAny() => state is Human.CoverAny;
	public bool IsInCover()
	{
		var s = state;
		return s is Human.CoveredIn || s is Human.CoveringIn || s is Human.CoveringOut;
	}
	public bool CanFire() => state is Human.CoveredOut;
	public bool IsCoveringIn() => state is Human.CoveringIn;
	public bool IsCoveringOut() => state is Human.CoveringOut;
	public bool IsCoveredIn() => state is Human.CoveredIn;
	public bool IsCoveredOut() => state is Human.CoveredOut;
	public bool IsReloading() => upperState is Human.Reloading;
	public Cover GetCover() => (state is Human.CoverAny) ? (state as Human.CoverAny).cover : null;
	public Cover GetCoverAny() => GetCoverAny(state);
	/// <summary>
	/// MovingToCover gives its target cover, cover states their cover, Stunned its oldCover; any
	/// other state gives null.
	/// </summary>
	protected Cover GetCoverAny(Character.FullState state)
	{
		return
			state is Human.MovingToCover movingToCover ? movingToCover.cover :
			state is Human.CoverAny coverAny ? coverAny.cover :
			state is Human.Stunned stunned ? stunned.oldCover :
			null;
	}
	public bool IsStunned() => state is Human.Stunned;
}
