/*
 * Runs a cut scene built from child CutSceneTrack objects and the CutSceneCommand objects under
 * them. OnActivate gathers the tracks. The CrUpdate coroutine then steps every track once per
 * frame until no track marked waitToFinish is still running. Complete either reports the task
 * upwards or runs OnTaskPostCompleted directly, and that method restores the HUD, camera and time.
 * If the player is about to pose, the whole scene is skipped and Complete runs at once.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public sealed class CutScene : MonoBehaviour
{
	public bool RemoveAllEnemies = true;
	public bool RemoveAllEnemiesAfterwards;
	public bool completeTask = true;
	/// <summary>
	/// Filled in OnActivate with valid tracks only; CrUpdate removes each track once its Next
	/// returns false.
	/// </summary>
	private readonly List<CutSceneTrack> _tracks = new List<CutSceneTrack>();

	private void OnActivate()
	{
		if (Scene.Player != null && Scene.Player.WillPose())
		{
			Complete();
		}
		else
		{
			Util.DoForHierarchy(gameObject, false, (GameObject node) => {
				CutSceneTrack component = node.GetComponent<CutSceneTrack>();
				if (component != null)
				{
					// Commands from the track's own subtree are added before TryAddTrack, so
					// IsValid is checked on the filled track.
					Util.DoForHierarchy(node, false, (GameObject commandNode) =>
					{
						TryAddCommand(commandNode, component);
						return false;
					});
					TryAddTrack(component);
				}
				return false;
			});
			StartCoroutine(CrUpdate());
		}
	}

	private IEnumerator CrUpdate()
	{
		while (Scene.Player == null || Scene.Camera == null)
		{
			yield return null;
		}
		if (RemoveAllEnemies)
		{
			RemoveAll();
		}
		Scene.Player.Stop();
		_tracks.ForEach(delegate(CutSceneTrack track)
		{
			// Every track is sorted before any track begins.
			track.SortCommandListWithSerial();
		});
		_tracks.ForEach(delegate(CutSceneTrack track)
		{
			track.Begin();
		});
		bool allFinished = false;
		while (!allFinished)
		{
			// The HUD is hidden again on every frame while tracks run.
			HideHud(hide: true);
			allFinished = true;
			// Walks backwards so RemoveAt does not shift entries not yet visited. Example: with
			// track A (waitToFinish) and track B (not), once A is removed the loop ends after that
			// frame even if B still runs.
			for (int i = _tracks.Count - 1; i >= 0; i--)
			{
				if (!_tracks[i].Next())
				{
					_tracks.RemoveAt(i);
				}
				else if (_tracks[i].waitToFinish)
				{
					allFinished = false;
				}
			}
			yield return null;
		}
		CutSceneCommandMoveCamera.CleanupInitialTrackData();
		Complete();
	}

	private void Complete()
	{
		if (completeTask)
		{
			SendMessageUpwards("OnTaskCompleted");
		}
		else
		{
			// Without task completion, the cleanup runs directly.
			OnTaskPostCompleted();
		}
	}

	private void OnTaskPostCompleted()
	{
		HideHud(hide: false);
		Scene.Camera.enabled = true;
		Scene.Camera.onEnableCurveSlopeFactor = 0.2f;
		TimeControl.Pause(pause: false, TimeControl.PauseTypes.CutScene);
		if (Main.Instance.Nui.hud != null)
		{
			Main.Instance.Nui.hud.SetBossName(null);
		}
		if (RemoveAllEnemiesAfterwards)
		{
			RemoveAll();
		}
	}

	private void RemoveAll()
	{
		foreach (Character current in Scene.Enemies)
		{
			UnityEngine.Object.Destroy(current.gameObject);
		}
		Util.FindObjectsOfType<AbstractProjectile>().ToList().ForEach(delegate(AbstractProjectile a)
		{
			UnityEngine.Object.Destroy(a.gameObject);
		});
	}

	private void HideHud(bool hide)
	{
		HudScreen hud = Main.Instance.Nui.hud;
		if (hud != null)
		{
			hud.Show(!hide, this);
		}
	}

	private static void TryAddCommand(GameObject node, CutSceneTrack track)
	{
		CutSceneCommand component = node.GetComponent<CutSceneCommand>();
		if (component != null)
		{
			track.AddCommand(component);
		}
	}

	private void TryAddTrack(CutSceneTrack track)
	{
		if (track.IsValid)
		{
			_tracks.Add(track);
		}
	}
}
