/*
 * Inspector-editable palette of named UI colours. Channels are written as byte values over 255, so
 * 158f/255 is about 0.62. Helpers map a tier index and an ammo type to a colour. UIBigButton's
 * SetStyle reads the six mainButton colours for its six styles.
 */
using UnityEngine;

public class UIColors : MonoBehaviour 
{
    public Color[] tiers;
    public Color energyColor = Color.cyan;
    public Color mainButtonNormal = new Color(158f / 255, 158f / 255, 158f / 255);
    public Color mainButtonPositive = new Color(47f / 255, 134f / 255, 83f / 255);
    public Color mainButtonNegative = Color.red;
    /// <summary>
    /// This is the same grey as mainButtonNormal, but at 0.3 alpha.
    /// </summary>
    public Color mainButtonDisabled = new Color(158f / 255, 158f / 255, 158f / 255, 0.3f);
    public Color mainButtonMisc = Color.yellow;
    public Color mainButtonSwap = Color.blue;
    public Color mainButtonGold = Color.yellow;
    public Color mainButton3C = Color.gray;
    public Color statsPositive = new Color(118f / 255, 236f / 255, 139f / 255);
    public Color statsNegative = new Color(202f / 255, 62f / 255, 63f / 255);
    public Color statsBlue = new Color(31f / 255, 169f / 255, 218f / 255);
    public Color settingKnobOn = Color.red;
    public Color settingKnobOff = Color.green;
    public Color settingSound = Color.cyan;
    public Color settingMusic = Color.green;
    public Color settingSensitivity = Color.yellow;
    public Color fontText = Color.white;
    public Color fontHeading1 = Color.white;
    public Color fontHighlight = Color.white;
    public Color fontPositive = Color.white;
    public Color fontNegative = Color.white;
    public Color fontHC = Color.white;
    public Color fontSC = Color.white;
    public Color fontTC = Color.white;
    public Color fontGold = Color.yellow;
    public Color plasmaPlus = Color.white;
    public Color HEI = Color.white;
    public Color HV = Color.white;
    public Color violetColor = new Color(149f / 255, 88f / 255, 235f / 255);    
    /// <summary>
    /// The alpha of 102/255 is 0.4.
    /// </summary>
    public Color dullGreen = new Color(0f, 0.5f, 0f, 102f/255);
    public Color rareMissionColor = new Color(246f/255, 188f / 255, 6f/255, 255f/255);
    public Color challengeMissionColor = new Color(181f / 255, 89f / 255, 255f / 255, 255f / 255);
    /// <summary>
    /// 000 / 255 is integer division and yields 0, the same as 0f.
    /// </summary>
    public Color lockedColor = new Color(255f / 255, 000 / 255, 000f / 255, 255f / 255);
    public Color storePositive = Color.cyan;
    public Color HEIColor = new Color(255f / 255, 103f / 255, 000f / 255, 255f / 255);
    public Color DUColor = new Color(253f / 255, 185f / 255, 03f / 255, 255f / 255);
    public Color PlasmaColor = new Color(174f / 255, 88f / 255, 255f / 255, 255f / 255); 
    public Color upgradeDone = new Color(136f / 255, 136f / 255, 136f / 255, 255f / 255);   
    public Color activeColor = new Color(0f / 255, 255f / 255, 192f / 255, 255f / 255); 
    public Color ultraRareColor = new Color(253f / 255, 251f / 255, 39f / 255, 255f / 255); 

    public Color GetTierColor(int tier)
    {
        if (tier < 0)
        {
            // A negative tier returns fully transparent black.
            return new Color(0, 0, 0, 0);
        }
        // Tiers wrap around: with 4 colours, tier 5 returns tiers[1]. A non-negative tier needs a
        // non-empty array, since modulo by a zero length throws.
        return tiers[tier%tiers.Length];
    }

    public Color GetAmmoColor(WeaponData.AmmoType ammoType)
    {
        // Ammo types pair up onto three colours: PLM and PLP use plasmaPlus, DU and HEI use HEI,
        // and ELE and HV use HV. Any other value returns white.
        Color c = Color.white;
        switch (ammoType)
        {
            case WeaponData.AmmoType.PLM: 
                c = plasmaPlus;
                break;
            case WeaponData.AmmoType.PLP:
                c = plasmaPlus; 
                break;
            case WeaponData.AmmoType.DU:
                c = HEI; 
                break;
            case WeaponData.AmmoType.HEI: 
                c = HEI; 
                break;
            case WeaponData.AmmoType.ELE:
                c = HV;
                break;
            case WeaponData.AmmoType.HV: 
                c = HV; 
                break;
        }

        return c;
    }

}
