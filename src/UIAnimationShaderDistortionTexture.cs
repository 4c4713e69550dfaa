/*
 * Applies a distortion texture through the shader base. OnPlay assigns the texture and passes the
 * DISTORTION keyword pair to each collected material. OnUpdate writes curve-shaped distortion and
 * shift values every frame. OnStop passes the keywords in reverse order before the base reverts
 * the widgets.
 */
using UnityEngine;

[AddComponentMenu("NGUI/Animation/Distortion Shader")]
public class UIAnimationShaderDistortionTexture : UIAnimationShader {
    public Texture distortionTexture;

    public float textureRotation;
    public float textureShiftFactor;

    [Compact]
    public Vector2 textureMoveDirection;

    [Compact]
    public Vector2 textureProjection = Vector2.one;

    [Compact]
    public Vector2 distortionFactor = Vector2.one;

    /// <summary>
    /// By default the X and Y curves stay at 1, so distortion equals distortionFactor throughout.
    /// The shift curve rises linearly from 0 to 1.
    /// </summary>
    public AnimationCurve distortionFactorXCurve = AnimationCurve.Linear(0f, 1f, 1f, 1f);
    public AnimationCurve distortionFactorYCurve = AnimationCurve.Linear(0f, 1f, 1f, 1f);
    public AnimationCurve textureShiftCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);
    
    Vector4 _distortion = Vector4.zero;
    
    protected override string GetShaderName() {
        return "RBC/UI/UI-Colored-DistortionTexture";
    }

    protected override void OnPlay() {
        // The base must run first because it fills materials.
        base.OnPlay();

        foreach (var material in materials) {
            material.SetTexture("_DistortionTex", distortionTexture);
            Util.ToggleKeyword(material, "DISTORTION_ON", "DISTORTION_OFF");
        }
    }

    protected override void OnUpdate(float factor) {
        _distortion.x = distortionFactorXCurve.Evaluate(factor) * distortionFactor.x;
        _distortion.y = distortionFactorYCurve.Evaluate(factor) * distortionFactor.y;

        // A zero move direction normalizes to zero and gives no shift. With direction (3,4), a
        // curve value of 0.5 and textureShiftFactor 2, the shift is (0.6,0.8).
        var textureShift = textureMoveDirection.normalized * textureShiftCurve.Evaluate(factor) * textureShiftFactor;

        foreach (var material in materials) {
            material.SetVector("_DistortionFactor", _distortion);
            material.SetVector("_TextureShift", textureShift);
            material.SetVector("_TextureProjection", textureProjection);
            material.SetFloat("_TextureRotation", textureRotation);
        }

        base.OnUpdate(factor);
    }

    protected override void OnStop() {
        // This must run before base.OnStop, which sets materials to null.
        foreach (var material in materials) {
            Util.ToggleKeyword(material, "DISTORTION_OFF", "DISTORTION_ON");
        }

        base.OnStop();
    }
}
