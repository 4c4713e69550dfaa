using UnityEngine;

/// <summary>
/// What an area tells its task when a character walks into it.
/// </summary>
public class AreaVisitInfo
{
	public Character visitor;
	public GameObject area;

	public AreaVisitInfo(Character visitor, GameObject area)
	{
		this.visitor = visitor;
		this.area = area;
	}
}

/// <summary>
/// Objective of a fight: the task is done once no enemy is left alive and the mission has no
/// enemy spawn left to run.
/// </summary>
public class KillEnemies : MonoBehaviour
{
	private bool _active;

	private void OnActivate()
	{
		_active = true;
	}

	private void Update()
	{
		if (_active && Scene.Exists() && !Scene.HasAnyAliveEnemy && !Scene.IsEnemySpawnRemaining())
		{
			_active = false;
			SendMessageUpwards("OnTaskCompleted");
		}
	}
}

/// <summary>
/// Objective of a boss fight: the boss, spawned under this object when the task starts, must die.
/// </summary>
public class KillBoss : MonoBehaviour
{
	public string boss = string.Empty;

	private void OnActivate()
	{
		// A boss placed under this object by hand needs no spawn.
		if (!string.IsNullOrEmpty(boss) && Scene.Exists() && Scene.Hive.Spawn(boss, gameObject, null, null) != null)
		{
			SendMessageUpwards("OnSpawnedKillBoss", gameObject, SendMessageOptions.DontRequireReceiver);
		}
	}

	private void OnCharacterDead(Character character)
	{
		if (character.IsEnemy())
		{
			SendMessageUpwards("OnTaskCompleted");
		}
	}
}

/// <summary>
/// Objective of a walk: tells the task, as an area visit, when the player comes within the radius.
/// The task may show an arrow to it.
/// </summary>
public class GotoArea : MonoBehaviour
{
	public bool showArrow = true;
	public float radius = 2f;

	private bool _playerInside;

	private void Update()
	{
		if (!Scene.Exists() || Scene.Player == null)
		{
			return;
		}

		bool inside = (Scene.Player.transform.position - transform.position).sqrMagnitude < radius * radius;
		if (inside && !_playerInside)
		{
			SendMessageUpwards("OnEnterArea", new AreaVisitInfo(Scene.Player, gameObject), SendMessageOptions.DontRequireReceiver);
		}
		_playerInside = inside;
	}
}
