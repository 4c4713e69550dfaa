using UnityEngine;

/// <summary>
/// This particle will be destroyed after the amount of time.
/// </summary>
public class DestroyAfterTime : MonoBehaviour
{
    public float time;
    private float mTimer;

    void Start()
    {
        mTimer = 0;
    }

    void Update()
    {
        mTimer += Time.deltaTime;
        if (mTimer >= time)
        {
            Destroy(gameObject);
        }
    }
}
