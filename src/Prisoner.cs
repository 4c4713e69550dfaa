/*
 * Drives a prisoner character through a small state machine that advances once per Update. It can
 * walk to a target, idle with random fidgets and sit or stand swaps, die and later destroy itself,
 * or freeze in a static pose by turning its animator off. SetBehaviour picks the idle or static
 * rules from a behaviour string and may arm a die timer. MoveToLocation walks it over the navmesh,
 * and on arrival it either dies or has its root matched to the target. Animator parameters, hashed
 * once as static fields, carry each state to the controller, and CountdownTimer fields time every
 * delay.
 */
using UnityEngine;

public class Prisoner : Human
{
    public enum PrisonerState
    {
        Moving,
        Idle,
        Dying,
        Dead,
        Static,
        None,
    }

    /// <summary>
    /// For the idle, die and make-static timers, null means not armed and a timer that is no longer
    /// running means elapsed; each is set back to null once handled.
    /// </summary>
    private CountdownTimer mIdleTimer;
    private CountdownTimer mDieTimer;
    private CountdownTimer mDestroyTimer;
    private CountdownTimer mMakeStaticTimer;
    private GameObject mTargetLocation;

    private PrisonerState mCurrentState = PrisonerState.Idle;
    /// <summary>
    /// Cleared by sittingalways and standingalways, so idle never toggles the pose for them.
    /// </summary>
    private bool mCanChangePose = true;

    /// <summary>
    /// Each idle wait is drawn between these bounds in seconds, here 3 to 5.
    /// </summary>
    private float mIdleTimeMin = 3;
    private float mIdleTimeMax = 5;

    /// <summary>
    /// Percent chances rolled each time an idle wait ends: 30 for a fidget, and if no fidget, 50
    /// for a pose toggle.
    /// </summary>
    private float mFidgetProbabPercent = 30f;
    private float mPoseChangeProbabPercent = 50f;

    private Vector3 mTargetPosition = Vector3.zero;
    private bool mCanDie;
    private bool mDieUponReaching;
    /// <summary>
    /// Seconds the body stays in Dying before DestroyMyself; MoveToLocation and Kill overwrite the
    /// default of 10.
    /// </summary>
    private float mDestroyAfterSec = 10f;

    private string mTag;
    private string mBehaviour;

    public Prisoner(GameObject gameObject, LODObject characterPoolObject,
        PrisonerData data, GameObject referenceObject)
        : base(gameObject, characterPoolObject)
    {
        // Starts idle and flips the sitting flag once, so the starting pose is the opposite of the
        // controller's current sitting value.
        this.mCurrentState = PrisonerState.Idle;
        this.ToggleSittingPose();
        this.acceleration = 0.01f;
        this._movementType = MovementType.AgentAnimator;
    }

    #region External Interface
    public string PrisonerTag { get { return this.mTag; } }

    /// <summary>
    /// A behaviour string selects idle pose rules or a frozen static pose; the die timer only
    /// starts when canDie is set and the behaviour is one of the static poses.
    /// </summary>
    public void SetBehaviour(string behaviour, bool canDie, float dieDelay)
    {
        this.mBehaviour = behaviour;
        this.mCanDie = canDie;
        // IsStatic reads mBehaviour, so the behaviour must be stored before this check.
        if (this.mCanDie && IsStatic())
        {
            this.mDieTimer = new CountdownTimer(dieDelay);
            this.mDieTimer.Run(dieDelay);
        }

        // Applies the pose and state for the new behaviour; StopMoving calls it again after
        // arrival to reapply the same rules.
        this.ResetBehaviour();
    }

    public void SetTag(string tag)
    {
        this.mTag = tag;
    }

    // One of the frozen static poses: staticsit, staticstand or staticdie.
    private bool IsStatic()
    {
        return this.mBehaviour == "staticsit" || this.mBehaviour == "staticstand" || this.mBehaviour == "staticdie";
    }

    public void MoveToLocation(GameObject targetLocation, float moveSpeed, bool dieUponReaching, float destroyTime)
    {
        // Static prisoners ignore move orders and keep their frozen pose and any running die
        // timer.
        if (IsStatic())
        {
            return;
        }

        this.mTargetLocation = targetLocation;
        // The point returned by Util.SamplePosition is stored, and arrival checks and MatchTarget
        // later use it instead of the raw target position.
        this.mTargetPosition = Util.SamplePosition(this.mTargetLocation.transform.position);
        this._animator.SetBool(_prisonerMovingHash, true);
        this.MoveTo(mTargetPosition, moveSpeed);
        this.mCurrentState = PrisonerState.Moving;
        this.mDieUponReaching = dieUponReaching;
        this.mDestroyAfterSec = destroyTime;
    }

    public bool HasReachedTargetPoint()
    {
        // False before any move order, since mTargetLocation starts null. Vector3.Distance is
        // three-dimensional, so a height gap also counts toward the 2.5 limit.
        return (this.mTargetLocation != null
            && Vector3.Distance(this.transform.position, this.mTargetPosition) <= 2.5f);
    }

    public void Kill(float destroyTime)
    {
        // Clearing the die timer keeps the canDie check in Update from calling Die a second time.
        this.mDieTimer = null;
        this.mDestroyAfterSec = destroyTime;
        this.Die();
    }
    #endregion

    #region Parent MonoBehaviour LifeCycle    

    public override void Update()
    {
        switch (this.mCurrentState)
        {
            case PrisonerState.Moving:
                {
                    if (this.HasReachedTargetPoint() == true)
                    {
                        this.StopMovement();
                        // StopMoving reruns ResetBehaviour; for sittingalways, standingalways and
                        // sittingandstanding this moves the state back to Idle.
                        this.StopMoving();
                        if (this.mDieUponReaching == true)
                        {
                            // The die timer is dropped first so the canDie check does not call Die
                            // again.
                            this.mDieTimer = null;
                            this.Die();
                        }
                        else
                        {
                            // Blends the root toward the target between normalized times 0 and
                            // 0.99, with full weight on X and Z position, none on Y, and full
                            // rotation weight.
                            this._animator.MatchTarget(mTargetPosition, mTargetLocation.transform.rotation,
                                                    AvatarTarget.Root, new MatchTargetWeightMask(new Vector3(1.0f, 0.0f, 1.0f), 1.0f), 0, 0.99f);
                        }
                    }
                    else
                    {
                        // While walking, any idle wait is dropped and the sitting flag cleared.
                        // Facing eases toward the agent's desired velocity, scaled by
                        // _rotationSpeed times the frame time.
                        this.mIdleTimer = null;
                        this._animator.SetBool(_prisonerSittingHash, false);
                        this._animator.SetBool(_prisonerMovingHash, true);
                        this.transform.forward = Vector3.Lerp(this.transform.forward, this._navMeshAgent.desiredVelocity.normalized, Time.deltaTime * this._rotationSpeed).normalized;
                    }
                }
                break;
            case PrisonerState.Idle:
                {
                    // Three cases each frame: during a fidget no wait runs, an elapsed wait is
                    // dropped, and with no wait a new roll is made. For example, a non-fidget roll
                    // toggles the pose about 35 percent of the time overall (0.7 times 0.5).
                    bool inFidget = this._animator.GetBool(_prisonerFidgetHash);
                    if (inFidget == true)
                    {
                        this.mIdleTimer = null;
                    }
                    else if (this.mIdleTimer != null)
                    {
                        if (this.mIdleTimer.IsRunning() == false)
                        {
                            this.mIdleTimer = null;
                        }
                    }
                    else
                    {
                        // sittingalways never fidgets, because starting a fidget clears the
                        // sitting flag.
                        bool doFidget = Util.Chance(this.mFidgetProbabPercent) == true && this.mBehaviour != "sittingalways";
                        if (doFidget == true)
                        {
                            // No wait is armed here; the fidget flag is cleared in
                            // OnBaseLayerStateChanged, and after that the next roll happens.
                            this._animator.SetBool(_prisonerSittingHash, false);
                            this._animator.SetBool(_prisonerFidgetHash, true);
                        }
                        else
                        {
                            bool doPose = false;
                            if (this.mCanChangePose == true)
                            {
                                doPose = Util.Chance(this.mPoseChangeProbabPercent);
                            }
                            if (doPose == true)
                            {
                                this.ToggleSittingPose();
                            }

                            float idleTime = Random.Range(this.mIdleTimeMin, this.mIdleTimeMax);
                            this.mIdleTimer = new CountdownTimer(idleTime);
                            this.mIdleTimer.Run(idleTime);
                        }
                    }
                }
                break;
            case PrisonerState.Dying:
                {
                    if (this.mDestroyTimer != null)
                    {
                        // Once the destroy timer set in Die has run out, the prisoner destroys
                        // itself.
                        if (this.mDestroyTimer.IsRunning() == false)
                        {
                            this.DestroyMyself();
                        }
                    }
                }
                break;
            case PrisonerState.Static:
                {
                    if (this.mMakeStaticTimer != null)
                    {
                        // When the make-static timer ends, 0.65 to 0.8 seconds after
                        // ResetBehaviour, the animator is disabled and the pose it has reached
                        // stays frozen.
                        if (this.mMakeStaticTimer.IsRunning() == false)
                        {
                            this.mMakeStaticTimer = null;
                            this._animator.enabled = false;
                        }
                    }
                }
                break;
            case PrisonerState.Dead:
                {
                    // Nothing to do here.
                }
                break;
            default:
                {
                    this.mIdleTimer = null;
                }
                break;
        }

        // Only applies when canDie was set; the timer itself exists only for the static
        // behaviours or is cleared by Kill and arrival.
        if (this.mCanDie == true)
        {
            // Checked in every state, so a static prisoner with canDie dies when its timer runs
            // out and switches to Dying.
            if (this.mDieTimer != null && this.mDieTimer.IsRunning() == false)
            {
                this.mDieTimer = null;
                this.Die();
            }
        }
    }

    #endregion

    #region Internal Utility Functions
    /// <summary>
    /// The three static* hashes use the same strings that IsStatic and ResetBehaviour compare
    /// against. The fidget hash serves both as a bool parameter and as a state tag.
    /// </summary>
    private static int _prisonerDeadHash = Animator.StringToHash("dead");
    private static int _prisonerMovingHash = Animator.StringToHash("moving");
    private static int _prisonerSittingHash = Animator.StringToHash("sitting");
    private static int _prisonerRandomHash = Animator.StringToHash("random1to100");
    private static int _prisonerFidgetHash = Animator.StringToHash("fidget");

    private static int _prisonerStaticSitHash = Animator.StringToHash("staticsit");
    private static int _prisonerStaticStandHash = Animator.StringToHash("staticstand");
    private static int _prisonerStaticDieHash = Animator.StringToHash("staticdie");

    private void SetRandomHash()
    {
        // Integer Random.Range leaves out the upper bound, so the value is 0 to 99.
        this._animator.SetInteger(_prisonerRandomHash, Random.Range(0, 100));
    }
    private void StopMoving()
    {
        this._animator.SetBool(_prisonerMovingHash, false);
        this.ResetBehaviour();
    }
    /// <summary>
    /// Every pose flag is cleared before dead is set so that no other transition competes with it.
    /// The destroy delay is whatever mDestroyAfterSec holds at this point.
    /// </summary>
    private void Die()
    {
        this.StopMovement();
        this._animator.SetBool(_prisonerMovingHash, false);
        this._animator.SetBool(_prisonerSittingHash, false);
        this._animator.SetBool(_prisonerFidgetHash, false);
        this._animator.SetBool(_prisonerDeadHash, true);
        this.mCurrentState = PrisonerState.Dying;
        this.mDestroyTimer = new CountdownTimer(this.mDestroyAfterSec);
        this.mDestroyTimer.Run(this.mDestroyAfterSec);
    }
    /// <summary>
    /// A behaviour that matches no branch leaves the state and the animator as they are.
    /// sittingandstanding toggles the flag rather than setting it, so its pose depends on the
    /// current value.
    /// </summary>
    private void ResetBehaviour()
    {
        if (this.mBehaviour == "sittingalways")
        {
            this.mCanChangePose = false;
            this._animator.SetBool(_prisonerSittingHash, true);
            this.mCurrentState = PrisonerState.Idle;
        }
        else if (this.mBehaviour == "standingalways")
        {
            this.mCanChangePose = false;
            this._animator.SetBool(_prisonerSittingHash, false);
            this.mCurrentState = PrisonerState.Idle;
        }
        else if (this.mBehaviour == "sittingandstanding")
        {
            this.mCanChangePose = true;
            this.ToggleSittingPose();
            this.mCurrentState = PrisonerState.Idle;
        }
        else if (this.mBehaviour == "staticsit")
        {
            // Plays the pose at a random speed of 1 to 3 before freezing it. For example, speed 2
            // with a 0.7 second timer gives about 1.4 seconds of clip time.
            float makeStaticAfterSec = Random.Range(0.65f, 0.8f);
            float animSpeed = Random.Range(1f, 3f);

            this._animator.SetBool(_prisonerStaticStandHash, false);
            this._animator.SetBool(_prisonerStaticSitHash, true);
            this._animator.SetBool(_prisonerStaticDieHash, false);
            this._animator.speed = animSpeed;

            this.mCurrentState = PrisonerState.Static;
            this.mMakeStaticTimer = new CountdownTimer(makeStaticAfterSec);
            this.mMakeStaticTimer.Run(makeStaticAfterSec);
        }
        else if (this.mBehaviour == "staticstand")
        {
            // Same steps as staticsit, except that only the staticstand flag is set.
            float makeStaticAfterSec = Random.Range(0.65f, 0.8f);
            float animSpeed = Random.Range(1f, 3f);

            this._animator.SetBool(_prisonerStaticStandHash, true);
            this._animator.SetBool(_prisonerStaticSitHash, false);
            this._animator.SetBool(_prisonerStaticDieHash, false);
            this._animator.speed = animSpeed;

            this.mCurrentState = PrisonerState.Static;
            this.mMakeStaticTimer = new CountdownTimer(makeStaticAfterSec);
            this.mMakeStaticTimer.Run(makeStaticAfterSec);
        }
        else if (this.mBehaviour == "staticdie")
        {
            // Same steps again, with only the staticdie flag set.
            float makeStaticAfterSec = Random.Range(0.65f, 0.8f);
            float animSpeed = Random.Range(1f, 3f);

            this._animator.SetBool(_prisonerStaticStandHash, false);
            this._animator.SetBool(_prisonerStaticSitHash, false);
            this._animator.SetBool(_prisonerStaticDieHash, true);
            this._animator.speed = animSpeed;

            this.mCurrentState = PrisonerState.Static;
            this.mMakeStaticTimer = new CountdownTimer(makeStaticAfterSec);
            this.mMakeStaticTimer.Run(makeStaticAfterSec);
        }
    }
    private void ToggleSittingPose()
    {
        bool sitting = this._animator.GetBool(_prisonerSittingHash);
        // Refreshes the random integer in the same frame as the flip, so transitions that read it
        // see a new value.
        this.SetRandomHash();
        this._animator.SetBool(_prisonerSittingHash, !sitting);
    }
    private void StopFidget()
    {
        this._animator.SetBool(_prisonerFidgetHash, false);
    }
    private bool RandomBool
    {
        get
        {
            // Values 0 to 99; 50 and above return true, an even split.
            int rand = Random.Range(0, 100);
            rand = rand < 50 ? 0 : 1;
            return rand == 1;
        }
    }

    protected override void OnBaseLayerStateChanged(AnimatorStateInfo from, AnimatorStateInfo to)
    {
        // Leaving a state tagged fidget clears the fidget flag, which lets the Idle branch roll
        // again.
        if (from.tagHash == _prisonerFidgetHash)
        {
            this.StopFidget();
        }
    }
    #endregion
}
