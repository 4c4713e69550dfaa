/*
 * Abstract base for game modes: subclasses set mMode in their constructor and override the empty
 * lifecycle hooks they need. AllAssetLoaded has a protected setter, so only the mode itself can
 * mark its assets loaded.
 */
using UnityEngine;

public abstract class GameMode
{
	public enum eMode
	{
		Invalid = -1,
		Intro,
		Bootup,
		FrontEnd,
		Store,
		MainGame,
		ModelView,
		MaterialView,
		StoryMissionSelect,
		LevelSelect,
		BattleSelect,
		DebugProfileSelect,
		LTMMissionSelect,
		/// <summary>
		/// Count follows LTMMissionSelect (10), so it equals 11, the number of modes from Intro
		/// onward.
		/// </summary>
		Count
	}
	
	protected eMode mMode;
	
	protected GameMode()
	{	
	}
	
	public virtual void Init()
	{
	}
	
	public virtual void Destroy()
	{
	}
	
	public virtual void Update(float deltaTime)
	{
	}

	public virtual void LateUpdate()
	{
	}

	public virtual void OnApplicationEnterBackgound()
	{
	}

   	public virtual void OnApplicationEnterForeground()
	{
	}	
	
	public eMode Mode
	{
		get { return mMode; }
	}

	public bool AllAssetLoaded
	{
		get; protected set; // Instead of writing get:set methods for this
	}
	
	public virtual void OnAllAssetsLoaded()
	{
	}
}
