using UnityEngine;

/// <summary>
/// This object will be destroy if the current platform is low and mid-generation hardware
/// </summary>
public class DestroyIfLowOrMidGeneration : MonoBehaviour
{
    void Start()
    {
        if (Singleton<HdPlatform>.Instance.IsHighGeneration() == false)
        {
            Destroy(gameObject);
        }
    }
}
