using UnityEngine;

/// <summary>
/// The light that casts the level's depth-map shadows; the scene looks it up through Scene.Shadow.
/// </summary>
public class DepthShadowLight : MonoBehaviour
{
}
