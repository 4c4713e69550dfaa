/*
 * Runs one game character (the player, an ally or an enemy) around a Unity GameObject: it copies
 * tuning from the attached CharacterData, builds a state machine of FullState subclasses and
 * reacts to those states through the OnEnter, OnUpdate and OnLeave callbacks. Damage takes this
 * path: OnDamage, then ReduceHealth and ModifyDamage (perk ratio, hit-bone lookup, limb HP, health
 * floor), then the damage events and statistics, and finally OnHurt or HandleDeathFromDamage and
 * OnDying, which moves the machine to Dying and then Dead. Each Update steps the lamp flares, the
 * state machine, the status and visual helpers, and then HandleDismemberment. HandleDismemberment
 * takes the first queued DismembermentType and drops a limb, ragdolls the body or breaks it apart.
 * The constructor has to run before Init, and Init before Update, because Init creates the state
 * machine that `state` reads. OnSwapLOD moves every component reference to another GameObject and
 * keeps the current state.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using System;
using System.Text;


/// <summary>
/// A plain C# object with no base class, not a MonoBehaviour. It keeps its GameObject in
/// m_gameObject and exposes gameObject and transform itself. Update, LateUpdate, OnAnimatorMove and
/// the other callback-named methods run only when other code calls them, and coroutines run on the
/// CharacterData component.
/// </summary>
public class Character
{
	/// <summary>
	/// Created in Init, with Staying as the first state. The `state` getter dereferences it, so
	/// reading state before Init throws. OnAnimatorMove checks states for null before it touches
	/// state.
	/// </summary>
	protected StateMachine<FullState> states { get; private set; }
	protected FullState state { get { return states.current; } }

	/// <summary>
	/// The damage still to be handed out for the current shot plan. PlanShooting sets it, and
	/// ProjectileDamage drains it one shot at a time together with shotsLeft.
	/// </summary>
	protected float plannedDamage { get; private set; }
	private int shotsLeft { get; set; }
	
	protected class CharState : State {}
	/// <summary>
	/// FullState is the type the machine holds. Alive and NotAlive split it, and IsAlive,
	/// IsNotAlive and many branches in OnEnter and OnUpdate test these base types with 'is', so a
	/// new state has to derive from the right one to get that handling.
	/// </summary>
	protected class FullState : CharState {}
	protected class UpperState : CharState {}
	protected class NotAlive : FullState {} // 'dying' or 'dead'.
	protected class Alive : FullState {}    // 'staying' or 'moving'.
	protected class Staying : Alive {}
	/// <summary>
	/// 'to' is the destination, already sampled onto the navmesh by MoveTo. A speed of -1 stands
	/// for speedBase and is replaced when the state is entered or when the LOD is swapped. When
	/// stayOnEnd is set, OnUpdate ends the state once the character is within
	/// _minDistanceToReachPoint of 'to' horizontally. nextPoint and isUsingPath steer only
	/// AgentAnimator movement.
	/// </summary>
	protected class Moving : Alive
	{
		public Vector3 to;
		public Vector3 nextPoint;
		public Vector3 previousPoint;
		public bool isUsingPath;
		public bool stayOnEnd = true;
		public float speed = -1;

		public Moving(Vector3 to) { this.to = to; }
		public Moving(Vector3 to, bool stayOnEnd, float speed = -1) { this.to = to; this.stayOnEnd = stayOnEnd; this.speed = speed; }
	}

	/// <summary>
	/// While move is true, OnUpdate adds gravity*dt to velocity and velocity*dt to the position.
	/// The capsule collider is off for the whole jump, and leaving the state teleports the
	/// character to 'to' wherever the arc ended.
	/// </summary>
	protected class Jumping : Alive
	{
		public Vector3 to;
		public float gravity;
		public Vector3 velocity;
		public State state;
		public enum State { Start, Middle, End }
		public float jumpVelocityUpwards;
		public float jumpVelocityHorizontal;
		public bool move = true;

		public Jumping(Vector3 to) { this.to = to; }
		public Jumping(Vector3 to, float upVelocity, float horVelocity)
		{
			this.to = to;
			jumpVelocityUpwards = upVelocity;
			jumpVelocityHorizontal = horVelocity; 
		}
	}

	/// <summary>
	/// OnUpdate casts this to int and writes it to the animator's deathType parameter, so the
	/// member order fixes the integers the animator gets: Casual 0, Surrender 1, HeadShot 2.
	/// </summary>
	protected enum DeathType
	{
		Casual,
		Surrender,
		HeadShot,
	}
	/// <summary>
	/// animationStarted is set by OnBaseLayerStateChanged once the base layer enters a state tagged
	/// "Dying". Until then OnUpdate keeps the animator's isDying bool true.
	/// </summary>
	protected class Dying : NotAlive
	{
		public bool animationStarted = false;
	}
	/// <summary>
	/// Entering this state reports upwards, runs OnDead and, for every character but the player,
	/// ends in DestroyMyself.
	/// </summary>
	protected class Dead : NotAlive { public Dead() { HdDebug.Log("Setting dead state ."); } }
	protected class Appearing : NotAlive {}

    /// <summary>
    /// Seconds the boss cut-scene waits before it first checks for a clear view. It seeds
    /// _showBossCutSceneTimeout.
    /// </summary>
    private const float ShowBossCutSceneDelay = 1f;

    /// <summary>
    /// Fade time used by PlayAnimation and PlayAnimationAndAddTime when a negative fadeDuration is
    /// passed.
    /// </summary>
    private const float  defaultFade = 0.3f;

	public delegate void GameObjectSwap(GameObject gameObject);
	
	/// <summary>
	/// Set in Init. It decides IsFriend, IsEnemy and IsSameGroupAs, friendly-fire filtering in
	/// ProjectileHit, which damage statistic a hit adds to, and whether SetDamageIntensity tints
	/// the character.
	/// </summary>
	enum Group { Friend, Enemy, NonAggressive }
	private Group group { get; set; }

	[System.NonSerialized]
	public float healthTotal = 500.0f;

	[System.NonSerialized]
	public float minHealthPercent;

	[System.NonSerialized]
	public float regenerationPerSecond;

    /// <summary>
    /// The events start with a no-op handler, so subscribers can be added with += and the events
    /// can be raised with no subscribers.
    /// </summary>
    public event Action<Character, DamageInfo> onDamage = (character, info) => { };
	public event Action<Character> onDying = character => { };
    public event Action<Character> onPreDestroy = character => { };
    public event Action<Character> onDestroy = character => { };

	public Action<Character> onCurrentCoverDestroyed = new Action<Character>(a => { });

    public float health { get; set; }
    /// <summary>
    /// A value from 0 to 100. For example, 125 health out of 500 gives 25.
    /// </summary>
    public float HealthPercentage
    {
        get { return 100 * health / healthTotal; }
    }
	protected float prevHealth { get; set; }

	[System.NonSerialized]
	public float speedBase = 1.0f;
	
	[System.NonSerialized]
	public float speedMaxRandomness;
	
	[System.NonSerialized]
	public float acceleration = 10;

    /// <summary>
    /// Six slots indexed by (int)DismembermentType from 0 to 5. Init fills them as fractions of
    /// healthTotal taken from data.AllDismemberHPs, and CalculateDismembermentCriteria drains them.
    /// For example, a fraction of 0.2 and healthTotal 500 gives that part 100 HP.
    /// </summary>
    protected float[] mAllBodyPartsCurrentHP;

    /// <summary>
    /// HandleDismemberment sets this to Left or Right when a leg is dropped, and it chooses the
    /// push direction for every later dismemberment. Until then it keeps the enum's default member.
    /// </summary>
    private DropSide mDropSide;

	/// <summary>
	/// Also used as the NavMeshAgent's angularSpeed, as the step in Rotate calls from OnUpdate, and
	/// as the smoothing rate of the animator yaw.
	/// </summary>
	protected float _rotationSpeed = 360; // degrees per second.
	
	[System.NonSerialized]
	public GameObject deathEffect;

	[System.NonSerialized]
	public string hitSound = string.Empty;

	[System.NonSerialized]
	public string exclamationSound = string.Empty;

	[System.NonSerialized]
	public string dyingSound = string.Empty;

	[System.NonSerialized]
	public string deathSound = string.Empty;
	
	[System.NonSerialized]
	public GameObject[] shadowAnchors;

	/// <summary>
	/// Increased by CalcDamageStatistics on the character named as the source of a damage event, by
	/// that event's actualDamage.
	/// </summary>
	[System.NonSerialized]
	public float dealtDamage;

	[System.NonSerialized]
	public float dealtDamageCover;

    /// <summary>
    /// Set back to white by the constructor, ResetInitData, Init and StartDissolveCharacter.
    /// </summary>
    private Color mOutlineColor = Color.white;

    public DropSide DropSide
    {
        get { return mDropSide; }
    }

    public Color OutlineColor
    {
        get { return mOutlineColor; }

        set
        {         
            mOutlineColor = value;
        }
    }

    /// <summary>
    /// While Moving, OnUpdate replaces this each frame with the measured speed (distance since the
    /// last frame divided by deltaTime). StopMovement sets it to 0 for agent movement.
    /// </summary>
    public float speed { get; protected set; }
	/// <summary>
	/// The unit displacement of the last Moving frame. OnUpdate multiplies it with speed to build
	/// the next frame's CharController or Agent motion.
	/// </summary>
	public Vector3 direction { get; set; }
	/// <summary>
	/// Init sets this when the GameObject's name still ends with "(Clone)" after ProcessName has
	/// run.
	/// </summary>
	protected bool preplaced { get; private set; }

	/// <summary>
	/// Init sets this to Physics.gravity, and each Moving frame adds it to the motion.
	/// CharController movement applies the whole vector, Agent movement drops its y with ZeroY, and
	/// AgentAnimator movement does not use the motion at all.
	/// </summary>
	protected Vector3 affectedByGravity { get; set; }

	public bool localHitEffects { get; protected set; }

	public bool isInvulnerable { get; set; }

	public bool isNonAggressive { get; set; }

	public bool isRobot { get; set; }

	protected CapsuleCollider _capsuleCollider; // Height and radius are of 'bounding capsule'.
	public CapsuleCollider capsuleCollider { get { return _capsuleCollider; } }

	protected Animator _animator { get; private set; }
	protected AnimatorHelper _animatorHelper { get; private set; }
	protected CharacterVisual _visual;
	protected CharacterStatus _status;
		
	protected NavMeshAgent _navMeshAgent { get; private set; }
	protected NavMeshObstacle _navMeshObstacle { get; private set; }
	protected enum MovementType
	{
		Unknown,        // Will be set in Init()
		CharController, // CharacterController, root position-based by default.
		Agent,          // NavMeshAgent, agent position-based by default.
		AgentAnimator   // NavMeshAgent + Animator, manual velocity-based.
	}
	/// <summary>
	/// InitComponents changes Unknown to CharController, but it runs the NavMeshAgent setup before
	/// that fallback. A value set before InitComponents therefore decides whether the agent is
	/// configured, and every later branch depends on it.
	/// </summary>
	protected MovementType _movementType { get; set; }

	/// <summary>
	/// When true, AgentAnimator movement does not turn the body, and the animator's isStrafe value
	/// blends toward 1 at 4 per second.
	/// </summary>
	protected bool _isStrafe = false;
	/// <summary>
	/// When true, the body turns toward the move direction only if the yaw to it exceeds
	/// _minAbsAngleToAutorotate. Otherwise the turn is left to the animation.
	/// </summary>
	protected bool _isRotatedByAnimation = true;

	/// <summary>
	/// The signed yaw in degrees from the character's forward to its move direction, computed with
	/// Atan2 in OnUpdate. The animator gets the smoothed value and not this one.
	/// </summary>
	protected float _animatorAngle;
	protected float _animatorAngleSmoothed;
	private float _animatorSpeed;
	private float _animatorSpeedSmoothed;
	private float _isStrafeSmoothed;

	/// <summary>
	/// OnUpdate compares it squared (0.0625) with the horizontal offset to Moving.to.
	/// </summary>
	protected float _minDistanceToReachPoint = 0.25f; // A mimimum distance before AI chooses a next point in the path.
	protected float _minAbsAngleToAutorotate = 45;	 // A minimum displacement direction vs current rotation. If less, rotation is animation-dependent.

	/// <summary>
	/// Set at the start of each accepted OnDamage. HandleDismemberment, ApplyForces, OnDying,
	/// CalcDamageStatistics and the death coroutines read it later. DestroyMyself clears it, and
	/// ApplyForces does nothing while it is null.
	/// </summary>
	protected DamageInfo lastDamageInfo { get; private set; }

	protected Collider _headCollider; // headBone is just Transform, may be used to calculate head position.
	/// <summary>
	/// Resolved in InitComponents: first by a child name that depends on the type, then from the
	/// humanoid avatar's head bone, and for Chicken from a child whose name ends in "Object010".
	/// </summary>
	public Transform headBone { get; private set; } 
	/// <summary>
	/// The position at the previous Moving frame. It is reset when Moving is entered, so the first
	/// speed sample is measured from the entry position.
	/// </summary>
	Vector3 previousPos;

    bool shiftedUp = false;

	/// <summary>
	/// Multicast delegates. Init adds lambdas with +, and GismoText and OnDrawGizmos call every
	/// delegate in the invocation list and join the non-empty results.
	/// </summary>
	protected Func<Character, string> gizmoBase { get; set; }
	protected Func<Character, string> gizmoText { get; set; }
	protected Func<Character, string> gizmoSelected { get; set; }
	StringBuilder statesDebug = new StringBuilder();


    //Dismemberment
    protected List<DismembermentType> mDismembermentType = new List<DismembermentType>();
    /// <summary>
    /// mDismembermentType, declared above, is a queue. CalculateDismembermentCriteria and the first
    /// NotAlive update append to it, and HandleDismemberment handles element 0 once per Update and
    /// removes it. mDismemberedObjects records the parts already taken off: HandleDismemberment
    /// reads it for the death combinations, and DropLimbAll skips the parts it lists.
    /// </summary>
    protected List<DismembermentType> mDismemberedObjects = new List<DismembermentType>();
	/// <summary>
	/// Snapshots of the bones taken when ragdolling ends. BlendRagDollToAnimation blends them from
	/// the stored pose to the target pose.
	/// </summary>
	protected List<BodyPart> mAllBodyParts = new List<BodyPart>();
	protected bool mBlendRagDollToAnim = false; 
	protected float mWaitTimeBeforeCrawl = 0f;
	/// <summary>
	/// Set to FromBack or FromBelly when ragdolled is set to false, then to None and finally
	/// Finished by BlendRagDollToAnimation. Bots read it through SetGetUpStatus.
	/// </summary>
	protected GetUpState mGetUpState = GetUpState.None;
	protected bool mIsCrawling = false;
	protected string mEmpEffect = null;
	protected GameObject mEmpEffectParticle = null;
	protected bool mIsCrawlingHealthSet = false;

	// used for boss to get only top % of damage
	protected float mTargetOverrridePercentage = 0.0f;

	/// <summary>
	/// Set by Init. OnEnable runs its pool-reset branch only once this is non-null, so the calls
	/// from the constructor skip it and later calls (PostInit, OnSwapLOD, DestroyMyself) do not.
	/// </summary>
	protected Hive.EnemyInfo enemyInfo;
	/// <summary>
	/// Maps each lamp flare created in the constructor to its prefab brightness. Update scales from
	/// that stored value each frame.
	/// </summary>
	protected Dictionary<LensFlare, float> flares = new Dictionary<LensFlare, float>();
	/// <summary>
	/// When dying is disabled, HandleDeathFromDamage sets _delayedDying instead of dying. OnUpdate
	/// then calls OnDying on the first Alive frame after _dyingEnabled is true again.
	/// </summary>
	protected bool _dyingEnabled = true;
	protected bool _delayedDying = false;
	/// <summary>
	/// Reset to HeadShot or Casual when Dying is entered, unless Surrender set it first. A
	/// Surrender value also blocks ActivateRagdoll and lengthens GetDyingDuration to 7 seconds.
	/// </summary>
	protected DeathType _deathType = DeathType.Casual;

	protected AnimEventListener mAnimEventListener;
    protected GameObject mDismemberedObj;
	protected string mCurrentHitBone;
	
	public MeshRenderer[] meshRenderers; // components of head.
    public SkinnedMeshRenderer[] skinnedMeshRenderer; // components of head.

	protected bool mHeadIsRemoved = false;

	protected int mId;

	private static int mCurrentRagdollCount = 0;
	/// <summary>
	/// A static count of constructed characters. Each new character takes the running count as its
	/// Id, so the first Id is 1.
	/// </summary>
	private static int mTotalCount = 0;

	/// <summary>
	/// Set only at the end of DestroyMyself, not when the Dead state is reached. It makes a second
	/// DestroyMyself call return early.
	/// </summary>
	public bool IsDead { get; private set; }
    public bool IsCrawling
    {
        get { return mIsCrawling; }
        set { mIsCrawling = value; }
    }
	public bool IsCrawlingHealthSet
	{
		get { return mIsCrawlingHealthSet;}
		set { mIsCrawlingHealthSet = value;}
	}
	// used for overriding the damage percentage the boss takes
	public float TargetOverridePercentage
	{
		get {return mTargetOverrridePercentage;}
		set { mTargetOverrridePercentage = value; }
	}

	public EnemyData data { get; protected set; }


    /// <summary>
    /// Looks only at the head of the pending queue, so it is true only while Drop_All is the next
    /// entry waiting to be handled.
    /// </summary>
    public bool DropAllBodyParts
    {
        get
        {
            if (mDismembermentType.Count == 0)
                return false;
            return mDismembermentType[0] == DismembermentType.Drop_All;
        }
    }

    public bool HeadIsRemoved
    {
        get { return mHeadIsRemoved; }
        set { mHeadIsRemoved = value; }
    }

    /// <summary>
    /// Also looks only at the queue head. OnEnter of Dying reads it to choose DeathType.HeadShot.
    /// </summary>
    public bool HeadShot
    {
        get 
        {
            if (mDismembermentType.Count == 0)
                return false;
            return mDismembermentType[0] == DismembermentType.Drop_Head; 
        }
    }

    public string CurrentHitBone
    {
        get { return mCurrentHitBone;}
    }

	public int Id
	{
		get { return mId; }
		set { mId = value; }
	}


	GameObject m_gameObject = null;
	public GameObject gameObject { get { return m_gameObject; } }


	string[] m_tags = null;
	/// <summary>
	/// A linear scan of the tag array, and false when no tags are set.
	/// </summary>
	public bool ContainsCharacterTag( string tag )
	{
		if( m_tags != null ) {
			foreach( string t in m_tags ) {
				if( t == tag )
					return true;
			}
		}
		return false;
	}
	/// <summary>
	/// An empty array is stored as null, which means "no locator". A locator is created only when a
	/// GameObject is already attached. The tags argument has to be non-null, and AddLocator asserts
	/// that no locator exists yet.
	/// </summary>
	public void SetTags( string[] tags )
	{
		if( tags.Length == 0 )
			tags = null;
	
		m_tags = tags;

		// it would be better to create the locator AT the right moment
		if( m_tags != null && m_gameObject != null )
			AddLocator();
	}
	/// <summary>
	/// Rebuilds the tag array without every entry equal to 'tag'. When nothing is left, m_tags
	/// becomes null but the locator stays registered and is handed a one-element array. While tags
	/// are set, m_locator has to exist, because it is used without a check.
	/// </summary>
	public void RemoveCharacterTag( string tag )
	{
		List<string> list = new List<string>();
		if( m_tags != null ) {
			foreach( string t in m_tags ) {
				if( t != tag )
					list.Add( t );
			}
			if( list.Count > 0 ) {
				m_tags = list.ToArray();
				m_locator.SetTags( m_tags );
			} else {
				m_tags = null;
				m_locator.SetTags( new string[]{""} );
			}
		}
	}
	/// <summary>
	/// A no-op without tags, since a locator exists only when tags do. Otherwise it unregisters the
	/// locator from the current scene's LocatorManager and forgets it. The component itself stays
	/// on the GameObject.
	/// </summary>
	void RemoveLocator()
	{
		if( m_tags == null )
			return;
		HdDebug.Assert( m_locator != null );
		LocatorManager manager = Singleton<MissionManager>.Instance.CurrentSceneInfo.LocatorManager;
		manager.Remove( m_locator );
		m_locator = null;
	}
	CharacterLocator m_locator = null;
	public CharacterLocator CharacterLocator
	{
		get { return m_locator; }
	}
	/// <summary>
	/// Adds a CharacterLocator component to the current GameObject, gives it the tags and registers
	/// it with the current scene's LocatorManager. Both asserts expect a GameObject to be attached
	/// and no locator to be held yet.
	/// </summary>
	void AddLocator()
	{
		if( m_tags == null )
			return;
		HdDebug.Assert( m_locator == null );
		HdDebug.Assert( m_gameObject != null );
		m_locator = m_gameObject.AddComponent<CharacterLocator>();
		m_locator.SetTags( m_tags );
		LocatorManager manager = Singleton<MissionManager>.Instance.CurrentSceneInfo.LocatorManager;
		manager.Add( m_locator );
	}
	/// <summary>
	/// The old locator is kept in a local before RemoveLocator clears the field, and a fresh one is
	/// added on the new object. The old component is destroyed only after OnGameObjectChanged has
	/// received the new locator, so both exist during that call.
	/// </summary>
	void SetGameObject( GameObject obj )
	{
		// remove our old locator and do not add new one as we take the one from the scene manager
		Locator locator = m_locator;
		RemoveLocator();
		m_gameObject = obj;
		
		// and add new locator
		AddLocator();
		if( locator != null ) {
			// notify ai script that the locator was changed
			locator.OnGameObjectChanged( m_locator );
			GameObject.Destroy( locator );
		}
	}

    public CharacterData CharacterData
    {
        get;
        set;
    }

    /// <summary>
    /// Returns null after an assert once the GameObject is gone. Unity's null comparison also holds
    /// for destroyed objects.
    /// </summary>
    public Transform transform
    {
        get
        {
			if( gameObject != null )
				return gameObject.transform;
			HdDebug.Assert(false, "The game object for Character is destroyed." );
			return null;
        }
    }

    protected LODObject mCharacterPoolObject;
    public LODObject CharacterPoolObject
    {
        get { return mCharacterPoolObject; }
    }
	/// <summary>
	/// The order matters. ResetInitData has to run before the animator block, because it sets
	/// CharacterData, whose type names the controller resource. OnEnable runs last, while enemyInfo
	/// and _status are still null, so only the layer setup takes effect at this point.
	/// </summary>
	public Character(GameObject gameObject, LODObject characterPoolObject)
	{
		m_gameObject = gameObject;
		IsDead = false;
		isNonAggressive = false;
		mTotalCount++;
		mId = mTotalCount;
        mCharacterPoolObject = characterPoolObject;

        mRagDollState = RagdollState.animated;
        mDismemberedObj = null;
        mDismemberedObjects.Clear();
        mDismembermentType.Clear();
        mIsCrawlingHealthSet = false;
        mIsCrawling = false;
        mHeadIsRemoved = false;
        mAllBodyPartsCurrentHP = new float[6];
		ResetInitData(gameObject);
        mAllBodyParts.Clear();

		// Every child named "LampGlowPos" gets a LampGlow instance, parented and reset onto it.
		// The flare's starting brightness is stored as the base for Update's scaling.
		foreach (var child in Util.FindCustomChildren(gameObject, c => c.name == "LampGlowPos"))
		{
			LensFlare flare = ((GameObject)UnityEngine.Object.Instantiate(Resources.Load("LampGlow"))).GetComponent<LensFlare>();
			Util.SetParentAndReset(flare.transform, child.transform);
			float brightness = flare.brightness;
			flares[flare] = brightness;
		}
		
		if (_visual == null)
		{
			_visual = new CharacterVisual(this);
		}

		// The controller is taken from a loaded prefab named after CharacterData.type plus
		// "Controller". A temporary copy is instantiated, its runtimeAnimatorController is copied,
		// and the copy is destroyed right away.
		_animator = gameObject.GetComponent<Animator>();
		if (_animator != null)
		{
			var controllorObject = Singleton<CharacterPool>.Instance.GetLoadedController(CharacterData.type + "Controller");
			HdDebug.Assert( controllorObject != null, " Controller resource not found for " + CharacterData.type );
			var obj = (GameObject)UnityEngine.Object.Instantiate(controllorObject);
			var objAnime = obj.GetComponent<Animator>();
			_animator.runtimeAnimatorController = objAnime.runtimeAnimatorController;
			UnityEngine.Object.Destroy(obj);
		}

		_capsuleCollider = gameObject.GetComponent<CapsuleCollider>();

		_navMeshAgent = gameObject.GetComponent<NavMeshAgent>();
		_navMeshObstacle = gameObject.GetComponent<NavMeshObstacle>();
		mAnimEventListener = Util.GetOrAddComponent<AnimEventListener>(gameObject);
		mAnimEventListener.SetOwnerCharacter(this);

		OnEnable();
        OutlineColor = Color.white;
	}

	/// <summary>
	/// Runs when the garbage collector finalizes the object, and unlinks any CharacterProperty that
	/// is still attached.
	/// </summary>
	~Character()
	{
		mCharacterPoolObject = null;
		RemoveFromCharacterProperties();
	}
	
	/// <summary>
	/// Parameter hashes are computed once for the type and used by OnUpdate, SetAnimatorHashes and
	/// OnBaseLayerStateChanged instead of string names.
	/// </summary>
	static int _isDyingHash = Animator.StringToHash("isDying");
	static int _speedHash = Animator.StringToHash("speed");
	static int _moveYawHash = Animator.StringToHash("moveYaw");
	static int _isStrafeHash = Animator.StringToHash("isStrafe");
	static int _DyingHash = Animator.StringToHash("Dying");
	static int _deathTypeHash = Animator.StringToHash("deathType");

	public void ChangeAnimController(RuntimeAnimatorController controller)
	{
		if (_animator != null)
		{
			_animator.runtimeAnimatorController = controller;
		}
	}

	private List<CharacterProperty> m_propList;
	/// <summary>
	/// The list is created on first use. RemoveFromCharacterProperties unlinks every entry from
	/// OnDead and from the finalizer.
	/// </summary>
	public void AddProperty( CharacterProperty characterProperty )
	{
		if( m_propList == null )
			m_propList = new List<CharacterProperty>();
		m_propList.Add( characterProperty );
	}

	void RemoveFromCharacterProperties()
	{
		if( m_propList == null )
			return;
	
		foreach( CharacterProperty prop in m_propList )
			prop.UnlinkCharacter( this );
		m_propList.Clear();
	}

    /// <summary>
    /// SetGameObject runs first so that the locator follows the new object. The tuning is then read
    /// from that object's CharacterData component, which has to be present. dd.Owner links the
    /// component back to this character.
    /// </summary>
    public void ResetInitData(GameObject obj)
    {
        SetGameObject(obj);
        var dd = gameObject.GetComponent<CharacterData>();
		minHealthPercent = dd.minHealthPercent;
    	regenerationPerSecond = dd.regenerationPerSecond;
		speedBase = dd.speedBase;
		speedMaxRandomness = dd.speedMaxRandomness;
		acceleration = dd.acceleration;
		deathEffect = dd.deathEffect;
		hitSound = dd.hitSound;
		exclamationSound = dd.exclamationSound;
		dyingSound = dd.dyingSound;
		deathSound = dd.deathSound;
		shadowAnchors = dd.shadowAnchors;
		this.CharacterData = dd;
		dd.Owner = this;
		OutlineColor = Color.white;
    }

	/// <summary>
	/// Swaps to another LOD GameObject and keeps the logical state. The new animator receives the
	/// old controller and root pose, the components are re-read, and InitComponents(true) re-points
	/// the animator helper without subscribing its events again. A Moving state with agent movement
	/// is planned again from the new position. Any other state stops movement. The old animator's
	/// controller is cleared only after OnEnable has run on the new object.
	/// </summary>
	public virtual void OnSwapLOD(GameObject target , CharacterData targetData)
	{
		SetGameObject(target);

		shadowAnchors = targetData.shadowAnchors;
		deathEffect = targetData.deathEffect;
		targetData.Owner = this;

		if ( _visual != null)
            _visual.OnSwapLOD(target);
		if (_status != null)
			_status.OnSwapLOD(target);

		Animator prevAnimator = _animator;
		_animator = target.GetComponent<Animator>();
		_animator.runtimeAnimatorController = prevAnimator.runtimeAnimatorController;
		_animator.enabled = true;
		_animator.rootPosition = prevAnimator.rootPosition;
		_animator.rootRotation = prevAnimator.rootRotation;

		_capsuleCollider = target.GetComponent<CapsuleCollider>();

		_navMeshAgent = target.GetComponent<NavMeshAgent>();
		_navMeshObstacle = target.GetComponent<NavMeshObstacle>();

		mAnimEventListener = Util.GetOrAddComponent<AnimEventListener>(target);
		mAnimEventListener.SetOwnerCharacter(this);

		InitComponents(true);

		// state can be null when a swap comes before Init has created the state machine. In that
		// case movement is left alone.
		if (state != null)
		{
			if (state is Moving)
			{
				if (_movementType == Character.MovementType.Agent || 
				_movementType == Character.MovementType.AgentAnimator)
				{
					Moving currentState = (state as Moving);
					if (currentState.speed == -1)
					{
						currentState.speed = speedBase;
					}
					bool success = PlanMovementTo(currentState.to, currentState.speed);
					if (!success)
					{
						UnityEngine.Debug.DrawLine(transform.position, currentState.to, Color.red, 60);
					}
				}
			}
			else
			{
				StopMovement();
			}
		}

		OnEnable();

		prevAnimator.runtimeAnimatorController = null;

		if (mEmpEffectParticle != null)
			Util.SetParentAndReset(mEmpEffectParticle, target);

        UpdateColliderSizes();
        SetDamageIntensity();
	}
	/// <summary>
	/// Copies the tracked animator parameters by hash from the previous animator to the current
	/// one, so the new animator starts with the same speed, yaw, strafe, dying and death-type
	/// values.
	/// </summary>
	virtual protected void SetAnimatorHashes(Animator prevAnimator)
	{
		_animator.SetBool(_isDyingHash, prevAnimator.GetBool(_isDyingHash));
		_animator.SetFloat(_speedHash, prevAnimator.GetFloat(_speedHash));
		_animator.SetFloat(_moveYawHash, prevAnimator.GetFloat(_moveYawHash));
		_animator.SetFloat(_isStrafeHash, prevAnimator.GetFloat(_isStrafeHash));
		_animator.SetInteger(_deathTypeHash, prevAnimator.GetInteger(_deathTypeHash));
		_animator.SetBool("true", prevAnimator.GetBool("true"));
	}

    /// <summary>
    /// Puts the "Bip" hierarchy and its parent on the hitable layers, with extra roots and
    /// colliders for the two hunter-killer types. Once Init has set enemyInfo, it also undoes a
    /// previous death: the animator is on, the ragdoll bodies are kinematic, the capsule is on and
    /// the skinned shaders are restored.
    /// </summary>
    public void OnEnable()
    {
        GameObject bip = HdGameObjectUtils.FindChildRecursively(gameObject, "Bip");
        if (bip != null)
        {
            // The parent is set before Bip, so Bip's sub-hitable layer is the last one written.
            Util.SetLayer(bip.transform.parent.gameObject, Const.LayerHitable);
            Util.SetLayer(bip, Const.LayerSubHitable);
        }

        if (this is HunterKillerAerial)
        {
            bip = HdGameObjectUtils.FindChildRecursively(gameObject, "enemy_hk_aerial");
            if (bip != null)
            {
                Util.SetLayer(bip.transform.parent.gameObject, Const.LayerHitable);
                Util.SetLayer(bip, Const.LayerSubHitable);
            }

            GameObject collider = HdGameObjectUtils.FindChildRecursively(gameObject, "hor_Collider");
            if (collider != null)
            {
                Util.SetLayer(collider, Const.LayerSubHitable);
            }
        }
        
        if (this is HunterKillerMini)
        {
            bip = HdGameObjectUtils.FindChildRecursively(gameObject, "enemy_hk_mini");
            if (bip != null)
            {
                Util.SetLayer(bip.transform.parent.gameObject, Const.LayerHitable);
                Util.SetLayer(bip, Const.LayerSubHitable);
            }

            GameObject collider = HdGameObjectUtils.FindChildRecursively(gameObject, "collider");
            if (collider != null)
            {
                Util.SetLayer(collider, Const.LayerSubHitable);
            }
        }

		if (enemyInfo != null)
		{
			if (_animator != null)
			{
				_animator.enabled = true;
			}
			ResetRagdollInfo();
			_capsuleCollider.enabled = true;
			_visual.RestoreShader<SkinnedMeshRenderer>();
			if (_status != null)
			{
				_status.Reset();
				_status.Enabled = true;
			}
		}

        if (_status != null)
        {
            _status.charInfo.SetLayerToGUI3D();
        }
    }

    /// <summary>
    /// Health is built per type. The player's comes from costume, helmet and perk. Every other
    /// character starts from data.health, plus a perk for GenericFighter, and for MiniTurret only
    /// in invasion missions. All other non-players then take their health from the difficulty
    /// table. The state machine, the group and the gizmo texts are set up after InitComponents.
    /// </summary>
    public virtual void Init(Hive.EnemyInfo newEnemyInfo)
	{
		ProcessName();
		enemyInfo = newEnemyInfo == null ? Hive.EnemyInfo.PrePlaced(gameObject) : newEnemyInfo; // could be null after SetGameObject
		data = enemyInfo.data;
		isNonAggressive = enemyInfo.isNonAggressive;
	
		if(this is Player)
		{
			healthTotal = Main.Instance.PlayerInfo.costumes.GetEquippedCostumeData().baseHealth;
			healthTotal += Main.Instance.PlayerInfo.helmets.GetEquippedHelmetData((this as Player).costumeData.CostumeType).baseHealth;

			IPerk perk = Main.Instance.perkManager.GetPerk(PerkPropsTableData.ePerkTypes.PLAYER_HEALTH, true);
			if( perk != null && perk is PerkPlayerHealth )
			{
				healthTotal += (perk as PerkPlayerHealth).GetHealthIncrement();
			}
			HdDebug.Log(" PERK : player health total :" + healthTotal);
		}
		else
		{
			healthTotal = data.health;
			if (this is GenericFighter)
			{
				IPerk perk = Main.Instance.perkManager.GetPerk(PerkPropsTableData.ePerkTypes.SQUAD_MATE_HEALTH, false);
				if (perk != null && perk is PerkSquadMateHealth)
				{
					healthTotal += (perk as PerkSquadMateHealth).GetHealthIncrement();
				}
				HdDebug.Log(" PERK : generic fighter health total :" + healthTotal);	
			} 
			else if (this is MiniTurret)
			{
				if (Singleton<MissionManager>.Instance != null && Singleton<MissionManager>.Instance.IsInvasionMission())
				{
					IPerk perk = Main.Instance.perkManager.GetPerk(PerkPropsTableData.ePerkTypes.TURRET_HP, false);
					if (perk != null && perk is PerkTurretHealth)
					{
						healthTotal += (perk as PerkTurretHealth).GetHealthIncrement();
					}
					HdDebug.Log(" PERK : mini turret health total :" + healthTotal);
				}
			}
            // Fighters, prisoners and mini turrets are left out here, so their perk-adjusted
            // totals stay. Every other non-player total is replaced by the difficulty-table value
            // for the mission's diffID, and each body part's HP is a fraction of it. For example,
            // health 800 with AllDismemberHPs[0] of 0.25 gives 200.
            if (!(this is GenericFighter) && !(this is Prisoner) && !(this is MiniTurret))
            {
            string diffId = Singleton<MissionManager>.Instance.CurrentMissionData.diffID;
            EnemyDifficultyData.EnemyDifficultyStats diffStats = Main.Instance.Data.enemyDifficultyData.GetDifficultyStats(diffId, data.id);
			HdDebug.Assert(diffStats != null, "enenmy difficulty not found for " + data.id);
				
			healthTotal = diffStats.health;
				
                mAllBodyPartsCurrentHP[0] = data.AllDismemberHPs[0] * healthTotal;
                mAllBodyPartsCurrentHP[1] = data.AllDismemberHPs[1] * healthTotal;
                mAllBodyPartsCurrentHP[2] = data.AllDismemberHPs[2] * healthTotal;
                mAllBodyPartsCurrentHP[3] = data.AllDismemberHPs[3] * healthTotal;
                mAllBodyPartsCurrentHP[4] = data.AllDismemberHPs[4] * healthTotal;
                mAllBodyPartsCurrentHP[5] = data.AllDismemberHPs[5] * healthTotal;
            }
        }
		speedBase = data.speed;

		transform.position += Vector3.up * 0.05f; // Avoid check against the ground.
		if (gameObject.name.EndsWith("(Clone)"))
		{
			preplaced = true;
		}
		// Health starts full, so HealthPercentage starts at 100.
		health = healthTotal;
		prevHealth = health;
		
		affectedByGravity = Physics.gravity;
		localHitEffects = true;
		isInvulnerable = false;

		// The gizmo delegates are reset to one empty lambda each, so the + compositions below
		// build a fresh list on every Init.
		gizmoBase = (c) => "";
		gizmoText = (c) => "";
		gizmoSelected = (c) => "";
		
		InitComponents();
		
		if (isNonAggressive)
		{
			group = Group.NonAggressive;
		}
		else
		{
			// A non-aggressive setting wins. Otherwise the player, hostages, fighters, prisoners
			// and mini turrets, plus any data whose name contains "friend", are Friends, and
			// everything else is an Enemy.
			group = this is Player || this is Hostage || this is GenericFighter || this is Prisoner || this is MiniTurret || (data.name.Contains("friend") != false) ? Group.Friend : Group.Enemy;
		}
		// Starts in Staying with this class's callbacks. The last argument passes every state
		// through Specify, which turns a bare Alive into Staying.
		states = new StateMachine<FullState>(new Staying(), OnEnter, OnUpdate, OnLeave,
		                                     s => (FullState)Specify(s));
		gizmoBase = (c) => data.id;
		// + builds a multicast delegate, so GismoText gets the id, then the short text of the
		// current state.
		gizmoText = gizmoText + (c => state.ToStringShort());
		gizmoSelected = gizmoSelected + (c => "plan: " + states.planStr);
		gizmoSelected = gizmoSelected + (c => "history: " + states.historyStr);
		Scene.AddChar(this);

        OutlineColor = Color.white;
	}

	/// <summary>
	/// With isSwap set, the existing animator helper is re-pointed at the new animator instead of
	/// subscribing its four events again, which would double every callback. The agent branch
	/// randomizes speedBase and sizes the agent from the capsule on every call, swaps included.
	/// </summary>
	void InitComponents(bool isSwap = false)
	{
		if (_animator != null && _animatorHelper == null)
		{
            if (isRobot)
            {
                _animatorHelper = new ArnoldAnimatiorHelper(_animator);
            }
            else
            {
			    _animatorHelper = new AnimatorHelper(_animator);
            }
		}

		if (_animatorHelper != null)
		{
			if (isSwap)
			{
				_animatorHelper.Swap(_animator);
			}
			else
			{
				_animatorHelper.onBaseLayerTransitionStarted += OnBaseLayerTransitionStarted;
				_animatorHelper.onSecondLayerTransitionStarted += OnSecondLayerTransitionStarted;
				_animatorHelper.onBaseLayerStateChanged += OnBaseLayerStateChanged;
				_animatorHelper.onSecondLayerStateChanged += OnSecondLayerStateChanged;
			}
		}

		GameObject headBoneGO = null;

		if (this is Human)
		{
			headBoneGO = HdGameObjectUtils.FindChildRecursively(gameObject, "Bip_Head");
		}
		else if (this is SpiderBomb)
		{
			headBoneGO = HdGameObjectUtils.FindChildRecursively(gameObject, "stb_stb_head");
		}
		else if (this is Turret)
		{
			headBoneGO = HdGameObjectUtils.FindChildRecursively(gameObject, "turret_head");
		}
		else if (this is SpiderTank)
		{
			headBoneGO = HdGameObjectUtils.FindChildRecursively(gameObject, "Stk_Head");
		}

		if (headBoneGO != null)
		{
			headBone = headBoneGO.transform;
		}
		else
		{
			headBone = (_animator != null && _animator.isHuman) ? _animator.GetBoneTransform(HumanBodyBones.Head) : null;
		}
		if (!this.headBone && this is Chicken)
		{
			this.headBone = Util.FindCustomChild(this.gameObject, n => n.name.EndsWith("Object010")).transform;
		}
		_headCollider = this.headBone != null ? this.headBone.GetComponent<Collider>() : null;

		if (_movementType == MovementType.Agent || _movementType == MovementType.AgentAnimator)
		{
			Util.PlaceOnNavMesh(gameObject);
			_navMeshAgent.radius = _capsuleCollider.radius;
			speedBase = Util.ApplyRandomness(speedBase, speedMaxRandomness);
			_navMeshAgent.speed = speedBase;
			_navMeshAgent.acceleration = acceleration;
			_navMeshAgent.angularSpeed = _rotationSpeed;
			_navMeshAgent.radius = Radius();
			_navMeshAgent.height = Height();
			_navMeshAgent.obstacleAvoidanceType = ObstacleAvoidanceType.HighQualityObstacleAvoidance;
			_navMeshAgent.autoRepath = true;
		}
		
		// The obstacle is twice the capsule radius: a 0.2 capsule gives a 0.4 obstacle, with the
		// capsule's height.
		if (_navMeshObstacle != null)
		{
			_navMeshObstacle.radius = _capsuleCollider.radius * 2;
			_navMeshObstacle.height = _capsuleCollider.height;
		}

		if (_movementType == MovementType.Unknown)
		{
			_movementType = MovementType.CharController;
		}
		// With Agent, root motion is off so the agent owns the position. With AgentAnimator, the
		// agent neither moves nor turns the transform, and PlaceOnNavMesh moves it from the
		// animator's root motion instead.
		if (_movementType == MovementType.Agent)
		{
			_animator.applyRootMotion = false;
		}
		if (_movementType == MovementType.AgentAnimator)
		{
			_navMeshAgent.updatePosition = false;
			_navMeshAgent.updateRotation = false;
		}

		// Cached after every (re)initialization, so the lists follow the current LOD object.
		meshRenderers = gameObject.GetComponentsInChildren<MeshRenderer>();
        skinnedMeshRenderer = gameObject.GetComponentsInChildren<SkinnedMeshRenderer>();
	}

	/// <summary>
	/// Runs after Init. It creates the status helper and calls OnEnable again, now with enemyInfo
	/// set, so the reset branch runs. A boss stays invulnerable until MarkCharacterAsBoss clears
	/// it, either when the cut-scene starts or right away when no cut-scene can be shown.
	/// </summary>
	virtual protected void PostInit()
	{
		if (_status == null)
		{
			_status = new CharacterStatus(this);
		}
		OnEnable();
        UpdateColliderSizes();
		_status.SetHealthBarWidth();
		_status.Reset();
		if (IsBoss())
		{
			isInvulnerable = true;
            ShowBossCutScene();
		}

        Main.Instance.Events.onSpawn(this);

        SetDamageIntensity();
	}

    private float _showBossCutSceneTimeout = ShowBossCutSceneDelay;
    /// <summary>
    /// Each failed try starts a coroutine that waits one frame, subtracts that frame's deltaTime
    /// from the timeout and calls this again. After the timeout, it also needs a clear line from
    /// the camera to the target and scan mode to be off. With another bullet camera running, no
    /// main camera, or a Chicken, the boss is marked at once without a cut-scene.
    /// </summary>
    private void ShowBossCutScene()
    {
        if (IsBoss())
        {
            bool canShowMainCamera = true;

            if (this is Chicken)
            {
                canShowMainCamera = false;
            }

            if (!BulletCamera.isBulletCameraExists && Scene.MainCamera && canShowMainCamera)
            {
                Vector3 pos = Scene.MainCamera.transform.position;
                Vector3 target = (headBone != null) ? headBone.position : Center();
                // The target is moved half a unit along the camera's right axis from the head or
                // from the capsule center.
                target += Scene.MainCamera.transform.right * 0.5f;

                bool canStartBossCutScene = true;

                // The cut-scene waits out the timeout, then a clear view; each try that fails
                // comes again the next frame.
                if (_showBossCutSceneTimeout > 0)
                {
                    canStartBossCutScene = false;
                }
                else
                {
                    canStartBossCutScene = !Physics.Linecast(pos, target, Const.MaskObstacles) && !Main.Instance.Nui.hud.IsScanModeActive();
                }

                if (!canStartBossCutScene)
                {
                    CharacterData.StartCoroutine(ShowBossCutSceneNextFrame());
                }
                else
                {
                    Scene.MainCamera.gameObject.AddComponent<BulletCamera>().Init(pos,
                                target, this, 6, 0.125f, 0.25f, 3 / 4f);
                    MarkCharacterAsBoss();
                }
            }
            else
            {
                MarkCharacterAsBoss();
            }
        } 
    }

    /// <summary>
    /// Runs on the CharacterData component, so StopAllCoroutines in Destroy ends a pending retry.
    /// </summary>
    private System.Collections.IEnumerator ShowBossCutSceneNextFrame()
    {
        yield return null;
        _showBossCutSceneTimeout -= Time.deltaTime;
        ShowBossCutScene();
    }

	/// <summary>
	/// Clears the animator controller, tears down the visual and status helpers, raises onDestroy
	/// and stops every coroutine started on CharacterData, including the death, dissolve and
	/// deferred-damage ones.
	/// </summary>
	virtual public void Destroy()
	{
        if (_animator != null)
        {
            _animator.runtimeAnimatorController = null;
        }
		if (_visual != null)
			_visual.Destroy();
		if (_status != null)
			_status.Destroy();

        if (onDestroy != null)
            onDestroy(this);

		_status = null;
		if( CharacterData )
			CharacterData.StopAllCoroutines();
	}
	
	/// <summary>
	/// The order each frame: a one-time lift, the flare brightness, the state machine, status,
	/// visual, and finally one pending dismemberment.
	/// </summary>
	virtual public void Update()
	{     
		if (!shiftedUp) // Kind of hack to avoid disablind isKinematic of the rigidbody created in CharacterLocator.
		{
			transform.position += Vector3.up * 0.1f;
			shiftedUp = true;
		}

		foreach( var flarePair in flares )
		{
			// The brightness falls from 1.5 times the base to 0 as the flare turns away from the
			// camera. A dot of 1 (facing the camera) gives t=0 and 1.5×base, a dot of 0.5 gives
			// 0.75×base, and a dot of 0 or less gives 0.
			flarePair.Key.brightness = Mathf.Lerp( 1.5f * flarePair.Value, 0, 1 - Mathf.Clamp01( Vector3.Dot( -flarePair.Key.transform.up, Scene.Camera.transform.forward ) ) );
		}

		states.Update();

		if (_status != null && _status.Enabled)
		{
            _status.Update();
		}
		if (_visual != null && _visual.Enabled)
		{
			_visual.Update();
		}

        HandleDismemberment();
	}

    /// <summary>
    /// Runs only for Humans with a queued dismemberment while a player exists, and handles one
    /// queue entry per frame. The firearm's forceToRagdoll (1 for other weapons) is scaled by
    /// distForFullForce over the distance. For example, 10 × 5 / 20 gives 2.5. A head drop
    /// overrides this with 5.
    /// </summary>
    private void HandleDismemberment()
    {
		if (Scene.Player != null && mDismembermentType.Count != 0  && this is Human)
		{
            Weapon weapon = Scene.Player.inventory.weapon;
            float forceToRagdoll = (weapon is Firearm) ? weapon.data.forceToRagdoll : 1f;
            Vector3 direction = (gameObject.transform.position - Scene.Player.gameObject.transform.position);
			float distance = direction.magnitude;
			forceToRagdoll *= weapon.data.distForFullForce / distance;

            if (mDismembermentType[0] == DismembermentType.Drop_Head)
                forceToRagdoll = 5f;

            if (mDismembermentType[0] == DismembermentType.Drop_Left_Leg)
                mDropSide = DropSide.Left;

            if (mDismembermentType[0] == DismembermentType.Drop_Right_Leg)
                mDropSide = DropSide.Right;

            // Once a side is set, the push comes from the character's own axes. Otherwise
            // direction stays the vector from the player to the character.
            switch (mDropSide)
            {
                case DropSide.Backward:
                    direction = (-1 * gameObject.transform.forward);
                    break;

                case DropSide.Forward:
                    direction = gameObject.transform.forward;
                    break;

                case DropSide.Left:
                    direction = (-1 * gameObject.transform.right);
                    break;

                case DropSide.Right:
                    direction = gameObject.transform.right;
                    break;
            }

            Human hum = this as Human;
            bool dropped = false;
            // The loop reads mType without a null check, so every SkinnedMeshRenderer under the
            // character needs a DismembermentObject. A limb is dropped only when a renderer of the
            // queued type is found.
            switch (mDismembermentType[0])
            {
                case DismembermentType.Drop_Head:
                case DismembermentType.Drop_Left_Arm:
                case DismembermentType.Drop_Right_Arm:
                case DismembermentType.Drop_Left_Leg:
                case DismembermentType.Drop_Right_Leg:
                    GameObject breakableObj = null;
                    SkinnedMeshRenderer[] allRenderer = gameObject.GetComponentsInChildren<SkinnedMeshRenderer>();
                    foreach (SkinnedMeshRenderer skinRender in allRenderer)
                    {
                        DismembermentObject attachedDismemberedObj = skinRender.gameObject.GetComponent<DismembermentObject>();
                        if (attachedDismemberedObj.mType == mDismembermentType[0])
                        {
                            breakableObj = attachedDismemberedObj.gameObject;
                            break;
                        }
                    }

                    if (breakableObj != null)
                    {
                        mDismemberedObjects.Add(mDismembermentType[0]);
                        if (mDismembermentType[0] == DismembermentType.Drop_Head)
                        {
                            // The y value is set to 1.5 times the current length. With a unit side
                            // direction (1,0,0) this gives (1,1.5,0), which DropLimb normalizes,
                            // with a random force from 2 to 6.
                            direction.y = direction.magnitude * 1.5f;
                            DropLimb(breakableObj, direction, UnityEngine.Random.Range(2f, 6f));
                            Main.Instance.Statistics.missionStatistics.headShots++;
                        }
                        else
                        {
                            DropLimb(breakableObj, direction, 1f);
                            Main.Instance.Statistics.missionStatistics.robotsDismembered++;
                        }

                        if (mDismembermentType[0] == DismembermentType.Drop_Right_Arm || mDismembermentType[0] == DismembermentType.Drop_Left_Arm
							|| mDismembermentType[0] == DismembermentType.Drop_Left_Leg || mDismembermentType[0] == DismembermentType.Drop_Right_Leg)
                        {
                            if (hum != null && hum.humanWeapon != null)
                            {
                                dropped = hum.humanWeapon.DropWeaponInDirection(direction);
                                hum.inventory.RemoveWeapon(hum.humanWeapon.GetWeapon());
                            }
                        }

                        // Setting false on a ragdolled body starts the blend back to animation. On
                        // an animated body it changes nothing.
                        ragdolled = false;
                    }
                    break;

                // Whole-body ragdoll. Fighters and prisoners are pushed from an explosion's
                // epicenter at the pelvis. EMP kills use the computed direction. Other kills pass
                // zero, which makes ApplyForces derive the direction from the player or the
                // muzzle.
                case DismembermentType.Drop_Ragdoll:
                    {
                        if (hum != null && hum.humanWeapon != null)
                        {
                            hum.humanWeapon.DropWeaponInDirection(direction);
                            hum.inventory.RemoveWeapon(hum.humanWeapon.GetWeapon());
                        }
                        RemoveColliderFromProjectileManager();
                        ragdolled = true;

                        if (this is GenericFighter || this is Prisoner)
                        {
                            if (lastDamageInfo is ExplosionInfo)
                            {
                                direction = gameObject.transform.position - (lastDamageInfo as ExplosionInfo).epicenter;
                            }
                            ActivateRagdoll(direction, forceToRagdoll, "Bip_Pelvis");
                        }
                        else if (lastDamageInfo.ammoType == WeaponData.AmmoType.EMP)
                        {
                            ActivateRagdoll(direction, forceToRagdoll, "Bip");
                        }
                        else
                        {
                            ActivateRagdoll(Vector3.zero, forceToRagdoll, "Bip");
                        }
                    }
                    break;

                case DismembermentType.Drop_All:
                    RemoveColliderFromProjectileManager();
                    DropLimbAll(forceToRagdoll, true);
                    break;

            }

            // The entry just handled is removed, so the next Update handles the following one.
            mDismemberedObj = null;
            // Dequeue the DismembermentType
            if (mDismembermentType.Count > 0)
                mDismembermentType.RemoveAt(0);

            // Death follows a lost head, both arms, or one arm with one leg. For example, a left
            // arm and then a right leg trigger it. Legs alone leave the character crawling.
            bool rArm = mDismemberedObjects.Contains(DismembermentType.Drop_Right_Arm);
            bool lArm = mDismemberedObjects.Contains(DismembermentType.Drop_Left_Arm);
            bool head = mDismemberedObjects.Contains(DismembermentType.Drop_Head);
            bool rLeg = mDismemberedObjects.Contains(DismembermentType.Drop_Right_Leg);
            bool lLeg = mDismemberedObjects.Contains(DismembermentType.Drop_Left_Leg);

            // Need to do this in coroutine because gameobject destroy takes time to finish on the IOS device 
            if (head || (rArm && lArm) || ((rArm || lArm) && (rLeg || lLeg)))
            {
                // With a head bone, the record is cleared and death waits for the delay setting.
                // Without one, death is handled right away.
                if (headBone)   // There is a head bone ( Hence need to unparent the body parts )
                {
                    mDismemberedObjects.Clear();
                    this.CharacterData.StartCoroutine(StartCharacterDeath());
                }
                else
                {
                    HandleDeathFromDamage(lastDamageInfo);  // If no head bone
                }
            }
            if (state is Alive)
            {
                if (dropped)
                {
                    // canBeAlive is true only when neither the head nor a leg has been removed.
                    OnWeaponDrop(!head && !rLeg && !lLeg);
                }
            }

            // Runs each time an entry is handled while NotAlive. It switches off the animator and
            // capsule, shrinks the obstacle, turns off avoidance and starts the dissolve.
            if (state is NotAlive)
            {
                // disable the animation and gameobject so that no OnAnimatorMove is called
                if (_animator)
                {
                    _animator.enabled = false;
                }

                _capsuleCollider.enabled = false;

                _navMeshObstacle.radius = 0.0005f;
                _navMeshObstacle.height = 0.0005f;
                _navMeshAgent.obstacleAvoidanceType = ObstacleAvoidanceType.NoObstacleAvoidance;

                this.CharacterData.StartCoroutine(StartDissolveCharacter());
            }            
        }
    }

    /// <summary>
    /// Waits for the "start_death_after_head_removed" setting, except while the player is in melee,
    /// then runs the normal death path with the last damage. The setting has to exist, because its
    /// Value is read without a check.
    /// </summary>
    System.Collections.IEnumerator StartCharacterDeath()
    {
        if (gameObject != null)
        {
           
			bool playIt = true;
			if (Scene.Exists()
				&& Scene.Player != null 
				&& (Scene.Player.IsInMelee) == true)
			{
				playIt = false ;
			}

			if(playIt)
			{
				var time = Main.Instance.Settings.GetFloat("start_death_after_head_removed");
				yield return new WaitForSeconds(time.Value);
			}

            HandleDeathFromDamage(lastDamageInfo);
        }
    }

    /// <summary>
    /// Hides the overlays at once, waits for "hide_breakables", removes a bot's neck wires, then
    /// dissolves over "dissolve_time" in disappearanceColor.
    /// </summary>
    System.Collections.IEnumerator StartDissolveCharacter()
    {
        if (gameObject != null)
        {
            var time = Main.Instance.Settings.GetFloat("hide_breakables").Value;
            var time2 = Main.Instance.Settings.GetFloat("dissolve_time").Value;

            Main.Instance.Visual.HideOverlaysCharacter(this);
            OutlineColor = Color.white;
            yield return new WaitForSeconds(time);
            if (this is Bot)
            {
                (this as Bot).RemoveNeckWires();
            }
            Dissolve(time2, 0, disappearanceColor);
        }
    }

    public void RemoveColliderFromProjectileManager()
    {
		Scene.ProjectileManager.RemoveColliderInfo();
    }

    public void SwapAnimController()
    {    
    }

    public void ResetAnimController()
    {
    }

    /// <summary>
    /// Status and visual are updated only while enabled. The animator helper's LateUpdate runs
    /// every frame once the helper exists.
    /// </summary>
    public virtual void LateUpdate()
    {
        if (_status != null && _status.Enabled)
        {
            _status.LateUpdate();
        }
        if (_visual != null && _visual.Enabled)
        {
            _visual.LateUpdate();
        }
		if (_animatorHelper != null)
		{
			_animatorHelper.LateUpdate();
		}
    }
	
	/// <summary>
	/// Called by the state machine for each state it enters. Only an exact Alive becomes Staying,
	/// and subclasses such as Moving pass through unchanged.
	/// </summary>
	virtual protected CharState Specify(CharState state)
	{
		if (state.GetType() == typeof(Alive))
		{
			return new Staying();
		}
		return state;
	}

	/// <summary>
	/// The branches are not exclusive, and a state can match several (a Dying is NotAlive and
	/// FullState). Every FullState ends with Animate(true), except Dead for non-players, which is
	/// destroyed and returns early.
	/// </summary>
	virtual protected void OnEnter(CharState state)
	{
		if (state is Moving)
		{
			previousPos = transform.position;
			_animatorSpeedSmoothed = _animatorAngleSmoothed = _animatorSpeed = 0;
			if (_movementType == MovementType.Agent ||
			    _movementType == MovementType.AgentAnimator)
			{
				Moving currentState = (state as Moving);
				// A speed of -1 is resolved here to speedBase and written back into the state, so
				// later replans reuse it.
				if (currentState.speed == -1)
				{
					currentState.speed = speedBase;
				}
				bool success = PlanMovementTo(currentState.to, currentState.speed);
				if (!success)
				{
					HdDebug.Error(String.Format("no path from {0} to {1}", transform.position, currentState.to));
					UnityEngine.Debug.DrawLine(transform.position, currentState.to, Color.red, 60);
				}
			}
		}
		if (state is Jumping)
		{
			_capsuleCollider.enabled = false;
		}
		if (state is Staying && _movementType == MovementType.AgentAnimator)
		{
			_animatorSpeed = 0;
		}
		if (state is NotAlive)
		{
			StopMovement();
			_capsuleCollider.enabled = false;
			if (_navMeshAgent)
			{
				_navMeshAgent.obstacleAvoidanceType = ObstacleAvoidanceType.NoObstacleAvoidance;
			}
			// Damage tint is forced because IsAlive is already false in Dying and
			// SetDamageIntensity would otherwise skip the update.
			if (state is Dying)
			{
				// The death type is chosen on entering Dying, unless Surrender set it earlier.
				if (_deathType != DeathType.Surrender)
				{
					_deathType = HeadShot ? DeathType.HeadShot : DeathType.Casual;
				}
                SetDamageIntensity(true);

				if (this is Chicken)
				{
					ReportUpwards("OnCharacterDying", this);
					Util.SetParent(gameObject, null);
				}
                if (this is Turret)
                {
                    Turret turretChar = this as Turret;
                    turretChar.SetDeathState();
                }
                if (this is MiniTurret)
                {
                    MiniTurret turretChar = this as MiniTurret;
                    turretChar.SetDeathRotation();
                }
				// The voice line plays only in boss missions, for an aggressive character that is
				// a boss type or the last enemy listed (a count of 1 or fewer, which can include
				// this one), and only when the player is a robot.
				if (Singleton<MissionManager>.Instance.CurrentMissionData.isBossMission == 1)
				{
					if (!IsNonAggressive())
					{
						bool canPlayVo = (this is SpiderTank) || (this is HunterKillerAerial) || (this is HunterKillerTank);

						bool lastEnemyStanding = Scene.Enemies.Count <= 1;

						if (canPlayVo || lastEnemyStanding)
						{
                            if (Scene.Player.isRobot)
						    {
							    App.Instance.PlayArnoldVoiceOver("ArnoldBossKill", Scene.Player.transform.position, App.VOPlayMethod.Normal);
						    }
					    }
					}
				}
			}
			if (state is Dead)
			{
				ReportUpwards("OnCharacterDead", this);
				OnDead();
				mCurrentRagdollCount--;
				// Only non-players destroy themselves here and skip Animate.
				if(this is Player == false)
				{
					DestroyMyself();
					return;
				}
			}
		}
		if (state is FullState)
		{
			Animate(true);
		}
	}

	/// <summary>
	/// Runs every frame for the current state, in this order: regeneration or delayed death, the
	/// Staying sound, movement, jumping, the dying bookkeeping, then animator smoothing. For
	/// example, regeneration of 10 per second at a deltaTime of 0.02 adds 0.2 health, capped at
	/// healthTotal.
	/// </summary>
	virtual protected void OnUpdate(CharState state)
	{
		if (state is Alive && !ragdolled)
		{
			if (health < healthTotal)
			{
				health = Mathf.Min(healthTotal, health + Time.deltaTime * regenerationPerSecond);
			}
			if (_dyingEnabled && _delayedDying)
			{
				_delayedDying = false;
				OnDying();
			}
		}
		if (state is Staying && !ragdolled)
		{
            // While the quality setting allows hit sounds, the exclamation sound is requested on
            // every Staying frame.
            if (Main.Instance.QualitySetter.HitSoundsOnScene && exclamationSound != String.Empty)
            {
                Scene.EffectsManager.PlayCachedSound(exclamationSound, transform.position);
            }
        }
		if (state is Moving && !ragdolled)
		{
            Moving currentState = (state as Moving);

            if (_movementType == MovementType.Agent || _movementType == MovementType.AgentAnimator)
            {
				// Arrival is checked only with stayOnEnd set. Done ends the state before any more
				// motion this frame.
				if (currentState.stayOnEnd)
				{
	                Vector3 displacement = Util.ZeroY(transform.position - currentState.to);
					if (displacement.sqrMagnitude < _minDistanceToReachPoint * _minDistanceToReachPoint)
					{
                        states.Done();
                        return;
					}
				}
            }

            // The motion uses last frame's measured speed and direction. Both are re-measured just
            // after. For example, moving 0.05 in 0.02 s gives a speed of 2.5.
            Vector3 motion = speed * direction * Time.deltaTime; // Translation speed.
            motion += affectedByGravity * Time.deltaTime;

            // In newly defined speed notion, speed != speedBase.
            speed = (transform.position - previousPos).magnitude / Time.deltaTime;
            direction = (transform.position - previousPos).normalized;
            previousPos = transform.position;

            if (_movementType == MovementType.CharController)
            {
                transform.position += motion;
            }
            else if (_movementType == MovementType.Agent)
            {
                _navMeshAgent.Move(Util.ZeroY(motion));
            }
            else if (_movementType == MovementType.AgentAnimator)
            {  
                // The move direction comes from the next path point or from the agent's velocity,
                // turned into local space. Atan2 gives the yaw. For example, local (1,0,1) gives
                // 45°. More than 4° off gives half speed.
                Vector3 moveDirection;
                if (currentState.isUsingPath)
                {
                    Vector3 movePoint = Util.ZeroY(currentState.nextPoint - transform.position);
                    moveDirection = movePoint.normalized;
                }
                else
                {
                    moveDirection = Util.ZeroY(_navMeshAgent.velocity).normalized;                
                }  
                Vector3 localDir = Quaternion.Inverse(transform.rotation) * moveDirection;
                _animatorAngle = Mathf.Atan2(localDir.x, localDir.z) * Mathf.Rad2Deg;
                _animatorSpeed = (Mathf.Abs(_animatorAngle) > 4) ? 0.5f : 1.0f;
                // SpiderBomb can always turn. Others turn only when animation rotation is off or
                // the yaw exceeds _minAbsAngleToAutorotate, and never while strafing.
                bool canRotate = (this is SpiderBomb) ? true : (!_isRotatedByAnimation || Mathf.Abs(_animatorAngle) > _minAbsAngleToAutorotate);
                if (canRotate && !_isStrafe)
                {
                    // The body turns by one rotation step toward the move direction, and the
                    // stored yaw shrinks by the same step toward 0.
                    Rotate(Quaternion.Euler(0, _animatorAngle, 0) * transform.forward, _rotationSpeed);
                    _animatorAngle = Mathf.MoveTowardsAngle(_animatorAngle, 0, Time.deltaTime * _rotationSpeed);
                }
            }
			
			if (_movementType == MovementType.Agent || _movementType == MovementType.AgentAnimator)
			{
				// A path that is neither pending nor complete makes the character teleport to its
				// destination.
				if (!_navMeshAgent.pathPending  && _navMeshAgent.pathStatus != NavMeshPathStatus.PathComplete)
				{
	                UnityEngine.Debug.LogWarning("no path, forced teleportation");
	                TeleportTo(false, currentState.to, transform.forward);
				}

	            // The time limit for Moving depends on the mission and character type. Past it,
	            // the character is teleported to the destination.
	            int ttl = (!Scene.Mission.Data.IsOnslaught() && !(this is Chicken)) ? (150000) : 30; 
				if (currentState.time > ttl)
				{
	                UnityEngine.Debug.LogWarning("moving too long, forced teleportation");
					TeleportTo(false, currentState.to, transform.forward);
				}
			}
		}

		if (state is Jumping && !ragdolled)
		{
			Jumping currentState = (state as Jumping);
			if (currentState.move)
			{
				currentState.velocity += Vector3.up * currentState.gravity * Time.deltaTime;
				transform.position += currentState.velocity * Time.deltaTime;
			}
		}

		// duration is set right after, so the first block runs on the first NotAlive update as
		// long as the two settings do not sum to 0. Pooled bots, fighters and prisoners queue a
		// ragdoll. A non-heavy bot killed by a non-EMP explosion queues Drop_All instead.
		if (state is NotAlive)
		{
            var hideBreakablesTime = Main.Instance.Settings.GetFloat("hide_breakables").Value;
            var dissolveTime = Main.Instance.Settings.GetFloat("dissolve_time").Value;

            if (state.duration == 0)
			{
                if (mCharacterPoolObject != null)
                {
                    if (this is Bot || this is GenericFighter || this is Prisoner)
                    {
                        if (this is Bot && !IsHeavy() && lastDamageInfo is ExplosionInfo && lastDamageInfo.ammoType != WeaponData.AmmoType.EMP)
                        {
                            mDismembermentType.Clear();
                            mDismembermentType.Add(DismembermentType.Drop_All);
                            mDismemberedObjects.Add(DismembermentType.Drop_All);
                        }
                        else
                        {
                            mDismembermentType.Add(DismembermentType.Drop_Ragdoll);
                            mDismemberedObjects.Add(DismembermentType.Drop_Ragdoll);
                        }
                    }
                }

                state.duration = hideBreakablesTime + dissolveTime;
				OnDyingEffectsHandler();
			}
			// MiniTurret moves to Dead only when its dying animation is done. The others end Dying
			// after GetDyingDuration seconds, and OnDying has already passed Dead after Dying to
			// states.Change.
			if (state is Dying)
			{
				if (this is MiniTurret)
				{
					MiniTurret miniTurret = this as MiniTurret;
					if (miniTurret.IsDyingAnimationDone())
					{
						states.Change(new Dead());
						return;
					}
				}
				else
				{
					float dyingDuration = GetDyingDuration();
					if (state.time > dyingDuration)
					{
						states.Done();
						return;
					}
				}
			}

			if (_animator != null && _animator.runtimeAnimatorController && !(this is Turret))
			{
				// isDying stays true only until the animator enters a Dying-tagged base state, and
				// turns false after that.
				_animator.SetBool(_isDyingHash, (state is Dying && ((state as Dying).animationStarted == false)));
				_animator.SetInteger(_deathTypeHash, (int)_deathType);
			}
		}

		// Smoothing rates per second: yaw by _rotationSpeed degrees, speed by 1, strafe by 4. For
		// example, speed goes from 0 to 1 in one second, and strafe from 0 to 1 in 0.25 s.
		if (state is FullState && !ragdolled)
		{
			if (_movementType == MovementType.AgentAnimator)
			{
				_animatorAngleSmoothed = Util.NormAngle(Mathf.MoveTowardsAngle(_animatorAngleSmoothed, _animatorAngle, Time.deltaTime * _rotationSpeed * 1));
				_animatorSpeedSmoothed = Mathf.MoveTowards(_animatorSpeedSmoothed, _animatorSpeed, Time.deltaTime * 1);
				_isStrafeSmoothed = Mathf.MoveTowards(_isStrafeSmoothed, _isStrafe ? 1.0f : 0.0f, Time.deltaTime * 4);
				
				if (_animator.runtimeAnimatorController)
				{
					_animator.SetFloat(_speedHash, _animatorSpeedSmoothed);
					_animator.SetFloat(_moveYawHash, _animatorAngleSmoothed);
					_animator.SetFloat(_isStrafeHash, _isStrafeSmoothed);
				}
			}
			Animate(false);
		}
	}

	virtual protected void OnDyingEffectsHandler()
	{}

	/// <summary>
	/// Leaving Jumping snaps the character to its target and turns the capsule back on. Leaving
	/// NotAlive restores the collider and high-quality avoidance.
	/// </summary>
	virtual protected void OnLeave(CharState state)
	{
		if (state is Moving)
		{
			StopMovement();
		}
		if (state is Jumping)
		{
			TeleportTo(false, (state as Jumping).to, transform.forward);
			_capsuleCollider.enabled = true;
		}
		if (state is NotAlive)
		{
			_capsuleCollider.enabled = true;
			if (_navMeshAgent)
			{
				_navMeshAgent.obstacleAvoidanceType = ObstacleAvoidanceType.HighQualityObstacleAvoidance;
			}
		}
	}

	/// <summary>
	/// Infinite damage zeroes health without ModifyDamage and leaves actualDamage untouched. A
	/// player in god mode takes nothing. A crawling bot's first hit after crawling starts rescales
	/// its remaining health once. For example, 300 with a setting of 50 gives 150.
	/// </summary>
	public void ReduceHealth(DamageInfo info)
	{
		if(float.PositiveInfinity == info.damage)
		{
			health = 0.0f;
		}
		else if (this is Player)
		{
			Player player = this as Player;
			if(player != null)
			{
				if (player.godMode == false)
				{
					info.actualDamage = ModifyDamage(info.damage, info);
					health -= info.actualDamage;
				}
			}
		}
		else
		{
			info.actualDamage = ModifyDamage(info.damage, info);
			health -= info.actualDamage;

			if (this is Bot && IsCrawling && !IsCrawlingHealthSet)
			{
				HdSettingsFloat crawlHealthPercent = Main.Instance.Settings.GetFloat("hp_of_crawling_endoes");
				if (crawlHealthPercent != null)
				{
					health = health * crawlHealthPercent.Value / 100f;
					mIsCrawlingHealthSet = true;
				}
			}
		}
	}

    private void CallDamageEvents(DamageInfo info)
    {
		if(onDamage != null)
        onDamage(this, info);
        
        Main.Instance.Events.onDamage(info.source, this, info);
    }

    /// <summary>
    /// Friendly victims add to the hive's realDamage, and all others to its dealtDamage. In
    /// OnDamage, lastDamageInfo is the same object as info.
    /// </summary>
    private void CalcDamageStatistics(DamageInfo info)
    {
        if (IsFriend()) Scene.Hive.realDamage += lastDamageInfo.actualDamage; else Scene.Hive.dealtDamage += lastDamageInfo.actualDamage;
        if (info.source != null)
        {
            info.source.dealtDamage += info.actualDamage;
        }
    }

    /// <summary>
    /// Makes the weak-spot explosion happen once per character.
    /// </summary>
    private bool _weakSpotIsExploded;

    /// <summary>
    /// Also called by HandleDismemberment and StartCharacterDeath with lastDamageInfo. It returns
    /// at once when the GameObject is gone. Otherwise it may explode the weak spot, may start a
    /// kill cam, and then dies now or sets the flag that delays dying.
    /// </summary>
    private void HandleDeathFromDamage(DamageInfo info)
    {
		if(gameObject == null)
			return;

        if (WeakSpotIsExplosive() && GetWeakSpotHits() > 0 && GetWeakSpot() != null && !_weakSpotIsExploded)
        {
            _weakSpotIsExploded = true;

            Vector3 position = GetWeakSpot().transform.position;
            GameObject wsExplosion = UnityEngine.Object.Instantiate(Resources.Load("FxExplosion03") as GameObject, position, Quaternion.identity) as GameObject;
            UnityEngine.Object.Destroy(wsExplosion, 10f);
            Scene.EffectsManager.PlayCachedSound("grenade_explosion_01", position);
            // The explosion deals this character's healthTotal and is centered on the weak spot.
            // The filter lambda leaves this character out.
            Util.ExplosionDealsDamage(healthTotal, healthTotal, 0f, info.ammoType, position, 3f, 0f, this, null, 1, c => c != this, null, this is Player);
        }

        if (!BulletCamera.isBulletCameraExists && info.source is Player && !IsNonAggressive())
        {
            Player player = info.source as Player;
            if (player != null && !player.IsInMelee)
            {
                bool isBoss = this is HunterKillerAerial || this is HunterKillerTank || this is SpiderTank;
                bool isLastSoldier = this is Bot || this is Turret || this is HunterKillerMini || isBoss;
                Character bossForCameraHack = (isBoss) ? this : null;

                // The kill cam plays for a boss type, or for the last remaining bot, turret or
                // mini hunter-killer when no enemy spawns are left.
                if (isBoss || (isLastSoldier && Scene.AliveEnemyCount == 1 && !Scene.IsEnemySpawnRemaining()))
                {
                    Vector3 posElsewhere = Scene.MainCameraTransform.position;
					// The camera looks at the head or body when the player has a target character,
					// or at the player's aim point otherwise. A non-EMP explosion uses its
					// epicenter instead.
					Vector3 posAt = player != null && player.shootingToCharacter != null ?
						(headBone != null ? headBone.position : transform.position) :
						player.shootingTo;

					if (info is ExplosionInfo && info.ammoType != WeaponData.AmmoType.EMP)
					{
						posAt = (info as ExplosionInfo).epicenter;
					}

                    // Keeps the body visible for at least 2 seconds while the kill cam runs.
                    DisappearanceTimeAtLeast(2f);
                    Scene.MainCamera.gameObject.AddComponent<BulletCamera>().
						InitKillCam(posElsewhere, posAt, bossForCameraHack, info);
                }
            }
        }

		if (_dyingEnabled)
		{
			OnDying();
		}
		else
		{
			_delayedDying = true;
		}
    }

    public void DeferredDamage(DamageInfo info)
    {
        this.CharacterData.StartCoroutine(DeferredDamageCoroutine(info));
    }

    /// <summary>
    /// The GameObject is checked before the wait. After WaitForEndOfFrame, OnDamage runs without a
    /// second check.
    /// </summary>
    System.Collections.IEnumerator DeferredDamageCoroutine(DamageInfo info)
    {
        if (gameObject != null)
        {
            yield return new WaitForEndOfFrame();
            OnDamage(info);
            yield break;
        }
    }

    /// <summary>
    /// The order matters. ReduceHealth fills actualDamage, which the statistics read, and handlers
    /// of the damage events already see the reduced health. Hits are ignored once health is 0, the
    /// state is not Alive, or the character is invulnerable.
    /// </summary>
    virtual public void OnDamage(DamageInfo info)
	{
        if (!CanBeHurt())
        {
            return;
        }

        lastDamageInfo = info;

        ReduceHealth(info);

        CallDamageEvents(info);

        CalcDamageStatistics(info);

		if (health > 0)
		{
			OnHurt();
		}
		else
		{
			HandleDeathFromDamage(info);
		}
	}
	
	virtual protected bool CanBeHurt()
	{
		return health > 0 && IsAlive() && !isInvulnerable;
	}
	
	virtual protected void OnWeaponDrop(bool canBeAlive = true)
	{}

	virtual protected bool CanBePained(DamageInfo info)
	{
		return IsAlive();
	}
	
	virtual protected bool CanBeStunned(DamageInfo info)
	{
		return IsAlive() && (info.stunned || info.pained);
	}

	/// <summary>
	/// Applies the perk ratio, then looks up the hit part. For bots it applies the weak-spot
	/// multiplier and the limb HP bookkeeping, then adds critical damage. A non-EMP explosion picks
	/// a random renderer for limb bookkeeping. Finally the health floor caps the damage.
	/// </summary>
	virtual protected float ModifyDamage(float damage, DamageInfo info)
	{
		damage = ModifyDamageBasedOnPerks(damage, info);
		int index = -1;
		var allRenderer = gameObject.GetComponentsInChildren<SkinnedMeshRenderer>();

		if (info is HitInfo)
		{
			HitInfo hitInfo = info as HitInfo;
			if (hitInfo.hitObject && !(hitInfo.hitObject.collider is CharacterController))
			{
				mCurrentHitBone = hitInfo.hitObject.name;
				var attachedScriptToBone = hitInfo.hitObject.GetComponent<DismembermentObject>();
				// Find the bone index
                var boneName = string.Empty;
                // The hit part's type is matched against the renderers' DismembermentObjects, and
                // Drop_Upper_Body is excluded. index and boneName stay -1 and empty when nothing
                // matches.
                if (attachedScriptToBone != null)
                {
				    for (int i = 0; i < allRenderer.Length; i++)
				    {
                        if (allRenderer[i] != null)
                        {
							var rendererBoneScript = allRenderer[i].gameObject.GetComponent<DismembermentObject>();
                            if (rendererBoneScript != null && rendererBoneScript.mType == attachedScriptToBone.mType && attachedScriptToBone.mType != DismembermentType.Drop_Upper_Body)
                            {
								boneName = allRenderer[i].gameObject.name;
                                index = (int)rendererBoneScript.mType;
							    break;
						    }
                        }
				    }
                }

                if (this is Bot)
                {
                    // For example, a data weakPointMod of 2 with a weapon mod of 1.5 triples the
                    // damage. Limb HP then drains by the multiplied amount, before critical damage
                    // is added.
                    if (this.CharacterData.weakSpot != null && boneName == this.CharacterData.weakSpot.name)
                    {
                        damage *= data.weakPointMod * Scene.Player.inventory.weapon.data.weakPointMod;
                    }

                    CalculateDismembermentCriteria(index, allRenderer, attachedScriptToBone, damage, info);
                }
				// Critical damage is added after the multipliers and is not scaled by them.
				damage += hitInfo.criticalDamage;

				if (!(this is GenericFighter) && !(this is Prisoner))
				{
					bool playerFired = hitInfo.firingWeapon != null && hitInfo.firingWeapon.owner is Player;

					if (hitInfo.criticalDamage > 0)
					{
						FlashMessage(String.Format("[FF0000]{0}[-]", Singleton<HdLocalizationManager>.Instance.Localize("loc_critical_hit")), 1);
					}
					else if (this is Bot && hitInfo.firingWeapon != null && !hitInfo.firingWeapon.data.IsShortRange())
					{
						if (playerFired && hitInfo.hitObject != null && hitInfo.hitObject.collider == _headCollider)
						{
							FlashMessage(String.Format("[FFFF00]{0}[-]", Singleton<HdLocalizationManager>.Instance.Localize("loc_head_shot")), 0.65f);
							HeadShotAnim(0.65f);
						}
					}
				}
			}
		}

		if (info is ExplosionInfo && allRenderer.Length > 0)
		{
			ExplosionInfo hitInfo = info as ExplosionInfo;
			Vector3 collisionPoint = hitInfo.epicenter;
			if (hitInfo.firingWeapon != null && hitInfo.firingWeapon.ammunition != WeaponData.AmmoType.EMP)
			{
                DismembermentObject attachedScriptToBone = null;

                // Sort in order of their distance to the collision point of exoplosion effect
                Array.Sort(allRenderer, delegate(SkinnedMeshRenderer a, SkinnedMeshRenderer b)
                {
					float distanceToA = Vector3.Magnitude(collisionPoint - a.gameObject.transform.position);
					float distanceToB = Vector3.Magnitude(collisionPoint - b.gameObject.transform.position);
                    return distanceToA.CompareTo(distanceToB);
                });

                // Randomly choose one of the neighbors - Random.Range(0,allRenderer.Length)
				index = UnityEngine.Random.Range(0, allRenderer.Length);

				// A new explosion target is chosen only while no dismembered object is pending.
				// Types 0 and Drop_Upper_Body are skipped.
				if (index != -1 && mDismemberedObj == null)
				{
					attachedScriptToBone = allRenderer[index].gameObject.GetComponent<DismembermentObject>();
					mDismemberedObj = null;
					if( attachedScriptToBone != null && attachedScriptToBone.mType != DismembermentType.Drop_Upper_Body && (int)(attachedScriptToBone.mType) != 0)
					{
						mDismemberedObj = allRenderer[index].gameObject;
						CalculateDismembermentCriteria(index, allRenderer, attachedScriptToBone, damage, info);
					}
				}
			}
		}
		
		// For example, health 120, damage 50 and a floor of 0.2 × 500 = 100 give 120 − 50 = 70,
		// which is under 100, so the damage becomes 20. With health already under the floor, the
		// result is negative and raises health to the floor.
		if (minHealthPercent != 0)
		{
			if (health - damage < minHealthPercent * healthTotal)
			{
				damage = health - minHealthPercent * healthTotal;
			}
		}

        return damage;
    }

	/// <summary>
	/// Uses the part type as the HP index from 0 to 5, and subtracts damage only while the part
	/// still has HP. Once a bot's part reaches 0, one roll decides the drop. For example, a weapon
	/// mod of 0.5 × a data mod of 0.4 × 100 gives 20. After a failed roll the HP stays at 0 or
	/// less, so that part never rolls again.
	/// </summary>
	public void CalculateDismembermentCriteria(int boneIndex, SkinnedMeshRenderer[] allRenderer, DismembermentObject attachedScriptToBone, float damage, DamageInfo info)
	{
		if (attachedScriptToBone== null)
			return;

		Bot bot = this as Bot;
		int boneIndexProper = (int)(attachedScriptToBone.mType);
		if (boneIndexProper >= 0 && boneIndexProper <= 5)
		{
			if (mAllBodyPartsCurrentHP[boneIndexProper] > 0)
			{
				mAllBodyPartsCurrentHP[boneIndexProper] -= damage;
				// Drop the limb.
				if (mAllBodyPartsCurrentHP[boneIndexProper] <= 0 && bot != null)
				{
					float chance = Scene.Player.inventory.weapon.data.limbDismemberMod * data.AllDismemberMODs[boneIndexProper] * 100;
					bool dismemberLimb = Util.Chance(chance);
                    if (dismemberLimb && CanDismember())
                    {
						if( attachedScriptToBone.mType == DismembermentType.Drop_Head )
                            mHeadIsRemoved = true;
                        mDismembermentType.Add(attachedScriptToBone.mType);

                        // A dropped leg puts the bot into crawling. ReduceHealth then rescales its
                        // health on the next hit.
                        if (attachedScriptToBone.mType == DismembermentType.Drop_Left_Leg || attachedScriptToBone.mType == DismembermentType.Drop_Right_Leg)
                        {
                            IsCrawling = true;
                            bot.SetCrawlingStatus(IsCrawling);
                            bot.SetCrawlState(info);
                            if (Scene.Player.isRobot)
                            {
                                App.Instance.PlayArnoldVoiceOver("CrawlingEndo", Scene.Player.transform.position, App.VOPlayMethod.Normal);
                            }
                        }
					}
				}
			}
		}
	}
	/// <summary>
	/// Finds the range multiplier from the distance between the muzzle and the hit point. Melee and
	/// the long, mid and short bands use flat weapon mods, and the two gaps between bands
	/// interpolate. For example, a short max of 10, a mid min of 20, a short mod of 1.0 and a mid
	/// mod of 0.8 at a distance of 15 give 0.5 × (−0.2) + 1.0 = 0.9. Explosions, non-player sources
	/// and distances under the short min keep 1.
	/// </summary>
	protected float ModifyDamageBasedOnRange(float damage, DamageInfo info)
	{
		if(this is Player)
		{
			return 1f;
		}

		float originalDamage = damage;
		float rangeEnforcer = 1.0f;
		Player p = info.source as Player;
		if (p != null && info.type != DamageInfo.Type.Explosion)
        {
			CommonData common = Main.Instance.Data.common;
			Vector3 muzzle = p.GetMuzzle(p.inventory.weapon,0).position;
			Vector3 hitPos = p.shootingToCharacter == null ? (headBone != null ? headBone.position : transform.position) : 
				p.shootingTo;
			float dist = Vector3.Distance(hitPos, muzzle);

            WeaponData wd = info.firingWeapon.data;
            if (p.IsInMelee)
            {
                rangeEnforcer = Mathf.Clamp01(wd.meleeRangeDamageMod);
            }
            else if (dist >= common.rangeEnforcementLong)
			{
				rangeEnforcer = Mathf.Clamp01(wd.longRangeDamageMod);
			}
			else if (dist >= common.rangeEnforcementMidMax)
			{
				// Between mid max and long, the result is midRangeDamageMod offset by the fraction
				// of that band times the difference between the long and short mods, taken as an
				// absolute value.
				float rangeTotal = common.rangeEnforcementLong - common.rangeEnforcementMidMax;
				float rangeEnforcerTotal = wd.longRangeDamageMod - wd.shortRangeDamageMod;
				if ( Mathf.Abs( rangeTotal ) > float.Epsilon)
				{
				    rangeEnforcer = Mathf.Abs( (dist - common.rangeEnforcementMidMax ) / rangeTotal * rangeEnforcerTotal + wd.midRangeDamageMod ); 
				}
			}
			else if (dist >= common.rangeEnforcementMidMin)
			{
				rangeEnforcer = wd.midRangeDamageMod;
			}
			else if (dist >= common.rangeEnforcementShortMax)
			{
				float rangeTotal = common.rangeEnforcementMidMin - common.rangeEnforcementShortMax;
				float rangeEnforcerTotal = wd.midRangeDamageMod - wd.shortRangeDamageMod;
				if (Mathf.Abs(rangeTotal) > float.Epsilon)
				{
				    rangeEnforcer = Mathf.Abs( (dist - common.rangeEnforcementShortMax) / rangeTotal * rangeEnforcerTotal + wd.shortRangeDamageMod );
				}
			}
			else if (dist >= common.rangeEnforcementShortMin)
			{
				rangeEnforcer = wd.shortRangeDamageMod;
			}
		}
		HdDebug.Assert(rangeEnforcer <= 1f, "Range modifier calculation is wrong");
		HdDebug.Log(string.Format(" Combat : EnemyId = {0} BaseDamage = {1} RangeEnforcer = {2} currentHealth {3} , total Health {4}", mId, originalDamage,rangeEnforcer,health,healthTotal));
		return damage * rangeEnforcer;
	}

	/// <summary>
	/// The ratio starts at 1 and adds the perk's ratio. For example, 0.25 turns 40 damage into 50.
	/// Squad-mate perks apply only in invasion missions, while player and turret perks apply
	/// everywhere.
	/// </summary>
	protected float ModifyDamageBasedOnPerks(float damage, DamageInfo info)
	{
		if (info == null)
		{
			return damage;
		}

		float damageRatio = 1.0f;
		if (info.source is Player)
		{
			IPerk perk = Main.Instance.perkManager.GetPerk(PerkPropsTableData.ePerkTypes.PLAYER_DAMAGE, false);
			if (perk != null && perk is PerkPlayerDamage)
			{
				damageRatio += (perk as PerkPlayerDamage).GetDamageRatio();
			}
			HdDebug.Log(" PERK : player damage changed from :" + damage + " to " + (damage * damageRatio));

		} else if (info.source is GenericFighter)
		{
			if (Singleton<MissionManager>.Instance != null && Singleton<MissionManager>.Instance.IsInvasionMission())
			{
				IPerk perk = Main.Instance.perkManager.GetPerk(PerkPropsTableData.ePerkTypes.SQUAD_MATE_DAMAGE, false);
				if (perk != null && perk is PerkSquadMateDamage)
				{
					damageRatio += (perk as PerkSquadMateDamage).GetDamageRatio();
				}
				HdDebug.Log(" PERK : Generic fighter damage changed from :" + damage + " to " + (damage * damageRatio));
			}	
		} else if (info.source is MiniTurret)
		{
			IPerk perk = Main.Instance.perkManager.GetPerk(PerkPropsTableData.ePerkTypes.TURRET_DAMAGE, true);
			if (perk != null && perk is PerkTurretDamage)
			{
				damageRatio += (perk as PerkTurretDamage).GetDamageRatio();
			}
			HdDebug.Log(" PERK : Mini turret damage changed from :" + damage + " to " + (damage * damageRatio));
		}
		return damage * damageRatio;
	}

	virtual protected void OnHurt()
	{
        if (Main.Instance.QualitySetter.HitSoundsOnScene && hitSound != String.Empty)
        {
            Scene.EffectsManager.PlayCachedSound(hitSound, transform.position);
        }

        SetDamageIntensity();
	}

    /// <summary>
    /// Tints only enemies: (total − health) / total, clamped. For example, 125 health out of 500
    /// gives 0.75. In Unity, reading renderer.material makes each renderer its own material
    /// instance.
    /// </summary>
    protected void SetDamageIntensity(bool force = false)
    {
        if (force || IsAlive())
        {
            if (IsEnemy())
            {
                float damageHeight = Mathf.Clamp01((healthTotal - health) / healthTotal);
                foreach (Renderer renderer in gameObject.GetComponentsInChildren<Renderer>())
                {
                    renderer.material.SetFloat("_DamageIntensity", damageHeight);
                }
            }
        }
    }

	/// <summary>
	/// Returns early once NotAlive, so repeated death paths do not run twice. When this is the last
	/// live boss (the count includes itself), every other non-boss enemy surrenders. The state
	/// change is delayed when the queued dismemberment's value is 0.
	/// </summary>
	virtual protected void OnDying()
	{
		if (state is NotAlive)
		{
			return;
		}

        if (IsBoss())
        {
            // For example, two live bosses give a count of 2, so the others do not surrender yet.
            bool lastBossStanding = Scene.Enemies.Count(enemy => enemy.IsBoss() && enemy.IsAlive()) <= 1;
            if (lastBossStanding)
            {
                foreach (Character enemy in Scene.Enemies)
                {
                    if (enemy == this || enemy.IsBoss())
                    {
                        continue;
                    }
                    enemy.Surrender();
                }
            }
        }

		if (Main.Instance.QualitySetter.HitSoundsOnScene && dyingSound != String.Empty)
        {
            Scene.EffectsManager.PlayCachedSound(dyingSound, transform.position);
        }

		if (onDying != null)
		{
            onDying(this);
		}

        Main.Instance.Events.onKill(lastDamageInfo == null ? null : lastDamageInfo.source, this, lastDamageInfo);

        if (this is Bot)
        {
            this.IsCrawling = false;
        }

        if (mDismembermentType.Count > 0 && (int)mDismembermentType[0] == 0)
        {
            this.CharacterData.StartCoroutine(AddDeathState());
        }
		else if (this is MiniTurret)
		{
			FullState dying =  new Dying();
			states.Change(dying);
		}
        else
        {
            // Dead is passed after Dying, so ending Dying with states.Done leads to Dead.
            states.Change(new Dying(), new Dead());
        }
	}

    /// <summary>
    /// The same wait as StartCharacterDeath, then the usual Dying-to-Dead change. The setting has
    /// to exist.
    /// </summary>
    System.Collections.IEnumerator AddDeathState()
    {
        if (gameObject != null)
        {
            var time = Main.Instance.Settings.GetFloat("start_death_after_head_removed");
            yield return new WaitForSeconds(time.Value);
            states.Change(new Dying(), new Dead());
        }
    }

	/// <summary>
	/// Unlinks properties, tells the mission, plays the death effect (except for mini turrets),
	/// unregisters the locator and plays the death sound.
	/// </summary>
	virtual protected void OnDead()
	{

		RemoveFromCharacterProperties();
		Singleton<MissionManager>.Instance.CurrentMission.OnCharacterDead(this);
		if (!(this is MiniTurret))
			PlayDeathEffect();
		RemoveLocator();
		if (deathSound != String.Empty)
        {
            Scene.EffectsManager.PlayCachedSound(deathSound, transform.position);
        }
	}

    /// <summary>
    /// The group is forced to Enemy before a full-health hit with no source, so the kill counts and
    /// tints as an enemy kill. ModifyDamage's floor still applies.
    /// </summary>
    protected void AutoDieWithOutKiller()
    {
		group = Group.Enemy;
		OnDamage(new HitInfo(healthTotal, DamageInfo.Type.Bullet, WeaponData.AmmoType.ArmorPiercing, null, Vector3.zero, 0, 0, 0, 1f,
		 transform.position, gameObject, 0f, 0f, null));
    }

    /// <summary>
    /// One EMP particle per character. The path comes from CharacterData.empStunEffect, or the
    /// default effect when that is empty.
    /// </summary>
    virtual protected void OnEmpStun(float duration)
    {
        if (mEmpEffectParticle == null)
        {
			if(string.IsNullOrEmpty(this.CharacterData.empStunEffect))
			{
				mEmpEffect = "VFX/WeaponsEffects/Enemy/Fx_EMP_Stun";
			}
			else
			{
            mEmpEffect = "VFX/WeaponsEffects/Enemy/" + this.CharacterData.empStunEffect;
			}
            mEmpEffectParticle = Singleton<ParticlePool>.Instance.GetParticle(mEmpEffect, -1);
            Util.SetParentAndReset(mEmpEffectParticle, gameObject);
        }
    }

    /// <summary>
    /// Unparents the particle and clears it in the pool by the same path it was taken with.
    /// </summary>
    protected void OnEmpStunFinish()
    {
        if (mEmpEffectParticle != null)
        {
            Util.SetParent(mEmpEffectParticle, null);
            Singleton<ParticlePool>.Instance.ClearParticle(mEmpEffect);
            mEmpEffectParticle = null;
        }
    }

	/// <summary>
	/// Aggressive characters only. The effect sits at "chest_Bone", then "Bip_Spine1", then the
	/// root, and every ParticleSystem in it is played.
	/// </summary>
	protected void PlayDeathEffect()
	{
		if (deathEffect && !isNonAggressive)
		{
			GameObject chestBone = Util.FindChildInHierarchy(gameObject, "chest_Bone");
			if (chestBone == null)
			{
				chestBone = Util.FindChildInHierarchy(gameObject, "Bip_Spine1");
			}
			GameObject deathEffectParticle = Singleton<ParticlePool>.Instance.GetParticle(deathEffect, -1);
			if (deathEffectParticle == null)
			{
				return;
			}
			deathEffectParticle.transform.position = chestBone ? chestBone.transform.position : transform.position;
			ParticleSystem[] systems = deathEffectParticle.GetComponentsInChildren<ParticleSystem>();

			foreach (ParticleSystem system in systems)
			{
				system.Play();
			}
		}
	}

	/// <summary>
	/// Seconds of state time before Dying ends: 7 for a surrender, 3 otherwise.
	/// </summary>
	virtual protected float GetDyingDuration()
	{
		return _deathType == DeathType.Surrender ? 7 : 3;
	}

	private bool _isScanned;
	public bool IsScanned()
	{
		return _isScanned;
	}
	
	virtual public void Scan(float damageModifier, bool scanExplosivePoints)
	{
		_isScanned = true;
	}

	/// <summary>
	/// The base class has no weak spot, so HandleDeathFromDamage's weak-spot explosion needs
	/// overrides of all three methods.
	/// </summary>
	virtual public Collider GetWeakSpot()
	{
		return null;
	}

	virtual public int GetWeakSpotHits()
	{
		return 0;
	}

	virtual public bool WeakSpotIsExplosive()
	{
		return false;
	}
	
	virtual public void OnMeleeAttack(String arg)
	{
	}
	
	virtual public void OnWarStateChanged(bool change)
	{
	}
	
	/// <summary>
	/// The current state has to be a Moving, because its 'to' is read and written. 'to' is replaced
	/// only when the new point is 0.1 or more away. The result is false when the point is unchanged
	/// and the agent has neither a path nor a pending one, or when the path is invalid.
	/// </summary>
	protected bool PlanMovementTo(Vector3 point, float desiredSpeed)
	{
		_navMeshAgent.enabled = true;
		_navMeshAgent.speed = desiredSpeed;
		_navMeshAgent.autoRepath = true;

        Moving currentState = state as Moving;
        bool needToRepath = (currentState == null || Vector3.Distance(point, currentState.to) >= 0.1f);
        if (needToRepath)
        {
            currentState.to = point;
        }
		_navMeshAgent.SetDestination(currentState.to);
		if (!needToRepath && !_navMeshAgent.hasPath && !_navMeshAgent.pathPending)
        {
            return false;
        }

		if (_navMeshAgent.pathStatus == NavMeshPathStatus.PathInvalid)
        {
            return false;
        }
		return true;
	}
	
	/// <summary>
	/// Turns the agent off entirely. PlanMovementTo turns it back on. Speed is zeroed only for
	/// agent movement.
	/// </summary>
	protected void StopMovement()
	{
		if (_movementType == MovementType.Agent || _movementType == MovementType.AgentAnimator)
		{
			if (_navMeshAgent.enabled)
			{
				_navMeshAgent.Stop();
				_navMeshAgent.ResetPath();
				_navMeshAgent.velocity = Vector3.zero;
				_navMeshAgent.enabled = false;
			}
			speed = 0;
		}
	}
	
	protected void RotateTo(Vector3 point, float angularSpeed)
	{
		Vector3 direction = Util.ZeroY(point - transform.position);
		Rotate(direction, angularSpeed);
		UnityEngine.Debug.DrawRay(transform.position, direction, Color.magenta);
	}
	
	/// <summary>
	/// The turn per call is angularSpeed × deltaTime degrees. For example, 360 × 0.02 gives 7.2°.
	/// </summary>
	protected void Rotate(Vector3 direction, float angularSpeed)
	{
		// If direction is x and y - it's a classic 2D rotation. 
		// If direction is x and z - it's a special case: rotation is primary y axis. 
		// Here we also want to avoid construction of quaternions based on up-and-down vector, so we erase third coordinate. 
		direction.y = 0;

		Quaternion currentRotation = this.transform.rotation;
		Quaternion newRotation = Quaternion.LookRotation(direction);
		this.transform.rotation = RotateTowards(ref currentRotation, ref newRotation, Time.deltaTime * angularSpeed);
	}

    /// <summary>
    /// The slerp fraction is the step divided by the remaining angle, capped at 1. For example, a
    /// 90° gap with a 7.2° step gives t = 0.08. A zero angle returns the target at once.
    /// </summary>
    public static Quaternion RotateTowards(ref Quaternion from, ref Quaternion to, float maxDegreesDelta)
    {
        float num = Quaternion.Angle(from, to);
        if (num == 0f)
            return to;
        float t = maxDegreesDelta / num;
        if (t > 1f)
            t = 1f;
        return Quaternion.Slerp(from, to, t);
    }

    /// <summary>
    /// The dot product is taken as an absolute value, so q and −q give the same angle. It is
    /// clamped to 1 against rounding and converted from the half-angle to degrees.
    /// </summary>
    public static float Angle(ref Quaternion a, ref Quaternion b)
    {
        float num = a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w;
        if (num < 0f)
            num = -num;
        if (num > 1f)
            num = 1f;
        return Mathf.Acos(num) * 2f * 57.29578f;
    }

	/// <summary>
	/// Pushes non-kinematic bodies sideways with 700 times the horizontal move direction. Contacts
	/// where the controller moves down by more than 0.3 are ignored.
	/// </summary>
	virtual public void OnControllerColliderHit(ControllerColliderHit hit)
	{
		Rigidbody body = hit.collider.attachedRigidbody;
		if (body == null || body.isKinematic)
		{
			return;
		}

		if (hit.moveDirection.y < -0.3f)
		{
			return;
		}

		Vector3 direction = new Vector3(hit.moveDirection.x, 0, hit.moveDirection.z);
		direction *= 700f;

		body.AddForce(direction);
	}

	virtual public void OnCollisionEnter(Collision collision)
	{
	}

    virtual protected void UpdateColliderSizes()
    {
        SetColliderSizes(0.25f, 0.2f);
    }

    /// <summary>
    /// The height from the feet to the head bone plus headHeight, divided by the scale. For
    /// example, 1.6 + 0.25 at scale 1 gives 1.85, with the center at 0.955. The center is set
    /// before height is clamped to maxHeight. Without an animator or head bone, nothing changes.
    /// </summary>
    protected void SetColliderSizes(float headHeight, float radius)
    {
        if (_animator == null || headBone == null)
        {
            return;
        }

        float height = (Mathf.Max(0, headBone.position.y - transform.position.y) + headHeight) / transform.localScale.y;
        _capsuleCollider.center = new Vector3(_capsuleCollider.center.x, height / 2 + 0.03f, _capsuleCollider.center.z);
        if (height > this.CharacterData.maxHeight)
        {
            height = this.CharacterData.maxHeight;
        }
        _capsuleCollider.height = height;
        _capsuleCollider.radius = radius / transform.localScale.y;
    }

	// If transform.parent != null, this AI is instanced from prefab.
	// If transform.parent == null, transform.root.gameObject may be used for sending messages to higher hierarchical levels.
	
	private void ReportUpwards(string method, object arg)
	{
		if (transform.parent != null)
		{
			gameObject.SendMessageUpwards(method, arg, SendMessageOptions.DontRequireReceiver);
		}
	}
	
	/// <summary>
	/// Runs only once (IsDead). Pooled characters are deactivated, not destroyed: non-turrets are
	/// moved to −2000 on every axis and reset through OnEnable.
	/// </summary>
	public void DestroyMyself()
	{
		if (IsDead) // In the case of pool, destruction = deactivation, this may be called twice when OnDead.
			return;
        if (onPreDestroy != null)
            onPreDestroy(this);

		Destroy();
		lastDamageInfo = null;
        mDismemberedObjects.Clear();

        // Don't move away dead turrets because of their baking
        if (!(this is Turret))
        {
		    transform.position = -2000 * Vector3.one;
            OnEnable();
        }

        IsDead = true;
	}

	/// <summary>
	/// Only non-robot humans get the Surrender death, a 1.2 s green fade and no ragdoll. Everyone
	/// else just dies.
	/// </summary>
	virtual public void Surrender()
	{
		if (!IsRobot() && this is Human)
		{
			_deathType = DeathType.Surrender;
            disappearanceTime = 1.2f;
			disappearanceColor = new Color(0.25f, 0.75f, 0.25f, 0);
        }
		OnDying();
	}

	virtual protected void ProcessName()
	{
		Util.RemoveClonePostfix(gameObject);
	}

	protected bool IsWeakSpotHit(Rigidbody weakSpot, Vector3 hitPoint, float distance)
	{
		return IsWeakSpotHit(weakSpot != null ? weakSpot.collider : null, hitPoint, distance);
	}

	/// <summary>
	/// The offset along the camera's forward is removed, so only the offset on the screen plane
	/// counts. It is compared squared with 'distance', so 'distance' works as a squared radius. For
	/// example, 0.04 allows 0.2 units.
	/// </summary>
	protected bool IsWeakSpotHit(Collider weakSpot, Vector3 hitPoint, float distance)
	{
		if (weakSpot == null)
		{
			return false;
		}

		var delta = hitPoint - weakSpot.bounds.center;
		delta -= Vector3.Project(delta, Scene.Camera.transform.forward);
		return delta.sqrMagnitude < distance;
	}

	virtual protected void OnActivate()
	{
		Animate(true);
	}

    protected string PlayAnimationAndAddTime(params string[] animations)
    {
        return PlayAnimationAndAddTime(1f, animations);
    }

    protected string PlayAnimationAndAddTime(float speed, params string[] animations)
    {
        return PlayAnimationAndAddTime(-1, speed, animations);
    }

    protected string PlayAnimationAndAddTime(float fadeDuration, float speed, params string[] animations)
    {
        return PlayAnimationAndAddTime(false, fadeDuration, speed, animations);
    }

    /// <summary>
    /// Adds the clip time to the state's duration: length / speed, as an absolute value. For
    /// example, 2 s at speed 0.5 adds 4 s. A queued clip overlaps the crossfade and adds 3.7 with a
    /// 0.3 fade.
    /// </summary>
    protected string PlayAnimationAndAddTime(bool queued, float fadeDuration, float speed, params string[] animations)
    {
        if (fadeDuration < 0)
        {
            fadeDuration = defaultFade;
        }
        string animation = PlayAnimation(queued, fadeDuration, speed, animations);
        if (animation == String.Empty)
        {
            return String.Empty;
        }
        float duration = Mathf.Abs(gameObject.animation[animation].length / gameObject.animation[animation].speed);
        state.duration += duration - (queued ? Mathf.Min(fadeDuration, duration) : 0);
        return animation;
    }
	
	protected string PlayAnimation(params string[] animations)
	{
		return PlayAnimation(1, animations);
	}
	
	protected string PlayAnimation(float speed, params string[] animations)
	{
		return PlayAnimation(-1, speed, animations);
	}
	
	protected string PlayAnimation(float fadeDuration, float speed, params string[] animations)
	{
		return PlayAnimation(false, fadeDuration, speed, animations);
	}
	
	/// <summary>
	/// Picks one clip at random from the list of the legacy Animation component. A missing clip
	/// logs an error and returns an empty string. An unqueued clip already playing is rewound. A
	/// fade of 0 plays the clip without blending.
	/// </summary>
	protected string PlayAnimation(bool queued, float fadeDuration, float speed, params string[] animations)
	{
		if (fadeDuration < 0)
		{
			fadeDuration = defaultFade;
		}
		string animation = Util.RandomFrom(animations);
		if (!gameObject.animation[animation])
		{
			HdDebug.Error(String.Format("no animation '{0}'", animation));
			return String.Empty;
		}
		gameObject.animation[animation].speed = speed;
		if (!queued && gameObject.animation[animation].weight > 0)
		{
			gameObject.animation.Rewind(animation);
		}
		if (fadeDuration != 0)
		{
			if (!queued)
			{
				gameObject.animation.CrossFade(animation, fadeDuration);
			}
			else
			{
				gameObject.animation.CrossFadeQueued(animation, fadeDuration);
			}
		}
		else
		{
			if (!queued)
			{
				gameObject.animation.animation.Play(animation);
			}
			else
			{
				gameObject.animation.PlayQueued(animation);
			}
		}
		return animation;
	}
	
	protected string PlayAnimationQueued(params string[] animations)
	{
		return PlayAnimation(true, -1, 1, animations);
	}

    protected string PlayAnimationQueuedAndAddTime(params string[] animations)
    {
        return PlayAnimationAndAddTime(true, -1, 1, animations);
    }

	virtual protected void Animate(bool firstRun)
	{ }	
	
	/// <summary>
	/// Marks the dying animation as started, which turns the animator's isDying back to false in
	/// OnUpdate.
	/// </summary>
	virtual protected void OnBaseLayerStateChanged(AnimatorStateInfo from, AnimatorStateInfo to)
	{
		if (to.tagHash == _DyingHash && state is Dying )
		{
			( state as Dying ).animationStarted = true;
		}
	}

	virtual protected void OnSecondLayerStateChanged(AnimatorStateInfo from, AnimatorStateInfo to)
	{
	}

	virtual protected void OnBaseLayerTransitionStarted(AnimatorTransitionInfo transitionInfo)
	{
	}

	virtual protected void OnSecondLayerTransitionStarted(AnimatorTransitionInfo transitionInfo)
	{
	}

	/// <summary>
	/// Jumps are skipped because Jumping moves the transform itself in OnUpdate.
	/// </summary>
	virtual public void OnAnimatorMove()
	{
		if (states != null && !(state is Jumping))
		{
			PlaceOnNavMesh(true);
		}
	}
	
	virtual public void OnAnimatorIK(int layerIndex)
	{ }
	
	/// <summary>
	/// Places the transform at the animator root, sampled onto the navmesh, and adds the agent's
	/// vertical velocity when it is not small. Players, fighters and prisoners keep only yaw.
	/// HunterKillerTank's rotation is left alone.
	/// </summary>
	virtual protected void PlaceOnNavMesh(bool canSetPos)
	{
        if (canSetPos || Singleton<HdPlatform>.Instance.IsHighGeneration())
        {
            Vector3 velocity = _navMeshAgent.velocity;
            if (Mathf.Abs(velocity.y) > 0.01f)
            {
                Vector3 rootPos = _animator.rootPosition;
                rootPos.y += _navMeshAgent.velocity.y * Time.deltaTime;
                transform.position = Util.SamplePosition(rootPos);
            }
            else
            {
                transform.position = Util.SamplePosition(_animator.rootPosition);
            }
        }

        if (this is Player || this is GenericFighter || this is Prisoner)
        {
            Vector3 rotation = _animator.rootRotation.eulerAngles;
            rotation.x = 0;
            rotation.z = 0;
            transform.rotation = Quaternion.Euler(rotation);
        }
        else if (this is HunterKillerTank)
        {
        }
        else
        {
            transform.rotation = _animator.rootRotation;
        }
	}
	
	/// <summary>
	/// Calls to this are dropped unless UNITY_EDITOR or RBC_CHEATS is defined.
	/// </summary>
	[System.Diagnostics.Conditional("UNITY_EDITOR"), System.Diagnostics.Conditional("RBC_CHEATS")]
	protected void StatesDebug(string action, State state)
	{
		string name = state.GetType().Name;
		string s = string.Format("{0} {1} {2}", action, name, Util.ToStringShort(state.GetType().Name));
		statesDebug.Append(s + "\n");
	}
	
	/// <summary>
	/// Builds the base text, ": " when the base is not empty, then every non-empty gizmoText result
	/// joined with ", ".
	/// </summary>
	public string GismoText()
	{
		string head = gizmoBase(this);
		string collon = (gizmoBase(this) != string.Empty) ? ": " : string.Empty;
		string comma = ", ";
		IEnumerable<string> stringsFromFuncs = gizmoText.GetInvocationList().Select(f => (f as Func<Character, string>)(this));
		IEnumerable<string> nonEmpties = stringsFromFuncs.Where(s => s != string.Empty);
		return (head + collon + string.Join(comma, nonEmpties.ToArray()));
	}
	
	/// <summary>
	/// Draws the label at head height. A selected object also shows one line per gizmoSelected
	/// function, such as the plan and the history.
	/// </summary>
	virtual public void OnDrawGizmos()
	{
        if (!Application.isPlaying || this == null)
        {
            return;
        }

        string defaultText = GismoText();
		Util.LabelInEditor(transform.position + transform.up * Height(), defaultText);
		if (Util.IsSelectedInEditor(gameObject))
		{
			string nl = "\n";
			IEnumerable<string> stringsFromFuncs = gizmoSelected.GetInvocationList().Select(f => (f as Func<Character, string>)(this));
			string selectedText = nl + string.Join(nl, stringsFromFuncs.Where(s => s != string.Empty).ToArray());
			Util.LabelInEditor(transform.position + transform.up * Height(), selectedText);
		}
	}
	
	protected void OnDataChanged(EnemyData dataOld)
	{
		if (this is Player)
		{
			return;
		}
	}

    public Vector3 Center()
	{
		return transform.position + _capsuleCollider.center;
	}
	
	public virtual Vector3 PartialHeight(float progressToTop)
	{
		return transform.position + Vector3.up * _capsuleCollider.height * progressToTop;
	}

	/// <summary>
	/// The head collider's center comes first, then the head bone, then 85% of the capsule height.
	/// </summary>
	public Vector3 Eyes()
    {
        return (_headCollider != null) ? _headCollider.bounds.center : (
			(headBone != null) ? headBone.position : PartialHeight(0.85f));
    }

	/// <summary>
	/// The world-space bounds of the capsule, so the scale is included.
	/// </summary>
	public virtual float Height()
	{
		return _capsuleCollider.bounds.extents.y * 2;
	}

	/// <summary>
	/// Without a capsule, it returns the union of all child colliders, which needs at least one.
	/// With a capsule, it returns a zero-width box at 0.45 of the height, without the transform
	/// position added.
	/// </summary>
	public Bounds GetBounds()
	{
		if (_capsuleCollider == null)
		{
			Collider[] colliders = gameObject.GetComponentsInChildren<Collider>();
			Bounds result = colliders[0].bounds;
			for (int i = 1; i < colliders.Length; i++)
			{
				result.Encapsulate(colliders[i].bounds);
			}
			return result;
		}
		else
		{
			return new Bounds(HeightScaledUpto(0.45f), new Vector3(0, _capsuleCollider.height, 0));
		}
	}

	public Vector3 HeightScaledUpto(float delta)
	{
		return Vector3.up * _capsuleCollider.height * delta;	
	}

	/// <summary>
	/// Returns the renderer with the largest bounds extents, or the first one when all are zero.
	/// </summary>
	virtual public SkinnedMeshRenderer GetHeighestSkinnedMeshRenderer()
	{
		float max = 0;
		SkinnedMeshRenderer maxSkinnedMeshRenderer = gameObject.GetComponentInChildren<SkinnedMeshRenderer>();
		
		foreach (SkinnedMeshRenderer skinRender in gameObject.GetComponentsInChildren<SkinnedMeshRenderer>())
		{
			float extend = skinRender.renderer.bounds.extents.magnitude;
			if (extend > max)
			{
				max = extend;
				maxSkinnedMeshRenderer = skinRender;
			}
		}
		
		return maxSkinnedMeshRenderer;
	}

	public float Radius()
	{
		return _capsuleCollider.radius;
	}

	public bool IsAlive()
	{
		return state is Alive;
	}

	public bool IsNotAlive()
	{
		return state is NotAlive;
	}

	public bool IsFriend()
	{
		return group == Group.Friend;
	}

	public bool IsEnemy()
	{
		return group == Group.Enemy;
	}
	
	public bool IsNonAggressive()
	{
		return group == Group.NonAggressive;
	}
	
	public bool IsSameGroupAs(Character character)
	{
		return group == character.group;
	}
	
	public void MoveTo(Vector3 point)
	{
		MoveTo(point, speedBase);
	}
	
	/// <summary>
	/// The point is sampled onto the navmesh before Moving is entered, and OnEnter plans the path.
	/// </summary>
	virtual public void MoveTo(Vector3 point, float speed)
	{				
		point = Util.SamplePosition(point);
		states.Change(new Moving(point, true, speed));
		Util.PlaceOnNavMesh(this.gameObject);
	}
	
	/// <summary>
	/// Changes the state only while Moving. Leaving Moving stops the agent.
	/// </summary>
	public void Stop()
	{
		if (state is Moving)
		{
			states.Change(new Staying());
		}
	}

	public bool IsMoving()
	{
		return state is Moving;
	}
	
	public bool IsJumping()
	{
		return state is Jumping;
	}

	public float GetCurrentStateTime()
	{
		if(state != null)
			return state.time;
		return 0;
	}
	
	/// <summary>
	/// The agent is off while the transform jumps, then back on at the new spot. A Moving state
	/// then plans again to its destination. With stay set, Staying is entered first.
	/// </summary>
	public void TeleportTo(bool stay, Vector3 position, Vector3 forward)
	{
		_animator.InterruptMatchTarget(false);
		if (stay)
		{
			states.Change(new Staying());
		}
		if (_movementType == MovementType.Agent || _movementType == MovementType.AgentAnimator)
		{
			_navMeshAgent.enabled = false;
		}

		transform.position = Util.SamplePosition(position);
		transform.forward = forward;

		if (_movementType == MovementType.Agent || _movementType == MovementType.AgentAnimator)
		{
			_navMeshAgent.enabled = true;
		}
		
		Moving currentState = state as Moving;
		if (currentState != null)
		{
			if (_movementType == MovementType.Agent || _movementType == MovementType.AgentAnimator)
			{
				PlanMovementTo(currentState.to, currentState.speed);
			}
		}
	}

    /// <summary>
    /// A chicken returns the average of its idle time, pursue time and pursue chance, weighted by
    /// the min burst, the max burst and the idle chance. A sniper returns its damage divided by the
    /// full shot cycle. A grenadier mixes: for example, dps 10 with a 25% chance and a grenade dps
    /// of 40 gives 7.5 + 10 = 17.5.
    /// </summary>
    public static float GetDps(EnemyData e)
    {
        if (e.HasMod("chicken"))
        {
            float minBurstShots = e.GetParam<float>("chicken", 0, 1);
            float maxBurstShots = e.GetParam<float>("chicken", 1, 1);
            float idleChance = e.GetParam<float>("chicken", 2, 1);
            float idleTime = e.GetParam<float>("chicken", 3, 1);
            float pursueTime = e.GetParam<float>("chicken", 4, 1);
            float pursueChance = e.GetParam<float>("chicken", 5, 1);

			float all = minBurstShots + maxBurstShots + idleChance;
			return ( idleTime * minBurstShots + pursueTime * maxBurstShots + pursueChance * idleChance ) / all ;
        }
        if (e.HasMod("sniper"))
        {
            return e.GetParam<float>("sniper", 0, 100f) / (e.rBeforeShoot + e.tPreShoot * (1f + Scene.Mission.PreShootTimeMod(true)) + e.tShoot + e.tPostShoot + e.tAfterShoot + e.tCovered);
        }
        if (e.HasMod("grenade"))
        {
	        float grenadeChance=e.GetParam<float>("grenade",1,100f)/100f;
	        float gpd = e.GetParam<float>("grenade",0,100f) / (e.GetParam<float>("grenade",3,e.tPreShoot * (1f + Scene.Mission.PreShootTimeMod(false))) + e.GetParam<float>("grenade",4,e.tShoot) + e.GetParam<float>("grenade",5,e.tPostShoot) + e.tCovered);
	        return e.dps*(1-grenadeChance) + gpd * grenadeChance;
        }
		return e.dps;
    }

	/// <summary>
	/// These wrappers need _status, which exists only after PostInit.
	/// </summary>
	protected void HeadShotAnim(float duration)
	{
		_status.PlayHeadShotAnim(duration);
	}

	protected void SpecialMessage(string text, float duration)
	{
		_status.ReportSpecial(text, duration);
	}

	protected void FlashMessage(string text, float duration)
	{
		_status.Flash(text, duration);
	}

	virtual protected void Report(string text)
	{
		_status.Report(text);
	}

	protected void ReportQuick(string text)
	{
		_status.ReportQuick(text);
	}
	
	protected void SetStatus(CharacterStatus.Status status, float duration)
	{
		_status.SetStatus(status, duration);
	}
	
	protected void SetStatusText(string text, float duration)
	{
		_status.SetStatusText(text, duration);
	}

    public void SetTagInfo(bool showHealth, bool showNormalTag, bool showTargetTag, bool showFriendlyTag, bool showName, bool isBoss)
    {
        if (!(this is Player) && _status != null)
        {
            _status.UpdateTagInfo(showHealth, showNormalTag, showTargetTag, showFriendlyTag, showName, isBoss);
        }
    }

    public void SetStatusName(string key)
    {
        _status.SetName(key);
    }

    public void UpdateStatusNameLabel()
    {
        if (_status != null)
        {
            _status.UpdateCharNameLabel();
        }
    }

    public UILabel GetStatusNameLabel()
    {
        if (_status != null)
        {
            return _status.charInfo.charName;
        }
        return null;
    }

    [System.NonSerialized]
    protected Color disappearanceColor = new Color(0.01f, 0.027f, 0.033f, 0.64f);
    [System.NonSerialized]
	private float disappearanceTime = 0;
	/// <summary>
	/// 0 means no override: 5 s for snipers, 2.75 for robots, 2 for others.
	/// </summary>
	float GetDisappearanceTime()
	{
		return disappearanceTime == 0 ? (IsSniper() ? 5f : (IsRobot() ? 2.75f : 2f)) : disappearanceTime;
	}

	/// <summary>
	/// Only raises the time, so the longest request wins.
	/// </summary>
	public void DisappearanceTimeAtLeast( float duration )
	{
		disappearanceTime = Mathf.Max( disappearanceTime, duration );
	}

	#region Shader Effects

	protected void Dissolve(float disappearanceTime, float delay, Color color)
	{
        _visual.Dissolve(disappearanceTime, delay, color);
	}

    protected void Dissolve<R>(float disappearanceTime, float disappearanceDelay, Color color) where R : Renderer
    {
        _visual.Dissolve<R>(disappearanceTime, disappearanceDelay, color);
    }

    protected void SetShadowAdaptiveMode(bool flag)
    {
        _visual.SetShadowAdaptiveMode(flag);
    }

	protected void ShowShadow(bool show)
	{ }

	#endregion

    /// <summary>
    /// Shows the boss label for 15 s and ends the invulnerability set in PostInit.
    /// </summary>
    public void MarkCharacterAsBoss()
    {
        if (IsBoss())
        {
            SetStatusText(string.Format("[FFD571]{0}[-], [FF0000]{1}[-]",
                Singleton<HdLocalizationManager>.Instance.Localize("loc_boss"),
                Singleton<HdLocalizationManager>.Instance.Localize("DANGER!")), 15f);
            SetStatus(CharacterStatus.Status.IsBoss, 15f);
            isInvulnerable = false;
        }
    }

	public string GetName()
	{
		return data.uiName;
	}

    public bool IsRobot()
    {
        return data.HasMod("robot");
    }
	public bool IsGrenadier()
	{
		return data.HasMod("grenade");
	}
    public bool IsHeavy()
    {
        return data.HasMod("Heavy");
    }

    public bool IsRobotHeavy()
    {
        return gameObject.name.Contains("Robot2");
    }

    public bool IsBoss()
    {
        return data.HasMod("boss");
    }	      
	public bool IsMeleeCharacter()
	{
		return data.HasMod("meleeattack");
	}
	
	public bool IsSniper()
	{
		return data.HasMod("sniper");
	}

    /// <summary>
    /// The start time of the last entry in the state machine's xhistory. TimeLived subtracts it
    /// from Time.time.
    /// </summary>
    public float TimeStarted()
    {
        return states.xhistory.Last().startTime;
    }

    public float TimeLived()
    {
        return Time.time - TimeStarted();
    }

    public bool HasLaserSight()
    {
        return IsSniper();
    }

    public bool HasMuzzleFlare()
    {
        return IsHeavy();
    }

    public bool CanDismember()
    {
        return (this is Bot) && !(IsSniper() || IsHeavy() || Tutorial.IsRunning());
    }

	
	/// <summary>
	/// Enemies' damage is auto-balanced. The hive's planned total gets only the balanced damage,
	/// without the transferred part. Snipers and heavies count one burst. For others, with
	/// rateOfFire 2, a burst of 3 and a burstRateOfFire of 4, fireRate is 2.5, and a tShoot of 2
	/// gives floor(5) = 5 shots.
	/// </summary>
	protected void PlanShooting(float damage,float damageTransfered, params Weapon[] arms)
	{
        if (IsEnemy())
        {
            damage = Scene.Mission.AutoBalance(damage);
        }
        plannedDamage = damage + damageTransfered;
        Scene.Hive.plannedDamage += damage;
		shotsLeft = 0;

        foreach (Weapon w in arms)
        {
            if (w == null)
            {
                continue;
            }
            int shots = 1;
            Firearm firearm = w is Firearm ? w as Firearm : null;
            if ((IsSniper() || IsHeavy()))
            {
                shots = firearm != null ? firearm.burstNumShots : 1;
            }
            else
            {
                float fireRate = w.rateOfFire +
                        (firearm != null
                        && firearm.burstRateOfFire != 0
                          ? (firearm.burstNumShots - 1f) / firearm.burstRateOfFire
                          : 0
                        );
                shots = Mathf.FloorToInt(data.tShoot / (1 / fireRate));
            }
			shotsLeft += shots;
		}
	}

    public bool IsBallisticsUsed()
    {
        return !(this is Player);
    }

    /// <summary>
    /// False means the projectile does not count. That is the case when target and shooter share a
    /// side, when the cover is on the shooter's own side or destroyed, when an obstacle is on any
    /// layer but anti-projectile, and, except for snipers, drones and cannon fire, when a friendly
    /// human is in cover that has destructibles.
    /// </summary>
    public bool ProjectileHit(RaycastHit hit, Character toCharacter, Destructible toCover, GameObject toObstacle)
    {
        if (toCharacter != null)
        {
            if ((IsEnemy() && toCharacter.IsEnemy()) || (IsFriend() && toCharacter.IsFriend()))
            {
                return false;
            }
        }

		if (toCover)
		{
			var coversList = Singleton<MissionManager>.Instance.CurrentSceneInfo.GetCovers(IsEnemy() ? 
                Mission1.CoverFilter.Assault : Mission1.CoverFilter.Defend);

			bool coversOur = coversList.Any(c => c.GetDestructibles().Contains(toCover));

			if (coversOur)
			{
				return false;
			}
		}


		if (toCover && toCover.IsDestroyed())
		{			
			return false;
		}

        if (toObstacle && toObstacle.layer != Const.LayerAntiProjectile)
		{
			return false;
        }


        if (!(IsSniper() || this is Drone))
        {
            if (!(this is Chicken && (this as Chicken).IsShootingWithCannon()))
            {
                if (toCharacter is Human && toCharacter.IsFriend() && (toCharacter as Human).IsCoveredIn() && (toCharacter as Human).GetCover() != null && ((toCharacter as Human).GetCover().GetDestructibles()).Any())
                {
                    return false;
                }
            }
        }

		return true;
	}
	
	/// <summary>
	/// Heavies and snipers pass through cover, and friendly drones do as well.
	/// </summary>
	public bool ProjectilePiercing(RaycastHit hit, Character toCharacter, Destructible toCover, GameObject toObstacle)
    {
        if (IsHeavy() || IsSniper())
        {
            if (toCover)
                return true;
        }

        if (this is Drone && IsFriend() && toCover)
            return true;      
        return false;
	}

    /// <summary>
    /// Splits what is left of the planned damage evenly over the shots left. For example, 100 over
    /// 5 shots gives 20 a shot. Cover hits by snipers or heavies do not use up a shot.
    /// Obstacle-only hits deal 0 but still take a shot. Own cover deals 0. Moving players are
    /// scaled by damageToMovingRatio.
    /// </summary>
    virtual public float ProjectileDamage(Character toCharacter, Destructible toCover, bool toObstacle)
    {
        float damage = 0f;
        float coefficient = 1f;
        bool decreaseShotsLeft = true;

		
        if (toCover)
        {
            float coverDamageMultiplier = data.damageToCoversFactor;
            coefficient = coverDamageMultiplier;
            damage = plannedDamage;

            var coversList = Singleton<MissionManager>.Instance.CurrentSceneInfo.GetCovers(IsEnemy() ? 
                Mission1.CoverFilter.Assault : Mission1.CoverFilter.Defend);

            bool coversOur = coversList.Any(c => c.GetDestructibles().Contains(toCover));
            if (coversOur)
            {
                damage = 0f;
            }
            if (IsSniper() || IsHeavy())
            {
                decreaseShotsLeft = false;
            }
        }
        else if (toCharacter != null)
        {
            damage = plannedDamage;
            Character target;
            if (this is Bot)
            {
                target = (this as Bot).Target;
            }
            else
            {
                target = Hive.GetTarget(this);
            }

            if (target is Player && target.IsMoving())
            {
				coefficient = EnemyOption.damageToMovingRatio;
            }
        }

        damage = shotsLeft <= 0 ? 0 : damage / shotsLeft;
        damage = Mathf.Min(damage, plannedDamage);
        if (decreaseShotsLeft)
        {
            plannedDamage -= damage;
            shotsLeft -= 1;
        }

        damage *= coefficient;
        return damage;
    }

	/// <summary>
	/// A three-way state. Setting true works only from animated. Setting false works only from
	/// ragdolled: it saves the bones, records the end time, picks a get-up side and moves to
	/// blendToAnim.
	/// </summary>
	public bool ragdolled
	{
        get { return mRagDollState != RagdollState.animated; }
		set
		{
            if (value)
            {
                if (mRagDollState == RagdollState.animated)
                {
                    mRagDollState = RagdollState.ragdolled;
                }
            }
            else
            {
                if (mRagDollState == RagdollState.ragdolled)
                {
					SaveCurrentBoneData();
                    mRagdollingEndTime = Time.time;

                    mRagDollState = RagdollState.blendToAnim;

                    mSaveTargetData = true;
                    
                    GameObject hips = HdGameObjectUtils.FindChildRecursively(gameObject, "Bip");
                    // A hips forward with a y of 0 or less gives FromBack, and a positive y gives
                    // FromBelly.
                    if (hips.transform.forward.y <= 0)
                        mGetUpState = GetUpState.FromBack;
                    else
                        mGetUpState = GetUpState.FromBelly;

                    Bot bot = this as Bot;
                    if (bot != null)
                    {
                        bot.SetCrawlingStatus(true);
                        bot.SetGetUpStatus();
                    }
                }
            }
		}
	}

    /// <summary>
    /// After ragdolling ends, the bones hold their pose for 0.2 s while the root is placed, then
    /// blend to animation over 0.2 s.
    /// </summary>
    private float mRagdollToMecanimBlendTime = 0.2f;
    private float mMecanimToGetUpTransitionTime = 0.2f;
    private Vector3 mHipPosition;
    private Vector3 mHeadPosition;
    private Vector3 mFeetPosition;
    protected RagdollState mRagDollState;
    float mRagdollingEndTime = -100;
    private bool mSaveTargetData;

    /// <summary>
    /// Stores every bone of every skinned renderer. A bone shared by several renderers is stored
    /// once per renderer.
    /// </summary>
    public void SaveCurrentBoneData()
    {        
        mAllBodyParts.Clear();
        var skinRenderers = gameObject.GetComponentsInChildren<SkinnedMeshRenderer>();
        for(int r = 0; r < skinRenderers.Length; r++)
        {
            for (int i = 0; i < skinRenderers[r].bones.Length; i++)
            {
                BodyPart part = new BodyPart();
                part.transform = skinRenderers[r].bones[i];
                part.storedPosition = skinRenderers[r].bones[i].transform.position;
                part.storedRotation = skinRenderers[r].bones[i].transform.rotation;
                mAllBodyParts.Add(part);
            }
        }
    }

    /// <summary>
    /// Called on the first blend frame after animation has posed the skeleton. Targets are matched
    /// by bone name. It also records the head, hips and the midpoint of the toes, which have to
    /// exist.
    /// </summary>
    void CreateTargetBoneData()
    {
        foreach (BodyPart part in mAllBodyParts)
        {
            var skinRenderers = gameObject.GetComponentsInChildren<SkinnedMeshRenderer>();
            for (int r = 0; r < skinRenderers.Length; r++)
            {
                for (int i = 0; i < skinRenderers[r].bones.Length; i++)
                {
                    if (part.transform.gameObject.name == skinRenderers[r].bones[i].name)
                    {
                        part.targetPosition = skinRenderers[r].bones[i].transform.position;
                        part.targetRotation = skinRenderers[r].bones[i].transform.rotation;
                    }
                }
            }
        }


        // Head , Hip and Feet related calulations
        GameObject hips = HdGameObjectUtils.FindChildRecursively(gameObject, "Bip");
        GameObject head = HdGameObjectUtils.FindChildRecursively(gameObject, "Bip_Head");
        GameObject bipToeLeft = HdGameObjectUtils.FindChildRecursively(gameObject, "Bip_L_Toe0");
        GameObject bipToeRight = HdGameObjectUtils.FindChildRecursively(gameObject, "Bip_R_Toe0");

        mFeetPosition = 0.5f * (bipToeLeft.transform.position + bipToeRight.transform.position);
        mHeadPosition = head.transform.position;
        mHipPosition = hips.transform.position;
    }

	/// <summary>
	/// Pushes the custom bone or the last hit bone, which needs a rigidbody. A zero direction comes
	/// from the player or the muzzle's aim. The y value is set after normalizing, and short-range
	/// weapons lift with distance. For example, at 5 of 10 the lift is 0.15. The impulse is applied
	/// only above "amplitude_to_ignore_force".
	/// </summary>
	protected void ApplyForces(float massRelativeImpulse, Vector3 direction, string customBone)
    {
           if( lastDamageInfo == null )
               return;
   
           GameObject concernedBone = null;
           if(!string.IsNullOrEmpty(customBone))
           {
               concernedBone = Util.FindChildInHierarchy(gameObject, customBone);
           }
           else
           {
               concernedBone = Util.FindChildInHierarchy(gameObject, mCurrentHitBone);
           }   
   
           if (concernedBone && concernedBone.rigidbody)
           {
               Weapon weapon = Scene.Player.inventory.weapon;
               float dist = 100;
   
               if (direction == Vector3.zero)
               {
                   direction = (gameObject.transform.position - Scene.Player.gameObject.transform.position);
   
                   if (weapon is Firearm)
                   {
                       Firearm firearm = weapon as Firearm;
                       Transform muzzle = firearm.GetMuzzle(0);
                       Vector3 muzzlePosition = muzzle.position;
                       direction = firearm.ShootingTo - muzzlePosition;
                   }
               }
   
               dist = Vector3.Distance(gameObject.transform.position, Scene.Player.gameObject.transform.position);
               // Normalize the direction
               direction.Normalize();
               if (weapon.data.IsShortRange() && weapon.data.exclusiveTo == WeaponData.Exclusivity.Arnold)
               {
                   float liftAngleMin = 0.2f;
                   float liftAngleMax = 0.5f;
                   float distMelee = 12f;

                   float distClamped = Mathf.Clamp(dist, 0f, distMelee);
                   direction.y = Scene.Player.IsInMelee ? 0.02f : Mathf.Lerp(liftAngleMax, liftAngleMin, distClamped / distMelee);
               }
               else
               {
                   if (weapon.data.IsShortRange())
                   {
                       float liftAngleMin = 0.1f;
                       float liftAngleMax = 0.2f;
                       float distMelee = 10f;
                       float dist_clamped = Mathf.Clamp(dist, 0f, distMelee);
                       direction.y = (Scene.Player.IsInMelee) ? 0.02f : Mathf.Lerp(liftAngleMax, liftAngleMin, dist_clamped / distMelee);
                   }
                   else
                   {
                       direction.y = 0;
                   }
               }
               HdSettingsFloat amplitudeToCheckPoints = Main.Instance.Settings.GetFloat("amplitude_to_ignore_force");
               if (amplitudeToCheckPoints != null && massRelativeImpulse > amplitudeToCheckPoints.Value)
               {
                   concernedBone.rigidbody.AddForce(direction * concernedBone.rigidbody.mass * massRelativeImpulse, ForceMode.Impulse);
               }
               else
               {
                   concernedBone.rigidbody.AddForce(Vector3.zero, ForceMode.Impulse);
               }
           }
    }

	/// <summary>
	/// Turns every rigidbody back to kinematic after a ragdoll. Players are skipped.
	/// </summary>
	protected void ResetRagdollInfo()
    {
        if (this is Player)
        {
            return;
        }
        Rigidbody[] rigidBodies;
        rigidBodies = gameObject.GetComponentsInChildren<Rigidbody>();
        if (rigidBodies.Length == 0)
            return;
        foreach(Rigidbody rigidBody in rigidBodies)
        {
            rigidBody.isKinematic = true;
        }
    }

    /// <summary>
    /// Refuses players, surrenders and bodies without rigidbodies. Otherwise it frees every body
    /// onto the ragdoll layer, applies the force, hides overlays and drops the weapon. A
    /// disappearance time already set becomes 5, or 1.5 for robot humans.
    /// </summary>
    protected bool ActivateRagdoll(Vector3 direction, float forceAmount = 1f, string customBone = "")
    {
        if (this is Player)
        {
            return false;
        }
        if (_deathType == DeathType.Surrender)
        {
            return false;
        }

        Rigidbody[] rigidBodies = gameObject.GetComponentsInChildren<Rigidbody>();
        if (rigidBodies.Length == 0)
            return false;

        bool b = false;
        foreach (Rigidbody rigidBody in rigidBodies)
        {
            rigidBody.isKinematic = false;
            if (b)
            {
                rigidBody.drag *= 20;
            }
            Util.SetLayer(rigidBody.gameObject, Const.LayerRagdoll);
        }

        if (!IsRobot() && this is Bot && (this as Bot).IsScanned() && (this as Bot).IsInformant())
        {
            HdDebug.Assert(false, "shouldnt  be here");
        }
        else
        {
            ApplyForces(forceAmount, direction, customBone);
        }

        Main.Instance.Visual.HideOverlaysCharacter(this);

        if (this is Human)
        {
            Human human = this as Human;
            if (human != null && human.humanWeapon != null)
            {
                human.humanWeapon.DropWeaponInDirection(direction);
                human.inventory.RemoveWeapon(human.humanWeapon.GetWeapon());            
            }
        }

		SetShadowAdaptiveMode(true);
		
		if (disappearanceTime != 0)
		{
			disappearanceTime = 5;
			if (this is Human && (this as Human).IsRobot())
			{
                disappearanceTime = 1.5f;
			}
		}
        
        return true;
    }

    /// <summary>
    /// Drops the head, one random arm (both when dropAll is set), the torso and the legs, and skips
    /// parts already in mDismemberedObjects. The weapon is dropped when the right arm exists, even
    /// if that arm was already taken.
    /// </summary>
    public bool DropLimbAll(float forceToRagdoll, bool dropAll = false)
    {
        Vector3 playerPosition = Scene.Player.gameObject.transform.position;
        // Find the head
        GameObject breakableObj = HdGameObjectUtils.FindChildRecursively(gameObject, "endo_head");
        if (breakableObj != null && !mDismemberedObjects.Contains(DismembermentType.Drop_Head))
        {
            Vector3 position = breakableObj.transform.position;
            Vector3 direction = position - playerPosition;
            direction.Normalize();
            DropLimb(breakableObj, direction, 2f);
        }

        // Randomly choose either left arm or right arm
        int armToTake = UnityEngine.Random.Range(0, 2);

        if (dropAll || armToTake == 0)
        {
            // Left Arm
            breakableObj = HdGameObjectUtils.FindChildRecursively(gameObject, "endo_arm_left");
            if (breakableObj != null && !mDismemberedObjects.Contains(DismembermentType.Drop_Left_Arm))
            {
                Vector3 position = breakableObj.transform.position;
                Vector3 direction = position - playerPosition;
                direction.Normalize();
                DropLimb(breakableObj, direction, 1f);
            }
        }
        if (dropAll || armToTake != 0)
        {
            // Right Arm
            breakableObj = HdGameObjectUtils.FindChildRecursively(gameObject, "endo_arm_right");
            if (breakableObj != null)
            {
                Human human = this as Human;
                if (human != null && human.humanWeapon != null)
                {
                    Vector3 position = breakableObj.transform.position;
                    Vector3 direction = position - playerPosition;
                    direction.Normalize();
                    human.humanWeapon.DropWeaponInDirection(direction);
                    human.inventory.RemoveWeapon(human.humanWeapon.GetWeapon());
                }

                if (!mDismemberedObjects.Contains(DismembermentType.Drop_Right_Arm))
                {
                    Vector3 position = breakableObj.transform.position;
                    Vector3 direction = position - playerPosition;
                    direction.Normalize();
                    DropLimb(breakableObj, direction, 1f);
                }
            }
        }

        // Torso
        breakableObj = HdGameObjectUtils.FindChildRecursively(gameObject, "endo");
        if (breakableObj != null)
        {
            Vector3 position = breakableObj.transform.position;
            Vector3 direction = position - playerPosition;
            direction.Normalize();
            DropLimb(breakableObj, direction, 1f);
        }


        // Left Leg
        breakableObj = HdGameObjectUtils.FindChildRecursively(gameObject, "endo_leg_left");
        if (breakableObj != null && !mDismemberedObjects.Contains(DismembermentType.Drop_Left_Leg))
        {
            Vector3 position = breakableObj.transform.position;
            Vector3 direction = position - playerPosition;
            direction.Normalize();
            DropLimb(breakableObj, direction, 1f);
        }

        // Right Leg
        breakableObj = HdGameObjectUtils.FindChildRecursively(gameObject, "endo_leg_right");
        if (breakableObj != null && !mDismemberedObjects.Contains(DismembermentType.Drop_Right_Leg))
        {
            Vector3 position = breakableObj.transform.position;
            Vector3 direction = position - playerPosition;
            direction.Normalize();
            DropLimb(breakableObj, direction, 1f);
        }

        return true;
    }

    /// <summary>
    /// Hides the limb through the pool and spawns "&lt;name&gt;_breakable" in its place. Bones are
    /// copied by name, physics is turned on, and an impulse of force × mass goes to the first
    /// rigidbody. A bot's head also gets a random torque and shows neck wires.
    /// </summary>
    public void DropLimb(GameObject limb, Vector3 direction, float force = 1f)
    {
        direction = Vector3.Normalize(direction);
        CharacterPoolObject.hiddenObjects.Add(limb);
        // Get the breakable object having the same name of gameobject given in argument
        string breakableName = limb.gameObject.name + "_breakable";
        GameObject breakableObj = Singleton<CharacterPool>.Instance.CreateBreakableObjectInstance(breakableName, data, Vector3.zero, new Quaternion(0f, 0f, 0f, 0f));

        if (breakableObj == null)
        {
            return;
        }

        breakableObj.SetActive(true);
        breakableObj.transform.position = limb.transform.position;
        breakableObj.transform.rotation = limb.transform.rotation;

        SkinnedMeshRenderer limbSkinnedMesh = limb.GetComponentInChildren<SkinnedMeshRenderer>();
        SkinnedMeshRenderer breakableSkinnedMesh = breakableObj.GetComponentInChildren<SkinnedMeshRenderer>();

        if (limbSkinnedMesh == null || breakableSkinnedMesh == null)
        {
            return;
        }

        for (int i = 0; i < breakableSkinnedMesh.bones.Length; i++)
        {
            for (int r = 0; limbSkinnedMesh != null && r < limbSkinnedMesh.bones.Length; r++)
            {
                if (breakableSkinnedMesh.bones[i] == null)
                {
                    continue;
                }

                if (breakableSkinnedMesh.bones[i].name == limbSkinnedMesh.bones[r].name)
                {
                    breakableSkinnedMesh.bones[i].transform.position = limbSkinnedMesh.bones[r].transform.position;
                    breakableSkinnedMesh.bones[i].transform.rotation = new Quaternion(limbSkinnedMesh.bones[r].transform.rotation.x,
                                                                                      limbSkinnedMesh.bones[r].transform.rotation.y,
                                                                                      limbSkinnedMesh.bones[r].transform.rotation.z, 1);
                    break;
                }
            }
        }

        bool isBotHead = this is Bot && limb.transform.name.ToLower().Contains("head");
        if (isBotHead)
        {
            (this as Bot).ShowNeckWires();
        }
        
        limb.SetActive(false);
        Rigidbody[] rigidBodies;
        rigidBodies = breakableObj.GetComponentsInChildren<Rigidbody>();
        if (rigidBodies.Length == 0)
            return;
        foreach (Rigidbody rigidBody in rigidBodies)
        {
            rigidBody.isKinematic = false;
            rigidBody.useGravity = true;
            rigidBody.drag = 0.125f;
            Util.SetLayer(rigidBody.gameObject, Const.LayerRagdoll);
        }
        rigidBodies[0].AddForce(force * direction * rigidBodies[0].mass, ForceMode.Impulse);
        if (isBotHead)
        {
            rigidBodies[0].AddRelativeTorque(Util.RandomVector(Vector3.one) * Util.Range(50, 200), ForceMode.Impulse);
        }
    }

    /// <summary>
    /// Each frame while blending: during the first 0.2 s the root moves under the hips onto the
    /// highest ground that is not part of the character, and turns so the head-to-feet line
    /// matches. The ratio then falls from 1 to 0. For example, 0.3 s after the end gives 0.5,
    /// halfway between the stored and target poses.
    /// </summary>
    public void BlendRagDollToAnimation()
    {
        if (mSaveTargetData)
        {
            CreateTargetBoneData();
            mSaveTargetData = false;
        }
        Bot bot = this as Bot;
        if (bot != null)
        {
            mGetUpState = GetUpState.None;
            bot.SetGetUpStatus();
            bot.SetCrawlingStatus(false);
        }

        if (mRagDollState == RagdollState.blendToAnim)
        {
            GameObject hips = HdGameObjectUtils.FindChildRecursively(gameObject, "Bip");
            GameObject head = HdGameObjectUtils.FindChildRecursively(gameObject, "Bip_Head");
            GameObject bipToeLeft = HdGameObjectUtils.FindChildRecursively(gameObject, "Bip_L_Toe0");
            GameObject bipToeRight = HdGameObjectUtils.FindChildRecursively(gameObject, "Bip_R_Toe0");
            if (Time.time <= mRagdollingEndTime + mMecanimToGetUpTransitionTime)
            {
                Vector3 positionOffset = mHipPosition - hips.transform.position;
                Vector3 cachedTargetPosition = transform.position + positionOffset;
                RaycastHit[] hits = Physics.RaycastAll(new Ray(cachedTargetPosition, Vector3.down));
                // y starts at 0, so only hits above 0 raise it.
                cachedTargetPosition.y = 0;

                foreach (RaycastHit hit in hits)
                {
                    if (!hit.transform.IsChildOf(transform))
                    {
                        cachedTargetPosition.y = Mathf.Max(cachedTargetPosition.y, hit.point.y);
                    }
                }

                transform.position = cachedTargetPosition;
                transform.rotation =
                    transform.rotation * Quaternion.FromToRotation(
                    Util.ZeroY(head.transform.position - Vector3.Lerp(bipToeLeft.transform.position, bipToeRight.transform.position, 0.5f)).normalized,
                    Util.ZeroY(mHeadPosition - mFeetPosition).normalized);

            }

            float ratio = 1 - (Time.time - mRagdollingEndTime - mMecanimToGetUpTransitionTime) / mRagdollToMecanimBlendTime;
            ratio = Mathf.Clamp01(ratio);

            foreach (BodyPart data in mAllBodyParts)
            {
                // The root is skipped. Only the hips are moved, and every other bone only turns.
                if (data.transform != transform)
                {
                    if (data.transform == hips)
                    {
                        data.transform.position = Vector3.Lerp(data.storedPosition, data.targetPosition, 1 - ratio);
                    }

                    data.transform.rotation = Quaternion.Slerp(data.storedRotation, data.targetRotation, 1 - ratio);
                }
            }

            if (ratio == 0)
            {
                mRagDollState = RagdollState.animated;
                mGetUpState = GetUpState.Finished;
                bot.SetGetUpStatus();
                GameObject body = HdGameObjectUtils.FindChildRecursively(gameObject, "Bip");
                if (body != null)
                {
                    Util.SetLayer(body, Const.LayerSubHitable);
                }
            }
        }
    }
}
