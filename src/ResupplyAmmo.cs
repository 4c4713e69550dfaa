/*
 * Refills the player's ammunition on use and then shows a HUD message. If a specific ammo type is
 * set, it picks weapons by that type; otherwise it picks them by the resupply mode. Amounts are
 * fractions of each weapon's maximum ammo.
 */
using UnityEngine;
using System.Collections.Generic;

public class ResupplyAmmo : MonoBehaviour
{
    public ResupplyWhat resupply = ResupplyWhat.All;

    public WeaponData.AmmoType resupplySpecific = WeaponData.AmmoType.None;

    public float amount = 0.5f; // 50%

    public enum ResupplyWhat { Current, Recommended, All, Balanced }

    private void OnUse()
    {
        Player player = Scene.Player;

        // A set ammo type overrides the mode: every carried weapon using it gets its total ammo
        // refilled, but not its clip.
        if(resupplySpecific != WeaponData.AmmoType.None)
        {
            foreach(var w in player.inventory.weapons)
            {
                if(w.GetComponent<Weapon>().ammunition == resupplySpecific)
                {
                    Resupply(w.GetComponent<Weapon>(), amount);
                }
            }
        }
        else if(resupply == ResupplyWhat.Current || resupply == ResupplyWhat.Recommended)
        {
            // Current and Recommended act alike: only the active weapon's total is refilled.
            Resupply(player.inventory.weapon.GetComponent<Weapon>(), amount);
        }
        else if(resupply == ResupplyWhat.All)
        {
            ResupplyAll(player.inventory, amount);
        }
        else if(resupply == ResupplyWhat.Balanced)
        {
            int weaponTargets = 0;
            foreach(var w in player.inventory.weapons)
                if(w  &&  w.GetMaxAmmo() > 0)
                    weaponTargets++;

            float amountOverride = 1.0f;
            if(weaponTargets > 0)
            {
                // Example: four weapons with positive max ammo give 4^1.5 = 8, so with amount 0.5
                // each weapon gets 0.0625 of its maximum. With no eligible weapons, the factor
                // stays 1.
                amountOverride = 1.0f / Mathf.Pow(weaponTargets, 1.5f);
            }

            Debug.Log(string.Format("Resupply targets: {0} resupply coefficient {1}", weaponTargets, amount * amountOverride));

            ResupplyAll(player.inventory, amount * amountOverride);
        }

        var txtMessage = (resupply == ResupplyWhat.All) ?
            Singleton<HdLocalizationManager>.Instance.Localize("Ammo resupplied for all weapons!")
            : Singleton<HdLocalizationManager>.Instance.Localize("Ammo resupplied!");
        Main.Instance.Nui.hud.ShowInfo(txtMessage);

        Invoke("Used", 0.0f);
    }

    private void Used()
    {
    }

    private void OnActivate()
    {
    }

    public static void Resupply(Weapon weapon, float amountPercent)
    {
        // Rounding up gives at least one round for any positive fraction when max ammo is
        // positive; 30 × 0.0625 = 1.875 adds 2.
        weapon.AddTotalAmmo(Mathf.CeilToInt(weapon.GetMaxAmmo() * amountPercent));
    }

    public static void ResupplyClip(Weapon weapon, float amountPercent)
    {
        weapon.AddAmmo(Mathf.CeilToInt(weapon.GetAmmoClipSize() * amountPercent));
    }

    public static void ResupplyAll(HumanInventory inventory, float amountPercent)
    {
        var usedAmmoTypes = new HashSet<WeaponData.AmmoType>();

        foreach(var go in inventory.weapons)
        {
            Weapon weapon = go.GetComponent<Weapon>();

            // Only the first weapon of each ammo type is refilled, total and clip; later weapons
            // sharing that type are skipped.
            if(usedAmmoTypes.Contains(weapon.ammunition))
                continue;

            Resupply(weapon, amountPercent);
            ResupplyClip(weapon, amountPercent);

            usedAmmoTypes.Add(weapon.ammunition);
        }
    }
}
