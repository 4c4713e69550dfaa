/*
 * Wraps a Unity Animator to track transitions and state changes on the base and second layers,
 * raising events when they happen. It fades layer weights toward target values and drives
 * root-motion target matching that survives transitions. The owner must call LateUpdate once per
 * frame, since the class is not a component. That call refreshes the transition flags first, then
 * updates matching, then moves the layer weights. A subclass adds three more layers with the same
 * index, weight and tag-query pattern.
 */
using UnityEngine;
using System;

public class AnimatorHelper {

	/// <summary>
	/// Compared against a transition's userNameHash in CheckSecondLayerTransitionTag; a
	/// second-layer transition carrying one of these names sets the second layer's target weight to
	/// 1 or 0.
	/// </summary>
	private static int _enableSecondLayerTagID = Animator.StringToHash("enableSecondLayer");
	private static int _disableSecondLayerTagID = Animator.StringToHash("disableSecondLayer");

	/// <summary>
	/// Maximum weight change per second passed to MoveTowards, so a full 0→1 fade takes 0.2 s at
	/// any frame rate; at 60 fps each step is about 0.083.
	/// </summary>
	protected const float layerLerpFactor = 5f;

	protected Animator _animator;
	private int _baseLayerIndex = 0;
	private int _secondLayerIndex = 1;
	private int _thirdLayerIndex = 2;

	/// <summary>
	/// Time.time at which the current root match should be over; UpdateMatchRootTarget compares
	/// against it to shorten restarts and to give up.
	/// </summary>
	private float _matchRootTargetEndTime = 0f;
	/// <summary>
	/// Snapshot of isBaseLayerInTransition taken when matching starts; a later mismatch tells
	/// UpdateMatchRootTarget the base layer entered or left a transition, so the match is reissued.
	/// </summary>
	private bool _isMatchRootTargetInTransition = false;

	/// <summary>
	/// Last transition info seen per layer; its nameHash is compared each frame so a
	/// transition-started event fires once, not every frame of the blend.
	/// </summary>
	private AnimatorTransitionInfo _baseLayerAnimatorTransitionInfo;
	private AnimatorStateInfo _baseLayerCurrentAnimatorStateInfo;

	private AnimatorTransitionInfo _secondLayerAnimatorTransitionInfo;
	private AnimatorStateInfo _secondLayerCurrentAnimatorStateInfo;

	/// <summary>
	/// Target weights only; the animator's real weight moves toward them in the Update*LayerWeight
	/// methods.
	/// </summary>
	private float _secondLayerWeight = 0f;
	private float _thirdLayerWeight = 0f;

	public event System.Action<AnimatorTransitionInfo> onBaseLayerTransitionStarted;
	public event System.Action<AnimatorTransitionInfo> onSecondLayerTransitionStarted;

	public event System.Action<AnimatorStateInfo, AnimatorStateInfo> onBaseLayerStateChanged;
	public event System.Action<AnimatorStateInfo, AnimatorStateInfo> onSecondLayerStateChanged;

	private Vector3 _matchRootPosition;
	private Quaternion _matchRootRotation;
	private MatchTargetWeightMask _matchTargetWeightMask;
	private int _action;

	public AnimatorHelper ( Animator animator ) {
		this._animator = animator;
	}

	public int baseLayerIndex {
		get { return this._baseLayerIndex; }
		set {
			if ( this._secondLayerIndex != this._baseLayerIndex ) {
				this._animator.SetLayerWeight( this._baseLayerIndex, 0f );
			}

			this._baseLayerIndex = value;

			this._animator.SetLayerWeight( this._baseLayerIndex, 1f );
		}
	}

	public int secondLayerIndex {
		get { return this._secondLayerIndex; }
		set {
			// Putting a layer at full weight here is immediate, but the next LateUpdate starts
			// fading it toward secondLayerWeight, which defaults to 0; a caller who wants the
			// layer to stay visible must also set that target to 1. A negative value leaves no
			// second layer and skips the zeroing of the old one.
			if ( this._secondLayerIndex != this._baseLayerIndex && 0 <= value ) {
				this._animator.SetLayerWeight( this._secondLayerIndex, 0f );
			}

			this._secondLayerIndex = value;

			if ( 0 <= this._secondLayerIndex ) {
				this._animator.SetLayerWeight( this._secondLayerIndex, 1f );
			}
		}
	}

	public int thirdLayerIndex {
		get { return this._thirdLayerIndex; }
		set {
			if ( this._thirdLayerIndex != this._baseLayerIndex && 0 <= value ) {
				this._animator.SetLayerWeight( this._thirdLayerIndex, 0f );
			}

			this._thirdLayerIndex = value;

			if ( 0 <= this._thirdLayerIndex ) {
				this._animator.SetLayerWeight( this._thirdLayerIndex, 1f );
			}
		}
	}

	public bool isMatchingRootTarget { get { return this._isMatchingRootTarget; } }

	public bool isBaseLayerInTransition { get; set; }

	public bool isSecondLayerInTransition { get; set; }

	public float secondLayerWeight {
		get { return this._secondLayerWeight; }
		set { this._secondLayerWeight = value; }
	}

	public bool secondLayerActive {
		// Reads the animator's actual weight, not the target, so this turns true only after the
		// fade has reached 1.
		get { return 1f <= _animator.GetLayerWeight( this.secondLayerIndex ); }
	}

	public float thirdLayerWeight {
		get { return this._thirdLayerWeight; }
		set { this._thirdLayerWeight = value; }
	}

	public bool thirdLayerActive {
		get { return 1f <= _animator.GetLayerWeight( this.thirdLayerIndex ); }
	}

	/// <summary>
	/// Points the helper at a different animator; the remaining fields, including cached state info
	/// and layer indices, are kept as they are.
	/// </summary>
	public void Swap ( Animator animator ) {
		this._animator = animator;
		this._animator.SetLayerWeight( 0, this._animator.GetLayerWeight( 0 ) );
		this._animator.SetLayerWeight( 1, this._animator.GetLayerWeight( 1 ) );
	}

	#region Root target

	private bool _isMatchingRootTarget = false;

	/// <summary>
	/// The 2D position maps x to world x and y to world z, with height 0. The mask weights only the
	/// x and z position and gives rotation weight 0, so only the horizontal position is matched.
	/// </summary>
	public void MatchRootPosition ( Vector2 position, float duration ) {
		this._isMatchingRootTarget = true;

		this._matchRootPosition = new Vector3( position.x, 0f, position.y );
		this._matchTargetWeightMask = new MatchTargetWeightMask( new Vector3( 1f, 0f, 1.0f ), 0f );
		this._matchRootTargetEndTime = Time.time + duration;

		this.StartMatchRootTarget( duration );

		// Taken after StartMatchRootTarget so UpdateMatchRootTarget can tell when the base layer's
		// transition state flips and restart the match.
		this._isMatchRootTargetInTransition = isBaseLayerInTransition;
	}

	public void MatchRootDirection ( Vector2 direction, float duration ) {
		this._isMatchingRootTarget = true;

		// Faces along the 2D direction laid on the XZ plane. The mask gives position no weight and
		// rotation full weight.
		this._matchRootRotation = Quaternion.LookRotation( new Vector3( direction.x, 0f, direction.y ) );
		this._matchTargetWeightMask = new MatchTargetWeightMask( Vector3.zero, 1f );
		this._matchRootTargetEndTime = Time.time + duration;

		this.StartMatchRootTarget( duration );

		this._isMatchRootTargetInTransition = isBaseLayerInTransition;
	}

	public void MatchRootTarget ( Vector3 position, Quaternion rotation, float duration ) {
		this._isMatchingRootTarget = true;

		// The target height is dropped and the mask leaves y unweighted, so only the horizontal
		// position and the rotation are matched.
		this._matchRootPosition = new Vector3( position.x, 0f, position.z );
		this._matchRootRotation = rotation;
		this._matchTargetWeightMask = new MatchTargetWeightMask( new Vector3( 1f, 0f, 1.0f ), 1f );
		this._matchRootTargetEndTime = Time.time + duration;

		this.StartMatchRootTarget( duration );

		this._isMatchRootTargetInTransition = isBaseLayerInTransition;
	}

	/// <summary>
	/// Passing true makes Unity snap the root to the target before stopping; false leaves it where
	/// it is. Either way the per-frame upkeep in LateUpdate stops.
	/// </summary>
	public void InterruptMatchRootTarget ( bool shouldComplete ) {
		if ( this._animator.isMatchingTarget ) {
			this._animator.InterruptMatchTarget( shouldComplete );
		}

		this._isMatchingRootTarget = false;
	}

	/// <summary>
	/// Cancels any running match without completing it, then issues a new one on the base layer's
	/// current state. It issues none while the base layer is transitioning; UpdateMatchRootTarget
	/// retries once that changes.
	/// </summary>
	private void StartMatchRootTarget ( float duration ) {
		if ( this._animator.isMatchingTarget ) {
			this._animator.InterruptMatchTarget( false );
		}

		AnimatorStateInfo animatorStateInfo = this._animator.GetCurrentAnimatorStateInfo( this.baseLayerIndex );

		// A zero-length state would divide by zero below, so no match is issued.
		if ( float.Epsilon < animatorStateInfo.length ) {
			// MatchTarget takes times within one loop, so only the fractional part is kept. For
			// example, normalizedTime 2.3 gives an offset of 0.3. With duration 0.5 s and a 2 s
			// clip, the match runs from 0.3 to 0.3 + 0.25 = 0.55.
			float normalizedTimeOffset = animatorStateInfo.normalizedTime - Mathf.Floor( animatorStateInfo.normalizedTime );

			if ( this._animator.IsInTransition( this.baseLayerIndex ) == false ) {
				this._animator.MatchTarget( this._matchRootPosition,
											this._matchRootRotation,
											AvatarTarget.Root,
											this._matchTargetWeightMask,
											normalizedTimeOffset,
											normalizedTimeOffset + ( duration / animatorStateInfo.length ) );
			}
		}
	}

	private void UpdateMatchRootTarget () {
		float remainingTime = this._matchRootTargetEndTime - Time.time;
		// A grace window of four frames. At 60 fps that is about 0.067 s; it both delays giving up
		// and sets the shortest window a restarted match gets.
		float minimumRemainingTime = Time.deltaTime * 4f;

		// Matching is abandoned only after the end time has passed by more than the grace window,
		// not exactly at the end time.
		if ( remainingTime < -minimumRemainingTime ) {
			if ( this._animator.isMatchingTarget ) {
				this._animator.InterruptMatchTarget( false );
			}

			this._isMatchingRootTarget = false;
		}
		else if ( this._isMatchRootTargetInTransition != this.isBaseLayerInTransition ) {
			this._isMatchRootTargetInTransition = this.isBaseLayerInTransition;

			if ( remainingTime < minimumRemainingTime ) {
				remainingTime = minimumRemainingTime;
			}

			this.StartMatchRootTarget( remainingTime );
		}
		else if ( this._animator.isMatchingTarget == false ) {
			if ( remainingTime < minimumRemainingTime ) {
				remainingTime = minimumRemainingTime;
			}

			this.StartMatchRootTarget( remainingTime );
		}
	}

	#endregion

	/// <summary>
	/// For each layer, only one branch runs per frame. While transitioning, a new transition is
	/// detected by a changed nameHash. Otherwise the state-changed event fires with the previous
	/// and new state info. A state change is therefore reported only after its transition has
	/// finished, and the first report's previous state is a default struct.
	/// </summary>
	private void CheckAnimatorTransitions () {
		this.isBaseLayerInTransition = this._animator.IsInTransition( this.baseLayerIndex );

		if ( isBaseLayerInTransition ) {
			int oldAnimatorTransitionInfoNameHashID = this._baseLayerAnimatorTransitionInfo.nameHash;
			this._baseLayerAnimatorTransitionInfo = this._animator.GetAnimatorTransitionInfo( this.baseLayerIndex );

			// Transitions without a user-given name (userNameHash 0) raise no event, though their
			// info is still stored.
			if ( oldAnimatorTransitionInfoNameHashID != this._baseLayerAnimatorTransitionInfo.nameHash
				&& 0 != this._baseLayerAnimatorTransitionInfo.userNameHash
				&& onBaseLayerTransitionStarted != null ) {
				onBaseLayerTransitionStarted( this._baseLayerAnimatorTransitionInfo );
			}
		}
		else {
			AnimatorStateInfo currentAnimatorStateInfo = this._animator.GetCurrentAnimatorStateInfo( this.baseLayerIndex );

			if ( currentAnimatorStateInfo.nameHash != this._baseLayerCurrentAnimatorStateInfo.nameHash ) {
				if ( onBaseLayerStateChanged != null ) {
					onBaseLayerStateChanged( this._baseLayerCurrentAnimatorStateInfo, currentAnimatorStateInfo );
				}

				this._baseLayerCurrentAnimatorStateInfo = currentAnimatorStateInfo;
			}
		}

		// The second layer is tracked only if the animator has more than one layer and a
		// non-negative second index.
		if ( 1 < this._animator.layerCount && 0 <= this._secondLayerIndex ) {
			this.isSecondLayerInTransition = this._animator.IsInTransition( this.secondLayerIndex );

			if ( this.isSecondLayerInTransition ) {
				int oldAnimatorTransitionInfoNameHashID = this._secondLayerAnimatorTransitionInfo.nameHash;
				this._secondLayerAnimatorTransitionInfo = this._animator.GetAnimatorTransitionInfo( this._secondLayerIndex );

				if ( oldAnimatorTransitionInfoNameHashID != this._secondLayerAnimatorTransitionInfo.nameHash
					&& 0 != this._secondLayerAnimatorTransitionInfo.userNameHash ) {
					// The tag updates the target weight before listeners run, so handlers already
					// see the new secondLayerWeight.
					this.CheckSecondLayerTransitionTag( this._secondLayerAnimatorTransitionInfo.userNameHash );

					if ( onSecondLayerTransitionStarted != null ) {
						onSecondLayerTransitionStarted( this._secondLayerAnimatorTransitionInfo );
					}
				}
			}
			else {
				AnimatorStateInfo currentAnimatorStateInfo = this._animator.GetCurrentAnimatorStateInfo( this._secondLayerIndex );

				if ( currentAnimatorStateInfo.nameHash != this._secondLayerCurrentAnimatorStateInfo.nameHash ) {
					if ( onSecondLayerStateChanged != null ) {
						onSecondLayerStateChanged( this._secondLayerCurrentAnimatorStateInfo, currentAnimatorStateInfo );
					}

					this._secondLayerCurrentAnimatorStateInfo = currentAnimatorStateInfo;
				}
			}
		}
	}

	private void CheckSecondLayerTransitionTag ( int tagID ) {
		if ( _enableSecondLayerTagID == tagID ) {
			this.secondLayerWeight = 1f;
		}
		else if ( _disableSecondLayerTagID == tagID ) {
			this.secondLayerWeight = 0f;
		}
	}

	protected virtual void UpdateSecondLayerWeight () {
		// Moves the real weight at most layerLerpFactor × deltaTime per frame toward the target.
		// For example, from 0 toward 1 at 60 fps it reads 0.083, 0.167, and so on, reaching 1
		// after 12 frames.
		if ( 1 < this._animator.layerCount && 0 <= this._secondLayerIndex ) {
			float layerWeight = this._animator.GetLayerWeight( this.secondLayerIndex );
			this._animator.SetLayerWeight( this.secondLayerIndex, Mathf.MoveTowards( layerWeight, this._secondLayerWeight, layerLerpFactor * Time.deltaTime ) );
		}
	}

	protected virtual void UpdateThirdLayerWeight () {
		if ( 2 < this._animator.layerCount && 0 <= this._thirdLayerIndex ) {
			float layerWeight = this._animator.GetLayerWeight( this._thirdLayerIndex );
			this._animator.SetLayerWeight( this.thirdLayerIndex, Mathf.MoveTowards( layerWeight, this._thirdLayerWeight, layerLerpFactor * Time.deltaTime ) );
		}
	}

	/// <summary>
	/// Compares against the current state's tag hash, so callers pass Animator.StringToHash of the
	/// tag. During a transition the current state is the one being left.
	/// </summary>
	public bool IsFirstLayerPlayingAnimWithTag ( int tagHash ) {
		return this._animator.GetCurrentAnimatorStateInfo( baseLayerIndex ).tagHash == tagHash;
	}

	public bool IsSecondLayerPlayingAnimWithTag ( int tagHash ) {
		return this._animator.GetCurrentAnimatorStateInfo( secondLayerIndex ).tagHash == tagHash;
	}

	public bool IsThirdLayerPlayingAnimWithTag ( int tagHash ) {
		return this._animator.GetCurrentAnimatorStateInfo( thirdLayerIndex ).tagHash == tagHash;
	}

	#region Update/LateUpdate methods

	/// <summary>
	/// The order matters: transitions are read first so the matching update sees this frame's
	/// isBaseLayerInTransition, and tag-driven target weights are set before the weights move.
	/// </summary>
	public virtual void LateUpdate () {
		this.CheckAnimatorTransitions();

		if ( this.isMatchingRootTarget ) {
			this.UpdateMatchRootTarget();
		}

		this.UpdateSecondLayerWeight();
		this.UpdateThirdLayerWeight();
	}

	#endregion
}

/// <summary>
/// Adds three layers with default indices 3, 4 and 5. Each has the same index setter, target
/// weight, fade and tag query as the base class's second and third layers. They are updated after
/// the base LateUpdate.
/// </summary>
public class ArnoldAnimatiorHelper : AnimatorHelper {

	protected const float arnoldLayerLerpFactor = 5f;

	private int mShortRangeLayerIndex = 3;
	private int mMediumRangeLayerIndex = 4;
	private int mLongRangeLayerIndex = 5;

	private float mShortRangeLayerWeight = 0f;
	private float mMediumRangeLayerWeight = 0f;
	private float mLongRangeLayerWeight = 0f;

	public ArnoldAnimatiorHelper ( Animator animator ) : base( animator ) { }

	public int ShortRangeLayerIndex {
		get { return this.mShortRangeLayerIndex; }
		set {
			if ( this.mShortRangeLayerIndex != this.baseLayerIndex && 0 <= value ) {
				this._animator.SetLayerWeight( this.mShortRangeLayerIndex, 0f );
			}

			this.mShortRangeLayerIndex = value;

			if ( 0 <= this.mShortRangeLayerIndex ) {
				this._animator.SetLayerWeight( this.mShortRangeLayerIndex, 1f );
			}
		}
	}

	public int MediumRangeLayerIndex {
		get { return this.mMediumRangeLayerIndex; }
		set {
			if ( this.mMediumRangeLayerIndex != this.baseLayerIndex && 0 <= value ) {
				this._animator.SetLayerWeight( this.mMediumRangeLayerIndex, 0f );
			}

			this.mMediumRangeLayerIndex = value;

			if ( 0 <= this.mMediumRangeLayerIndex ) {
				this._animator.SetLayerWeight( this.mMediumRangeLayerIndex, 1f );
			}
		}
	}

	public int LongRangeLayerIndex {
		get { return this.mLongRangeLayerIndex; }
		set {
			if ( this.mLongRangeLayerIndex != this.baseLayerIndex && 0 <= value ) {
				this._animator.SetLayerWeight( this.mLongRangeLayerIndex, 0f );
			}

			this.mLongRangeLayerIndex = value;

			if ( 0 <= this.mLongRangeLayerIndex ) {
				this._animator.SetLayerWeight( this.mLongRangeLayerIndex, 1f );
			}
		}
	}

	public float ShortRangeLayerWeight {
		get { return this.mShortRangeLayerWeight; }
		set { this.mShortRangeLayerWeight = value; }
	}

	public bool ShortRangeLayerActive {
		get { return 1f <= _animator.GetLayerWeight( this.ShortRangeLayerIndex ); }
	}

	public float MediumRangeLayerWeight {
		get { return this.mMediumRangeLayerWeight; }
		set { this.mMediumRangeLayerWeight = value; }
	}

	public bool MediumRangeLayerActive {
		get { return 1f <= _animator.GetLayerWeight( this.MediumRangeLayerIndex ); }
	}

	public float LongRangeLayerWeight {
		get { return this.mLongRangeLayerWeight; }
		set { this.mLongRangeLayerWeight = value; }
	}

	public bool LongRangeLayerActive {
		get { return 1f <= _animator.GetLayerWeight( this.LongRangeLayerIndex ); }
	}

	public bool IsShortRangeLayerPlayingAnimWithTag ( int tagHash ) {
		return this._animator.GetCurrentAnimatorStateInfo( this.ShortRangeLayerIndex ).tagHash == tagHash;
	}

	public bool IsMediumRangeLayerPlayingAnimWithTag ( int tagHash ) {
		return this._animator.GetCurrentAnimatorStateInfo( this.MediumRangeLayerIndex ).tagHash == tagHash;
	}

	public bool IsLongRangeLayerPlayingAnimWithTag ( int tagHash ) {
		return this._animator.GetCurrentAnimatorStateInfo( this.LongRangeLayerIndex ).tagHash == tagHash;
	}

	public override void LateUpdate () {
		base.LateUpdate();

		this.UpdateShortRangeLayerWeight();
		this.UpdateMediumRangeLayerWeight();
		this.UpdateLongRangeLayerWeight();
	}

	protected override void UpdateSecondLayerWeight () {
		if ( ( 1 < this._animator.layerCount ) && ( 0 <= this.secondLayerIndex ) ) {
			float layerWeight = this._animator.GetLayerWeight( this.secondLayerIndex );
			this._animator.SetLayerWeight( this.secondLayerIndex, Mathf.MoveTowards( layerWeight, this.secondLayerWeight, layerLerpFactor * Time.deltaTime ) );
		}
	}

	protected override void UpdateThirdLayerWeight () {
		if ( ( 2 < this._animator.layerCount ) && ( 0 <= this.thirdLayerIndex ) ) {
			float layerWeight = this._animator.GetLayerWeight( this.thirdLayerIndex );
			this._animator.SetLayerWeight( this.thirdLayerIndex, Mathf.MoveTowards( layerWeight, this.thirdLayerWeight, layerLerpFactor * Time.deltaTime ) );
		}
	}

	private void UpdateShortRangeLayerWeight () {
		// The layer count checked is fixed (more than 3, 4 or 5 layers for short, medium and long)
		// rather than derived from the index, so an index moved above that count is still only
		// updated when the animator has that many layers.
		if ( ( 3 < this._animator.layerCount ) && ( 0 <= this.ShortRangeLayerIndex ) ) {
			float layerWeight = this._animator.GetLayerWeight( this.ShortRangeLayerIndex );
			this._animator.SetLayerWeight( this.ShortRangeLayerIndex, Mathf.MoveTowards( layerWeight, this.ShortRangeLayerWeight, layerLerpFactor * Time.deltaTime ) );
		}
	}

	private void UpdateMediumRangeLayerWeight () {
		if ( ( 4 < this._animator.layerCount ) && ( 0 <= this.MediumRangeLayerIndex ) ) {
			float layerWeight = this._animator.GetLayerWeight( this.MediumRangeLayerIndex );
			this._animator.SetLayerWeight( this.MediumRangeLayerIndex, Mathf.MoveTowards( layerWeight, this.MediumRangeLayerWeight, layerLerpFactor * Time.deltaTime ) );
		}
	}

	private void UpdateLongRangeLayerWeight () {
		if ( ( 5 < this._animator.layerCount ) && ( 0 <= this.LongRangeLayerIndex ) ) {
			float layerWeight = this._animator.GetLayerWeight( this.LongRangeLayerIndex );
			this._animator.SetLayerWeight( this.LongRangeLayerIndex, Mathf.MoveTowards( layerWeight, this.LongRangeLayerWeight, layerLerpFactor * Time.deltaTime ) );
		}
	}

}
