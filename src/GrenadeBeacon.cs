using UnityEngine;

/// <summary>
/// This class is an item that allows the player to use the beacon
/// to target grenades to.
/// </summary>
public class GrenadeBeacon : MonoBehaviour
{
    public float attractionDistance = 12.0f; //Distance at which the grenade is attracted to the beacon.
    public GameObject beaconEffect; //Effect of the beacon.

    private GameObject effect; //Instance of beaconEffect.
    [System.NonSerialized]
    public Vector3 flyingTo; //Position in world space to which the grenade is flying, it can hit the beacon on its way
    [System.NonSerialized]
    public bool explodeOnContanct; //Grenades must hit beacon before exploding.

    //-----------------------------------------------------------------------------
    // Start
    // 
    // Creates the beacon effect.
    //-----------------------------------------------------------------------------
    private void Start()
    {
        //Create effect.
        effect = (GameObject)Instantiate(beaconEffect);
        // Parented at zero local offset so the effect follows the beacon as it flies.
        effect.transform.parent = transform;
        effect.transform.localPosition = Vector3.zero;
    }

    //-----------------------------------------------------------------------------
    // OnDestroy
    // 
    // If this beacon is destroyed, remove it from the grenade manager.
    //-----------------------------------------------------------------------------
    private void OnDestroy()
    {
        // Scene may already be torn down when the scene unloads, so only unregister while it still
        // exists.
        if (Scene.Exists())
        {
            Scene.Hive.StopGrenading(this);
        }
    }

    //-----------------------------------------------------------------------------
    // Update
    // 
    // Activating the beacon and detonating grenades.
    //-----------------------------------------------------------------------------
    private void Update()
    {
        // Fetched every frame; the beacon expects an ExplosiveProjectile on the same object and
        // throws if there is none.
        ExplosiveProjectile proj = GetComponent<ExplosiveProjectile>();
        
        // The beacon only counts as active within 1 unit of its target point; while still flying
        // it is withdrawn every frame so grenades don't home on a moving beacon.
        if (Vector3.Distance(transform.position, flyingTo) < 1.0f)
        {
            //Activate beacon.
            Scene.Hive.StartGrenading(this, proj.timeout);
        }
        else
        {
            //Deactivate beacon while its moving.
            Scene.Hive.StopGrenading(this);
        }

        // Three ways to detonate: it touched something after being told to explode on contact, it
        // is inside the player's active defense field, or it has arrived within 0.1 of its target
        // while the player is clear of the whole blast reach (inner radius plus radius plus player
        // radius).
        if ((explodeOnContanct && proj.NumCollisions > 0) || 
            (Scene.Player.IsDefenseFieldActive() && Vector3.Distance(transform.position, Scene.Player.transform.position) < proj.ActionInnerRadius) || //Explode if hit stamina shield.
            (Vector3.Distance(transform.position, flyingTo) < 0.1f && (Vector3.Distance(transform.position, Scene.Player.transform.position) > proj.ActionInnerRadius + proj.ActionRadius + Scene.Player.Radius()))) //Dont pray on players that fly past during beacon flyby.

        {
            proj.Action();
        }
    }
}
