/*
 * On Awake, destroys its own object if Main.Instance already exists; otherwise loads
 * Prefabs/MainPrefab from Resources, instantiates it and names the copy MainPrefab.
 */
using UnityEngine;


public class MainSpawner : MonoBehaviour {

	GameObject mMainPrefab;

	// Use this for initialization
	void Awake () {

		if (Main.Instance != null) {

			DestroyImmediate (gameObject);
			return;
		}

		Spawn();
	}

	void Spawn() {

		GameObject mainPrefab = Resources.Load("Prefabs/MainPrefab") as GameObject;

		mMainPrefab = Instantiate(mainPrefab) as GameObject;

		mMainPrefab.name = "MainPrefab";

		Debug.Log(string.Format("Spawned {0}.", mMainPrefab));
	}
}
