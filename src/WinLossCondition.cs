/*
 * Tracks one mission win or loss rule in one of three modes: enemy kills, friendly deaths, or
 * destroyed objects. The Set methods choose the mode. OnKill and OnDestroyed are called per event
 * and return true when the rule is met. A kill target and a destructible target both use mCount,
 * so only one of them applies.
 */
using UnityEngine;
using System.Collections.Generic;

public class WinLossCondition
{	
	private string mEnemyID;
	private List<FriendCountData.FriendTypeCount> mFriendData;
	
	private bool mIsCountForEnemy;
	private bool mCheckForMeleeWalker;
	private bool mShouldDisplayCount;
	
	private int mDestructibleCount;
	private int mCount;
	private DestructibleCountData.eDestructibleType mDestructibleType;
	private string mDestructibleTag;
	
	private HdMaths.Comparison mComparison;
	
	public WinLossCondition()
	{
	}
	
	public WinLossCondition(int count, HdMaths.Comparison comparison)
	{
		mCount = count;
		mComparison = comparison;
	}
	
	/// <summary>
	/// Turns on enemy mode. In friend mode, enemy kills are ignored, and friendly deaths are
	/// ignored in enemy mode.
	/// </summary>
	public void SetEnemy(string enemytype, bool displayKillCount, bool isEndoWalker)
	{
		mIsCountForEnemy = true;
		mEnemyID = enemytype;
		mShouldDisplayCount = displayKillCount;
		mCheckForMeleeWalker = isEndoWalker;
	}
	
	public void SetFriend(List<FriendCountData.FriendTypeCount> friendcountdata)
	{
		mIsCountForEnemy = false;
		mFriendData = friendcountdata;
	}

	public void SetDestructible(DestructibleCountData.eDestructibleType type, int count, string tag)
	{
		mDestructibleType = type;
		mCount = count;
		mDestructibleTag = tag;
	}
	
	public bool OnKill(Character damager, Character victim, DamageInfo info)
	{
		if (victim.IsEnemy() && mIsCountForEnemy)
		{
			// In melee-walker mode, any enemy kill triggers the check, and the count comes from
			// the melee-walker statistic instead of the enemy id.
			if (mEnemyID == "Any" || victim.data.id == mEnemyID || mCheckForMeleeWalker)
			{
		
				int numKilled = 0;
				if (mCheckForMeleeWalker)
				{
					numKilled = Main.Instance.Statistics.missionStatistics.numberOfMeleeWalkersKilled;
				}
				else
				{
					numKilled = Main.Instance.Statistics.missionStatistics.GetEnemyKillsByType(mEnemyID);
				}
				
				if (mShouldDisplayCount)
				{
		        	Main.Instance.Nui.hud.UpdateKillCounter(numKilled, mCount);
		            Singleton<MissionManager>.Instance.CurrentMission.AssasinateTargetsKilled = numKilled;
				}
		        
		        // Returns the comparison on every matching kill, so a GreaterThan-style rule keeps
		        // returning true once it is reached.
		        return HdMaths.Compare(numKilled, mComparison, mCount);
			}
			else
			{
				return false;
			}
		}
		else if(!victim.IsEnemy() && !mIsCountForEnemy)
		{
			FriendCountData.FriendTypeCount friendData = mFriendData.Find(x => x.m_FriendID == victim.data.id);
			if(friendData != null)
			{
				if(friendData.m_checkMissionCritcal)
				{
					GenericFighter npc = victim as GenericFighter;
					if(npc != null)
					{
						if(npc.MissionCriticalNPC)
						{
							// An entry checked for mission-critical deaths counts only
							// GenericFighter victims flagged MissionCriticalNPC. Example: an entry
							// with count 2 needs two such deaths before it is removed.
							if(--friendData.mCount == 0)
							{
								mFriendData.Remove(friendData);
							}
						}
					}
				}
				else
				{
					if(--friendData.mCount == 0)
					{
						mFriendData.Remove(friendData);
					}
				}
			}
			// Any friendly death, matching or not, returns true once every entry has been removed.
			if(mFriendData.Count==0)
			{
				return true;
			}
		}
		return false;
	}
	
	public bool OnDestroyed(Destructible destroyedobject)
	{
		// An empty tag matches every destructible; otherwise the tag must match exactly.
		if(!string.IsNullOrEmpty(mDestructibleTag)	&&
			mDestructibleTag != destroyedobject.Tag )
		{
			return false;
		}

		switch(mDestructibleType)
		{
		case DestructibleCountData.eDestructibleType.Barrel :
			if(destroyedobject is DestructibleBarrel)
				mDestructibleCount++;
		   break;
		case DestructibleCountData.eDestructibleType.Car :
			if(destroyedobject is DestructibleCar)
				mDestructibleCount++;
		   break;
		}
		
		// Uses equality. With mCount 3, the third matching destruction returns true. Later calls
		// that do not add to the count also return true, but a fourth match returns false.
		if(mDestructibleCount == mCount)
			return true;
		
		return false;
	}
}
