/*
 * The same distortion animation, using the text variant of the shader so it works on labels.
 */
using UnityEngine;

[AddComponentMenu("NGUI/Animation/Distortion Shader (Label)")]
public class UIAnimationShaderDistortionTextureLabel : UIAnimationShaderDistortionTexture {
    protected override string GetShaderName() {
        return "RBC/UI/UI-Colored-Text-DistortionTexture";
    }
}
