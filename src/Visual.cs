/*
 * Holds shared render resources and drives three visual effects: outline overlays, a global
 * colour-correction fade and laser sights. An outline is an instanced material appended to a
 * renderer's shared materials; it is later found and removed by material name. Colour correction
 * sets global shader keywords and floats. Enable and Disable only set the target state, and Update
 * must run every frame to step _ccFactor toward it and tint the player grid. The constructor and
 * Destroy both switch the effect off at once, and the static laser helpers manage a LineRenderer
 * and an optional LensFlare taken from an instantiated prefab.
 */
using Zenmetor.SoundManager;
using UnityEngine;
using System;
using System.Collections.Generic;

public class Visual
{

    /// <summary>
    /// Fades are measured in real seconds: a full fade-in takes 1 s and a full fade-out 0.5 s. The
    /// shader receives _ccFactor^1.5 and the grid blend uses _ccFactor^6. At factor 0.5 the grid
    /// blend is only about 0.016, so the grid changes colour mainly near the end of a fade-in.
    /// </summary>
    const float CCFadeInTime  = 1;
    const float CCFadeOutTime = 0.5f;
    const float CCFactorPower = 1.5f;
    const float GridFactorPower = 6;

    public Visual()
    {
        // Outline materials serve as templates: ShowOutline instantiates a copy per renderer, and
        // later lookups match those copies by name.
        _outlineZAlways  = Resources.Load("Materials/RedOutline", typeof(Material)) as Material;
        _outlineZGreater = Resources.Load("Materials/YellowOutline", typeof(Material)) as Material;
        _blueForceField = Resources.Load("Materials/BlueForceField", typeof(Material)) as Material;
        _redForceField = Resources.Load("Materials/RedForceField", typeof(Material)) as Material;
        _characterDissolveShader = Resources.Load("Shaders/CKZ2-Bump-Specular-BRDF-ColorMask-TransparentNoise-CG", typeof(Shader)) as Shader;
        _diffuseDissolveShader = Resources.Load("Shaders/CKZ2-Diffuse-TransparentNoise-CG", typeof(Shader)) as Shader;
        _noiseTexture = Resources.Load("VFX/Texture/Noise01", typeof(Texture2D)) as Texture2D;
        // Starts with colour correction forced fully off, which disables the keyword and the
        // player grid immediately.
        DisableColorCorrection(false);
    }

    public void Update()
    {
        UpdateColorCorrection();
    }

    public void Destroy()
    {
        // Switches off instantly instead of fading, because a fade only advances through Update
        // calls.
        DisableColorCorrection(false);
    }

    public Material blueForceField{
        get{ return _blueForceField; }
    }
    
    public Material redForceField{
        get{ return _redForceField;}
    }

    public Shader characterDissolveShader{
        get {return _characterDissolveShader;}
    }

    public Shader diffuseDissolveShader{
        get {return _diffuseDissolveShader;}
    }

    public Texture2D noiseTexture{
        get { return _noiseTexture;}
    }
    
    public bool HasMaterial(Renderer r, Material m)
    {
        // Matching uses the material name rather than the reference, so instanced copies named
        // after a template are found; null slots are skipped.
        Material[] materials = r.sharedMaterials;
        for (int i = 0; i < materials.Length; ++i) {
            if (materials[i] != null && materials[i].name == m.name) {
                return true;
            }
        }
        return false;
    }
    
    public void ForEachMaterial(Renderer r, Material m, Action<Material> callback)
    {
        for (int i = 0; i < r.sharedMaterials.Length; ++i) {
            // Each slot whose name matches m is passed to the callback, so every outline copy of
            // one kind is updated.
            if (r.sharedMaterials[i].name == m.name) {
                callback(r.sharedMaterials[i]);
            }
        }
    }

    public void AddMaterial(Renderer r, Material m)
    {
        Material[] materials = r.sharedMaterials;
        // Builds an array one slot longer, places m last and assigns it back, so m is drawn in
        // addition to the existing materials.
        Material[] newMaterials = new Material[materials.Length + 1];
        for (int i = 0; i < materials.Length; ++i) {
            newMaterials[i] = materials[i];
        }
        newMaterials[newMaterials.Length-1] = m;
        r.sharedMaterials = newMaterials;
    }

    public void RemoveMaterial(Renderer r, Material m) {
        if (!HasMaterial(r, m)) {
            return;
        }
        
        Material[] materials = r.sharedMaterials;
        if (materials.Length > 0) {
            // HasMaterial has already found a match, so the new array is exactly one slot shorter.
            Material[] newMaterials = new Material[materials.Length-1];
        
            int j = 0;
            bool rm = false;
            
            for (int i = 0; i < materials.Length; ++i) {
                // rm turns true after the first match, so later slots with the same name are kept
                // and each call removes only one.
                if (materials[i] == null || materials[i].name != m.name || rm) {
                    newMaterials[j] = materials[i];
                    ++j;
                } else {
                    if (!rm) {
                        rm = true; //delete first occurence
                    }
                }
            }
            r.sharedMaterials = newMaterials;
        }
    }

    public void RemoveMaterials(Renderer r, Material m)
    {
        // Each pass removes one match and rescans with HasMaterial, repeating until no slot with
        // that name remains.
        while (HasMaterial(r, m)) {
            RemoveMaterial(r, m);
        }
    }

    public void SetColorRamp(GameObject obj, Texture2D colorRamp)
    {
    }
    
    public void EnableColorCorrection(string colorRampName)
    {
        // The fade-in restarts from factor 0 with a fresh start time, even if a fade-out was still
        // running.
        _ccEnabled = true;
        _ccFactor = 0;
        _ccRealTime0 = TimeControl.realTime;

        Shader.EnableKeyword("COLOR_CORRECTION_ON");
        Shader.DisableKeyword("COLOR_CORRECTION_OFF");
        Shader.SetGlobalFloat("_CCFactor",0);
        Shader.SetGlobalFloat("_CCAnimation", 0);
        Shader.SetGlobalFloat("_CCDistance", 0);

        _lastColorRamp = null;
        // Ramps are cached by name, and a failed load caches null too. A missing ramp is therefore
        // not reloaded, and _ColorRamp keeps its previous texture.
        if (!_ccRampCache.TryGetValue(colorRampName, out _lastColorRamp)) {
            _lastColorRamp = Resources.Load(colorRampName, typeof(Texture2D)) as Texture2D;
            _ccRampCache.Add(colorRampName, _lastColorRamp);
        }
        if (_lastColorRamp != null) {
            Shader.SetGlobalTexture("_ColorRamp", _lastColorRamp);
        }
        if (Scene.Exists() && Scene.Player != null) {
            Scene.Player.IsGridEnabled = true;
            // The grid starts black to match GridColor0, and UpdateColorCorrection blends it
            // toward GridColor1 as the fade rises.
            Scene.Player.GridColor = Color.black;
        }
    }

    public void DisableColorCorrection(bool fadeOut=true)
    {
        if(fadeOut) {
            _ccEnabled = false;
            // Setting the factor to 1 starts the drain from full, even if a fade-in had not
            // finished; Update then lowers it over CCFadeOutTime.
            _ccFactor = 1;
            _ccRealTime0 = TimeControl.realTime;
        } else {
            _ccEnabled = false;
            _ccFactor = 0;
            _ccRealTime0 = TimeControl.realTime;
            // Factor 0 plus the forced update runs the fade-out branch once, and that pass turns
            // the keywords and the grid off at once.
            UpdateColorCorrection(true);
        }
    }

    public void SetColorCorrectionAnimation(float animation)
    {
        Shader.SetGlobalFloat("_CCAnimation",animation);
    }

    public void SetColorCorrectionDistance(float distance)
    {
        Shader.SetGlobalFloat("_CCDistance",distance);
    }

    readonly Color GridColor0 = Color.black;
    readonly Color GridColor1 = Util.ColorFromBytes(255, 144, 0,255);
    Dictionary<string, Texture2D> _ccRampCache = new Dictionary<string, Texture2D>();

    void UpdateColorCorrection(bool forceFadeOutUpdate = false)
    {
        if (_ccEnabled) {
            float realTime = TimeControl.realTime;
            float dt = realTime - _ccRealTime0;
            // Example: at factor 0.4 with a 0.1 s step, the factor becomes 0.5 and the shader
            // receives 0.5^1.5, about 0.354.
            _ccFactor = Mathf.Clamp01(_ccFactor + dt / CCFadeInTime);
            Shader.SetGlobalFloat("_CCFactor", Mathf.Pow(_ccFactor, CCFactorPower));
            if (_lastColorRamp != null) {
                Shader.SetGlobalTexture("_ColorRamp", _lastColorRamp);
            }
            if (Scene.Exists() && Scene.Player != null) {
                float factor = Mathf.Pow(_ccFactor, GridFactorPower);
                Scene.Player.GridColor = GridColor0 * (1 - factor) + GridColor1 * factor;
            }

            // Saving this step's time makes the next dt the time since this call, because the
            // factor is built up step by step.
            _ccRealTime0 = realTime;
        } else if(_ccFactor > 0 || forceFadeOutUpdate){
            float realTime = TimeControl.realTime;
            float dt = realTime - _ccRealTime0;
            _ccFactor = Mathf.Clamp01(_ccFactor - dt/CCFadeOutTime);
            Shader.SetGlobalFloat("_CCFactor", Mathf.Pow(_ccFactor, CCFactorPower));
            if (Scene.Exists() && Scene.Player != null) {
                float factor = Mathf.Pow(_ccFactor, GridFactorPower);
                Scene.Player.GridColor = GridColor0 * (1 - factor) + GridColor1 * factor;
            }
            // When the factor reaches zero, the keywords switch to off and the grid is hidden.
            if (_ccFactor <= float.Epsilon) {
                _ccFactor = 0f;
                Shader.DisableKeyword("COLOR_CORRECTION_ON");
                Shader.EnableKeyword("COLOR_CORRECTION_OFF");
                if (Scene.Exists() && Scene.Player != null) {
                    Scene.Player.IsGridEnabled = false;
                }
            }

            _ccRealTime0 = realTime;
        }
    }

    public void ShowOutline(GameObject obj, Color color, bool zAlways) {
        ShowOutlineInternal(obj, color, zAlways);
    }
    
    public void SetOutlineColor(GameObject obj, Color color){
        SetOutlineColorInternal(obj, color);
    }

    public void SetOutlineStrength(GameObject obj, float strength){
        SetOutlineStrengthInternal(obj, strength);
    }
    
    public void HideOverlays(GameObject obj)
    {
        HideOutlineInternal(obj);
    }

    public void ShowOutlineCharacter(Character character, Color color, bool zAlways)
    {
        // Uses the character's own renderer lists instead of searching the child hierarchy.
        foreach (SkinnedMeshRenderer mesh in character.skinnedMeshRenderer) {
            ShowOutline(mesh, color, zAlways);
        }
        foreach (MeshRenderer mesh in character.meshRenderers) {
            // Renderers on the TransparentFX or Gui3d layers get no outline, and the same filter
            // is applied in every outline helper.
            if(mesh.gameObject.layer != Const.LayerTransparentFX && mesh.gameObject.layer != Const.LayerGui3d)
                ShowOutline(mesh, color, zAlways);
        }
    }

    public void HideOverlaysCharacter(Character character)
    {
        foreach (SkinnedMeshRenderer mesh in character.skinnedMeshRenderer) {
            HideOutline(mesh);
        }
        foreach (MeshRenderer mesh in character.meshRenderers) {
            if(mesh.gameObject.layer != Const.LayerTransparentFX && mesh.gameObject.layer != Const.LayerGui3d)
                HideOutline(mesh);
        }
    }

    void ShowOutlineInternal(GameObject obj, Color color, bool zAlways)
    {
        // Inactive children are included, so disabled parts receive the outline and show it once
        // they are activated.
        SkinnedMeshRenderer[] SMr = obj.GetComponentsInChildren<SkinnedMeshRenderer>(true);
        foreach (SkinnedMeshRenderer mesh in SMr) {
            ShowOutline(mesh, color, zAlways);
        }

        MeshRenderer[] Mr = obj.GetComponentsInChildren<MeshRenderer>(true);
        foreach (MeshRenderer mesh in Mr) {
            if(mesh.gameObject.layer != Const.LayerTransparentFX && mesh.gameObject.layer != Const.LayerGui3d)
                ShowOutline(mesh, color, zAlways);
        }
    }

    void SetOutlineColorInternal(GameObject obj, Color color)
    {
        SkinnedMeshRenderer[] SMr = obj.GetComponentsInChildren<SkinnedMeshRenderer>(true);
        foreach (SkinnedMeshRenderer mesh in SMr) {
            SetOutlineColor(mesh, color);
        }

        MeshRenderer[] Mr = obj.GetComponentsInChildren<MeshRenderer>(true);
        foreach (MeshRenderer mesh in Mr) {
            if(mesh.gameObject.layer != Const.LayerTransparentFX && mesh.gameObject.layer != Const.LayerGui3d)
                SetOutlineColor(mesh, color);
        }
    }

    void SetOutlineStrengthInternal(GameObject obj, float strength)
    {
        SkinnedMeshRenderer[] SMr = obj.GetComponentsInChildren<SkinnedMeshRenderer>(true);
        foreach (SkinnedMeshRenderer mesh in SMr) {
            SetOutlineStrength(mesh, strength);
        }

        MeshRenderer[] Mr = obj.GetComponentsInChildren<MeshRenderer>(true);
        foreach (MeshRenderer mesh in Mr) {
            if(mesh.gameObject.layer != Const.LayerTransparentFX && mesh.gameObject.layer != Const.LayerGui3d)
                SetOutlineStrength(mesh, strength);
        }
    }

    void HideOutlineInternal(GameObject obj)
    {
        SkinnedMeshRenderer[] SMr = obj.GetComponentsInChildren<SkinnedMeshRenderer>(true);
        foreach (SkinnedMeshRenderer mesh in SMr) {
            HideOutline(mesh);
        }

        MeshRenderer[] Mr = obj.GetComponentsInChildren<MeshRenderer>(true);
        foreach (MeshRenderer mesh in Mr) {
            if(mesh.gameObject.layer != Const.LayerTransparentFX && mesh.gameObject.layer != Const.LayerGui3d)
                HideOutline(mesh);
        }
    }

    void ShowOutline(Renderer mesh, Color color,bool zAlways)
    {
        if (mesh.gameObject.layer == Const.LayerTransparentFX) {
            return;
        }
        // Each call adds a new instance, so showing an outline twice stacks two materials;
        // HideOutline removes all of them.
        Material m = UnityEngine.Object.Instantiate(zAlways ? _outlineZAlways : _outlineZGreater) as Material;
        // Instantiate gives the copy a different name. Restoring the template's name is what lets
        // HasMaterial, ForEachMaterial and RemoveMaterial find the copy.
        m.name = zAlways ? _outlineZAlways.name : _outlineZGreater.name;
        m.SetColor("_OutlineColor", color);
        AddMaterial(mesh, m);
    }

    void SetOutlineColor(Renderer mesh, Color color)
    {
        if (mesh.gameObject.layer == Const.LayerTransparentFX) {
            return;
        }
        Action<Material> callback = (m) => m.SetColor("_OutlineColor", color);
        // Both templates are checked because the object may have been outlined in either depth
        // mode.
        ForEachMaterial(mesh, _outlineZAlways, callback);
        ForEachMaterial(mesh, _outlineZGreater, callback);
    }

    void SetOutlineStrength(Renderer mesh, float strength)
    {
        if (mesh.gameObject.layer == Const.LayerTransparentFX) {
            return;
        }
        Action<Material> callback = (m) => m.SetFloat("_Strength", strength);
        ForEachMaterial(mesh, _outlineZAlways, callback);
        ForEachMaterial(mesh, _outlineZGreater, callback);
    }
    
    void HideOutline(Renderer mesh)
    {
        // Clears both outline kinds whichever mode was used to show them.
        RemoveMaterials(mesh, _outlineZAlways);
        RemoveMaterials(mesh, _outlineZGreater);
    }

    public void ChangeMaterials<RendererType>(GameObject obj, int layerMask, string resourceName)
        where RendererType : Renderer
    {
        // Loads the material once and assigns the same result to every matching renderer.
        Material mat = Util.LoadFromResourcesOrBundles<Material>("Assets/Characters/Models/Materials/Bundles", resourceName);
        RendererType renderer;
        // Without the includeInactive flag, unlike the outline helpers, inactive children are
        // skipped here.
        RendererType[] renderers = obj.GetComponentsInChildren<RendererType>();
        for (int r = 0; r < renderers.Length; r++) {
            renderer = renderers[r];
            // Only renderers whose layer bit is set in layerMask change; for example, layer 8
            // needs bit 1<<8 = 256.
            if ((layerMask & (1 << renderer.gameObject.layer)) == 0) continue;
            renderer.material = mat;
        }
    }

    // === LASER ================

    public class Laser
    {
        /// <summary>
        /// Line that draws the beam; UpdateLaser sets its vertex count to 2 to show it and to 0 to
        /// hide it.
        /// </summary>
        public LineRenderer renderer;
        public LensFlare flare;
        public Color color;
        /// <summary>
        /// Not set by CreateLaser; it must be assigned before UpdateLaser is called with show set
        /// to true.
        /// </summary>
        public Transform barrel;
        public void SetParent(GameObject gameObject) {
            if (renderer != null) Util.SetParent(renderer.gameObject, gameObject);
        }
    }

    public static Laser CreateLaser(GameObject parent)
    {
        var laser = new Laser();
        var sightObj = Resources.Load("LaserSight") as GameObject;
        // The base colour is scaled by CCFactorPower, 1.5, and UpdateLaser later multiplies it by
        // progress.
        laser.color = Color.white*CCFactorPower;
        
        sightObj = UnityEngine.Object.Instantiate(sightObj) as GameObject;
        Util.SetParent(sightObj, parent);
        laser.renderer = sightObj.GetComponent<LineRenderer>();
        // Zero vertices keeps the line hidden until UpdateLaser draws it.
        laser.renderer.SetVertexCount(0);
        laser.flare = sightObj.GetComponent<LensFlare>();
        laser.flare.brightness = 0;
        
        return laser;
    }

    public static Laser CreateLaser(GameObject parent, Color color, bool needFlare)
    {
        var laser = new Laser();
        var sightObj = Resources.Load("LaserSight") as GameObject;
        laser.color = color*CCFactorPower;
        
        sightObj = UnityEngine.Object.Instantiate(sightObj) as GameObject;
        Util.SetParent(sightObj, parent);
        laser.renderer = sightObj.GetComponent<LineRenderer>();
        laser.renderer.SetVertexCount(0);
        if(needFlare){
            laser.flare = sightObj.GetComponent<LensFlare>();
            laser.flare.brightness = 0;
        }
        else{
            // A null flare makes UpdateLaser and DestroyLaser skip all flare work.
            laser.flare = null;
        }
        
        return laser;
    }

    public static void UpdateLaser(Laser laser, bool show, float progress, Vector3 to)
    {
        if (show) {
            const float cosA = 1f;
            // cosA is 1, so a is 1 and laserEnd equals to; the point test, taken along -up at the
            // same distance, gets zero weight.
            float a = Mathf.Pow(cosA, 4);
            Transform lt = laser.barrel;
                
            // The start point is shifted 0.0125 units against the barrel's right and forward axes.
            Vector3 shftFrom = lt.right * -0.0125f + lt.forward * -0.0125f;
            Vector3 from = lt.position + shftFrom;
            Vector3 test = lt.position - lt.up * (lt.position - to).magnitude;
            Vector3 p = to;
            Vector3 laserEnd = test * (1-a) + p * a;
                        
            laser.renderer.SetVertexCount(2);
            laser.renderer.SetPosition(0, from);
            laser.renderer.SetPosition(1, laserEnd);
            laser.renderer.material.SetColor("_Color", laser.color *progress);
            if(laser.flare){
                float dt = Vector3.Dot((from - to).normalized, Scene.Camera.transform.forward);
                // dt is the cosine between the direction from the target back to the barrel and
                // the camera's forward axis. The flare peaks at 10 when the camera looks straight
                // back along the beam; at dt 0.9 it is about 10 * 0.59 = 5.9.
                laser.flare.brightness =  10 * Mathf.Pow(dt, 5);
                laser.flare.transform.position = lt.transform.position + shftFrom;
                laser.flare.color = laser.color * progress;
            }
        } 
        else {
            // Each part is checked before use, so hiding still works after DestroyLaser has run.
            if (laser.renderer) {
                laser.renderer.SetVertexCount(0);
            }
            if (laser.flare) {
                laser.flare.brightness = 0;
            }
        }
    }

    public static void DestroyLaser(Laser laser)
    {
        if (laser.flare) {
            // Only the components are destroyed, not the instantiated LaserSight object they sit
            // on.
            UnityEngine.Object.Destroy(laser.flare);
        }
        if (laser.renderer) {
            UnityEngine.Object.Destroy(laser.renderer);
            laser.renderer = null;
        }
    }

    /// <summary>
    /// _ccEnabled is the target state, _ccFactor the current fade level from 0 to 1, and
    /// _ccRealTime0 the real time of the last step, used to compute dt.
    /// </summary>
    bool _ccEnabled;
    float _ccFactor;
    float _ccRealTime0;
    Texture2D _lastColorRamp;
    /// <summary>
    /// Outline templates; only their instanced copies are attached to renderers.
    /// </summary>
    Material _outlineZAlways;
    Material _outlineZGreater;
    Material _blueForceField;
    Material _redForceField;
    Shader _characterDissolveShader;
    Shader _diffuseDissolveShader;
    Texture2D _noiseTexture;
    
    Material mEnemyMaterial;
	Material mSquadmatesMaterial;
}
