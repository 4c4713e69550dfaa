using UnityEngine;

/// <summary>
/// Don't Destroy when load new scene(s)
/// </summary>
public class DontDestroy : MonoBehaviour
{
    void Awake()
    {
        DontDestroyOnLoad(transform.gameObject);
    }
}
