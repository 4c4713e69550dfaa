/*
 * Base for animations that drive a shader on UI widgets. OnPlay looks up the named shader and
 * moves each widget not already using it onto one shared material through NUIChangeShader. It then
 * collects every affected material into a set. Subclasses write shader properties into that set in
 * OnUpdate, and OnStop reverts the moved widgets and clears the state.
 */
using System.Collections.Generic;
using UnityEngine;

public abstract class UIAnimationShader : UIAnimation {
    private Shader _cachedShader;
    private List<NUIChangeShader> _changeShaders;

    public Material specifiedMaterial;
    /// <summary>
    /// Null until the first OnPlay and again after OnStop, so subclasses read it only while
    /// playing.
    /// </summary>
    protected HashSet<Material> materials { get; private set; }

    protected abstract string GetShaderName();

    public bool animateChildren = true;

    protected Shader shader {
        get {
            // The result of Shader.Find is cached once it is non-null. A missing shader is
            // searched for again on every access.
            if (_cachedShader == null) {
                _cachedShader = Shader.Find(GetShaderName());
            }
            return _cachedShader;
        }
    }

    public void AddMaterial(Material m) {
        // Only materials that already use this animation's shader are added. It must be called
        // after OnPlay has created the set.
        if (m != null && m.shader == shader) {
            materials.Add(m);
        }
    }

    protected override void OnPlay() {
        materials = new HashSet<Material>();

        if (shader != null) {
            // One material is created per play and shared by every widget that gets switched.
            var sharedMaterial = new Material(shader);

            var widgets = animateChildren ? this.GetComponentsInChildren<UIWidget>(false) : this.GetComponents<UIWidget>();

            _changeShaders = new List<NUIChangeShader>(widgets.Length);

            foreach (var widget in widgets) {
                if (widget.material == null) {
                    continue;
                }

                if (widget.material.shader != this.shader) {
                    var changeShader = NUIChangeShader.Apply(widget, sharedMaterial);
                    _changeShaders.Add(changeShader);
                    if (changeShader.material != null) {
                        materials.Add(changeShader.material);
                    }
                } else {
                    materials.Add(widget.material);
                }
            }

            AddMaterial(specifiedMaterial);
        }
    }

    protected override void OnStop() {
        if (_changeShaders != null) {
            foreach (var e in _changeShaders) {
                e.Revert();
            }
        }

        materials = null;
        _changeShaders = null;
    }

    protected override void OnUpdate(float factor) {
    }

    void OnApplicationQuit() {
        // Stopping on quit makes the switched widgets revert their shader change.
        if (isPlaying) {
            Stop();
        }
    }
}
