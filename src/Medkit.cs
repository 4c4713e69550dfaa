/*
 * Medkit consumable whose data carries a heal amount and a duration. Consuming it adds a
 * HumanHealer component to the scene player and shows a HUD message. For a robot player it also
 * plays a voice line that depends on the remaining stock. It is ready only while the player is
 * below 99 percent of total health.
 */
using UnityEngine;
using System.Xml.Serialization;

[XmlType("medkit")]
public class MedkitConsumableData : ConsumableData
{
    [XmlAttribute]  public float healthToHeal;
    [XmlAttribute]  public float duration;

    public override Consumable Create()
    {
        return new MedkitConsumable(this);
    }
}


public class MedkitConsumable : Consumable
{
    public MedkitConsumable(MedkitConsumableData data) : base(data)
    {
        // Keeps the data as its own type so the heal fields can be read, because the base class
        // holds its copy privately.
        _data = data;
    }

    public override bool CanBeUsedDuringMovement()
    {
        return true;
    }

    protected override void OnConsume()
    {
        // A new healer component is added on every use, so overlapping uses each run their own
        // healer.
        HumanHealer healer = Scene.Player.gameObject.AddComponent<HumanHealer>();
        healer.HealthToHeal = _data.healthToHeal;
        healer.Duration = _data.duration;
        healer.HealEffect = null;
        healer.Init(Scene.Player);
        Main.Instance.Nui.hud.ShowInfo(string.Format(Singleton<HdLocalizationManager>.Instance.Localize("Healing {0} hp"), _data.healthToHeal));
        if (Scene.Player.isRobot)  
        {
            // Consume has already reduced the count here, so zero means the last medkit was just
            // used.
            if (count <= 0)  
            {
                App.Instance.PlayArnoldVoiceOver("OutOfMedKits", Scene.Player.transform.position, App.VOPlayMethod.Normal);
            }
            else  
            {
                App.Instance.PlayArnoldVoiceOver("RepairNotification", Scene.Player.transform.position, App.VOPlayMethod.Normal);
            }
        }
    }

    public override bool IsReadyToConsume()
    {
        
        bool check = false;
        // Example: with 100 total health, a medkit is refused at 99 or more and allowed at 98.9.
        if (Scene.Player.health < Scene.Player.healthTotal * 0.99f)
            check = true;
        
        return base.IsReadyToConsume() && check;
    }
    
        
    private MedkitConsumableData _data;
}
