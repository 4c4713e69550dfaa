/*
 * Holds the per-collider lookup cache used in hit resolution and two inspector-serialized tables:
 * ammo visuals, matched by ammunition and weapon type when bullets are generated, and launcher
 * ammo prefabs.
 */
using System.Collections.Generic;
using UnityEngine;

public partial class ProjectileManager : MonoBehaviour
{
    /// <summary>
    /// Keyed by collider instance. Entries are created on a collider's first hit and stay until
    /// RemoveColliderInfo drops those whose parent character is dead.
    /// </summary>
    private Dictionary<Collider, ColliderData> _colliderMap = new Dictionary<Collider, ColliderData>();
    [System.Serializable]
    public class AmmoMaterial
    {
        public WeaponData.AmmoType type;
        public WeaponData.Type[] weaponType;
        public Material bulletMaterial;
        public Material trailMaterial;
        public string dynamicAddComponent;
        public Color trailStartColor0 = Color.white;
        public Color trailStartColor1 = Color.white;
        public Color trailEndColor0 = Color.black;
        public Color trailEndColor1 = Color.black;
        public Color trailColorMultiplierForEnemy = Color.red;
        public Color trailColorMultiplierForPlayer = Color.blue;
        public float trailStartWidth0 = 0.01f;
        public float trailStartWidth1 = 0.01f;
        public float trailEndWidth0 = 0.01f;
        public float trailEndWidth1 = 0.01f;
        public float trailLifeTime = 1f;
        public float trailAnimationSpeed = 1f;
        public float trailTextureScale = 0.25f;
        public float trailColorFadePower = 0.5f;
        public float trailWidthFadePower = 1f;
    }

    [System.Serializable]
    public class AmmoObject
    {
        public WeaponData.AmmoType type;
        public GameObject prefab;
    }
}
