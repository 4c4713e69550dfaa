using UnityEngine;

/// <summary>
/// A squad mate of the player, built from GenericFighterData. It takes the cover found on the
/// object it was spawned at, and fights in rounds like the enemies: it stays covered for tCovered seconds, leans out
/// and aims for tPreShoot, fires at the Hive's target for tShoot, then covers again.
/// </summary>
public class GenericFighter : Human
{
	private enum Phase
	{
		Covered,
		Aiming,
		Shooting
	}

	private GenericFighterData mData;

	private Cover mCover;

	private Phase mPhase = Phase.Covered;

	private float mPhaseTime;

	public GenericFighter(GameObject gameObject, LODObject characterPoolObject, GenericFighterData data, GameObject referenceObject)
		: base(gameObject, characterPoolObject)
	{
		mData = data;
		mCover = (referenceObject == null) ? null : referenceObject.GetComponentInChildren<Cover>();
		TagName = string.Empty;
	}

	public GenericFighterData Data
	{
		get
		{
			return mData;
		}
	}

	public GenericFighterData.eType FighterType { get; set; }

	public string TagName { get; set; }

	/// <summary>
	/// Set by mission scripts for a squad mate the mission fails without.
	/// </summary>
	public bool MissionCriticalNPC { get; set; }

	public override void Init(Hive.EnemyInfo newEnemyInfo)
	{
		base.Init(newEnemyInfo);
		if (!string.IsNullOrEmpty(data.weapons))
		{
			SurvivorMod.GiveStartWeapons(this, new string[] { Util.RandomByWeights(Util.HumanListToDict(data.weapons)) });
		}
		mWillTakeCover = mCover != null;
		if (mWillTakeCover)
		{
			mCover.MarkAsOccupied = true;
			MoveToCover(mCover);
		}
		PostInit();
	}

	public override void Update()
	{
		base.Update();
		if (!IsAlive() || ragdolled)
		{
			return;
		}
		Character target = Hive.GetTarget(this);
		if (target == null || !Scene.WarStateEnabled)
		{
			wantToShoot = false;
			isShooting = false;
			return;
		}
		shootingToCharacter = target;
		shootingTo = target.Center();
		targetAimPoint = shootingTo;
		bool canFire = CanFire() || !IsInCoverAny();
		mPhaseTime += Time.deltaTime;
		switch (mPhase)
		{
		case Phase.Covered:
			wantToShoot = false;
			isShooting = false;
			if (mPhaseTime >= data.tCovered && !IsMoving() && !IsReloading())
			{
				TryCoverOut();
				SetPhase(Phase.Aiming);
			}
			break;
		case Phase.Aiming:
			wantToShoot = true;
			if (mPhaseTime >= data.tPreShoot && canFire)
			{
				SetPhase(Phase.Shooting);
			}
			break;
		case Phase.Shooting:
			isShooting = canFire;
			if (mPhaseTime >= data.tShoot)
			{
				wantToShoot = false;
				isShooting = false;
				TryCoverIn();
				SetPhase(Phase.Covered);
			}
			break;
		}
	}

	private void SetPhase(Phase phase)
	{
		mPhase = phase;
		mPhaseTime = 0f;
	}

	/// <summary>
	/// Lines the fighter up with its cover place while it slides in.
	/// </summary>
	public void MatchTargetForAction()
	{
		Cover cover = GetCoverAny();
		if (cover != null && !_animator.isMatchingTarget)
		{
			_animator.MatchTarget(cover.insideCharacterPosition, GetCoverRotation(cover), AvatarTarget.Root,
				new MatchTargetWeightMask(new Vector3(1, 0, 1), 1), 0.1f, 0.99f);
		}
	}
}
