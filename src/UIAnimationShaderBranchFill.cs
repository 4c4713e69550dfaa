/*
 * Writes a lerped "_Threshold" float into a copy of setMaterial on this object's UITexture. The
 * previous material comes back on stop.
 */
using UnityEngine;

[AddComponentMenu("NGUI/Animation/Branch Fill")]
public class UIAnimationShaderBranchFill : UIAnimation {
    public Material setMaterial;
    public float thresholdFrom;
    public float thresholdTo = 100f;

    private UITexture _texture;
    private Material _prevMaterial;

    protected override void OnPlay() {
        _texture = GetComponent<UITexture> ();
        _prevMaterial = _texture.material;
        _texture.material = new Material (setMaterial);
    }

    protected override void OnUpdate(float factor) {
        // Mathf.Lerp clamps factor, so the threshold stays between the two ends. With 0 and 100, a
        // factor of 0.5 gives 50.
        _texture.material.SetFloat ("_Threshold", Mathf.Lerp (thresholdFrom, thresholdTo, factor));
    }

    protected override void OnStop() {
        _texture.material = _prevMaterial;
    }
}
