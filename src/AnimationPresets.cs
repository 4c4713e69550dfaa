/*
 * Extension methods that fill a distortion-texture label animation with fixed text values and
 * return it for chaining; the power overload applies those values first, then scales only the
 * distortion factor.
 */
using UnityEngine;

public static class AnimationPresets 
{
    public static UIAnimationShaderDistortionTextureLabel SetupPresetForText(this UIAnimationShaderDistortionTextureLabel anim)
    {        
        anim.distortionTexture = Main.Instance.Nui.effectsManager.distortionRampHome;        
        anim.textureProjection = new Vector2(10.0f, 1.0f);
        anim.textureRotation = 90.0f;
        anim.distortionFactor = new Vector2(0.159f, 0.0f);
        anim.textureShiftFactor = 4.0f;
        anim.textureMoveDirection = new Vector2(1.0f, 0.0f);
        anim.delayBeforeStart = 0.0f;
        anim.duration = 0.3f;
        anim.destroyOnFinish = false;
        anim.easingType = Interpolators.EasingType.Linear;
        return anim;            
    }

    public static UIAnimationShaderDistortionTextureLabel SetupPresetForText(this UIAnimationShaderDistortionTextureLabel anim, float power)
    {
        SetupPresetForText(anim);
        // With power 2 the preset factor (0.159, 0) becomes (0.318, 0); the y part stays zero for
        // any power.
        anim.distortionFactor = anim.distortionFactor*power;
        return anim;
    }
    
}
