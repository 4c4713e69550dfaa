/*
 * This combat step checks every 0.25 s. It keeps every enemy invulnerable and waits until at least
 * N enemies are bots in cover, optionally with the player in cover and the HUD visible. Then it
 * lifts invulnerability and hands over to T.
 */
using UnityEngine;

public class TutorialScript_Base_WaitForEnemyTakeCover<T> : TutorialScript where T : TutorialScript
{
	private int _waitForNumberOfEnemies;
	private bool _waitForPlayerInCover;

	/// <summary>
	/// Init must be called after AddComponent. Left at 0 and false, the condition holds on the
	/// first check while the HUD is active.
	/// </summary>
	public void Init(int waitForNumberOfEnemies, bool waitForPlayerInCover)
	{
		_waitForNumberOfEnemies = waitForNumberOfEnemies;
		_waitForPlayerInCover = waitForPlayerInCover;
	}

	private void Update()
	{
		if (Util.DoRarely(this, "UPD", 0.25f))
		{
			foreach (var enemy in Scene.Enemies)
			{
				if (!enemy.isInvulnerable)
				{
					enemy.isInvulnerable = true;
				}
			}

			if (Scene.Enemies.Count >= _waitForNumberOfEnemies)
			{
				var coveredEnemiesCount = 0;
				foreach (var character in Scene.Enemies)
				{
					if (character is Bot && (character as Bot).IsInCoverAny())
					{
						++coveredEnemiesCount;
					}
				}

				// Only Bot enemies in cover count. For example, with N=2 and three enemies of
				// which one is covered, the step keeps waiting.
				if (coveredEnemiesCount >= _waitForNumberOfEnemies)
				{
					if (!_waitForPlayerInCover || Scene.Player.IsInCoverAny())
					{
						if (Main.Instance.Nui.hud.gameObject.activeSelf)
						{
							foreach (var character in Scene.Enemies)
							{
								character.isInvulnerable = false;
							}

							Next<T>();
						}
					}
				}
			}
		}
	}
}
