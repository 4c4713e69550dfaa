/*
 * Heals a Character gradually over Duration seconds after Init, then adds any remainder and
 * removes itself and its effect.
 */
using UnityEngine;

public class HumanHealer : MonoBehaviour
{
    public float HealthToHeal = 100.0f;
    public float Duration = 1.0f;
    public ParticleSystem HealEffect;

    private Character ch;
    private float toHeal;
    private float duration;
    private ParticleSystem effect;


    public void Init(Character character)
    {
        ch = character;
        toHeal = HealthToHeal;
        duration = Duration;
        if (HealEffect != null)
        {
            effect = Instantiate(HealEffect) as ParticleSystem;
            effect.transform.parent = transform;
            effect.transform.localPosition = Vector3.zero;
        }

        // Characters other than the Player receive the whole amount at once.
        if (!(ch is Player))
        {
            Done();
        }
    }

    private void Update()
    {
        // With HealthToHeal 100, Duration 1 and a 0.02 frame, 2 points are healed, capped by what
        // is left in toHeal.
        float toHealNow = HealthToHeal * Time.deltaTime / Duration;
        toHealNow = Mathf.Min(toHealNow, toHeal);
        toHeal -= toHealNow;

        ch.health = Mathf.Min(ch.healthTotal, ch.health + toHealNow);
        duration -= Time.deltaTime;

        if (duration <= 0.0f)
        {
            Done();
        }
    }

    private void Done()
    {
        // Adds whatever rounding left over, still capped at healthTotal.
        ch.health = Mathf.Min(ch.healthTotal, ch.health + toHeal);
        if (effect != null)
        {
            Destroy(effect.gameObject);
        }
        Destroy(this);
    }
}
