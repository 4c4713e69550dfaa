/*
 * Runs a crawling bomb enemy. It picks a target and builds a zigzag list of navmesh waypoints
 * toward it, then walks them one state at a time. Within lock distance of the target it pauses to
 * charge, runs to the final point and blasts itself. SetTarget fills mMovePoints and starts the
 * first MovingToCover. OnUpdate advances mMoveIndex as each point is reached and mirrors the
 * current state class into the animator's state integer. Blast can deal area and self damage,
 * plays the explosion sound and turns the animator off; dying calls it without damage.
 */
using Zenmetor.SoundManager;
using System;
using System.Collections.Generic;
using UnityEngine;

public class SpiderBomb : Character
{
    /// <summary>
    /// Sent to the animator as the state integer, so the order 0, 1, 2 must match the controller.
    /// </summary>
    protected enum eState
    {
        Idle,
        Moving,
        Exploding
    }

    /// <summary>
    /// Marker subclasses with no data; the OnEnter, OnUpdate and OnLeave hooks tell them apart by
    /// type checks.
    /// </summary>
    protected class Standing : Character.Staying
    {
        public Standing()
        {

        }
    }

    protected class Exploding : Character.Staying
    {
        public Exploding()
        {

        }
    }

    protected class Stunned : Character.Staying
    {
        public Stunned()
        {
            
        }
    }

    protected class MovingToCover : Character.Moving
    {
        public Locator locator;

        public Vector3 position;

        public MovingToCover(Locator locator, Vector3 position)
            : base(position, false)
        {
            this.locator = locator;
            this.position = position;
        }
    }

    private Character mTarget;
    private Cover mTargetCover;
    private HdSettingsFloat mDistanceToTargetSetting;
    private HdSettingsFloat mChargingSpeedSetting;
    /// <summary>
    /// Set once the target is inside lock distance. It switches the animator to the charging speed
    /// and makes the next completed Standing lead to the final waypoint.
    /// </summary>
    private bool mIsCharging = false;

    protected eState mState = eState.Idle;
    /// <summary>
    /// After generation the points run from farthest to nearest along the cover or target's
    /// forward, and the final destination is appended last.
    /// </summary>
    protected List<Vector3> mMovePoints = new List<Vector3>();
    protected int mMoveIndex = 0;
    protected Collider mWeakSpot;

    protected float _distanceToCover = float.MaxValue;

    public SpiderBomb(GameObject gameObject, LODObject characterPoolObject)
        : base(gameObject, characterPoolObject)
    {
        _movementType = MovementType.AgentAnimator;
        // Settings are looked up by key once here and read through Value where they are used.
        mDistanceToTargetSetting = Main.Instance.Settings.GetFloat("spider_bomb_target_lock_distance");
        mChargingSpeedSetting = Main.Instance.Settings.GetFloat("spider_bomb_charging_speed");
    }

    private static int _stateHash = Animator.StringToHash("state");

    protected override void PostInit()
    {
        this._rotationSpeed = 500;
        // Blinking starts off and is raised to 9 only after the charge pause.
        this.SetBlinkFrequency(0f);
        base.PostInit();
    }

    protected override Character.CharState Specify(Character.CharState state)
    {
        // Exact type check: only a plain Staying is replaced by Standing; every other state goes
        // to the base.
        if (state.GetType() == typeof(Character.Staying))
        {
            return new Standing();
        }
        return base.Specify(state);
    }

    protected override void OnEnter(Character.CharState state)
    {
        if (state is MovingToCover)
        {
            mState = eState.Moving;
        }

        if (state is SpiderBomb.Standing)
        {
            mState = eState.Idle;
        }

        if (state is SpiderBomb.Exploding)
        {
            mState = eState.Exploding;
        }

        // The stun takes hold only if the last damage carried one. Its length becomes the state
        // duration, and speed 0 freezes the pose.
        if(state is SpiderBomb.Stunned && lastDamageInfo.stunned)
        {
            state.duration = lastDamageInfo.stunTime;
            this._animator.speed = 0;
            OnEmpStun(lastDamageInfo.stunTime);
        }

        base.OnEnter(state);
    }

    protected override void OnUpdate(Character.CharState state)
    {
        if (!(state is SpiderBomb.Stunned))
        {
            // Outside a stun, speed is 1, or the charging setting once charging; this also undoes
            // the zero speed set on entering a stun.
            this._animator.speed = !mIsCharging ? 1f : mChargingSpeedSetting.Value;
        }

        if (state is Character.Alive && !ragdolled)
        {    
            if (state is MovingToCover)
            {
                // Replans when the target is gone or dead or no points exist; if SetTarget still
                // leaves no points, movement is skipped this frame.
                if (this.mTarget == null || this.mTarget.IsNotAlive() || mMovePoints.Count == 0)
                {
                    this.SetTarget();
                }
                if (this.mMovePoints.Count == 0)
                {
                    return;
                }

                if(!mIsCharging)
                {
                    // Happens once per charge. For example, with a lock distance of 5, a target
                    // 4.2 units away sets the index to the final point and starts a Standing pause
                    // of data.tCovered.
                    float distance = Vector3.Distance(this.transform.position, this.mTarget.transform.position);
                    if (distance < mDistanceToTargetSetting.Value)
                    {
                        mMoveIndex = this.mMovePoints.Count - 1;
                        Standing idle = new Standing();
                        idle.duration = this.data.tCovered;
                        this.mIsCharging = true;
                        this.states.Change(idle);
                        return;
                    }
                }

                if (mMoveIndex >= mMovePoints.Count)
                {
                    HdDebug.Log("Move index is more than Move counts1");
                    return;
                }

                // The destination is set only when it differs, so the agent is not given the same
                // destination again every frame.
                if (mMovePoints[mMoveIndex] != this._navMeshAgent.destination)
                {
                    this._navMeshAgent.enabled = true;
                    this._navMeshAgent.SetDestination(mMovePoints[mMoveIndex]);
                }
                this._distanceToCover = Vector3.Distance(this.transform.position, mMovePoints[mMoveIndex]);
                // A point counts as reached within 0.4 units. The index then moves one step, and
                // one more if the Util.Range(1, 10) roll is above 6, never past the last point.
                // For example, with 5 points and index 1, a roll of 8 moves it to 3.
                if (this._distanceToCover < 0.4f)
                {
                    if (mMoveIndex < mMovePoints.Count - 1)
                    {
                        mMoveIndex++;
                        if (mMoveIndex < mMovePoints.Count - 1 && Util.Range(1, 10) > 6)
                        {
                            mMoveIndex++;
                        }
                        if (mMoveIndex >= mMovePoints.Count)
                        {
                            HdDebug.Log("Move index is more than Move counts2");
                            return;
                        }

                        // CanMoveToPosition also sets the agent's destination as a side effect; if
                        // that point has no path, the point after it is tried.
                        if (!CanMoveToPosition(mMovePoints[mMoveIndex]))
                        {
                            // There is no way to move to the next point, try the one after it
                            if (mMoveIndex < mMovePoints.Count - 1)
                            {
                                mMoveIndex++;
                                if (!CanMoveToPosition(mMovePoints[mMoveIndex]))
                                {
                                    HdDebug.Warning(" Not having path to next two points, what to do ");
                                }
                            }
                        }

                        // The next waypoint is handed to the state machine as a new MovingToCover
                        // before the current state is finished, so each waypoint gets its own
                        // state.
                        this.states.Plan(new SpiderBomb.MovingToCover(null, mMovePoints[mMoveIndex]));
                        this.states.Done();
                    }
                    else
                    {
                        // The last waypoint has been reached, so the bomb explodes there.
                        this.Blast(true);
                        this.states.Done();
                    }
                }
            }
            if (state is SpiderBomb.Standing && state.progress >= 1f)
            {
                // Only a charging Standing moves on; mMoveIndex already points at the final
                // waypoint, so the bomb runs there and blasts on arrival. A Standing with no
                // charge is left as it is.
                if (this.mIsCharging)
                {
                    this.SetBlinkFrequency(9f);
                    if (mMoveIndex >= mMovePoints.Count)
                    {
                        HdDebug.Log("Move index is more than Move counts3");
                        return;
                    }

                    this.states.Plan(new SpiderBomb.MovingToCover(null, mMovePoints[mMoveIndex]));
                    this.states.Done();
                }
            }
            if (state is SpiderBomb.Exploding && state.progress >= 1f)
            {
                this.Blast(true);
                this.states.Done();
            }
            if (state is SpiderBomb.Stunned && state.progress >= 1f)
            {
                // The early return skips the animator state update and the base update on the
                // frame the stun ends.
                this.states.Done();
                return;
            }
            this._animator.SetInteger(_stateHash, (int)this.mState);
        }
        base.OnUpdate(state);
    }

    protected override void OnLeave(CharState state)
    {
        if (state is SpiderBomb.Stunned)
        {
            // Restores normal animation that the stun froze.
            this._animator.speed = 1f;
            OnEmpStunFinish();
        }
        base.OnLeave(state);
    }

    protected override void OnDying()
    {
        // Death still plays the sound and stops the animator but deals no damage.
        this.Blast(false);
        base.OnDying();
    }

    public override void OnDrawGizmos()
    {
        if (!Application.isPlaying)
            return;

        base.OnDrawGizmos();
    }

    protected override float GetDyingDuration()
    {
        return 0;
    }

    public override void Destroy()
    {
        base.Destroy();
    }

    public override void LateUpdate()
    {
        if (this.state is Character.Alive)
        {
            if (this.mTarget != null && this.mWeakSpot != null)
            {
                // Turns the weak spot about its right axis by the flat angle between its up vector
                // and the direction to the target. The y sign of the cross product picks the turn
                // direction. For example, a target 30 degrees off gives a turn of 30 or -30
                // degrees. No turn is applied while Standing.
                Vector3 directionToPlayer = this.mTarget.transform.position - this.mWeakSpot.transform.position;
                directionToPlayer = Util.ZeroY(directionToPlayer).normalized;

                Vector3 zDir = Util.ZeroY(this.mWeakSpot.transform.up);
                Vector3 dirCross = Vector3.Cross(directionToPlayer, zDir);
                float dotProd = Vector3.Angle(directionToPlayer, zDir);
                if (dirCross.y < 0)
                {
                    dotProd *= -1;
                }
                if (!(this.state is SpiderBomb.Standing))
                {
                    this.mWeakSpot.transform.Rotate(this.mWeakSpot.transform.right, dotProd, Space.World);
                }
            }
        }
    }

    public override void Init(Hive.EnemyInfo newEnemyInfo)
    {
        base.Init(newEnemyInfo);
        this.mMovePoints = new List<Vector3>();
        // If CharacterData is not a SpiderBombData, the cast gives null.
        this.mWeakSpot = (this.CharacterData as SpiderBombData).weakSpot.collider;
        // The spawn cover must be set before SetTarget, which aims the first plan at it and then
        // clears it.
        this.mTargetCover = newEnemyInfo.firstCover;
        this._navMeshAgent.enabled = true;
        this.SetTarget();
        // PostInit runs after SetTarget and sets the rotation speed and the starting blink value.
        PostInit();
    }

    public override Collider GetWeakSpot()
    {
        return mWeakSpot;
    }

    protected override void OnHurt()
    {
        // Stuns stack by adding time: a 3 second stun hit again for 2 seconds becomes 5 seconds
        // measured from its start.
        if (CanBeStunned(lastDamageInfo) && lastDamageInfo.stunned)
        {
            if (this.state is SpiderBomb.Stunned)
            {
                this.state.duration += lastDamageInfo.stunTime;
            }
            else
            {
                states.Interrupt(new SpiderBomb.Stunned());
            }
        }
    }

    protected override void PlaceOnNavMesh(bool canSetPos)
    {
        // No navmesh placement while exploding; otherwise a position may be set only while moving.
        if(this.state is Exploding)
        {
            return;
        }
        base.PlaceOnNavMesh(this.state is Character.Moving);
    }

    private void SetBlinkFrequency(float val)
    {
        if (this.gameObject != null)
        {
            Renderer renderer = this.gameObject.GetComponentInChildren<Renderer>();
            if (renderer != null)
            {
                // Renderer.material returns this renderer's own material instance, so other bombs
                // are not affected.
                renderer.material.SetFloat("_Frequency", val);
            }
        }
    }

    private void PlacePoint(Vector3 position, string name = "cube")
    {
    }

    private void SetTarget()
    {
        // Every call rebuilds the plan from scratch.
        this.mMovePoints.Clear();
        this.mMoveIndex = 0;
        if (Scene.Player.IsAlive())
        {
            this.mTarget = Hive.GetTargetPlayers(this, mTargetOverrridePercentage);
            float yDiff = Mathf.Abs(this.transform.position.y - this.mTarget.transform.position.y);
            // A height gap above 7 units, or a posing player, leaves the bomb standing with no
            // waypoints.
            if (yDiff > 7 || Scene.Player.IsPosing() == true)
            {
                this.states.Change(new SpiderBomb.Standing());
                return;
            }
            if (this.mTarget != null)
            {
                Vector3 destPoint = this.GetFinalDestinationPoint();

                float distToDestPoint = 0;
                float distToTarget = 0;
                Cover cover = null;
                // With a spawn cover, distToDestPoint stays 0 and distToTarget is measured to the
                // cover's outside minus 1. For example, with no cover, a target 12 units away and
                // a destination 3 from it give 11 > 5, so points are generated between lengths 3
                // and 11.
                if (this.mTargetCover != null)
                {
                    distToTarget = Vector3.Distance(this.mTargetCover.outside.position, this.transform.position) - 1;
                    cover = this.mTargetCover;
                }
                else
                {
                    cover = (this.mTarget is Human) ? (this.mTarget as Human).GetCoverAny() : null;
                    distToDestPoint = Vector3.Distance(this.mTarget.transform.position, destPoint);
                    distToTarget = Vector3.Distance(this.mTarget.transform.position, this.transform.position) - 1;
                }

                if (distToTarget > distToDestPoint + 2)
                {
                    this.GeneratePointsToFinalPoint(cover, this.mTarget, distToDestPoint, distToTarget);
                }
                
                if (this.mTarget is Player)
                {
                    PlayerCover playerCover = (this.mTarget as Player).GetCoverAny() as PlayerCover;
                    // Against a player, the final point is used only if the player's cover allows
                    // melee or the height gap is under 2; otherwise the bomb blasts at once.
                    if ((playerCover != null && playerCover.CanTakeMelee) || yDiff < 2)
                    {
                        this.mMovePoints.Add(destPoint);
                    }
                    else
                    {
                        this.Blast(true);
                        this.states.Done();
                    }
                }
                else
                {
                    this.mMovePoints.Add(destPoint);
                }

                // Debug to show final point.
                this.PlacePoint(destPoint, " pointfinal");
                if (this.mMovePoints != null && this.mMovePoints.Count > 0)
                {
                    // If the first point has no path, movement starts from the second when there
                    // is one.
                    if (!CanMoveToPosition(this.mMovePoints[mMoveIndex]) && mMoveIndex < mMovePoints.Count - 1)
                    {
                        this.mMoveIndex++;
                    }
                    this.states.Change(new SpiderBomb.MovingToCover(null, mMovePoints[mMoveIndex]));
                }
                else
                {
                    this.states.Change(new SpiderBomb.Standing());
                }

                // The spawn cover is used for the first plan only.
                this.mTargetCover = null;
            }
        }
        else
        {
            this.states.Change(new SpiderBomb.Standing());
        }
    }

    private bool CanMoveToPosition(Vector3 point)
    {
        if (this._navMeshAgent.SetDestination(point))
        {
            return true;
        }
        return false;
    }

    private Vector3 GetFinalDestinationPoint()
    {
        Vector3 destPoint;
        // The destination is at the spawn cover's outside (length 0), or 2.5 units out from the
        // target's cover, or 2 units in front of a target that has no cover. If sampling fails,
        // the point on the line without jitter is used.
        Cover cover = null;
        float distanceToOpenPoint = 2.5f; // What should be the distance from the cover.
        if (this.mTargetCover != null)
        {
            cover = this.mTargetCover;
            distanceToOpenPoint = 0f;
        }
        else
        {
            cover = (this.mTarget is Human) ? (this.mTarget as Human).GetCoverAny() : null;
            if (cover == null)
            {
                return this.mTarget.transform.position + this.mTarget.transform.forward * 2f;
            }
        }

        Vector3 open = cover.outside.position;
        bool bGotPoint = false;
        destPoint = GetRandomPointInLine(open, cover.outside.forward, distanceToOpenPoint, out bGotPoint);
        if (!bGotPoint)
        {
            destPoint = open + cover.outside.forward * distanceToOpenPoint;
        }

        return destPoint;
    }

    private void GeneratePointsToFinalPoint(Cover cover, Character target, float minLength, float maxLength)
    {
        // Two anchors sit 1 unit ahead of the cover or target, plus radius along forward turned 60
        // degrees either way about Y; points step outward from them along forward.
        float radius = Util.Range(2.5f, 3.5f); // Side points should be at constanct distance.
        Vector3 forwardToRotateTo, leftRotatePoint, rightRotatePoint;
        if (cover != null)
        {
            forwardToRotateTo = cover.outside.forward;
            leftRotatePoint = forwardToRotateTo + cover.outside.position + Quaternion.Euler(0, 60, 0) * forwardToRotateTo * radius;
            rightRotatePoint = forwardToRotateTo + cover.outside.position + Quaternion.Euler(0, -60, 0) * forwardToRotateTo * radius;
        }
        else
        {
            forwardToRotateTo = target.transform.forward;
            leftRotatePoint = forwardToRotateTo + target.transform.position + Quaternion.Euler(0, 60, 0) * forwardToRotateTo * radius;
            rightRotatePoint = forwardToRotateTo + target.transform.position + Quaternion.Euler(0, -60, 0) * forwardToRotateTo * radius;
        }

        // Integer Random.Range leaves out the upper bound. For example, maxLength 11 gives a count
        // of 9 or 10.
        int count = UnityEngine.Random.Range(Mathf.CeilToInt(maxLength - 2), Mathf.CeilToInt(maxLength));
        float incMinLength = minLength;
        float inc = 2f;
        for (int i = count; i >= 0; i--)
        {
            // The k-th step is (k+2) to the power 1.4, divided by 2.5: about 1.06, 1.87 and 2.79
            // for k = 0, 1, 2, each jittered by up to 1 either way. The loop stops once the
            // running length exceeds maxLength.
            inc = Mathf.Pow((float)(count - i + 2), 1.4f) / 2.5f;
            incMinLength += Util.Range(inc - 1f, inc + 1f);
            if (incMinLength > maxLength) break;

            Vector3 generatedPoint = Vector3.zero;
            bool bGotPoint = false;
            // Even i uses the left anchor and odd i the right, which gives the zigzag.
            if (i % 2 == 0)
            {
                generatedPoint = this.GetRandomPointInLine(leftRotatePoint, forwardToRotateTo, incMinLength, out bGotPoint);
            }
            else
            {
                generatedPoint = this.GetRandomPointInLine(rightRotatePoint, forwardToRotateTo, incMinLength, out bGotPoint);
            }

            if (bGotPoint)
            {
                // Against a player, points are kept only if the player's cover allows melee.
                if (this.mTarget is Player)
                {
                    PlayerCover playerCover = (this.mTarget as Player).GetCoverAny() as PlayerCover;
                    if (playerCover != null && playerCover.CanTakeMelee)
                    {
                        this.mMovePoints.Add(generatedPoint);
                    }
                }
                else
                {
                    this.mMovePoints.Add(generatedPoint);                    
                }
            }
            else
            {
                HdDebug.Warning(" cannot get point at pos " + generatedPoint.ToString());
            }
        }

        if (this.mMovePoints != null && this.mMovePoints.Count > 0)
            this.mMovePoints.Reverse();

    }

    private Vector3 GetRandomPointInLine(Vector3 position, Vector3 direction, float length, out bool gotPoint)
    {
        // The point on the line is jittered by up to 1 unit and passed by ref to
        // Util.SamplePosition up to 10 times, stopping at the first success. It is returned even
        // if every try fails, with gotPoint false.
        Vector3 generatedPoint = position + direction * length + UnityEngine.Random.insideUnitSphere * 1f;
        gotPoint = false;
        for (int i = 0; i < 10; i++)
        {
            if (Util.SamplePosition(ref generatedPoint) == true)
            {
                gotPoint = true;
                break;
            }
        }
        return generatedPoint;
    }

    private void Blast(bool useDamage)
    {
        // Built with healthTotal as its first argument and applied to the bomb itself through
        // OnDamage only when useDamage is set.
        ExplosionInfo info = new ExplosionInfo(this.healthTotal, DamageInfo.Type.Explosion,
                    WeaponData.AmmoType.Explosive, null, Vector3.zero, 0f, 0f, 0f, this.gameObject.transform.position,
                    3f, null, null);

        if(useDamage)
        {
            // Area damage is dealt only when deathEffect is set. It is centred on the weak spot,
            // uses explosionRadius, and its filter leaves this bomb out.
            if (this.CharacterData.deathEffect != null)
            {
                Util.ExplosionDealsDamage(data.dps, data.dps, 0, WeaponData.AmmoType.Explosive,
                    this.mWeakSpot.transform.position, data.explosionRadius, 0, this,
                    null, 1f, (c => (c!=this)), (d => true));
            }
            OnDamage(info);
        }

        ISoundEffect sound = SoundManager.Instance.GetEffect("Gre_explosion");
        if(sound != null)
        {
            sound.Play(this.transform.position);
            // The effect is disposed right after Play is called on it.
            sound.Dispose();
        }

        if(_animator != null)
        {
            _animator.enabled = false;
        }
    }
}
