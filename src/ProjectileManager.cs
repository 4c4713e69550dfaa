/*
 * Runs a fixed pool of reusable bullet slots, plus launcher prefabs, for the firearms registered
 * through AddFirearm and RemoveFirearm; Init builds the slots and reads the tuning data. Each
 * Update splits the frame at the earliest cooldown among triggered firearms so Generate fires at
 * the right moment. It then moves the active slots, linecasts each one from where it started the
 * frame to where it is now, and resolves hits through a per-collider cache. Last, it orients
 * tracer meshes and fades trail line renderers. LateUpdate draws a predicted arc for whichever
 * firearm called RenderProjectilePath that frame, and Update does nothing until Init has set the
 * initialized flag.
 */
using Zenmetor.SoundManager;
using System.Linq;
using System.Globalization;
using UnityEngine;

public partial class ProjectileManager : MonoBehaviour
{
    /// <summary>
    /// Velocity factor applied on each pierced hit by non-plasma piercing rounds; e.g. 400 becomes
    /// 300, then 225, on successive hits.
    /// </summary>
    private const float PiercingDecelerationRate = 0.75f;
    private const float BouncingFriction = 0.55f;
    private const float BouncingRestitution = 0.45f;
    /// <summary>
    /// Longest time, in seconds, that a projectile's tracer tail may lag after its first collision;
    /// past it Update drags startPos forward.
    /// </summary>
    private const float MaxRicochetTime = 0.15f;
    /// <summary>
    /// Per-slot cap on trail points; once it is reached the trail stops growing but still fades and
    /// scrolls.
    /// </summary>
    private const int MaxTrailVertices = 16;
    /// <summary>
    /// Seconds after a shot from the path firearm during which RenderProjectilePath cannot turn the
    /// predicted path on.
    /// </summary>
    private const float ProjectilePathDelay = 2.0f;
    /// <summary>
    /// Size of the predicted-path point buffer; LateUpdate simulates one step fewer than this.
    /// </summary>
    private const int LineRendererMaxPositions = 100;
    /// <summary>
    /// Approximate world distance covered by the first simulated path step, which sets how many
    /// steps span one second of flight.
    /// </summary>
    private const float LineRendererSegmentLength = 1.5f;
    /// <summary>
    /// Fade times in seconds: alpha rises from 0 to 1 over this one and falls from 1 to 0 over the
    /// next.
    /// </summary>
    private const float LineRendererFadeInTime = 0.5f;
    private const float LineRendererFadeOutTime = 0.25f;
    /// <summary>
    /// Alpha of the path tint at full fade-in.
    /// </summary>
    private const float LineRendererBaseAlpha = 0.75f;

    public int MaxProjectiles = 32;
    public float MaxLifeTime = 2.0f;
    public Mesh DefaultMesh;
    public Material DefaultMaterial;
    public AmmoMaterial[] AmmoMaterials;
    public AmmoObject[] AmmoObjects;
    /// <summary>
    /// Registered firearms polled every Update; on equal cooldowns the earlier entry wins, so
    /// registration order breaks ties.
    /// </summary>
    private Firearm[] _generators;
    /// <summary>
    /// Ring of reusable slots. Projectile is a struct, so every change goes through _projectiles[i]
    /// and alters the array element rather than a copy.
    /// </summary>
    private Projectile[] _projectiles;
    /// <summary>
    /// These parallel per-slot arrays hold the trail ammo entry, accumulated trail length, tracer
    /// width at launch, trail points and point count, all indexed by slot id.
    /// </summary>
    private int[] _trailAmmoIndices;
    private float[] _trailLengths;
    private float[] _trailTracerWidth;
    private Vector3[,] _trailVertices;
    private int[] _numTrailVertices;
    /// <summary>
    /// Counts slots handed out, clamped at MaxProjectiles, and lowered when a slot's lifetime runs
    /// out.
    /// </summary>
    private int _numActiveProjectiles;
    /// <summary>
    /// Slot the next bullet will take; it wraps to 0, so once the pool is full the oldest slot is
    /// overwritten.
    /// </summary>
    private int _nextProjectileID;
    /// <summary>
    /// Predicted-path state: the firearm whose arc is drawn, whether it was requested this frame,
    /// its fade alpha and the lockout left after it fired.
    /// </summary>
    private Firearm _projectileFirearm;
    private bool _projectilePathActive;
    private float _projectilePathAlpha;
    private float _projectilePathDelay;
    private LineRenderer _lineRenderer;
    private Vector3[] _lineRendererPosition;
    private Color _lineRendererColor;
    /// <summary>
    /// Drag of a grenade prefab's Rigidbody, applied in the path simulation.
    /// </summary>
    private float _grenadeDrag;
    /// <summary>
    /// Pending lock-on target, used by the next explosive projectile and then cleared.
    /// </summary>
    private Character _guidanceTarget;
    private HudScreen _hud;
    private bool _isInitialized;
    private ISoundEffect _zipSoundEffects;
    /// <summary>
    /// Scroll position of the path texture, kept in (0, 1].
    /// </summary>
    private float _currentGrenadeBeaconMaterialOffset = 1f;
    /// <summary>
    /// Damage factor for player explosives, chosen from a comma list by story tier in Init.
    /// </summary>
    private float mSecondaryDamageMultiplier = 1f;
    private MaterialPropertyBlock _projectileTintBlock;

    /// <summary>
    /// Returns a copy of the slot struct, so changes to the result do not reach the pool; id is a
    /// slot index from 0 to MaxProjectiles - 1.
    /// </summary>
    public Projectile GetProjectileById(int id)
    {
        return _projectiles[id];
    }

    /// <summary>
    /// Signed angle in degrees between two unit vectors, positive when their cross product points
    /// along axis. E.g. v1 (1,0,0), v2 (0,1,0), axis (0,0,1): dot 0 gives 90, the cross (0,0,1)
    /// agrees with axis, result +90; with axis reversed, -90.
    /// </summary>
    public static float GetAngle(Vector3 v1, Vector3 v2, Vector3 axis)
    {
        var val = Vector3.Dot(v1, v2);
        // Dot values pushed past ±1 by rounding map straight to 0 or 180, since Acos returns NaN
        // outside [-1, 1].
        if (val > 1.0f)
        {
            val = 0.0f;
        }
        else if (val < -1.0f)
        {
            val = 180.0f;
        }
        else
        {
            // Acos returns radians; the factor converts the result to degrees.
            val = 57.2957802f * Mathf.Acos(val);
        }
        var cross = Vector3.Cross(v1, v2);
        // Parallel or opposite vectors have a zero cross product and no defined sign, so their
        // angle stays unsigned.
        if (!Mathf.Approximately(cross.sqrMagnitude, 0.0f))
        {
            val *= Mathf.Sign(Vector3.Dot(cross, axis));
        }
        return val;
    }

    /// <summary>
    /// Must run before Update does any work. Builds every slot up front so firing never creates
    /// GameObjects, then reads scene and save data for grenade drag and the explosive damage
    /// multiplier.
    /// </summary>
    public void Init()
    {
        _projectiles = new Projectile[MaxProjectiles];
        _projectileTintBlock = new MaterialPropertyBlock();
        for (var i = 0; i < MaxProjectiles; ++i)
        {
            _projectiles[i].gameObject = new GameObject(string.Format("Projectile_{0}", i));
            _projectiles[i].gameObject.transform.parent = transform;
            _projectiles[i].meshFilter = _projectiles[i].gameObject.AddComponent<MeshFilter>();
            _projectiles[i].meshFilter.mesh = DefaultMesh;
            _projectiles[i].meshRenderer = _projectiles[i].gameObject.AddComponent<MeshRenderer>();
            _projectiles[i].meshRenderer.material = DefaultMaterial;
            _projectiles[i].meshRenderer.transform.localScale = Vector3.one;
            // Slots start hidden and disabled; Generate turns the renderers on per shot.
            _projectiles[i].meshRenderer.enabled = false;
            _projectiles[i].lineRenderer =_projectiles[i].gameObject.AddComponent<LineRenderer>();
            // No trail material until Generate instantiates a copy owned by this slot.
            _projectiles[i].lineRenderer.material = null;
            _projectiles[i].lineRenderer.enabled = false;
            _projectiles[i].pos = Vector3.zero;
            _projectiles[i].startPos = Vector3.zero;
            _projectiles[i].prevPos = Vector3.zero;
            _projectiles[i].vel = Vector3.zero;
            _projectiles[i].enabled = false;
            _projectiles[i].lifeTimeLeft = 0.0f;
            _projectiles[i].collisions = 0;
            _projectiles[i].ricochetTime = 0.0f;
            _projectiles[i].source = null;
            _projectiles[i].collisionMask = 0;
            _projectiles[i].lastCollisionPos = Vector3.zero;
            _projectiles[i].lastCollider = null;
            _projectiles[i].lastCharacter = null;
            _projectiles[i].lastDestructible = null;

            Util.SetLayer(_projectiles[i].gameObject, Const.LayerTransparentFX);
        }
        _trailLengths = new float[MaxProjectiles];
        _trailTracerWidth = new float[MaxProjectiles];
        _trailAmmoIndices = new int[MaxProjectiles];
        _trailVertices = new Vector3[MaxProjectiles, MaxTrailVertices];
        _numTrailVertices = new int[MaxProjectiles];
        for (var i = 0; i < MaxProjectiles; ++i)
        {
            _numTrailVertices[i] = 0;
            _trailLengths[i] = 0;
            _trailTracerWidth[i] = 0;
        }

        _projectilePathDelay = ProjectilePathDelay;
        // Needs a LineRenderer on this object whose material has a _TintColor property; the base
        // colour is kept so LateUpdate only changes alpha.
        _lineRenderer = GetComponent<LineRenderer>();
        _lineRenderer.enabled = false;
        _lineRendererPosition = new Vector3[LineRendererMaxPositions];
        _lineRendererColor = _lineRenderer.material.GetColor("_TintColor");

        // If several grenade entries carry a Rigidbody, the last one's drag wins; with none, drag
        // stays 0.
        foreach (var ammo in Scene.ProjectileManager.AmmoObjects)
        {
            if (ammo.type == WeaponData.AmmoType.Grenade)
            {
                var grenadeRigidbody = ammo.prefab.GetComponent<Rigidbody>();
                if (grenadeRigidbody != null)
                {
                    _grenadeDrag = grenadeRigidbody.drag;
                }
            }
        }

        _hud = Main.Instance.Nui.hud;
        _isInitialized = true;

        // The tier picks an entry, clamped to the list: for 1,1.5,2 tier 2 gives 1.5, tier 0 gives
        // 1 and tier 9 gives 2. InvariantCulture makes '.' the decimal separator whatever the
        // device locale.
        string secondaryDamageMultipliers = Main.Instance.Data.common.secondaryDamageMultipliers;
        string[] secondaryDamageMultiplierStrings = secondaryDamageMultipliers.Split(new char[] { ',' });
        int secondaryTier = Mathf.Clamp(Main.Instance.PlayerInfo.missions.storyTier, 1, secondaryDamageMultiplierStrings.Length);
        mSecondaryDamageMultiplier = float.Parse(secondaryDamageMultiplierStrings[(secondaryTier - 1)], CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Cache of component lookups for one collider, used in Update's hit resolution. The sibling
    /// character is filled only when the entry is created; the parent character and destructible
    /// are stored once found and looked up again while still null.
    /// </summary>
    private class ColliderData
    {
        public Character siblingCharacterComponent;
        public Character parentCharacterComponent;
        public Destructible destructible;
    }

    /// <summary>
    /// Fires one shot of barrels × pellets projectiles, each either a pooled bullet slot or, for
    /// launchers, an instantiated prefab, with per-projectile spread, muzzle effects and particles.
    /// Update calls it once the firearm's cooldown reaches zero.
    /// </summary>
    private void Generate(Firearm firearm, bool muzzleFlash)
    {
        Transform emitter;
        Vector3 emitterPos, emitterDir;
        var right = Vector3.zero;
        var up = Vector3.zero;
        // Ragdolled characters and bots without a weapon fire nothing, and OnCreateProjectile is
        // not called for them.
        var character = firearm.owner as Character;
        if (character != null && character.ragdolled)
        {
            return;
        }
        var bot = firearm.owner as Bot;
        if (bot != null && bot.inventory.weapon == null)
        {
            return;
        }
        Quaternion rotation;
        Matrix4x4 matrix;
        Vector3 perpendicular;
        var isVisible = true;
        // The id passed is the slot that the first bullet of this shot will occupy.
        firearm.OnCreateProjectile(_nextProjectileID);
        var player = firearm.owner as Player;
        // Player and GenericFighter shots make no fly-by sound. Other owners play it at the
        // player's position for every weapon except launchers, shotguns and machineguns. The
        // effect is looked up once and cached, and looked up again while missing.
        if (player != null || firearm.owner as GenericFighter != null)
        {
        }
        else if (!firearm.data.IsLauncher() && firearm.data.type != WeaponData.Type.Shotgun && firearm.data.type != WeaponData.Type.Machinegun)
        {
            if(_zipSoundEffects == null)
            {
                _zipSoundEffects = SoundManager.Instance.GetEffect("bullet_zips");
            }
            if(_zipSoundEffects != null)
            {
                _zipSoundEffects.Play(Scene.Player.transform.position);
            }
        }
        // Zoomed player shots start just in front of the camera. A zoomed player's secondary
        // weapon also aims along the ray through the sight point instead of towards ShootingTo.
        var zoomed = _hud.SniperHUD.ScopeVisible && (firearm.owner as Player) != null;
        var useRayRandom = zoomed && firearm.owner as Player != null && firearm.isSecondary;
        var cameraTransform = Scene.Camera.transform;
        var cameraPos = cameraTransform.position + cameraTransform.forward * 0.25f;
        var direction = Vector3.zero;
        if (useRayRandom)
        {
            var ray = Scene.Camera.camera.ViewportPointToRay(_hud.GetSightViewportPosition());
            direction = ray.direction;
        }
        var barrels = firearm.NumBarrels;
        var pellets = firearm.numPellets;
        var isShotgun = (pellets > 1);
        var projectileMaterial = DefaultMaterial;
        Material trailMaterial = null;
        var ammoIndex = -1;
        // The first entry matching both ammunition and weapon type supplies the materials. Without
        // a bullet material the default stays, and ammoIndex stays -1 when nothing matches.
        if (AmmoMaterials != null)
        {
            for (var i = 0; i < AmmoMaterials.Length; ++i)
            {
                if (AmmoMaterials[i].type == firearm.ammunition && AmmoMaterials[i].weaponType.Contains(firearm.data.type))
                {
                    projectileMaterial = (AmmoMaterials[i].bulletMaterial) ? AmmoMaterials[i].bulletMaterial : projectileMaterial;
                    trailMaterial = AmmoMaterials[i].trailMaterial;
                    ammoIndex = i;
                    break;
                }
            }
        }

        var muzzleVelocity = firearm.muzzleVelocity;
        var spreadAngle = firearm.GetSpreadAngle();
        var barrelIndex = 0;
        var pelletIndex = 0;
        // Pellets vary fastest: 2 barrels of 3 pellets give (b0,p0), (b0,p1), (b0,p2), (b1,p0) and
        // so on, with barrelIndex advanced at the end of the loop.
        var total = barrels*pellets;
        var isLauncher = firearm.data.IsLauncher();
        for (var i = 0; i < total; ++i)
        {
            emitter = firearm.GetMuzzle(barrelIndex);
            // Sniper launcher cartridges and miniguns always start at the muzzle, miniguns raised
            // slightly; other weapons start at the camera point while zoomed.
            if (firearm.data.type == WeaponData.Type.Sniper && firearm.data.cartridge == WeaponData.CartridgeType.LauncherCartridge)
            {
                emitterPos = emitter.position;
            }
            else if (firearm.data.type == WeaponData.Type.Minigun)
            {
                var aimHeightBonus = new Vector3(0, 0.05f, 0);
                emitterPos = emitter.position + aimHeightBonus;
            }
            else
            {
                emitterPos = zoomed ? cameraPos : emitter.position;
            }
            if (useRayRandom)
            {
                emitterDir = direction;
            }
            else
            {
                // correct muzzle position, because raycast casts from viewport but shoots from muzzle
                var vector = firearm.ShootingTo - emitterPos;
                emitterDir = vector.normalized;
            }
            isVisible = firearm.data.useTracer;
            // Builds a frame around the aim: right is perpendicular to world up and the direction,
            // and the spread code rolls it to pick a tilt axis.
            up = Vector3.up;
            right = Vector3.Cross(up, emitterDir);
            up = Vector3.Cross(emitterDir, right);
            var muzzleColor = Color.white;
            // Launchers instantiate the first AmmoObject matching the weapon's ammunition one unit
            // ahead of the muzzle, with a random roll and speed scaled by GetMuzzleVelocityMod; no
            // bullet slot is filled for them.
            if (isLauncher)
            {
                var velocityMod = GetMuzzleVelocityMod(firearm, emitterPos, emitterDir);
                foreach (var ammo in AmmoObjects)
                {
                    if (ammo.type == firearm.data.ammunition)
                    {
                        var obj = Instantiate(ammo.prefab, emitterPos + emitterDir, Quaternion.LookRotation(emitterDir)) as GameObject;
                        obj.transform.Rotate(Vector3.forward, Util.Range(-180.0f, 180.0f), Space.Self);
                        obj.rigidbody.velocity = emitterDir * firearm.data.muzzleVelocity * velocityMod;
                        var exproj = obj.GetComponent<ExplosiveProjectile>();
                        if (exproj)
                        {
                            // ActionRadius is the sum of both: damageRadius 4 and an outer
                            // multiplier of 1.5 give inner 4, outer 6, ActionRadius 10.
                            float innerRadius = firearm.data.damageRadius;
                            float outerRadius = firearm.data.damageRadius * Main.Instance.Data.common.secondaryOuterRadiusMultiplier;
                            exproj.ActionInnerRadius = innerRadius;
                            exproj.ActionRadius = outerRadius + innerRadius;

                            // Player shots use robot damage scaled by the story-tier multiplier;
                            // other owners use the mean of the three damage values.
                            if (firearm.owner is Player)
                            {
                                exproj.MaxDamage = firearm.damageToRobots * mSecondaryDamageMultiplier;
                            }
                            else
                            {
                                exproj.MaxDamage = (firearm.damageToCovers + firearm.damageToHumans + firearm.damageToRobots) / 3.0f;
                            }
                            exproj.MinDamage = 0;
                            exproj.Source = firearm.owner as Character;

                            //
                            // guidance
                            //

                            if (_guidanceTarget != null)
                            {
                                // A pending target goes to this one projectile and is then
                                // cleared.
                                exproj.GuidanceEnabled = true;
                                exproj.GuidanceTarget = _guidanceTarget;
                                _guidanceTarget = null;
                            }
                            else if (exproj.GuidanceEnabled)
                            {
                                // Without a pending target, a prefab that has guidance on keeps it
                                // only when at least one enemy reports being scanned.
                                exproj.GuidanceEnabled = false;
                                foreach (var enemy in Scene.Enemies)
                                {
                                    if (enemy.IsScanned())
                                    {
                                        exproj.GuidanceEnabled = true;
                                        break;
                                    }
                                }
                            }
                            // Unguided projectiles lose any world torque and force and keep 10% of
                            // their relative upward push. Rockets take their forward push from
                            // common data, others keep the prefab's own; e.g. (0, 5, 20) on a
                            // non-rocket becomes (0, 0.5, 20).
                            if(!exproj.GuidanceEnabled)
                            {
                                var constantForce = obj.GetComponent<ConstantForce>();
                                if(constantForce)
                                {
                                    constantForce.torque = Vector3.zero;
                                    constantForce.force = Vector3.zero;
                                    if (firearm.ammunition == WeaponData.AmmoType.Rocket)
                                    {
                                        constantForce.relativeForce = Vector3.up * constantForce.relativeForce.y * 0.1f + Vector3.forward * Main.Instance.Data.common.muzzleForceForRocket;
                                    }
                                    else
                                    {
                                        constantForce.relativeForce = Vector3.up * constantForce.relativeForce.y * 0.1f + Vector3.forward * constantForce.relativeForce.z;
                                    }
                                }
                            }
                        }
                        // Only one prefab is launched per projectile, even if several entries
                        // match.
                        firearm.onLaunchAmmoObject(firearm, obj);
                        break;
                    }
                }
            }
            else
            {
                // The slot is taken whether or not it still holds a live bullet.
                _projectiles[_nextProjectileID].enabled = true;
                _projectiles[_nextProjectileID].meshRenderer.enabled = isVisible;
                _projectiles[_nextProjectileID].meshRenderer.material = projectileMaterial;
                // Cleared on each shot so a tint from the block's previous use does not carry over
                // to a slot whose ammo sets none.
                _projectileTintBlock.Clear();

                // For a positive ammoIndex the mesh is tinted by owner: bots get the enemy colour,
                // every other owner the player colour. The same colour feeds the muzzle flash.
                if (ammoIndex > 0)
                {
                    if (firearm.owner as Bot != null)
                    {
                        muzzleColor = AmmoMaterials[ammoIndex].trailColorMultiplierForEnemy;
                    }
                    else
                    {
                        muzzleColor = AmmoMaterials[ammoIndex].trailColorMultiplierForPlayer;
                    }
                    _projectileTintBlock.SetColor("_Color", muzzleColor);
                }
                _projectiles[_nextProjectileID].meshRenderer.SetPropertyBlock(_projectileTintBlock);
                // Tracer slots draw only the line renderer. Any previous per-slot component and
                // trail material are destroyed before a fresh material copy is made. Each slot
                // then owns exactly one copy, which Update scrolls and rescales for that
                // projectile alone.
                if (isVisible && trailMaterial)
                {
                    _trailLengths[_nextProjectileID] = 0;
                    _trailTracerWidth[_nextProjectileID] = firearm.tracerWidth;
                    _trailAmmoIndices[_nextProjectileID] = ammoIndex;
                    if (firearm.data.useTracer)
                    {
                        _projectiles[_nextProjectileID].lineRenderer.enabled = true;
                        _projectiles[_nextProjectileID].meshRenderer.enabled = false;

                        if (_projectiles[_nextProjectileID].dynamicComponent != null)
                        {
                            DestroyImmediate(_projectiles[_nextProjectileID].dynamicComponent);
                        }
                        if (!string.IsNullOrEmpty(AmmoMaterials[ammoIndex].dynamicAddComponent))
                        {
                            _projectiles[_nextProjectileID].dynamicComponent = _projectiles[_nextProjectileID].gameObject.AddComponent(AmmoMaterials[ammoIndex].dynamicAddComponent) as MonoBehaviour;
                        }
                        var material = _projectiles[_nextProjectileID].lineRenderer.material;
                        if (material != null)
                        {
                            _projectiles[_nextProjectileID].lineRenderer.material = null;
                            DestroyImmediate(material);
                        }
                        _projectiles[_nextProjectileID].lineRenderer.material = Instantiate(trailMaterial) as Material;
                        _projectiles[_nextProjectileID].lineRenderer.SetVertexCount(0);
                        var trailStartColor = AmmoMaterials[ammoIndex].trailStartColor0;
                        var trailEndColor = AmmoMaterials[ammoIndex].trailEndColor0;
                        _projectiles[_nextProjectileID].lineRenderer.SetColors(trailStartColor, trailEndColor);
                        _projectiles[_nextProjectileID].lineRenderer.SetWidth(AmmoMaterials[ammoIndex].trailStartWidth0 * firearm.tracerWidth, AmmoMaterials[ammoIndex].trailEndWidth0 * firearm.tracerWidth);
                    }
                }
                else if (firearm.data.useTracer)
                {
                    // Tracer weapons without a trail material are drawn by neither renderer.
                    _projectiles[_nextProjectileID].lineRenderer.enabled = false;
                    _projectiles[_nextProjectileID].meshRenderer.enabled = false;
                    if (_projectiles[_nextProjectileID].dynamicComponent != null)
                    {
                        DestroyImmediate(_projectiles[_nextProjectileID].dynamicComponent);
                    }
                }

                // Position, previous position and tail all start at the emitter, so the first
                // linecast and tracer length start from zero.
                _projectiles[_nextProjectileID].pos = emitterPos;
                _projectiles[_nextProjectileID].prevPos = emitterPos;
                _projectiles[_nextProjectileID].startPos = emitterPos;
                _projectiles[_nextProjectileID].vel = emitterDir * muzzleVelocity;
                _projectiles[_nextProjectileID].lifeTimeLeft = MaxLifeTime;
                _projectiles[_nextProjectileID].collisions = 0;
                _projectiles[_nextProjectileID].ricochetTime = 0;
                _projectiles[_nextProjectileID].source = firearm;
                // Player shots and shots from friendly characters use the player mask; all other
                // owners, including owners that are not characters, use the general mask.
                _projectiles[_nextProjectileID].collisionMask = (!(firearm.owner as Player != null) && (firearm.owner as Character == null || !(firearm.owner as Character).IsFriend())) ? Const.MaskHitByProjectile : Const.MaskHitByPlayerProjectile;
                _projectiles[_nextProjectileID].lastCollisionPos = emitterPos;
                _projectiles[_nextProjectileID].lastCollider = null;
                _projectiles[_nextProjectileID].lastCharacter = null;
                _projectiles[_nextProjectileID].lastDestructible = null;
                // Only player shots can be critical, and this is decided once at launch.
                _projectiles[_nextProjectileID].isCritical = firearm.owner as Player != null && firearm.CanApplyCriticalDamage();

                // The trail starts with one point at the emitter; Update adds points as the bullet
                // moves.
                _trailVertices[_nextProjectileID, 0] = emitterPos;
                _numTrailVertices[_nextProjectileID] = 1;
            }

            // One muzzle effect per barrel, at its first pellet; muzzleColor is still white for
            // launchers and untinted ammo.
            if (muzzleFlash && pelletIndex == 0)
            {
                var ch = firearm.owner as Character;
                Scene.EffectsManager.OnShot(emitterPos, emitterDir, ch, firearm.data, firearm.cartridge, firearm.ammunition, muzzleColor);
            }

            // Shotgun pellet 0 keeps the aim; the others get evenly spaced roll angles around it,
            // then a tilt about the rolled axis. With 5 pellets, pellets 1 to 4 roll to -180, -90,
            // 0 and 90 degrees; pellet 1 gets no tilt and the rest a random tilt between 0 and
            // spreadAngle.
            if (isShotgun)
            {
                if (pelletIndex > 0)
                {
                    rotation = Quaternion.AngleAxis(-180 + (pelletIndex-1) * 360 / (pellets - 1), emitterDir);
                    matrix = Matrix4x4.TRS(Vector3.zero, rotation, Vector3.one);
                    perpendicular = matrix.MultiplyVector(right);

                    rotation = Quaternion.AngleAxis((pelletIndex == 1) ? 0.0f : spreadAngle * 1f / 2.0f + Random.Range(-spreadAngle / 2.0f, spreadAngle / 2.0f), perpendicular);
                    matrix = Matrix4x4.TRS(Vector3.zero, rotation, Vector3.one);
                    _projectiles[_nextProjectileID].vel = matrix.MultiplyVector(_projectiles[_nextProjectileID].vel);
                    emitterDir = matrix.MultiplyVector(emitterDir);
                }
            }
            else
            {
                // Single projectiles tilt by up to spreadAngle either way about an axis at a
                // random roll, which gives a cone around the aim. The roll uses the integer
                // Random.Range overload, so it is a whole number of degrees.
                rotation = Quaternion.AngleAxis(Random.Range(-180, 180), emitterDir);
                matrix = Matrix4x4.TRS(Vector3.zero, rotation, Vector3.one);
                perpendicular = matrix.MultiplyVector(right);

                rotation = Quaternion.AngleAxis(Random.Range(-spreadAngle, spreadAngle), perpendicular);
                matrix = Matrix4x4.TRS(Vector3.zero, rotation, Vector3.one);
                _projectiles[_nextProjectileID].vel = matrix.MultiplyVector(_projectiles[_nextProjectileID].vel);

                emitterDir = matrix.MultiplyVector(emitterDir);
            }

            // Particles use the spread direction; human owners can supply a particle anchor on
            // their weapon.
            if (!isLauncher)
            {
                var humanOwner = firearm.owner as Human;
                if (humanOwner != null)
                {
                    EmitParticle(firearm, humanOwner.humanWeapon, emitter, emitterPos, emitterDir, ammoIndex, Vector3.zero);
                }
                else
                {
                    EmitParticle(firearm, null, emitter, emitterPos, emitterDir, ammoIndex, Vector3.zero);
                }
            }

            // count active projectiles
            _numActiveProjectiles++;
            // Reusing a slot counts as a new shot, so the active count is clamped rather than
            // growing past the pool size.
            if (_numActiveProjectiles > MaxProjectiles)
            {
                _numActiveProjectiles = MaxProjectiles;
            }
            _nextProjectileID++;
            // With 32 slots, id 31 is followed by 0.
            if (_nextProjectileID > MaxProjectiles - 1)
            {
                _nextProjectileID = 0;
            }

            pelletIndex++;
            if (pelletIndex >= pellets)
            {
                pelletIndex = 0;
                barrelIndex++;
            }
        }
        // Firing the path firearm restarts the lockout, so its predicted path hides for two
        // seconds after each shot.
        if (firearm == _projectileFirearm)
        {
            _projectilePathDelay = ProjectilePathDelay;
        }
    }

    /// <summary>
    /// Emits one particle from a pooled object named by the weapon data, and does nothing when the
    /// name is empty or the pool returns nothing. It starts at the weapon's particle anchor if
    /// there is one, else at the emitter for player shots and half a unit behind it for other
    /// owners.
    /// </summary>
    public void EmitParticle(Firearm firearm, HumanWeapon humanWeapon, Transform emitter, Vector3 emitterPos, Vector3 emitterDir, int ammoIndex, Vector3 velocity)
    {
        FirearmData fd = firearm.data;
        string bulletParticle = fd.bulletParticle;

        if (!string.IsNullOrEmpty(bulletParticle))
        {
            ParticlePoolObject particlePoolObject = Singleton<ParticlePool>.Instance.GetParticleObject(bulletParticle);

            if (particlePoolObject != null)
            {
                if (humanWeapon != null && humanWeapon.GetParticlePosition() != null)
                {
                    particlePoolObject.transform.position = humanWeapon.GetParticlePosition().position;
                }
                else
                {
                    if (firearm.owner as Player != null)
                    {
                        // shot from a weapon belonging to the player
                        particlePoolObject.transform.position = emitterPos;
                    }
                    else
                    {
                        // shot from a weapon belonging to a bot
                        particlePoolObject.transform.position = emitterPos - emitterDir * 0.5f;
                    }
                }

                // A zero velocity means derive one from the muzzle speed: 300 along emitterDir on
                // a 1/60 s frame gives 300 × 1/60 × 20 = 100.
                if (velocity == Vector3.zero)
                {
                    velocity = emitterDir * firearm.muzzleVelocity * Time.deltaTime * 20;
                }

                particlePoolObject.EmitParticlesWithVelocity(1, velocity);
            }
        }
    }

    /// <summary>
    /// Must be called on every frame the path should show, because LateUpdate clears the request
    /// after drawing. Switching firearms restarts the fade from zero, and nothing turns on while
    /// the post-shot lockout is running.
    /// </summary>
    public void RenderProjectilePath(Firearm firearm)
    {
        if (_projectileFirearm != firearm)
        {
            _projectilePathAlpha = 0;
        }
        _projectileFirearm = firearm;
        if (_projectilePathDelay == 0)
        {
            _projectilePathActive = true;
        }
    }

    /// <summary>
    /// Only grenades get a boost. The angle Firearm.GetAngle reports between the aim and its
    /// horizontal projection is divided by 45 and clamped to [0, 1], then mapped to a factor from 1
    /// to 2: 22.5 gives 1.5, and 45 or more gives 2. Launching and the predicted path both use it,
    /// so they agree.
    /// </summary>
    private float GetMuzzleVelocityMod(Firearm firearm, Vector3 emitterPos, Vector3 emitterDir)
    {
        var up = Vector3.up;
        var right = Vector3.Cross(up, emitterDir);
        up = Vector3.Cross(emitterDir, right);

        var velocityMod = 1.0f;
        if (firearm.data.ammunition == WeaponData.AmmoType.Grenade)
        {
            var clampDir = emitterDir;
            clampDir.y = 0;
            clampDir.Normalize();
            var angle = Firearm.GetAngle(emitterDir, clampDir, right);
            var t = Mathf.Clamp01(angle / 45);
            velocityMod = Mathf.Lerp(1.0f, 2.0f, t);
        }
        return velocityMod;
    }

    /// <summary>
    /// Takes effect only on the next explosive projectile that Generate launches.
    /// </summary>
    public void SetGuidanceTarget(Character guidanceTarget)
    {
        _guidanceTarget = guidanceTarget;
    }

    /// <summary>
    /// Works in three passes: time stepping and firing, collision handling, then tracer and trail
    /// drawing.
    /// </summary>
    private void Update()
    {
        if (!_isInitialized)
        {
            return;
        }
        // prevPos is recorded once per frame, before sub-stepping, so the linecast below covers
        // the whole frame's movement.
        for (var i = 0; i < MaxProjectiles; ++i)
        {
            if (_projectiles[i].enabled)
            {
                _projectiles[i].prevPos = _projectiles[i].pos;
            }
        }
        // fixed period time
        var frameDT = Time.deltaTime;
        // Each pass picks the triggered firearm with the smallest cooldown and steps by that
        // cooldown or by the rest of the frame, whichever is less. E.g. with 0.016 s left and a
        // cooldown of 0.005, there is a 0.005 step, then a zero-length step where it fires and its
        // cooldown resets, then a 0.011 step.
        while (frameDT > 0.0f)
        {
            Firearm pm = null;
            var pi = -1;
            if (_generators != null)
            {
                for (var j = 0; j < _generators.Length; ++j)
                {
                    if (_generators[j].IsTriggered())
                    {
                        if (!pm || (pm && _generators[j].CooldownTime < pm.CooldownTime))
                        {
                            pm = _generators[j];
                            pi = j;
                        }
                    }
                }
            }
            float dt;
            if (pm)
            {
                // Rounding can leave a slightly negative cooldown; it is treated as ready.
                if (pm.CooldownTime < 0)
                {
                    pm.CooldownTime = 0;
                }
                dt = (frameDT > pm.CooldownTime) ? pm.CooldownTime : frameDT;
            }
            else
            {
                dt = frameDT;
            }
            for (var i = 0; i < MaxProjectiles; ++i)
            {
                if (_projectiles[i].enabled)
                {
                    var deltaP = _projectiles[i].vel * dt;
                    _projectiles[i].pos += deltaP;
                    // After a collision the tail may lag by at most MaxRicochetTime. With speed
                    // 100 and ricochetTime 0.17, the tail moves 2 units toward prevPos and the
                    // time is held at 0.15, so later steps move it by speed × dt.
                    if (_projectiles[i].collisions > 0)
                    {
                        _projectiles[i].ricochetTime += dt;
                        if (_projectiles[i].ricochetTime > MaxRicochetTime)
                        {
                            var displacement = _projectiles[i].vel.magnitude * (_projectiles[i].ricochetTime - MaxRicochetTime);
                            _projectiles[i].startPos += (_projectiles[i].prevPos - _projectiles[i].startPos).normalized * displacement;
                            _projectiles[i].ricochetTime = MaxRicochetTime;
                        }
                    }
                    _projectiles[i].lifeTimeLeft -= dt;
                    if (_projectiles[i].lifeTimeLeft <= 0.0f)
                    {
                        _projectiles[i].enabled = false;
                        _projectiles[i].meshRenderer.enabled = false;
                        _projectiles[i].lineRenderer.enabled = false;
                        if (_projectiles[i].dynamicComponent != null)
                        {
                            DestroyImmediate(_projectiles[i].dynamicComponent);
                        }
                        _numActiveProjectiles--;
                    }
                }
                else
                {
                    // Inactive slots keep counting down, so MaxLifeTime - lifeTimeLeft keeps
                    // growing and still drives the trail fade below.
                    _projectiles[i].lifeTimeLeft -= dt;
                }
            }
            // fire
            if (pm && pm.CooldownTime == 0 && pm.CanShoot())
            {
                // Fires only on the step where the cooldown is exactly zero and CanShoot allows
                // it.
                Generate(pm, true);
            }
            // update
            frameDT -= dt;
            if (pm)
            {
                // The cooldown restarts after that step even when CanShoot refused. Bursts with
                // shots left use the burst rate; otherwise the burst count is refilled and the
                // normal rate applies, e.g. rate 10 gives 0.1 s.
                if (pm.CooldownTime == 0)
                {
                    if (pm.burstModeEnabled && pm.BurstShotsLeft > 0)
                    {
                        pm.CooldownTime = 1 / pm.burstRateOfFire;
                    }
                    else
                    {
                        if (pm.burstModeEnabled)
                        {
                            pm.BurstShotsLeft = pm.burstNumShots;
                        }
                        pm.CooldownTime = 1 / pm.GetRateOfFire();
                    }
                }
                else
                {
                    pm.CooldownTime -= dt;
                }
            }
            // clamp other cooldown time to 0
            if (_generators != null)
            {
                for (var j = 0; j < _generators.Length; ++j)
                {
                    // pi is -1 when no firearm was triggered, and then every cooldown ticks down.
                    if (j != pi)
                    {
                        _generators[j].CooldownTime = Mathf.Clamp(_generators[j].CooldownTime - dt, 0, float.MaxValue);
                    }
                }
            }
        }

        // broad-phase: collision detection
        for (var i = 0; i < MaxProjectiles; ++i)
        {
            var source = _projectiles[i].source;
            var sourceCharacter = (source != null ? source.owner as Character : null);
            if (!_projectiles[i].enabled)
            {
                continue;
            }
            RaycastHit hit;
            // One linecast per frame handles at most one hit per projectile; later surfaces along
            // the segment are reached on following frames.
            if (!Physics.Linecast(_projectiles[i].prevPos, _projectiles[i].pos, out hit, _projectiles[i].collisionMask))
            {
                continue;
            }
            // narrow-phase: collision resolution
            if (!_colliderMap.TryGetValue(hit.collider, out var colliderData))
            {
                // First hit on this collider creates its cache entry, which stays until
                // RemoveColliderInfo drops it.
                colliderData = new ColliderData();
                _colliderMap.Add(hit.collider, colliderData);

                var siblingCharacterData = Util.FindComponentUpwards<CharacterData>(hit.collider.gameObject);
                if (siblingCharacterData != null)
                {
                    colliderData.siblingCharacterComponent = siblingCharacterData.Owner;
                }
            }
            var nextHitObject = hit.collider.gameObject;
            // Hits on an enemy's capsule on the hitable layer are skipped: the bullet is placed
            // just past the hit point along its velocity and keeps going.
            if (nextHitObject.layer == Const.LayerHitable && hit.collider is CapsuleCollider && colliderData.siblingCharacterComponent != null && colliderData.siblingCharacterComponent.IsEnemy())
            {
                // adjust position by colliding with an enemy's capsule collider
                _projectiles[i].pos = hit.point + 0.001f * _projectiles[i].vel.normalized;
                continue;
            }
            var characterComponent = colliderData.parentCharacterComponent;
            if (characterComponent == null)
            {
                var characterData = Util.FindComponentUpwards<CharacterData>(hit.collider.gameObject);
                if (characterData != null)
                {
                    characterComponent = characterData.Owner;
                    colliderData.parentCharacterComponent = characterComponent;
                }
            }

            // Ragdolled characters are ignored, and the bullet keeps its position beyond them.
            if (characterComponent != null && characterComponent.ragdolled)
            {
                continue;
            }
            var destructibleComponent = colliderData.destructible;
            if (destructibleComponent == null)
            {
                destructibleComponent = Util.FindComponentUpwards<Destructible>(hit.collider.gameObject);
                colliderData.destructible = destructibleComponent;
            }
            // Only plain geometry, neither a character nor a destructible, is passed on as the
            // surface that was hit.
            var targetMeshSurface = (characterComponent != null || destructibleComponent) ? null : nextHitObject;
            if (characterComponent == sourceCharacter)
            {
                // hit myself
                _projectiles[i].pos = hit.point + 0.001f * _projectiles[i].vel.normalized;
                continue;
            }
            // A match with the collider, character or destructible hit last is enough, so a
            // piercing bullet cannot damage the same target on consecutive frames.
            var isOwnPosition = hit.collider == _projectiles[i].lastCollider || ((characterComponent != null && characterComponent == _projectiles[i].lastCharacter) || (destructibleComponent && destructibleComponent == _projectiles[i].lastDestructible)) ? true : false;
            if (isOwnPosition)
            {
                // We had a collision near here (prevPos) last frame with this collider, character or destructible and would still therefore be in it
                _projectiles[i].pos = hit.point + 0.001f * _projectiles[i].vel.normalized;
                continue;
            }
            // With ballistics on, the owner can veto a hit; the bullet then keeps flying past it.
            if (sourceCharacter != null && sourceCharacter.IsBallisticsUsed() && !sourceCharacter.ProjectileHit(hit, characterComponent, destructibleComponent, targetMeshSurface))
            {
                continue;
            }
            var angle = Mathf.Acos(Vector3.Dot(hit.normal, -_projectiles[i].vel.normalized)) * 57.2957802f;
            // The firearm applies the hit and may change position and velocity through the ref
            // arguments before the bookkeeping below records it.
            source.OnCollideProjectile(nextHitObject, ref hit, ref _projectiles[i].pos, ref _projectiles[i].vel, _projectiles[i].isCritical);
            _projectiles[i].collisions++;
            _projectiles[i].lastCollisionPos = hit.point;
            _projectiles[i].lastCollider = hit.collider;
            _projectiles[i].lastCharacter = characterComponent;
            _projectiles[i].lastDestructible = destructibleComponent;
            // Heavy plasma, armour-piercing and railgun ammo, and point-shooting players, pass
            // through up to four hits, because collisions is already counted when it is compared
            // with 5. Anti-projectile surfaces always stop them, and each pass slows non-plasma
            // bullets by PiercingDecelerationRate.
            var piercingProjectile = (source && (source.ammunition == WeaponData.AmmoType.HeavyPlasma || source.ammunition == WeaponData.AmmoType.ArmorPiercing || source.ammunition == WeaponData.AmmoType.Railgun));
            var isPointShooting = sourceCharacter != null && (sourceCharacter as Player) != null && (sourceCharacter as Player).isPointShooting;
            // Owner-decided piercing: heavy plasma stops dead, but its slot stays active until its
            // lifetime ends; other ammo keeps its velocity.
            if (sourceCharacter != null && sourceCharacter.IsBallisticsUsed() && sourceCharacter.ProjectilePiercing(hit, characterComponent, destructibleComponent, targetMeshSurface))
            {
                // Projectile piercing: let projectile pass through
                if (source.ammunition == WeaponData.AmmoType.HeavyPlasma)
                {
                    _projectiles[i].vel *= 0.0f;
                }
                _projectiles[i].pos = hit.point + 0.001f * _projectiles[i].vel.normalized;
            }
            else if ((piercingProjectile || isPointShooting) && nextHitObject.layer != Const.LayerAntiProjectile && _projectiles[i].collisions < 5)
            {
                // Projectile piercing: let projectile pass through
                if (source.ammunition == WeaponData.AmmoType.HeavyPlasma)
                {
                    _projectiles[i].vel *= 0.0f;
                }
                else
                {
                    _projectiles[i].vel *= PiercingDecelerationRate;
                }
                _projectiles[i].pos = hit.point + 0.001f * _projectiles[i].vel.normalized;
            }
            else
            {
                // Just disappear
                _projectiles[i].enabled = false;
                _projectiles[i].meshRenderer.enabled = false;
                // Clearing source and the last-hit references releases the firearm and targets,
                // and takes the slot out of the tracer pass, which needs a source.
                _projectiles[i].source = null;
                _projectiles[i].collisionMask = 0;
                _projectiles[i].lastCollider = null;
                _projectiles[i].lastCharacter = null;
                _projectiles[i].lastDestructible = null;
                _projectiles[i].lineRenderer.enabled = false;
                if (_projectiles[i].dynamicComponent != null)
                {
                    DestroyImmediate(_projectiles[i].dynamicComponent);
                }
            }
            // sniper made contact with enemy and player still looks through scope
            if (characterComponent != null && sourceCharacter as Player != null && _hud.SniperHUD.ScopeVisible)
            {
                _hud.SniperHUD.SniperMadeContact();
            }
        }

        var p0 = new Vector3(0.0f, 0.0f, 0.0f);
        var delta = new Vector3(0.0f, 0.0f, 0.0f);
        // Without a main camera the tracer and trail pass is skipped for this frame.
        if (!Scene.MainCamera)
        {
            return;
        }
        var cameraPos = Scene.MainCamera.transform.position;
        for (var i = 0; i < MaxProjectiles; ++i)
        {
            if (_projectiles[i].source != null && _projectiles[i].source.data.useTracer)
            {
                if (_projectiles[i].enabled)
                {
                    if (_projectiles[i].meshRenderer.enabled || _projectiles[i].lineRenderer.enabled)
                    {
                        // The tracer mesh spans from a tail halfway between prevPos and startPos
                        // to pos. Its x axis follows the velocity, and it is rolled about that
                        // axis so its face turns toward the camera.
                        var obj = _projectiles[i].gameObject;
                        var t = obj.transform;
                        var p = _projectiles[i].prevPos;
                        p = (p + _projectiles[i].startPos) / 2.0f;
                        var d = (_projectiles[i].pos - p);
                        t.position = p + d / 2.0f;
                        t.right = _projectiles[i].vel.normalized;
                        var t2c = cameraPos - _projectiles[i].pos;
                        var t2cp = t.up * Vector3.Dot(t2c, t.up) + t.forward * Vector3.Dot(t2c, t.forward);
                        t2cp = t2cp.normalized;
                        var angle = GetAngle(t2cp, t.forward, t.right);
                        delta.x = -angle;
                        t.Rotate(delta);
                        // Width blends from tracerWidth near the camera to tracerProgressiveWidth
                        // at tracerProgressiveDistance or farther, so at half that distance it is
                        // the average. Length is the tail-to-head distance times
                        // tracerLengthScale.
                        var factor = t2c.magnitude / _projectiles[i].source.tracerProgressiveDistance;
                        factor = (factor > 1) ? 1 : factor;
                        var scaleTemp = _projectiles[i].source.tracerWidth * (1 - factor) + _projectiles[i].source.tracerProgressiveWidth * factor;
                        p0.x = _projectiles[i].source.tracerLengthScale * d.magnitude;
                        p0.y = scaleTemp;
                        p0.z = scaleTemp;
                        t.localScale = p0;
                    }
                }
                // Trails keep updating after the slot is disabled for as long as the line renderer
                // is on; new points are added only while the bullet is active.
                if (_projectiles[i].lineRenderer.enabled && _trailAmmoIndices[i] != -1)
                {
                    var ammoMaterial = AmmoMaterials[_trailAmmoIndices[i]];
                    if (_projectiles[i].enabled && _numTrailVertices[i] < MaxTrailVertices)
                    {
                        var segmentLength = (_trailVertices[i, _numTrailVertices[i] - 1] - _projectiles[i].pos).magnitude;
                        // A point is added once the bullet is more than one unit from the last
                        // point, and all the points are written to the line renderer again.
                        if (segmentLength > 1.0f)
                        {
                            _trailVertices[i, _numTrailVertices[i]] = _projectiles[i].pos;
                            _trailLengths[i] += segmentLength;
                            _numTrailVertices[i]++;
                            _projectiles[i].lineRenderer.SetVertexCount(_numTrailVertices[i]);
                            for (var k = 0; k < _numTrailVertices[i]; ++k)
                            {
                                _projectiles[i].lineRenderer.SetPosition(k, _trailVertices[i, k]);
                            }
                        }
                    }
                    // Texture repeats scale with trail length so the density stays constant: 40
                    // units at 0.25 gives 10 repeats. The offset adds a per-slot phase from the
                    // slot index and scrolls as the lifetime drains.
                    _projectiles[i].lineRenderer.material.mainTextureScale = new Vector2(_trailLengths[i] * ammoMaterial.trailTextureScale, 1.0f);
                    _projectiles[i].lineRenderer.material.mainTextureOffset = new Vector2((1.0f / (Mathf.Sin(i) + 1.0f)) + _projectiles[i].lifeTimeLeft * ammoMaterial.trailAnimationSpeed, 0.0f);

                    // time runs from 1 at launch to 0 once trailLifeTime has passed. E.g. with
                    // trailLifeTime 1 and 0.25 s elapsed, time is 0.75; colour power 0.5 gives
                    // about 0.87, so colours move 13% toward their end values, while width power 1
                    // moves widths 25%.
                    var effectiveProjectileLifetime = MaxLifeTime - _projectiles[i].lifeTimeLeft;
                    effectiveProjectileLifetime = (effectiveProjectileLifetime < 0f) ? 0f : effectiveProjectileLifetime;
                    var time = (ammoMaterial.trailLifeTime - Mathf.Clamp(effectiveProjectileLifetime, 0f, ammoMaterial.trailLifeTime)) / ammoMaterial.trailLifeTime;
                    var colorTimePow = Mathf.Pow(time, ammoMaterial.trailColorFadePower);
                    var trailStartColor = Color.Lerp(ammoMaterial.trailStartColor0, ammoMaterial.trailStartColor1, 1.0f - colorTimePow);
                    var trailEndColor = Color.Lerp(ammoMaterial.trailEndColor0, ammoMaterial.trailEndColor1, 1.0f - colorTimePow);
                    _projectiles[i].lineRenderer.SetColors(trailStartColor, trailEndColor);
                    var widthTimePow = Mathf.Pow(time, ammoMaterial.trailWidthFadePower);
                    _projectiles[i].lineRenderer.SetWidth(_trailTracerWidth[i] * Mathf.Lerp(ammoMaterial.trailStartWidth0, ammoMaterial.trailStartWidth1, 1.0f - widthTimePow), _trailTracerWidth[i] * Mathf.Lerp(ammoMaterial.trailEndWidth0, ammoMaterial.trailEndWidth1, 1.0f - widthTimePow));

                    // When time is 0.01 or less both renderers are hidden, which ends the trail.
                    if (time <= 0.01f)
                    {
                        _projectiles[i].lineRenderer.enabled = false;
                        _projectiles[i].meshRenderer.enabled = false;
                    }
                }
            }

        }
    }

    /// <summary>
    /// Counts down the post-shot lockout, fades the predicted path in over 0.5 s or out over 0.25
    /// s, and rebuilds its points while it is visible.
    /// </summary>
    private void LateUpdate()
    {
        if (_projectilePathDelay > 0)
        {
            _projectilePathDelay -= Time.deltaTime;
            if (_projectilePathDelay < 0)
            {
                _projectilePathDelay = 0;
            }
        }
        if (_projectilePathActive)
        {
            if (_projectilePathAlpha < 1)
            {
                if (_projectilePathAlpha == 0)
                {
                    _lineRenderer.enabled = true;
                }
                _projectilePathAlpha += Time.deltaTime / LineRendererFadeInTime;
                if (_projectilePathAlpha > 1)
                {
                    _projectilePathAlpha = 1;
                }
            }
        }
        else if (_projectilePathAlpha > 0)
        {
            _projectilePathAlpha -= Time.deltaTime / LineRendererFadeOutTime;
            if (_projectilePathAlpha < 0)
            {
                _projectilePathAlpha = 0;
                _lineRenderer.enabled = false;
            }
        }
        // The arc is integrated in 99 steps of 1/segments seconds each, with segments = speed /
        // 1.5, so the first step covers about 1.5 units. E.g. speed 15 gives 10 segments, 0.1 s
        // per step and about 9.9 s of flight. Each step cuts speed by drag/segments and lowers
        // vertical speed by 9.8/segments.
        if (_projectileFirearm != null && _projectilePathAlpha > 0)
        {
            _lineRendererColor.a = (_projectilePathAlpha * LineRendererBaseAlpha);
            _lineRenderer.material.SetColor("_TintColor", _lineRendererColor);
            var emitter = _projectileFirearm.GetMuzzle(0);
            var emitterPos = emitter.position;
            var emitterDir = (_projectileFirearm.ShootingTo - emitterPos).normalized;
            var muzzleVelocity = _projectileFirearm.data.muzzleVelocity * GetMuzzleVelocityMod(_projectileFirearm, emitterPos, emitterDir);
            var velocity = emitterDir * muzzleVelocity;
            var segments = (int)(velocity.magnitude / LineRendererSegmentLength);
            var numPositions = LineRendererMaxPositions - 1;
            _lineRendererPosition[0] = emitterPos;
            for (var i = 0; i < numPositions; ++i)
            {
                var appliedDrag = 1 - (_grenadeDrag / segments);
                velocity *= appliedDrag;
                _lineRendererPosition[i + 1].x = _lineRendererPosition[i].x + velocity.x / segments;
                _lineRendererPosition[i + 1].y = _lineRendererPosition[i].y + velocity.y / segments;
                _lineRendererPosition[i + 1].z = _lineRendererPosition[i].z + velocity.z / segments;
                velocity.y -= 9.8f / segments;
            }
            // For player firearms the texture repeats once per segment and scrolls from 1 down to
            // 0, then wraps back to 1. Dividing by timeScale keeps the scroll speed the same in
            // slow motion.
            if (_projectileFirearm.owner as Player != null)
            {
                var lineSegments = numPositions <= 0 ? 1 : numPositions;
                _lineRenderer.material.mainTextureScale = new Vector2(lineSegments, 1.0f);
                var deltaTime = Time.deltaTime / Time.timeScale;
                var travelOffset = deltaTime * Main.Instance.Data.common.grenadeBeaconAnimationSpeed;
                _currentGrenadeBeaconMaterialOffset -= travelOffset;
                _currentGrenadeBeaconMaterialOffset = (_currentGrenadeBeaconMaterialOffset <= 0f) ? 1f : _currentGrenadeBeaconMaterialOffset;
                _lineRenderer.material.mainTextureOffset = new Vector2(_currentGrenadeBeaconMaterialOffset, 0);
            }
            if (_lineRenderer != null)
            {
                _lineRenderer.enabled = true;
                _lineRenderer.SetVertexCount(numPositions);
                for (var i = 0; i < numPositions; ++i)
                {
                    _lineRenderer.SetPosition(i, _lineRendererPosition[i]);
                }
            }
        }
        // The request lasts one frame; RenderProjectilePath must be called again to keep the path
        // active.
        _projectilePathActive = false;
    }

    /// <summary>
    /// Drops cache entries whose parent character is no longer alive; entries without a parent
    /// character stay. The matches are copied to a list first, because a Dictionary cannot be
    /// changed while it is being enumerated.
    /// </summary>
    public void RemoveColliderInfo()
    {
        var colliderEntriesToRemove = _colliderMap.Where(kvp => kvp.Value.parentCharacterComponent != null && !kvp.Value.parentCharacterComponent.IsAlive()).ToList();
        foreach (var colliderEntryToRemove in colliderEntriesToRemove)
        {
            _colliderMap.Remove(colliderEntryToRemove.Key);
        }
    }

    /// <summary>
    /// Registers a firearm once and ignores duplicates. The array grows by one for each new
    /// firearm, and its order decides cooldown ties in Update.
    /// </summary>
    public void AddFirearm(Firearm source)
    {
        var found = false;
        if (_generators != null)
        {
            for (var i = 0; i < _generators.Length; ++i)
            {
                if (_generators[i] == source)
                {
                    found = true;
                    break;
                }
            }
        }
        if (!found)
        {
            if (_generators != null)
            {
                System.Array.Resize(ref _generators, _generators.Length + 1);
            }
            else
            {
                _generators = new Firearm[1];
            }
            _generators[_generators.Length - 1] = source;
        }
    }

    /// <summary>
    /// Removes the first matching firearm and shifts later entries down to keep their order.
    /// Removing the last one sets the array to null, and an unknown firearm changes nothing.
    /// </summary>
    public void RemoveFirearm(Firearm source)
    {
        var found = false;
        if (_generators != null)
        {
            for (var i = 0; i < _generators.Length; ++i)
            {
                if (_generators[i] == source)
                {
                    found = true;
                    if (_generators.Length > 1)
                    {
                        for (var j = i + 1; j < _generators.Length; ++j)
                        {
                            _generators[j - 1] = _generators[j];
                        }
                        System.Array.Resize(ref _generators, _generators.Length - 1);
                    }
                    else
                    {
                        _generators = null;
                    }
                    break;
                }
            }
        }
    }


    /// <summary>
    /// One pooled bullet, changed only in place through the array because it is a value type.
    /// startPos anchors the tracer tail, prevPos is the position at the start of the frame, and the
    /// last* fields stop repeat hits on the same target.
    /// </summary>
    public struct Projectile
    {
        public GameObject gameObject;
        public MeshFilter meshFilter;
        public MeshRenderer meshRenderer;
        public LineRenderer lineRenderer;
        public bool enabled;
        public float lifeTimeLeft;
        public Vector3 startPos;
        public Vector3 prevPos;
        public Vector3 pos;
        public Vector3 vel;
        public int collisions;
        public float ricochetTime;
        public Firearm source;
        public int collisionMask;
        public Vector3 lastCollisionPos;
        public Collider lastCollider;
        public Character lastCharacter;
        public Destructible lastDestructible;
        public bool isCritical;
        public MonoBehaviour dynamicComponent;
    };
}
