/*
 * Defines the XML-loaded settings for a consumable and the runtime object that its Create method
 * builds. A Consumable tracks its own cooldown from Time.time. Its stock is kept in the player's
 * consumables store, keyed by the data id. Consume checks readiness, starts the cooldown, takes
 * one from the stock, plays the optional sound, runs the subclass hook OnConsume and then raises
 * the onConsumed event. ActiveAbility pins the count at one so it never runs out, and
 * PassiveAbility is hidden in active pause.
 */
using System.Xml.Serialization;
using UnityEngine;
using Zenmetor.SoundManager;

public abstract class ConsumableData : BaseData
{
    [XmlAttribute] public string id;
    
    [XmlAttribute] public float cooldown = 1.0f;

    [XmlAttribute] public string consumeSound;

    [XmlAttribute] public string hudIconTexturePath;

    [XmlAttribute] public string shopIcon;

    [XmlAttribute] public string typeName;

    public virtual bool IsAvailbale() { return true; }

    public abstract Consumable Create();

    public override void Check()
    {
        CheckResourcePath(hudIconTexturePath);
    }
}

public abstract class Consumable
{
    public Consumable(ConsumableData data)
    {
        _data = data;
        _cooldown = _data.cooldown;
        // Backdating the last use by one full cooldown makes a new consumable ready at once: time
        // left is max(0, cooldown - cooldown) = 0.
        _lastConsumeTime = Time.time - _cooldown;
    }

    public string id{
        get { return _data.id;}
    }

    public virtual bool IsShownInActivePause() { return true; }

    #region HUD Icon
    public Texture2D hudIconTexture{
        get { return Util.GetCachedOrLoad(ref _hudIcon, _data.hudIconTexturePath);}
    }
    #endregion

    #region Count
    public virtual int count{
        get {
            return Main.Instance.PlayerInfo.consumables.GetConsumableCount(_data.id);
        }
        set {
            Main.Instance.PlayerInfo.consumables.SetConsumableCount(_data.id, value);
        }
    }
    #endregion

    public float GetRechargeTimeLeft()
    {
        return Mathf.Max(0, _cooldown - (Time.time - _lastConsumeTime));
    }

    public float GetRechargeProgress()
    {
        // в процентах (0-1)
        if (_cooldown > 0) {
            // Example: with a cooldown of 4 and 1 second since use, 3 seconds are left, so
            // progress is 1 - 3/4 = 0.25.
            return 1 - Mathf.Clamp01(GetRechargeTimeLeft() / _cooldown);
        } else {
            // A zero or negative cooldown counts as fully recharged, which also avoids dividing by
            // zero.
            return 1;
        }
    }

    public bool IsAvailable()
    {
        return _data.IsAvailbale();
    }

    public virtual bool IsReadyToConsume()
    {
        return GetRechargeTimeLeft() <= 0 && count > 0;
    }

    public virtual bool CanBeUsedDuringMovement()
    {
        return false;
    }

    public virtual void ApplyUpgrade(UpgradeTreeData.StatNodeData upgrade) {}
    
    public Player owner{ get; private set; }
    public virtual void Init(Player player)  {
        owner = player;
    }

    protected virtual void OnConsume() { }

    public void Consume()
    {
        if(!IsReadyToConsume()) return;
        _lastConsumeTime = Time.time;
        // The count drops before OnConsume runs, so overrides see the stock already reduced.
        count -= 1;
        if(!string.IsNullOrEmpty(_data.consumeSound)) 
        {
            ISoundEffect effect = SoundManager.Instance.GetEffect(_data.consumeSound);
            if(null != effect)
            {
                effect.Play();
                effect.Dispose();
            }
        }
        OnConsume();
        Main.Instance.Events.onConsumed.Invoke(Scene.Player, this);
    }

    Texture2D _hudIcon;
    protected float _lastConsumeTime;
    protected float _cooldown;

    private ConsumableData _data;
}
public abstract class ActiveAbility : Consumable
{
    public ActiveAbility(ConsumableData data) : base(data)
    {
    }

    public override int count{
        get {return 1;}
        // Writes are ignored, so Consume never uses up an active ability and readiness depends
        // only on the cooldown.
        set {}
    }
}

public abstract class PassiveAbility : Consumable
{
    public PassiveAbility(ConsumableData data) : base(data)
    {
    }

    /// <summary>
    /// Passive abilities are left out of the active pause list.
    /// </summary>
    public override bool IsShownInActivePause() { return false; }
}
