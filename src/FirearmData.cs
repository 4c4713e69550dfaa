/*
 * Firearm weapon definition with tracer and bullet-mass tuning; Create builds a new GameObject
 * named after the id, attaches a Firearm component and returns what its Init returns for this
 * data.
 */
using UnityEngine;

public class FirearmData : WeaponData
{
    public float tracerWidth = 1f;
    public float tracerLengthScale = 1f;
    public float tracerProgressiveWidth = 2f;
    public float tracerProgressiveDistance = 100f;
    public float bulletMass = 0.02f;

    public override Weapon Create()
    {
        GameObject go = new GameObject( this.id );
        Firearm firearm = go.AddComponent<Firearm>();
        return firearm.Init( this );
    }
}
