/*
 * Wraps every ParticleSystem under one prefab copy so a pool can fire, move and pause them
 * together and can tell when the copy is free again. Emitting marks the copy alive and restarts
 * its timer. Update later marks it dead, either when a positive m_LifeTime has elapsed or, with no
 * lifetime, when none of its systems is alive. InstanceList reuses dead copies, or destroys them
 * when m_canDestroyAfterTime is set.
 */
using UnityEngine;

/// <summary>
/// reusable object
/// </summary>
public class ParticlePoolObject : MonoBehaviour
{
    public bool m_canDestroyAfterTime;
    public float m_LifeTime;

    ParticleSystem[] mParticles; //reference to particle
    float mTimer;
    bool mIsAlive;   //is alive

    void Awake()
    {
        mParticles = GetComponentsInChildren<ParticleSystem>();
        HdDebug.Assert(mParticles != null, " No particles for " + name);
        mTimer = 0;
        // Starts alive, so a newly cloned copy is not handed out again until Update has first
        // marked it dead.
        mIsAlive = true;
    }

    public void Emit(int numParticles, Vector3 position, Vector3 forward)
    {
        mIsAlive = true;
        mTimer = 0;
        foreach (ParticleSystem ps in mParticles)
        {
            ps.transform.position = position;
            ps.transform.forward = forward;
            ps.Emit(numParticles);
        }
    }

    public void SetPosition(Vector3 position)
    {
        foreach (ParticleSystem ps in mParticles)
        {
            ps.transform.position = position;
        }
    }

    public void SetRotation(Quaternion rotation)
    {
        foreach (ParticleSystem ps in mParticles)
        {
            ps.transform.rotation = rotation;
        }
    }

    public void SetForward(Vector3 forward)
    {
        foreach (ParticleSystem ps in mParticles)
        {
            ps.transform.forward = forward;
        }
    }

    public void Emit(int numParticles)
    {
        mIsAlive = true;
        mTimer = 0;
        foreach (ParticleSystem ps in mParticles)
        {
            ps.Emit(numParticles);
        }
    }    

    public void EmitParticlesWithVelocity(int numParticles, Vector3 velocity)
    {
        mIsAlive = true;
        mTimer = 0;
        foreach (ParticleSystem ps in mParticles)
        {
            ps.Emit(numParticles);
            // The array is sized after Emit so it holds the new particles. Every live particle in
            // the system, including ones left from earlier emissions, gets the same velocity.
            ParticleSystem.Particle[] particles = new ParticleSystem.Particle[ps.particleCount];
            int size = ps.GetParticles(particles);
            for (int i = 0; i < size; i++)
            {
                particles[i].velocity = velocity;
            }
            ps.SetParticles(particles, size);
        }
    }

    public void Pause()
    {
        foreach (ParticleSystem ps in mParticles)
        {
            ps.Pause(true);
        }
    }

    public void Play()
    {
        foreach (ParticleSystem ps in mParticles)
        {
            ps.Play(true);
        }
    }

    public bool CanDestroy()
    {
        if (m_canDestroyAfterTime == true && mIsAlive == false)
        {
            return true;
        }

        return false;
    }

    public bool IsAlive()
    { 
        return mIsAlive;
    }

    void Update()
    {
        if (mIsAlive == false)
        {
            return;
        }

        // A zero or negative lifetime means the copy lives until all its systems have stopped; any
        // one system still alive keeps it alive for this frame.
        if (m_LifeTime <= 0.0f)
        {
            mTimer += Time.deltaTime;
            foreach (ParticleSystem ps in mParticles)
            {
                if (ps.IsAlive() == true)
                {
                    return;
                }
            }
            mIsAlive = false;
        }
        else
        {
            mTimer += Time.deltaTime;
            // A positive lifetime ignores the particles: with m_LifeTime 2, the copy is marked
            // dead on the first frame its accumulated time reaches 2 seconds.
            if (mTimer >= m_LifeTime)
            {
                mIsAlive = false;
            }
        }
    }
}
