/*
 * Represents a pack of costume items that is sold through one of several real-money store entries
 * and, once bought, hands out every pack member. Purchase asks GetIAPItem for a price tier. The
 * tier starts at 1 and rises by one for each other costume pack whose default store entry is
 * cheaper. GetIAPFromVariant turns that tier into a store id made of the pack id plus "_" and the
 * tier, with "_sale" added while on sale. Give looks up the pack members, orders them so helmets
 * come last, gives each one, and equips the Arnold costume if the pack also held a T800 costume.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using UnityEngine;

public class CostumePackShopItem : PackShopItem
{
    public string packImage;
    public string modelPath;
    public string weaponId;
    public string shopScreenPos;
    public string shopScreenAngle;
    public IAPShopItem _deafultIAP = null;
    public string packvariant;

    public string description2 = string.Empty;

    public override bool IsUIUpdateRequiredOnStateChange()
    {
        return false;
    }

    /// <summary>
    /// Lazily resolves and caches the variant-1 store entry; a null result is not cached, so the
    /// lookup is retried on every read while it is missing.
    /// </summary>
    public IAPShopItem DeafultIAP
    {
        get
        {
            if ( _deafultIAP == null )
            {
                _deafultIAP = GetIAPFromVariant(1);
            }

            return _deafultIAP;
        }
    }


    private int _iapVariant = 1;
    /// <summary>
    /// Example: if two other packs have cheaper default entries and neither has a unique shop item,
    /// the variant is 3 and the entry looked up is this id plus "_3". When packvariant is set, only
    /// cheaper packs belonging to the active test group are counted.
    /// </summary>
    public IAPShopItem GetIAPItem()
    {

        // Reset on each call so the count does not carry over between lookups.
        _iapVariant = 1;
        var costumePackItems = Main.Instance.ShopData.storeConfig.AllCostumePackItems;
        for (int i = 0; i < costumePackItems.Count; i++)
        {
            if (this.id != costumePackItems[i].id &&
                !costumePackItems[i].IsHavingUniqueShopItem() &&
                costumePackItems[i].DeafultIAP != null && this.DeafultIAP != null &&
                costumePackItems[i].DeafultIAP.defaultPrice < this.DeafultIAP.defaultPrice)
            {
                if (string.IsNullOrEmpty(packvariant) || costumePackItems[i].IsActivePackVariant())
                {
                    _iapVariant++;
                }
            }
        }
        
        return  GetIAPFromVariant(_iapVariant);

    }

    private IAPShopItem GetIAPFromVariant(int variant)
    {
        string isOnSale = string.Empty;
        // The sale check is made on this pack item itself and switches which set of variant ids is
        // looked up.
        if (this.IsOnSale())
        {
            isOnSale = "_sale";
        }

        string iapItemId = id + "_" + variant.ToString() + isOnSale;
        var storeItem = Main.Instance.ShopData.storeConfig.FindItemById( iapItemId );
        // The assertion only reports a missing entry; the method still returns null, which
        // Purchase handles by falling back to the base purchase.
        HdDebug.Assert(storeItem != null && storeItem is IAPShopItem, "IAP variant for costume pack doesn't exists iapItemId = " + iapItemId);
        return storeItem as IAPShopItem;
    }

    public override StoreConfigItem Clone()
    {
        var clone = new CostumePackShopItem();
        Override(clone);
        return clone;
    }

    /// <summary>
    /// Only the image, weapon, model, second description and pack variant are copied here; other
    /// pack fields keep the target's values.
    /// </summary>
    public override void Override( StoreConfigItem other )
    {
        base.Override( other );
        var o = other as CostumePackShopItem;
        o.packImage = packImage;
        o.weaponId = weaponId;
        o.modelPath = modelPath;
        o.description2 = description2;
        o.packvariant = packvariant;
    }

    public override void Purchase()
    {
        IAPShopItem iapItem = GetIAPItem();
        if (iapItem != null)
            iapItem.Buy(false);
        else
            base.Purchase();
    }

    public override void SetupShopPlate( BaseShopItemPlate plate_ )
    {
        base.SetupShopPlate( plate_ );
        var plate = plate_ as CommonShopItemPlate;
        if (plate != null)
            plate.SetStarRating( false, 0 );
    }

    public override void Give(bool equip, int overrideCount = 0)
    {
        List<ShopPackData> inc = ShopPackData.GetPackById( id );

        //Make sure the order is set such that the helmet comes last
        inc.Sort((ShopPackData a, ShopPackData b) => 
        {
            

            //Item a
            var itemA = Main.Instance.ShopData.GetStoreItem(a.item);

            //Item b
            var itemB = Main.Instance.ShopData.GetStoreItem(b.item);

            // Any helmet sorts after any non-helmet, and two helmets compare equal, so helmets are
            // given after the other members.
            if(itemA != null && itemB != null)
            {
                if( itemA is HelmetShopItem || itemB is HelmetShopItem )
                {
                    //Both are helmet shop items
                    if(itemA is HelmetShopItem && itemB is HelmetShopItem)
                        return 0;

                    //Item A is helmet shop item
                    if (itemA is HelmetShopItem)
                        return 1;

                    //Item B is a helmet shop item
                    if (itemB is HelmetShopItem)
                        return -1;
                }

            }           

            // When both are costumes, the first argument is placed after the second if it is a
            // T800 and before it otherwise; a single costume sorts after a non-costume.
            if (itemA != null && itemB != null && itemA is CostumeShopItem && itemB is CostumeShopItem)
            {
                var isT800 = (itemA as CostumeShopItem).GetCostumeData().IsT800;
                return  isT800 ? 1 : -1;
            }

            if (itemA != null && itemA is CostumeShopItem)
            {    
                return 1;
            }

            if (itemB != null && itemB is CostumeShopItem)
            {
                return -1;
            }

            return 0;
        }
     );

        CostumeShopItem arnoldCostume = null;
        CostumeShopItem t800Costume = null;

        if ( inc != null )
        {
            // Members are given in sorted order, and the last Arnold and last T800 costume seen
            // are remembered for the equip step below.
            for ( int i = 0; i < inc.Count; ++i )
            {
                ShopPackData sid = inc[i];
                ShopPackData.GivePackItem( sid );
                CostumeShopItem costume = Main.Instance.ShopData.GetStoreItem(sid.item) as CostumeShopItem;
                if(costume != null && costume.GetCostumeData().CostumeType == CostumeData.eCostumeType.Arnold)
                {
                    arnoldCostume = costume;
                }
                if (costume != null && costume.GetCostumeData().CostumeType == CostumeData.eCostumeType.T800)
                {
                    t800Costume = costume;
                }
            }
        }
        // Only when the pack held both an Arnold and a T800 costume is the Arnold one equipped
        // again, so it is the one left worn whatever order the costumes were given in.
        if (arnoldCostume != null && t800Costume != null)
            arnoldCostume.Equip();            
    }

    string GetActiveCostumePackGroup()
    {
        return ABTestingParameters.mCostumesPackVariant;
    }

    /// <summary>
    /// True when packvariant equals the active costume pack test group string.
    /// </summary>
    public bool IsActivePackVariant()
    {
        return this.packvariant == GetActiveCostumePackGroup();
    }
}
