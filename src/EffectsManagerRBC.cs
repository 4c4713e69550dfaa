/*
 * Central hub for combat effects: hit sparks, muzzle flashes, shell ejection, hit sounds,
 * bullet-hole decals, short projector light flashes and delayed removal of physics bodies.
 * Gameplay code calls the public entry points such as OnHit, OnShot, ShowDynamicLightFlash, Kill
 * and HideDecals. These look up inspector tables keyed by ammo type, weapon type, cartridge type
 * or physic material, then emit from pooled particle objects. Decals live in a fixed ring of slots
 * backed by per-prefab caches of hidden instances, and lights in a per-prefab cache of deactivated
 * instances, so both are recycled rather than destroyed. Awake must run first to build the ring
 * and caches; Update then fades lights and drains the death row each frame.
 */
using Zenmetor.SoundManager;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// An optional BoxCollider on the same object is moved once, on the first Update, into a slab below
/// all renderers in the scene.
/// </summary>
public class EffectsManagerRBC : MonoBehaviour
{
    /// <summary>
    /// Linear map from camera distance to particle scale, read by GetParticleScale: distances at or
    /// below minDistance give minScale, and distances at or beyond maxDistance give maxScale.
    /// </summary>
    [Serializable]
    public class ScaleByDistance
    {
        public bool enabled;
        public float minDistance;
        public float minScale = 1f;
        public float maxDistance = 1f;
        public float maxScale = 2f;
    }

    /// <summary>
    /// One particle emitter for a surface; OnHit uses it only when mWeapon equals the firing
    /// weapon's data id, the literal "Any", or is empty.
    /// </summary>
    [Serializable]
    public class EmissionByMaterial
    {
        public GameObject emitter;
        public int numParticles;
        [Dropdown(DropdownAttribute.Type.Weapon)]
        public string mWeapon;
    }

    /// <summary>
    /// Every decalPrefab entry is precached in Awake, so each prefab listed here has a cache key
    /// that GetRandomCachedPrefab and ReuseDecal can index without a missing-key error.
    /// </summary>
    [Serializable]
    public class DecalByMaterial
    {
        public GameObject[] decalPrefab;
        public float decalSize = 0.1f;
        public bool randomOrientation;
        public bool useLightProbes;
    }

    /// <summary>
    /// Effects for one surface. Surfaces are matched by friction and bounciness values, not by
    /// PhysicMaterial reference, so two materials with equal values resolve to the same entry.
    /// </summary>
    [Serializable]
    public class EffectByMaterial
    {
        public PhysicMaterial material;
        public string hitSound;
        public EmissionByMaterial[] emitters;
        public DecalByMaterial decals;
        /// <summary>
        /// The two angle/probability pairs define the curve used by GetRicochetProbability:
        /// probability0 at or below incidenceAngle0, probability1 at or above incidenceAngle1,
        /// eased quadratically in between.
        /// </summary>
        public float ricochetProbability0;
        public float incidenceAngle0 = 45f;
        public float incidenceAngle1 = 90f;
        public float ricochetProbability1 = 1f;
    }

    /// <summary>
    /// Shell-ejection effect chosen in OnShot by cartridge type; only poolEmitter is emitted.
    /// </summary>
    [Serializable]
    public class EffectByCartridgeType
    {
        public WeaponData.CartridgeType cartridgeType;
        public ParticleSystem emitter;
        public ParticlePoolObject poolEmitter;
    }

    /// <summary>
    /// Extra effect emitted once per hit in OnHit for the firing weapon's type; the first matching
    /// entry wins.
    /// </summary>
    [Serializable]
    public class EffectByWeaponType
    {
        public WeaponData.Type weaponType;
        public ParticleSystem emitter;
        public ParticlePoolObject poolEmitter;
    }

    /// <summary>
    /// Hit effect per ammo type, checked before surface effects in OnHit. A match suppresses the
    /// material effects unless a character was hit.
    /// </summary>
    [Serializable]
    public class EffectByAmmoType
    {
        public WeaponData.AmmoType ammoType;
        public string hitSound;
        public ParticleSystem emitter;
        public ParticlePoolObject poolEmitter;
        public int numParticles;
        public GameObject actionPrefab;
    }

    /***************************************************************************
     * ScaleParticle sysetm by distance from camera
     ***************************************************************************/
    public ScaleByDistance scaleByDistance;

    /// <summary>
    /// Sounds fetched from SoundManager, keyed by name. Filled by PreloadAudio and PlayCachedSound,
    /// read by OnHit, and every entry is disposed in OnDestroy.
    /// </summary>
    private class SoundCache : Dictionary<string, ISoundEffect> { }
    private SoundCache _soundCache = new SoundCache();

    /***************************************************************************
     * Decals
     ***************************************************************************/
    private struct Decal
    {
        /// <summary>
        /// One ring slot holds four things. The first is the source prefab, needed to return the
        /// instance to the right cache. Then come the live instance (null when the slot is free),
        /// whether it blocks nearby exclusive decals, and its size for the proximity test.
        /// </summary>
        public GameObject prefab;
        public GameObject gameObject;
        public bool exclusive;
        public float scale;
    }
    /// <summary>
    /// Read in Awake to allocate the ring; GetDecalIndex, IsExclusive and the wraparound in
    /// AddDecal also loop up to this value.
    /// </summary>
    public int decalLimit = 256;

    /// <summary>
    /// Per prefab, the hidden instances parented under _decalsCasheGroup that wait for reuse;
    /// GetDecal pops from the end and ReuseDecal pushes back.
    /// </summary>
    private class DecalCache : Dictionary<GameObject, List<GameObject>> { }
    private DecalCache _decalsCache = new DecalCache();
    private Transform _decalsCasheGroup;

    /// <summary>
    /// Ring of live decals; once all slots are filled, each new decal recycles the slot at
    /// _nextDecalIndex, which holds the oldest one.
    /// </summary>
    private Decal[] _decals;
    private int _nextDecalIndex;
    /// <summary>
    /// Set while an AddDecalEx coroutine runs and cleared on each of its exits.
    /// </summary>
    private bool _addDecalExLock;

    public EffectByCartridgeType[] effectByCartridgeType;
    public EffectByAmmoType[] effectByAmmoType;
    public EffectByMaterial[] effectByMaterial;
    public EffectByWeaponType[] effectByWeaponType;
    /// <summary>
    /// Materials substituted for the collider's material when OnHit hits a character:
    /// humanCharacterMaterial for Player and GenericFighter, robotCharacterMaterial for any other
    /// character.
    /// </summary>
    public PhysicMaterial robotCharacterMaterial;
    public PhysicMaterial humanCharacterMaterial;
    // Bot Dismemberment
    public ParticleSystem botHeadDismemberment;
    public ParticlePoolObject botHeadDismembermentPool;
    public ParticlePoolObject crawlingEndoExplosionPool;
    public ParticleSystem weaponOverheat;
    public ParticlePoolObject weaponOverheatPool;

    /// <summary>
    /// Light prefabs chosen by ShowDynamicLightFlash per shader LOD; the FPP, CPP and PV prefabs
    /// are pre-instantiated in Awake when muzzle lights are enabled.
    /// </summary>
    public GameObject dynamicSpotLight;
    public GameObject dynamicPointLightFPP;
    public GameObject dynamicPointLightCPP;
    public GameObject dynamicPointLightPV;

    /***************************************************************************
     * Muzzle fire light
     ***************************************************************************/
    public int muzzleFireLightLimit = 3;

    /// <summary>
    /// One active light flash. It holds the prefab key used to return the instance to the cache and
    /// the projector whose material receives the intensity. It also keeps the shooter, used to
    /// allow one flash per shooter, and the elapsed curve time with a per-flash random speed.
    /// </summary>
    private class MuzzleFireLight
    {
        public GameObject prefab;
        public GameObject gameObject;
        public Projector projector;
        public GameObject sourceObject;
        public float time;
        public float timeScale;
    }

    private class MuzzleFireLights : List<MuzzleFireLight> { }
    /// <summary>
    /// Active flashes; ShowDynamicLightFlash refuses new ones once muzzleFireLightLimit entries
    /// exist.
    /// </summary>
    private MuzzleFireLights _muzzleFireLights = new MuzzleFireLights();

    private class MuzzleFireLightCache : Dictionary<GameObject, List<GameObject>> { }
    /// <summary>
    /// Deactivated light instances per prefab, shared by CreateDynamicLight and CacheDynamicLight.
    /// </summary>
    private MuzzleFireLightCache _muzzleFireLightCache = new MuzzleFireLightCache();
    /// <summary>
    /// Intensity over curve time; the time of its last key is the lifetime of each flash.
    /// </summary>
    public AnimationCurve muzzleFireLightIntensityCurve;

    private void Awake()
    {
        // Creating one instance per light prefab and caching it at once warms the cache, so the
        // first flash does not need to instantiate and clone a material.
        if (Main.Instance.QualitySetter.MuzzleFireLightEnabled)
        {
            CacheDynamicLight(dynamicPointLightFPP, CreateDynamicLight(dynamicPointLightFPP));
            CacheDynamicLight(dynamicPointLightCPP, CreateDynamicLight(dynamicPointLightCPP));
            CacheDynamicLight(dynamicPointLightPV, CreateDynamicLight(dynamicPointLightPV));
        }

        // Cached decal instances are parented here, under this manager, while hidden.
        _decalsCasheGroup = new GameObject("_DecalsCache").transform;
        _decalsCasheGroup.parent = transform;
        _decals = new Decal[decalLimit];
        for (int i = 0; i < decalLimit; i++)
        {
            _decals[i].prefab = null;
            _decals[i].gameObject = null;
            _decals[i].exclusive = false;
            _decals[i].scale = 0.0f;
        }

        /*
         * Precache
         */
        foreach (EffectByMaterial effect in effectByMaterial)
            foreach (GameObject prefab in effect.decals.decalPrefab)
                PrecacheDecals(prefab);

        // These frame-rate events drive _qualityLevel; OnDestroy unsubscribes both.
        Main.Instance.Events.onFpsDecreased += OnFpsDecreased;
        Main.Instance.Events.onFpsIncreased += OnFpsIncreased;
    }

    /// <summary>
    /// Set after the first CalculateKillboxBounds call, even when no BoxCollider exists, so the
    /// scene-wide renderer scan runs only once.
    /// </summary>
    private bool _killBoxBoundsCalculated;

    private void CalculateKillboxBounds()
    {
        /*
        * Move kill box up
        */
        BoxCollider killBox = GetComponent<BoxCollider>();
        if (killBox)
        {
            // Bounds start at the origin with zero size, so the result includes the origin as well
            // as every renderer.
            var bounds = new Bounds(Vector3.zero, Vector3.zero);
            foreach (Renderer obj in FindObjectsOfType(typeof(Renderer)))
            {
                var renderer = (Renderer) obj;
                bounds.Encapsulate(renderer.bounds);
            }
            Vector3 max = bounds.max;
            Vector3 min = bounds.min;
            // Example: a scene min.y of -5 gives max.y = -15 and min.y = -25, so center y is -20
            // and size y is 5. X and Z take the center of the scene bounds and half their extent.
            max.y = min.y - 10f;
            min.y = min.y - 10f - 10f;
            killBox.center = min + 0.5f * (max - min);
            killBox.size = 0.5f * (max - min);
        }
        _killBoxBoundsCalculated = true;
    }

    /// <summary>
    /// Runs only when both quality flags allow it. It fills _soundCache so that OnHit, which only
    /// reads the cache, can play hit sounds; names SoundManager does not return are left out.
    /// </summary>
    public void PreloadAudio()
    {
        if (Main.Instance.QualitySetter.HitSoundsOnScene &&
            Main.Instance.QualitySetter.PrecacheSoundEffects)
        {
            foreach (var effect in effectByMaterial)
            {
                if (!_soundCache.ContainsKey(effect.hitSound))
                {
                    var sound = SoundManager.Instance.GetEffect(effect.hitSound);
                    if (sound != null)
                        _soundCache.Add(effect.hitSound, sound);
                }
            }

            foreach (var effect in effectByAmmoType)
            {
                // Empty names are skipped for ammo entries; material entries are looked up
                // whatever their name.
                if (effect.hitSound != string.Empty && !_soundCache.ContainsKey(effect.hitSound))
                {
                    var sound = SoundManager.Instance.GetEffect(effect.hitSound);
                    if (sound != null)
                        _soundCache.Add(effect.hitSound, sound);
                }
            }
        }
    }

    private void OnDestroy()
    {
        // Main.Instance is only read while Main.Exists reports true, so unsubscribing does not
        // depend on teardown order.
        if (Main.Exists)
            Main.Instance.Events.onFpsDecreased -= OnFpsDecreased;

        if (Main.Exists)
            Main.Instance.Events.onFpsIncreased -= OnFpsIncreased;

        foreach (var pair in _soundCache)
        {
            pair.Value.Dispose();
        }

        // Stopping by method name applies to coroutines started on this behaviour with the string
        // form of StartCoroutine.
        StopCoroutine("AddDecalEx");
    }

    private void Update()
    {
        // Deferred to the first frame, so the scan covers renderers present at that time.
        if (!_killBoxBoundsCalculated)
            CalculateKillboxBounds();

        /*
         * Update active muzzle fire lights
         */
        if (_muzzleFireLights.Count > 0)
        {
            int destroyableMuzzleFireLight = -1;
            for (int i = 0; i < _muzzleFireLights.Count; i++)
            {
                MuzzleFireLight mfLight = _muzzleFireLights[i];

                // Curve time runs five times faster than real time, scaled by the flash's 0.9 to
                // 1.25 factor. With timeScale 1 and a curve ending at 1.0, a flash lasts 0.2
                // seconds.
                mfLight.time += mfLight.timeScale * Time.deltaTime * 5.0f;
                mfLight.projector.material.SetFloat("_LightIntensity", muzzleFireLightIntensityCurve.Evaluate(mfLight.time));

                // Only the last expired index is remembered, so at most one flash returns to the
                // cache per frame and others wait for later frames.
                if (mfLight.time > muzzleFireLightIntensityCurve.keys[muzzleFireLightIntensityCurve.length - 1].time)
                    destroyableMuzzleFireLight = i;
            }

            if (destroyableMuzzleFireLight >= 0)
            {
                CacheDynamicLight(_muzzleFireLights[destroyableMuzzleFireLight].prefab, _muzzleFireLights[destroyableMuzzleFireLight].gameObject);
                _muzzleFireLights.RemoveAt(destroyableMuzzleFireLight);
            }
        }

        /*
         * Update death row
         */
        int deaRownCount = _deathRow.Count;
        // Same one-per-frame pattern: callbacks run for every awake body, while only the last null
        // or sleeping entry is destroyed and removed this frame.
        int destroyableBoyIndex = -1;
        for (int i = 0; i < deaRownCount; i++)
        {
            var pair = _deathRow[i];
            // A destroyed Rigidbody compares equal to null in Unity, so bodies removed elsewhere
            // also end up on the removal path.
            if (pair.Key != null && !pair.Key.IsSleeping())
            {
                if (pair.Value != null)
                    pair.Value.Invoke(pair.Key);
            }
            else
            {//body shot or sleeping
                destroyableBoyIndex = i;
            }
        }

        if (destroyableBoyIndex != -1)
        {
            var pair = _deathRow[destroyableBoyIndex];
            // The key can be null for bodies already destroyed; only existing ones have their
            // GameObject destroyed.
            if (pair.Key != null)
                Destroy(pair.Key.gameObject);

            _deathRow.RemoveAt(destroyableBoyIndex);
        }
    }

    private void OnTriggerEnter(Collider other)
    {

    }

    /// <summary>
    /// Tilts a direction randomly by up to angle degrees. A helper made by cycling the vector's
    /// components is spun about the normal by a random whole degree in -180..179, since the int
    /// Range overload excludes the maximum. The normal is then rotated about that helper by a
    /// random float angle in [-angle, angle].
    /// </summary>
    private Vector3 Spread(Vector3 normal, float angle)
    {
        Vector3 vec = new Vector3(normal.y, normal.z, normal.x);

        Quaternion q = Quaternion.AngleAxis(UnityEngine.Random.Range(-180, 180), normal);
        Matrix4x4 m = Matrix4x4.TRS(Vector3.zero, q, Vector3.one);
        Vector3 right = m.MultiplyVector(vec);

        q = Quaternion.AngleAxis(UnityEngine.Random.Range(-angle, angle), right);
        m = Matrix4x4.TRS(Vector3.zero, q, Vector3.one);
        return m.MultiplyVector(normal);
    }

    /// <summary>
    /// Returns 1 when disabled. With the default ranges (distance 0..1, scale 1..2), a point 0.5
    /// away gives a = 0.5 and scale 1.5, while anything 1 or more away clamps to 2.
    /// </summary>
    private float GetParticleScale(ref Vector3 position)
    {
        float scale = 1f;
        if (scaleByDistance.enabled)
        {
            float distance = (Scene.MainCamera.transform.position - position).magnitude;
            float a = (distance - scaleByDistance.minDistance) / (scaleByDistance.maxDistance - scaleByDistance.minDistance);
            a = Mathf.Clamp(a, 0.0f, 1.0f);
            scale = scaleByDistance.minScale * (1.0f - a) + scaleByDistance.maxScale * a;
        }
        return scale;
    }

    /// <summary>
    /// Moves the emitter itself to the hit and aims its forward along the normal. It then emits
    /// numParticles from the emitter and from every ParticleSystem under it, since
    /// GetComponentsInChildren includes the root.
    /// </summary>
    private void EmitParticles(ParticleSystem emitter, int numParticles, Vector3 position, Vector3 normal, bool useScaleByDistance, Color? color = null)
    {
        emitter.transform.position = position;
        emitter.transform.forward = normal;

        emitter.gameObject.SetActive(true);

        foreach (ParticleSystem ps in emitter.gameObject.GetComponentsInChildren<ParticleSystem>())
            ps.Emit(numParticles);
    }

    /// <summary>
    /// Hands position and normal straight to ParticlePoolObject.Emit instead of moving the
    /// transform here.
    /// </summary>
    private void EmitObjectParticles(ParticlePoolObject emitter, int numParticles, Vector3 position, Vector3 normal, bool useScaleByDistance, Color? color = null)
    {
        emitter.gameObject.SetActive(true);
        emitter.Emit(numParticles, position, normal);
    }

    /// <summary>
    /// Fetches an instance for the prefab from ParticlePool and returns quietly when none is given.
    /// </summary>
    private void EmitParticles(GameObject emitter, int numParticles, Vector3 position, Vector3 normal, bool useScaleByDistance, Color? color = null)
    {
        Debug.LogWarning("Obj: " + emitter.name);

        GameObject particle = Singleton<ParticlePool>.Instance.GetParticle(emitter);

        if (particle == null)
            return;

        particle.transform.rotation = new Quaternion(0.0f, 0.0f, 0.0f, 0.0f);
        // Surfaces facing up (normal.y above 0.1) get the effect exactly at the hit; walls and
        // ceilings push it 0.3 units out along the normal.
        if (normal.y > 0.1f)
            particle.transform.position = position;
        else
            particle.transform.position = position + normal * 0.3f;
        particle.transform.forward = normal;

        particle.SetActive(true);

        foreach (ParticleSystem ps in particle.GetComponentsInChildren<ParticleSystem>())
            ps.Emit(numParticles);
    }

    /// <summary>
    /// Pooled-object counterpart of the GameObject overload with the same upward-surface placement
    /// rule; OnHit uses it for per-material emitters.
    /// </summary>
    private void EmitObjectParticles(GameObject emitter, int numParticles, Vector3 position, Vector3 normal, bool useScaleByDistance, Color? color = null)
    {
        ParticlePoolObject particle = Singleton<ParticlePool>.Instance.GetParticleObject(emitter);

        if (particle == null)
            return;

        particle.SetRotation(new Quaternion(0.0f, 0.0f, 0.0f, 0.0f));
        if (normal.y > 0.1f)
            particle.transform.position = position;
        else
            particle.transform.position = position + normal * 0.3f;
        particle.SetForward(normal);
        particle.gameObject.SetActive(true);
        particle.Emit(numParticles);
    }

    /// <summary>
    /// Path-keyed variant; unlike the prefab variants it places the effect exactly at position for
    /// every surface orientation.
    /// </summary>
    private void EmitParticles(string path, int numParticles, Vector3 position, Vector3 normal, bool useScaleByDistance, Color? color = null)
    {
        Debug.LogWarning("path " + path);

        GameObject particle = Singleton<ParticlePool>.Instance.GetParticle(path);

        if (particle == null)
            return;

        particle.transform.rotation = new Quaternion(0.0f, 0.0f, 0.0f, 0.0f);
        particle.transform.position = position;
        particle.transform.forward = normal;

        particle.SetActive(true);

        foreach (ParticleSystem ps in particle.GetComponentsInChildren<ParticleSystem>())
            ps.Emit(numParticles);
    }

    private void EmitObjectParticles(string path, int numParticles, Vector3 position, Vector3 normal, bool useScaleByDistance, Color? color = null)
    {
        ParticlePoolObject particle = Singleton<ParticlePool>.Instance.GetParticleObject(path);

        if (particle == null)
            return;

        particle.transform.rotation = new Quaternion(0.0f, 0.0f, 0.0f, 0.0f);
        particle.transform.position = position;
        particle.SetForward(normal);

        particle.gameObject.SetActive(true);
        particle.Emit(numParticles);
    }

    /// <summary>
    /// 0 means full effects, 1 lite, 2 minimal; exposed through GetQualityLevel and changed only by
    /// the two frame-rate handlers.
    /// </summary>
    private int _qualityLevel = 0;

    /// <summary>
    /// fps below MinEffectsFPS gives 2 and fps below LiteEffectsFPS gives 1; any other value keeps
    /// the current level.
    /// </summary>
    private void OnFpsDecreased(int fps)
    {
        if (fps < Const.MinEffectsFPS)
            _qualityLevel = 2;
        else
        if (fps < Const.LiteEffectsFPS)
            _qualityLevel = 1;
    }

    /// <summary>
    /// fps above FullEffectsFPS gives 0 and fps above LiteEffectsFPS gives 1; any other value keeps
    /// the current level.
    /// </summary>
    private void OnFpsIncreased(int fps)
    {
        if (fps > Const.FullEffectsFPS)
            _qualityLevel = 0;
        else
        if (fps > Const.LiteEffectsFPS)
            _qualityLevel = 1;
    }

    /// <summary>
    /// Adds four hidden instances per call, creating the list on first use, so a prefab listed
    /// under several materials gets four more for each listing. Cached copies sit on the
    /// TransparentFX layer until AddDecal moves them to the decal layer.
    /// </summary>
    private void PrecacheDecals(GameObject prefab)
    {
        // existing prefab, cache some more
        if (_decalsCache.ContainsKey(prefab))
        {
            for (int i = 0; i < 4; i++)
            {
                GameObject gameObject = Instantiate(prefab) as GameObject;
                gameObject.renderer.enabled = false;
                gameObject.transform.parent = _decalsCasheGroup;
                gameObject.layer = Const.LayerTransparentFX;

                _decalsCache[prefab].Add(gameObject);
            }
        }
        else
        {  // create new dictionary entry
            List<GameObject> decalList = new List<GameObject>();
            for (int i = 0; i < 4; i++)
            {
                GameObject gameObject = Instantiate(prefab) as GameObject;
                gameObject.renderer.enabled = false;
                gameObject.transform.parent = _decalsCasheGroup;
                gameObject.layer = Const.LayerTransparentFX;

                decalList.Add(gameObject);
            }

            _decalsCache.Add(prefab, decalList);
        }
    }

    /// <summary>
    /// Starts at a random prefab and walks forward, wrapping around, to the first whose cache is
    /// non-empty, checking at most Length steps. If all are empty it ends back at the start: with 3
    /// prefabs and start 1 it visits 2, 0, 1 and returns prefabs[1], for which GetDecal then
    /// instantiates. Every prefab must already have a cache key.
    /// </summary>
    private GameObject GetRandomCachedPrefab(ref GameObject[] prefabs)
    {
        int index = UnityEngine.Random.Range(0, prefabs.Length);
        int counter = prefabs.Length;

        while (_decalsCache[prefabs[index]].Count == 0 && counter > 0)
        {
            ++index;
            index = index >= prefabs.Length ? 0 : index;
            counter--;
        }

        return prefabs[index];
    }

    /// <summary>
    /// Pops the most recently cached instance, shows it and unparents it. With an empty list it
    /// instantiates a fresh copy, so the instance count can grow past the precached four.
    /// </summary>
    private GameObject GetDecal(GameObject prefab)
    {
        List<GameObject> decalList = _decalsCache[prefab];

        if (decalList.Count > 0)
        {
            GameObject decal = decalList[decalList.Count - 1];
            decalList.RemoveAt(decalList.Count - 1);
            decal.renderer.enabled = true;
            decal.transform.parent = null;
            return decal;
        }
        else
        {
            return Instantiate(prefab) as GameObject;
        }
    }

    /// <summary>
    /// Linear scan of every slot; returns -1 when the object is not a live decal.
    /// </summary>
    private int GetDecalIndex(GameObject gameObject)
    {
        for (int i = 0; i < decalLimit; i++)
        {
            if (gameObject == _decals[i].gameObject)
                return i;
        }
        return -1;
    }

    // To get better performance decals are not destroyed. They are put 
    // back to the cache and are used when needed (freed decals are used first).
    private void ReuseDecal(GameObject prefab, GameObject gameObject)
    {
        // Returning to the cache hides the instance but keeps its layer, transform and scale;
        // GetDecal and AddDecal reset what they need on the next use.
        gameObject.transform.parent = _decalsCasheGroup;
        gameObject.renderer.enabled = false;
        _decalsCache[prefab].Add(gameObject);
    }

    /// <summary>
    /// Fills the slot at _nextDecalIndex, first returning any instance that occupied it to its
    /// cache. It then advances the index with wraparound, so the oldest decal is the one recycled.
    /// When parent is given, the decal is parented to it and follows it.
    /// </summary>
    private GameObject AddDecal(GameObject parent, Vector3 position, Vector3 normal, float scale, bool randomOrientation, bool useLightProbes, GameObject prefab, bool exclusive)
    {
        GameObject gameObject = null;

        position += normal * 0.01f; // solve the flickering issue

        // get a free decal
        if (_decals[_nextDecalIndex].gameObject)
        {
            // reuse decal
            ReuseDecal(_decals[_nextDecalIndex].prefab, _decals[_nextDecalIndex].gameObject);
        }

        // reset the slot
        _decals[_nextDecalIndex].prefab = prefab;
        _decals[_nextDecalIndex].gameObject = GetDecal(prefab);
        _decals[_nextDecalIndex].gameObject.layer = Const.LayerDecal;
        // Anchoring probes to the camera makes probe lighting sample at the camera's position
        // rather than the decal's.
        _decals[_nextDecalIndex].gameObject.renderer.useLightProbes = useLightProbes;

        if (useLightProbes)
        {
            _decals[_nextDecalIndex].gameObject.renderer.lightProbeAnchor = Scene.MainCamera.transform;
        }

        _decals[_nextDecalIndex].exclusive = exclusive;

        // decal geometry
        Vector3 normalAxe = normal;
        // Cycling the normal's components gives a helper vector, and two cross products turn it
        // into tangents. Example: normal (0, 1, 0) gives helper (1, 0, 0), forward (0, 0, 1) and
        // right (1, 0, 0).
        Vector3 right = new Vector3(normalAxe.y, normalAxe.z, normalAxe.x);
        Vector3 forward = Vector3.Cross(right, normalAxe);
        right = Vector3.Cross(normalAxe, forward);
        if (randomOrientation)
        {
            // Mixes the two tangents with random weights in [-1, 1], then rebuilds right from the
            // normal so the frame stays orthogonal.
            forward = (forward * UnityEngine.Random.Range(-1.0f, 1.0f) + right * UnityEngine.Random.Range(-1.0f, 1.0f)).normalized;
            right = Vector3.Cross(normalAxe, forward);
        }
        Vector4 axeX = forward; axeX.w = 0.0f;
        Vector4 axeY = right; axeY.w = 0.0f;
        Vector4 axeZ = normalAxe; axeZ.w = 0.0f;
        Vector4 pos = position; pos.w = 1.0f;
        Matrix4x4 matrix;

        // Columns are forward, right, normal and position, so the decal's local X, Y and Z map to
        // those axes; only the rotation derived from this matrix is applied.
        matrix = new Matrix4x4();
        matrix.SetColumn(0, axeX);
        matrix.SetColumn(1, axeY);
        matrix.SetColumn(2, axeZ);
        matrix.SetColumn(3, pos);

        _decals[_nextDecalIndex].gameObject.transform.position = position;
        _decals[_nextDecalIndex].gameObject.transform.rotation = Util.MatrixToQuaternion(matrix);
        _decals[_nextDecalIndex].gameObject.transform.localScale = Vector3.one * scale;
        if (parent)
            _decals[_nextDecalIndex].gameObject.transform.parent = parent.transform;

        _decals[_nextDecalIndex].scale = scale;

        gameObject = _decals[_nextDecalIndex].gameObject;

        _nextDecalIndex++;
        if (_nextDecalIndex >= decalLimit)
            _nextDecalIndex = 0;

        return gameObject;
    }

    /// <summary>
    /// Returns false when any live exclusive decal's center is closer than 0.125 times the sum of
    /// the two sizes. Example: two decals of size 0.1 conflict within 0.025 units.
    /// </summary>
    private bool IsExclusive(Vector3 position, float scale)
    {
        // look up for exclusive decals in proximity..
        for (int i = 0; i < decalLimit; i++)
        {
            if (_decals[i].exclusive && _decals[i].gameObject)
            {
                if ((_decals[i].gameObject.transform.position - position).magnitude <
                    (scale + _decals[i].scale) * Mathf.Clamp01(0.125f))
                {
                    return false;
                }
            }
        }
        return true;
    }

    // return the nearest hit and return true if any.. RaycastHit::collider is your friend
    private static RaycastHit RaycastNearest(Vector3 origin, Vector3 dir, float distance, int layerMask)
    {
        RaycastHit hit = new RaycastHit();
        hit.distance = float.PositiveInfinity;
        RaycastHit[] hits = Physics.RaycastAll(origin, dir, distance, layerMask);
        if (hits.Length > 0)
        {
            foreach (RaycastHit h in hits)
            {
                if (hit.distance > h.distance)
                    hit = h;
            }
        }
        return hit;
    }

    public int GetQualityLevel()
    {
        return _qualityLevel;
    }

    /// <summary>
    /// Loads and caches on first use; names SoundManager cannot resolve are not cached, so they are
    /// looked up again on each call.
    /// </summary>
    public void PlayCachedSound(string soundName, Vector3 point)
    {
        ISoundEffect effect = null;
        if (!_soundCache.TryGetValue(soundName, out effect))
        {
            effect = SoundManager.Instance.GetEffect(soundName);
            if (effect != null)
                _soundCache.Add(soundName, effect);
        }

        if (effect != null)
            effect.Play(point);
    }

    /// <summary>
    /// Linear search in which the first entry with equal static friction, dynamic friction and
    /// bounciness wins; returns null when none match.
    /// </summary>
    public EffectByMaterial GetEffectByMaterial(PhysicMaterial hitMaterial)
    {
        for (int i = 0; i < effectByMaterial.Length; i++)
        {
            EffectByMaterial effect = effectByMaterial[i];
            if (effect.material.staticFriction == hitMaterial.staticFriction &&
                effect.material.dynamicFriction == hitMaterial.dynamicFriction &&
                effect.material.bounciness == hitMaterial.bounciness)
            {
                return effect;
            }
        }

        return null;
    }

    /// <summary>
    /// Uses the collider's material, and unknown materials give 0; the sign of the angle is
    /// ignored. With defaults (45°, 90°, 0, 1), 67.5° gives a = ((67.5 - 45) / 45)² = 0.25 and a
    /// probability of 0.25; 30° clamps to 0 and 100° to 1.
    /// </summary>
    public float GetRicochetProbability(Collider collider, float incidenceAngle)
    {
        EffectByMaterial effect = GetEffectByMaterial(collider.material);
        if (effect != null)
        {
            float a = Mathf.Pow(Mathf.Clamp01((Mathf.Abs(incidenceAngle) - effect.incidenceAngle0) / (effect.incidenceAngle1 - effect.incidenceAngle0)), 2f);

            return effect.ricochetProbability0 * (1.0f - a) + effect.ricochetProbability1 * a;
        }

        return 0.0f;
    }

    /// <summary>
    /// Signature of the callback AddDecalEx invokes with the decal it placed.
    /// </summary>
    private delegate void AddDecalCallback(GameObject decal);

    /// <summary>
    /// Runs in two stages: ammo-type effects for HitInfo damage, then surface effects chosen by
    /// material. Particles and decals are skipped for points behind the camera, while sounds still
    /// play.
    /// </summary>
    public void OnHit(Character character, Collider collider, Vector3 point, Vector3 normal, Vector3 vel, bool ricochet, DamageInfo info, Weapon weapon)
    {
        // A point counts as behind when the angle between the view direction and the direction to
        // it is 90 degrees or more.
        bool behindCamera = Vector3.Dot(Scene.Camera.transform.forward, (point - Scene.Camera.transform.position).normalized) <= 0;

        bool hit = false;
        if (info is HitInfo)
        {
            HitInfo m_hitInfo = info as HitInfo;
            WeaponData.AmmoType ammoType = m_hitInfo.ammoType;
            foreach (EffectByAmmoType effect in effectByAmmoType)
            {
                if (effect.ammoType == ammoType)
                {
                    if (Main.Instance.QualitySetter.HitSoundsOnScene)
                    {
                        ISoundEffect sound = null;
                        // This only reads the cache, so sounds not loaded by PreloadAudio or an
                        // earlier PlayCachedSound stay silent here.
                        if (_soundCache.TryGetValue(effect.hitSound, out sound))
                            sound.Play(point);
                    }

                    if (effect.emitter && !behindCamera)
                    {
                        var stopTrigger = effect.emitter.GetComponent<StopParticleOnDestroyObject>();
                        if (stopTrigger != null)
                        {
                            // The StopParticleOnDestroyObject setup is done on the ParticleSystem
                            // in effect.emitter, while the particles themselves come from
                            // poolEmitter.
                            effect.emitter.startLifetime = weapon.shockDuration;
                            stopTrigger.Init((info as HitInfo).hitObject, point, normal, weapon.shockDuration, effect.numParticles);
                        }
                        EmitObjectParticles(effect.poolEmitter, effect.numParticles, point, normal, true);
                    }

                    hit = true;

                    break;
                }
            }

            if (m_hitInfo.firingWeapon != null)
            {
                WeaponData.Type weaponType = m_hitInfo.firingWeapon.data.type;
                foreach (EffectByWeaponType effect in effectByWeaponType)
                {
                    if (effect.weaponType == weaponType)
                    {
                        EmitObjectParticles(effect.poolEmitter, 1, point, normal, false);
                        break;
                    }
                }
            }
        }

        // An ammo match replaces material effects for scenery hits, but character hits get the
        // material stage as well.
        if (!hit || character != null)
        {
            if (info != null)
            {
                if (info.type == DamageInfo.Type.Bullet ||
                    info.type == DamageInfo.Type.StrongBullet)
                {
                    PhysicMaterial hitMaterial = collider.material;
                    if (character != null)
                    {
                        // Characters are never matched by their collider's material; they always
                        // map to one of the two character materials.
                        if (character is Player || character is GenericFighter)
                            hitMaterial = humanCharacterMaterial;
                        else
                            hitMaterial = robotCharacterMaterial;
                    }

                    foreach (EffectByMaterial effect in effectByMaterial)
                    {
                        if (effect.material.staticFriction == hitMaterial.staticFriction && effect.material.dynamicFriction == hitMaterial.dynamicFriction && effect.material.bounciness == hitMaterial.bounciness)
                        {
                            if (Main.Instance.QualitySetter.HitSoundsOnScene)
                            {
                                // A ricochet is heard only when vel.sqrMagnitude exceeds 1,
                                // meaning speed above 1 unit per second; non-ricochet hits are
                                // heard whenever the quality flag allows.
                                if (!ricochet || (ricochet && vel.sqrMagnitude > 1))
                                {
                                    ISoundEffect sound = null;
                                    if (_soundCache.TryGetValue(effect.hitSound, out sound))
                                        sound.Play(point);
                                }
                            }

                            if (!ricochet && !behindCamera)
                            {
                                // Every matching emitter entry fires, not just the first.
                                foreach (EmissionByMaterial emitter in effect.emitters)
                                    if (emitter.mWeapon == weapon.data.id || emitter.mWeapon == "Any" || emitter.mWeapon == string.Empty)
                                        EmitObjectParticles(emitter.emitter, emitter.numParticles, point, normal, true);
                                // Decals go only on scenery within DecalLayerCullDistance + 1 of
                                // the camera, and are parented to the hit collider's object so
                                // they move with it.
                                if (character == null)
                                {
                                    // Note: DecalLayerCullDistance should be at least 1 bigger as this is the radius of the model.
                                    if (Main.Instance.QualitySetter.DecalsOnScene &&
                                        (Scene.Camera.transform.position - point).magnitude < Main.Instance.QualitySetter.DecalLayerCullDistance + 1f &&
                                        effect.decals.decalPrefab != null &&
                                        effect.decals.decalPrefab.Length > 0)
                                    {
                                        bool exclusive = true;
                                        // Marks the slot as exclusive for later IsExclusive
                                        // checks; this path does not itself test proximity before
                                        // placing.
                                        AddDecal(collider.gameObject, point, normal, effect.decals.decalSize, effect.decals.randomOrientation, effect.decals.useLightProbes, GetRandomCachedPrefab(ref effect.decals.decalPrefab), exclusive);
                                    }
                                }
                            }

                            break;
                        }
                    }
                }
            }

            // Under the same condition as the material stage, any weapon whose name contains
            // "Cannon" also spawns an explosion. It builds an empty Boom object at the point with
            // FxExplosionCannon attached and a MiniScript whose final callback destroys the Boom
            // parent. It adds a light flash with the player as shooter and plays the Gre_explosion
            // sound.
            if (weapon && weapon.name.Contains("Cannon"))
            {
                GameObject boom = new GameObject("Boom").MoveTo(point);
                GameObject boomEffect = Util.AttachInstantiated(boom, "FxExplosionCannon");
                boomEffect.AddComponent<MiniScript>()
                    .Charge(3f, null, null, null, s => Destroy(s.gameObject.GetParent()));
                ShowDynamicLightFlash(point, Scene.Player.gameObject, Util.ColorFromBytes(205, 136, 106, 255));
                PlayCachedSound("Gre_explosion", point);
            }
        }
    }

    /// <summary>
    /// Enforces one active flash per shooter.
    /// </summary>
    private bool AlreadyOwnMuzzleLight(GameObject shooter)
    {
        foreach (MuzzleFireLight muzzleLight in _muzzleFireLights)
        {
            if (muzzleLight.sourceObject == shooter)
                return true;
        }
        return false;
    }

    /// <summary>
    /// Takes the oldest cached instance and reactivates it. Otherwise it instantiates under
    /// /DynamicLight and gives the projector its own material copy, so per-flash SetColor and
    /// SetFloat calls leave the shared material asset unchanged. Cached instances keep the copy
    /// made at creation.
    /// </summary>
    private GameObject CreateDynamicLight(GameObject prefab)
    {
        GameObject fromCacheGameObject = null;

        List<GameObject> gameObjects;
        if (_muzzleFireLightCache.TryGetValue(prefab, out gameObjects))
        {
            if (gameObjects.Count > 0)
            {
                fromCacheGameObject = gameObjects[0];
                gameObjects.RemoveAt(0);
                fromCacheGameObject.SetActive(true);
            }
        }

        if (!fromCacheGameObject)
        {
            fromCacheGameObject = Instantiate(prefab) as GameObject;
            fromCacheGameObject.SetParent(gameObject.FindOrCreate("/DynamicLight"));

            Projector projector = fromCacheGameObject.gameObject.GetComponent<Projector>();
            projector.material = Instantiate(projector.material) as Material;
        }

        return fromCacheGameObject;
    }

    /// <summary>
    /// Deactivates the instance and files it under its prefab; CreateDynamicLight later takes from
    /// the front of the same list.
    /// </summary>
    private void CacheDynamicLight(GameObject prefab, GameObject instance)
    {
        instance.SetActive(false);
        List<GameObject> gameObjects;
        if (_muzzleFireLightCache.TryGetValue(prefab, out gameObjects))
        {
            gameObjects.Add(instance);
        }
        else
        {
            gameObjects = new List<GameObject>();
            gameObjects.Add(instance);
            _muzzleFireLightCache.Add(prefab, gameObjects);
        }
    }

    /// <summary>
    /// Exits early when lights are disabled, the limit is reached, the current shader LOD selects
    /// no prefab, or the shooter already owns a flash. The shooter must carry a CharacterData
    /// component.
    /// </summary>
    public void ShowDynamicLightFlash(Vector3 position, GameObject shooter, Color lightColor)
    {
        if (!Main.Instance.QualitySetter.MuzzleFireLightEnabled)
            return;

        if (_muzzleFireLights.Count >= muzzleFireLightLimit)
            return;

        bool isPlayer = false;
        GameObject lightPrefab = null;

        if (shooter.GetComponent<CharacterData>().type == CharacterData.eCharacterType.Player ||
            shooter.GetComponent<CharacterData>().type == CharacterData.eCharacterType.PlayerArnold)
        {
            isPlayer = true;
            // Only LOD 200, 400 and 600 select a prefab, and any other value leaves lightPrefab
            // null. At 400 and 600 players get CPP and FPP where other shooters get PV and CPP.
            switch (Shader.globalMaximumLOD)
            {
                case 200:
                    lightPrefab = dynamicPointLightPV;
                    break;
                case 400:
                    lightPrefab = dynamicPointLightCPP;
                    break;
                case 600:
                    lightPrefab = dynamicPointLightFPP;
                    break;
            }
        }
        else
        {
            switch (Shader.globalMaximumLOD)
            {
                case 200:
                    lightPrefab = dynamicPointLightPV;
                    break;
                case 400:
                    lightPrefab = dynamicPointLightPV;
                    break;
                case 600:
                    lightPrefab = dynamicPointLightCPP;
                    break;
            }
        }

        if (!lightPrefab)
            return;

        // The projector-down path is taken whenever the chosen prefab is not the object assigned
        // to dynamicSpotLight.
        bool directional = lightPrefab != dynamicSpotLight;

        if (AlreadyOwnMuzzleLight(shooter))
            return;

        MuzzleFireLight mfLight = new MuzzleFireLight();
        mfLight.prefab = lightPrefab;
        mfLight.gameObject = CreateDynamicLight(lightPrefab);
        mfLight.projector = mfLight.gameObject.GetComponent<Projector>();
        mfLight.projector.material.SetColor("_LightColor", lightColor);

        if (directional)
        {
            mfLight.gameObject.transform.forward = Vector3.down;

            Vector3 offset = Vector3.zero;
            // For the player the light shifts one unit along the shooter's right axis, toward the
            // side the camera is on, measured in the horizontal plane.
            if (isPlayer)
            {
                offset = ((Scene.Camera.camera).transform.position - shooter.transform.position);
                offset.y = 0;
                offset.Normalize();
                offset = shooter.transform.right * Vector3.Dot(shooter.transform.right, offset);
                offset.Normalize();
            }

            Vector3 rayPosition = position + offset * 1.0f;
            mfLight.projector.material.SetVector("_LightPosAndRange", new Vector4(rayPosition.x, rayPosition.y, rayPosition.z, mfLight.projector.farClipPlane));

            // Casts down over the projector range and keeps the farthest hit, the lowest surface,
            // then lifts the light 0.95 of the range above it. Example: range 10 and a farthest
            // hit 3 below rayPosition put the light 6.5 above rayPosition; with no hit it stays at
            // rayPosition.
            RaycastHit[] rayHits = Physics.RaycastAll(rayPosition, Vector3.down, mfLight.projector.farClipPlane, Const.MaskObstacles);
            Vector3 lightPosition = rayPosition;
            if (rayHits.Length > 0)
            {
                foreach (RaycastHit hit in rayHits)
                {
                    Vector3 pos = hit.point - rayPosition;
                    if (pos.magnitude > (lightPosition - rayPosition).magnitude)
                        lightPosition = hit.point;
                }
                lightPosition += Vector3.up * mfLight.projector.farClipPlane * 0.95f;
            }

            mfLight.gameObject.transform.position = lightPosition;
        }
        else
        {
            mfLight.gameObject.transform.position = position;
            // The light sits at the muzzle and points halfway between toward the camera and
            // straight down.
            mfLight.gameObject.transform.forward = (((Scene.Camera.camera).transform.position - position).normalized + Vector3.down).normalized;

            mfLight.projector.material.SetVector("_LightDir", mfLight.gameObject.transform.forward);
        }

        mfLight.sourceObject = shooter;
        mfLight.time = 0.0f;
        // The random speed makes simultaneous flashes fade at slightly different rates.
        mfLight.timeScale = UnityEngine.Random.Range(0.9f, 1.25f);

        _muzzleFireLights.Add(mfLight);
    }

    /// <summary>
    /// Emits muzzle effects and requests a light flash on every shot. It ejects a shell when shell
    /// effects are on and the ammo is neither Plasma nor MiniGun.
    /// </summary>
    public void OnShot(Vector3 position, Vector3 normal, Character shooter, WeaponData weaponData, WeaponData.CartridgeType cartridgeType, WeaponData.AmmoType ammoType, Color dynamicLightColor)
    {
        /* FLashes */
        if (shooter is Player)
        {
            // Players get a muzzle flash only with Plasma but always a flare. Other shooters
            // always get a flash, and a flare when MuzzleFireFlaresEnabled is on and the cartridge
            // type is not None.
            if (ammoType == WeaponData.AmmoType.Plasma)
                EmitObjectParticles(weaponData.muzzleFlash, 1, position, normal, false);
            EmitObjectParticles(weaponData.muzzleFlare, 1, position, normal, false);
        }
        else
        {
            EmitObjectParticles(weaponData.muzzleFlash, 1, position, normal, false, dynamicLightColor);
            if (Main.Instance.QualitySetter.MuzzleFireFlaresEnabled && cartridgeType != WeaponData.CartridgeType.None)
                EmitObjectParticles(weaponData.muzzleFlare, 1, position, normal, false, dynamicLightColor);
        }

        // Every ammo type reaches the same ShowDynamicLightFlash call.
        switch (ammoType)
        {
            case WeaponData.AmmoType.Electric:
            case WeaponData.AmmoType.Plasma:
                ShowDynamicLightFlash(position, shooter.gameObject, dynamicLightColor);
                break;

            case WeaponData.AmmoType.Cryo:
            case WeaponData.AmmoType.Explosive:
            default:
                ShowDynamicLightFlash(position, shooter.gameObject, dynamicLightColor);
                break;
        }

        //Calculate normal
        float a = UnityEngine.Random.Range(0.25f, 0.5f);
        float b = UnityEngine.Random.Range(-0.2f, 0.2f);

        // a in [0.25, 0.5] tilts from the shooter's right toward up, and b adds forward or
        // backward jitter. Example: a = 0.25 and b = 0 give 0.75 right plus 0.25 up, about 18
        // degrees above horizontal.
        Vector3 direction = (shooter.transform.right * (1 - a) + shooter.transform.up * a + shooter.transform.forward * b).normalized;
        direction *= UnityEngine.Random.Range(3.5f, 4f);

        //Invalid for plasma
        if (Main.Instance.QualitySetter.ShellEffectsOnScene && ammoType != WeaponData.AmmoType.Plasma && ammoType != WeaponData.AmmoType.MiniGun)
            foreach (EffectByCartridgeType effect in effectByCartridgeType)
            {
                if (effect.cartridgeType == cartridgeType)
                {
                    EmitObjectParticles(effect.poolEmitter, 1, position, direction.normalized, false);
                    break;
                }
            }

    }

    public void OnChargedHit(Vector3 position, Vector3 normal)
    {
    }

    /// <summary>
    /// Emission depends on weaponOverheat being assigned and uses weaponOverheatPool.
    /// </summary>
    public void OnWeaponOverheat(Vector3 position, Vector3 normal)
    {
        if (weaponOverheat)
            EmitObjectParticles(weaponOverheatPool, 1, position, normal, false);
    }

    /// <summary>
    /// Emission depends on botHeadDismemberment being assigned; the damage sound plays either way.
    /// </summary>
    public void OnBotHeadDismemberment(Vector3 position, Vector3 normal)
    {
        if (botHeadDismemberment)
            EmitObjectParticles(botHeadDismembermentPool, 1, position, normal, false);

        PlayCachedSound("E_take_damage", position);
    }

    public void OnCrawlingEndoExplosion(Vector3 position, Vector3 normal)
    {
        // The explosion sound plays even when no pool is assigned.
        if (crawlingEndoExplosionPool)
            EmitObjectParticles(crawlingEndoExplosionPool, 1, position, normal, false);

        PlayCachedSound("Gre_explosion", position);
    }

    /// <summary>
    /// Returns every decal under parent, at any depth, to its cache and frees its slot; children
    /// that are not decals are searched recursively. Indices are collected first because ReuseDecal
    /// reparents each decal to the cache group, which would shift child indices while iterating.
    /// </summary>
    public void HideDecals(GameObject parent)
    {
        int childCount = parent.transform.childCount;
        // get indices of the decals
        List<int> decalIndexBuffer = new List<int>();
        for (int i = 0; i < childCount; i++)
        {
            GameObject child = parent.transform.GetChild(i).gameObject;
            int decalIndex = GetDecalIndex(child);
            if (decalIndex >= 0)
                decalIndexBuffer.Add(decalIndex);
            else
                HideDecals(child);
        }

        // free the decals
        foreach (int decalIndex in decalIndexBuffer)
        {
            ReuseDecal(_decals[decalIndex].prefab, _decals[decalIndex].gameObject);
            // Clearing the slot keeps AddDecal from returning the same instance to the cache a
            // second time when the ring reaches this slot.
            _decals[decalIndex].prefab = null;
            _decals[decalIndex].gameObject = null;
            _decals[decalIndex].exclusive = false;
        }
    }

    /// <summary>
    /// Queues a body for Update, where callback runs each frame while the body is awake; the body's
    /// GameObject is destroyed once it sleeps or is gone.
    /// </summary>
    public void Kill(Rigidbody body, Action<Rigidbody> callback)
    {
        _deathRow.Add(new KeyValuePair<Rigidbody, Action<Rigidbody>>(body, callback));
    }

    /// <summary>
    /// Counts down sleepByTime with ±0.1 s jitter, holding the timer in the closure, one per call.
    /// When time runs out the body is put to sleep, and a following Update destroys it once
    /// IsSleeping reports true.
    /// </summary>
    public void Kill(Rigidbody body, float sleepByTime)
    { // sleep the killed body
        float timeLeft = sleepByTime + UnityEngine.Random.Range(-0.1f, 0.1f);
        Kill(body, delegate(Rigidbody b)
          {
              timeLeft -= Time.deltaTime;
              if (timeLeft <= 0.0f)
              {//sleep
                  b.Sleep();
              }
          });
    }

    /// <summary>
    /// Body and per-frame callback pairs, processed in Update.
    /// </summary>
    private List<KeyValuePair<Rigidbody, Action<Rigidbody>>> _deathRow = new List<KeyValuePair<Rigidbody, Action<Rigidbody>>>();

    /// <summary>
    /// Coroutine that projects a decal along a randomly spread ray, then shrinks and shifts it
    /// until all four corners land on the same flat surface. It gives up when the ray hits nothing,
    /// when exclusize is set and an exclusive decal is too close, or when the fitting loop runs
    /// out.
    /// </summary>
    IEnumerator AddDecalEx(Ray ray, GameObject prefab, float spread, float maxProjectionDistance, float maxSize, float minSize, bool randomOrientation, bool useLightProbes, bool exclusize, AddDecalCallback callback)
    {
        _addDecalExLock = true;
        ray.direction = Spread(ray.direction, spread);

        RaycastHit hit = RaycastNearest(ray.origin, ray.direction, maxProjectionDistance, Const.MaskObstacles);
        if ((hit.distance == float.PositiveInfinity) ||
            (hit.distance != float.PositiveInfinity && exclusize && !IsExclusive(hit.point, maxSize)))
        {
            _addDecalExLock = false;
            yield break;
        }

        // Saved here because hit is overwritten by the corner rays below.
        GameObject gameObject = hit.collider.gameObject;
        yield return new WaitForEndOfFrame(); // this is the only way to retrieve 100% correct normals in Unity..
        Vector3 hitNormal = hit.normal;
        // Same tangent construction as AddDecal; the corners of a square of the current size lie
        // at ±half size along both tangents.
        Vector3 hitAxeX = new Vector3(hitNormal.y, hitNormal.z, hitNormal.x);
        Vector3 hitAxeY = Vector3.Cross(hitAxeX, hitNormal);
        hitAxeX = Vector3.Cross(hitNormal, hitAxeY);
        Vector3 hitPosition = hit.point + hitNormal * 0.01f;
        float size = maxSize;
        // iter1 caps the loop at eight attempts although iter0 starts at 16; the loop also stops
        // once size drops below minSize.
        int iter1 = 8;
        // resize the decal if it cannot be placed correctly on the hit-point
        for (int iter0 = 16; iter0 > 0; iter0--)
        {
            bool ok = true;
            float hs = 0.5f * size;
            Vector3[] region0 = new Vector3[4] { hitAxeY * hs + hitAxeX * hs, hitAxeY * hs - hitAxeX * hs, -hitAxeY * hs + hitAxeX * hs, -hitAxeY * hs - hitAxeX * hs };
            Vector3[] normal0 = new Vector3[4] { Vector3.zero, Vector3.zero, Vector3.zero, Vector3.zero };
            float[] dists0 = new float[4];
            for (int i = 0; i < 4; i++)
            {
                // Each corner ray starts 0.01 above the surface and looks back along the normal
                // for up to one unit.
                hit = RaycastNearest(hitPosition + region0[i], -hitNormal, 1.0f, Const.MaskObstacles);
                if (hit.distance == float.PositiveInfinity)
                {
                    ok = false;
                    continue;
                }
                else
                {
                    normal0[i] = hit.normal;
                    dists0[i] = hit.distance;
                }
            }

            Vector3 nrmCenter = Vector3.zero;
            // A corner passes only if its normal matches the hit normal within 0.001 and its
            // distance is 0.01 within 0.001. A corner that missed keeps a zero normal, so it fails
            // too. The summed offsets of failing corners then move the center away by maxSize/16
            // per try; with maxSize 1 the step is 0.0625, and size goes 1, 0.9375, 0.879 and so
            // on.
            for (int i = 0; i < 4; i++)
            {
                // check if the region is planar and override region0[i]
                if ((normal0[i] - hitNormal).magnitude > 0.001f || Mathf.Abs(dists0[i] - 0.01f) > 0.001f)
                {
                    nrmCenter += region0[i];
                    ok = false;
                }
            }

            if (ok)
            {
                // AddDecal adds its own 0.01 lift, so the lift used for probing is removed first.
                hitPosition = hitPosition - hitNormal * 0.01f;// correct the hit position
                GameObject decal = AddDecal(gameObject, hitPosition, hitNormal, size, randomOrientation, useLightProbes, prefab, true);
                if (callback != null)
                    callback(decal);
                break;
            }
            else
                hitPosition = hitPosition + nrmCenter.normalized * maxSize * -0.0625f;

            // resize..
            size *= 0.9375f;

            // hard exit in order to prevent infinite looping
            if (--iter1 == 0 || size < minSize)
                break;
        }
        _addDecalExLock = false;
    }
}
