/*
 * Holds UI distortion materials and a ramp texture assigned in the scene, and on Awake looks up
 * four UI shaders by name so other code can read them through read-only properties.
 */
using UnityEngine;

public class NUIEffectsManager : MonoBehaviour 
{
	public Material fontDistortion;
	public Material atlasHomeDistortion;

    public Shader coloredShader { get; private set; }
    public Shader coloredGrayScaleShader { get; private set; }
    public Shader selfLumShader { get; private set; }
    public Shader outlinedShader { get; private set; }
    public Texture distortionRampHome;

    private void Awake()
    {
        coloredShader = Shader.Find("RBC/UI/UI-Colored");
        coloredGrayScaleShader = Shader.Find("RBC/UI/UI-Colored-GrayScale");
        selfLumShader = Shader.Find("RBC/UI/UI-Colored-Selflum");
        outlinedShader = Shader.Find("RBC/UI/UI-Colored-Outlined");
	}
}
