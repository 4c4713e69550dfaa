/*
 * Animates the chromatic aberration direction, scaling aberration by factor so the offset grows
 * from nothing to full.
 */
using UnityEngine;

[AddComponentMenu("NGUI/Animation/ChromaticAberration Shader")]
public class UIAnimationShaderChromaticAberration : UIAnimationShader {
    [Compact]
    public Vector2 aberration;
    Vector4 _aberration = Vector4.zero;
    
    protected override string GetShaderName() {
        return "RBC/UI/UI-Colored-ChromaticAberration";
    }

    protected override void OnUpdate(float factor) {
        _aberration.x = aberration.x * factor;
        // Only x and y are set, and the same vector goes to every collected material.
        _aberration.y = aberration.y * factor;

        foreach (var material in materials) {
            material.SetVector("_AberrationDirection", _aberration);
        }

        base.OnUpdate(factor);
    }
}
