/*
 * Animates the blur direction of the Blur3Lookups shader, with the blur vector scaled from zero up
 * to its full value.
 */
using UnityEngine;

[AddComponentMenu("NGUI/Animation/Blur3Lookups Shader")]
public class UIAnimationShaderBlur3Lookups : UIAnimationShader {
    [Compact]
    public Vector2 blur;

    Vector4 _blur = Vector4.zero;
    
    protected override string GetShaderName() {
        return "RBC/UI/UI-Colored-Blur3Lookups";
    }

    protected override void OnUpdate(float factor) {
        _blur.x = blur.x * factor;
        // z and w stay zero, and every collected material receives the same vector.
        _blur.y = blur.y * factor;

        foreach (var material in materials) {
            material.SetVector("_BlurDirection", _blur);
        }

        base.OnUpdate(factor);
    }
}
