/*
 * Spawns one copy of the assigned prefab at start, then every frame logs the name of each particle
 * system in that copy that is still alive.
 */
using UnityEngine;

public class ParticleTest : MonoBehaviour {

    public GameObject shit;

    private GameObject bigShit;
	// Use this for initialization
	void Start () {


        bigShit = Instantiate(shit) as GameObject;
	
	}
	
	// Update is called once per frame
	void Update () {


        ParticleSystem[]  particleSystems = bigShit.GetComponentsInChildren<ParticleSystem>();



        foreach (ParticleSystem ps in particleSystems) {

            if (ps.IsAlive()) {
                Debug.Log(" mei chutyie hun  " + ps.name);
            }
        }
	
	}
}
