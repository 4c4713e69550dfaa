/*
 * Every frame, even in the editor, sets the global _MainLight colour to this light's colour times
 * its intensity.
 */
using UnityEngine;

[ExecuteInEditMode]
public class SetGlobalLightColor : MonoBehaviour {
    void Update() {
        Shader.SetGlobalColor("_MainLight", light.color * light.intensity);
    }

}
