/*
 * Replaces the inherited icon load with the costume's player image from Resources; an empty path
 * leaves the current texture untouched.
 */
using UnityEngine;

public class CostumeShopItemPlate : CommonShopItemPlate
{
	protected override void SetTexture(BaseShopItem item)
	{
		HdDebug.Assert(item is CostumeShopItem);
		CostumeShopItem costumeShopItem = item as CostumeShopItem;
		if (!string.IsNullOrEmpty(costumeShopItem.playerImage))
		{
			UIUtil.SetTexture(_weaponTexture, Resources.Load(costumeShopItem.playerImage) as Texture);
		}
	}
}
