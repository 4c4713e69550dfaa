using UnityEngine;

/// <summary>
/// This object will be destroy if the current platform is low-generation hardware
/// </summary>
public class DestroyIfLowGeneration: MonoBehaviour
{
    void Start()
    {
        if (Singleton<HdPlatform>.Instance.IsLowGeneration())
        {
            Destroy(gameObject);
        }
    }
}
