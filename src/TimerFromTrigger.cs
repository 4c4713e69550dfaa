/*
 * Shows the parent trigger's remaining recharge time as minutes and seconds, and lengthens that
 * trigger's recharge by rechargeIncrease on each use.
 */
using UnityEngine;

public class TimerFromTrigger : MonoBehaviour
{
    private void Awake()
    {
        this.trigger = ((!Util.GetParent(base.gameObject)) ? null : Util.GetParent(base.gameObject).GetComponent<Trigger_>());
    }

    public string GetText()
    {
        if (this.trigger.rechargeLeftTime() == 0f)
        {
            return string.Empty;
        }
        int num = Mathf.FloorToInt(this.trigger.rechargeLeftTime());
        // 0x3c is 60, so 125.7 s floors to 125 and reads "2:05"; a remaining time of exactly zero
        // shows nothing.
        return string.Format("{0}:{1:00}", num / 0x3c, num % 0x3c);
    }

    private void OnUse()
    {
        this.trigger.rechargeDuration += this.rechargeIncrease;
    }

    public float rechargeIncrease = 5f;
    
    private Trigger_ trigger;
}
