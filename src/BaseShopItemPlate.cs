/*
 * Abstract base for the UI plates that show one shop item. Awake makes sure a BoxCollider exists,
 * and the default GetWidth and GetHeight read its size. Subclasses fill the plate from an item in
 * Init, and owners subscribe to onClick.
 */
using UnityEngine;

public abstract class BaseShopItemPlate : NUIElement
{
    public System.Action<BaseShopItem> onClick;

    protected BoxCollider _collider;

    protected BaseShopItemPlate()
    {
    }

    public abstract void Init(BaseShopItem item);

    public virtual void SetNumber(int number)
    {
    }

    public virtual void PlayAppearAnimation(float delay)
    {

    }

    public virtual void StopAllAnimations()
    {
    }

    /// <summary>
    /// Plates always report as not cached, whatever NUIElement's default is.
    /// </summary>
    public override bool IsCached()
    {
        return false;
    }

    /// <summary>
    /// Reads the collider that Awake adds, so calling this before Awake has run fails on a null
    /// _collider.
    /// </summary>
    public virtual float GetWidth()
    {
        return _collider.size.x;
    }

    public virtual float GetHeight()
    {
        return _collider.size.y;
    }

    /// <summary>
    /// Default priority 1. WeaponShopItem.selectionPriority uses the same 1 for unequipped items
    /// and 10 for equipped ones.
    /// </summary>
    public virtual int GetSelectionPriority()
    {
        return 1;
    }

    protected virtual void Awake()
    {
        _collider = Util.GetOrAddComponent<BoxCollider>(this.gameObject);
    }
}
