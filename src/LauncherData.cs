/*
 * Launcher weapon definition holding projectile speed, explosion damage, radii and effects; Create
 * builds a GameObject named after the id, adds a Launcher component and returns its Init result
 * for this data.
 */
using UnityEngine;

public class LauncherData : WeaponData
{
    public float speed = 5f;
    public float damage = 100f;
    public float radius = 1f;
    public float innerRadius = 1f;
    public string explosionEffect = string.Empty;
    public string explosionSound = string.Empty;

    public override Weapon Create()
    {
        GameObject go = new GameObject( this.id );
        Launcher launcher = go.AddComponent<Launcher>();
        return launcher.Init( this );
    }
}
