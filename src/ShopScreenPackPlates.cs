using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The plates that show what a pack holds, one child plate per item with its "image" texture and
/// "count" label; plates beyond the pack's items are hidden.
/// </summary>
public class ShopScreenPackPlates : MonoBehaviour
{
	public void SetPackContent(bool visible, PackShopItem packShopItem)
	{
		base.gameObject.SetActive(visible);
		if (!visible || packShopItem == null)
		{
			return;
		}
		Dictionary<CommonShopItem, int> items = ShopPackData.GetAllCommonItemsWithAmount(packShopItem.id);
		IEnumerator<KeyValuePair<CommonShopItem, int>> item = (items != null) ? items.GetEnumerator() : null;
		foreach (Transform plate in base.transform)
		{
			bool hasItem = item != null && item.MoveNext();
			plate.gameObject.SetActive(hasItem);
			if (!hasItem)
			{
				continue;
			}
			GameObject image = Util.FindChildInHierarchy(plate.gameObject, "image");
			if (image != null && image.GetComponent<UITexture>() != null)
			{
				image.GetComponent<UITexture>().mainTexture = item.Current.Key.imageTexture;
			}
			GameObject count = Util.FindChildInHierarchy(plate.gameObject, "count");
			if (count != null && count.GetComponent<UILabel>() != null)
			{
				// Shown as "x" followed by the count, e.g. "x5"; a single item shows no count.
				count.GetComponent<UILabel>().text = (item.Current.Value > 1) ? string.Format("x{0}", item.Current.Value) : string.Empty;
			}
		}
	}
}
