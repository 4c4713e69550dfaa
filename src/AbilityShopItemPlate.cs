/*
 * Marks a shop plate for ability items; it adds nothing to CommonShopItemPlate.
 */
using UnityEngine;

public class AbilityShopItemPlate : CommonShopItemPlate {

	public AbilityShopItemPlate () {
		
	}
}
