/*
 * Consumable whose use does nothing beyond the base steps: cooldown, stock decrement, sound and
 * event.
 */
using System.Xml.Serialization;
[XmlType("SecondaryAmmo")]
public class SecondaryAmmoConsumableData : ConsumableData
{
    [XmlAttribute] public float healthToHeal;
    [XmlAttribute] public float duration;

    public override Consumable Create()
    {
        return new SecondaryAmmoConsumable(this);
    }
}


public class SecondaryAmmoConsumable : Consumable
{
    public SecondaryAmmoConsumable(SecondaryAmmoConsumableData data) : base(data)
    {
    }

    public override bool CanBeUsedDuringMovement()
    {
        return true;
    }

    protected override void OnConsume()
    {
    }

    public override bool IsReadyToConsume()
    {
        bool check = true;
        // check is always true, so readiness is just the base cooldown-and-stock test.
        return base.IsReadyToConsume() && check;
    }
}
