/*
 * Fills a reward tile for one mission reward by keeping only the child layout that fits it and
 * destroying the rest. An item comes first; otherwise the first positive amount among XP, RP, SC
 * and HC is shown as text in the "Currency" layout. Item rewards pick a layout by shop item type,
 * then fill the name, texture, star rating and part count, removing the star and part widgets when
 * they have nothing to show.
 */
using System;
using UnityEngine;

public class RewardBlock : MonoBehaviour 
{
	private MissionReward _reward;
	
	private UILabel itemNameLabel;
	private UITexture itemTexture;
	
	public void Init(MissionReward reward)
	{
		_reward = reward;		
		
		// The checks run in a fixed order, so a reward with both XP and SC shows only the XP.
		bool gotReward = false;
		bool isCurrency = false;
		string outText = String.Empty;
		if (_reward.item != null)
		{	// Item
			isCurrency = false;
			gotReward = true;
		}
		else if (_reward.xp > 0)
		{	// XP
			// XP has no layout of its own and no item, so it is shown in the currency layout.
			string goldColor = UIUtil.ToNGUIString(Main.Instance.Nui.colors.fontGold);
			string fontColor = UIUtil.ToNGUIString(Main.Instance.Nui.colors.fontText);
			outText = goldColor + Singleton<HdLocalizationManager>.Instance.Localize("loc_xp") + fontColor + " " + reward.xp.ToString();
			gotReward = true;
			isCurrency = true;
		}
		else if (_reward.rp > 0)
		{	// RP
			outText = UIUtil.FormatRpCurrencyString(_reward.rp, true);
			gotReward = true;
			isCurrency = true;
		}
		else if (_reward.sc > 0)
		{	// SC
			outText = UIUtil.FormatScCurrencyString(_reward.sc, true);
			gotReward = true;
			isCurrency = true;
		}
		else if (_reward.hc > 0)
		{	// HC
			outText = UIUtil.FormatHcCurrencyString(_reward.hc, true);
			isCurrency = true;
			gotReward = true;
		}
		
		HdDebug.Assert(gotReward, " No Rewards ");
		
		if (isCurrency)
		{
			// Every other child is destroyed here, so a second Init finds only the layout the
			// first call kept.
			GameObject getAll = GetChildByNameAndDestroyOthers("Currency");
			Util.GetComponent(getAll.transform, ref itemNameLabel, "ItemName");
			itemNameLabel.text = outText;
		}
		else if (_reward.item != null)
		{	// Item
			GameObject getAll = null;
			if (_reward.item is WeaponShopItem)
			{	
				getAll = GetChildByNameAndDestroyOthers("Weapon");	
			}
			else if (_reward.item is CostumeShopItem)
			{	
				getAll = GetChildByNameAndDestroyOthers("Costume");	
			}
			else if (_reward.item is ConsumableShopItem)
			{	
				getAll = GetChildByNameAndDestroyOthers("Consumable");	
			}
			else if (_reward.item is HelmetShopItem)
			{	
				getAll = GetChildByNameAndDestroyOthers("Helmet");	
			}
			else if (_reward.item is CollectableShopItem)
			{	
				getAll = GetChildByNameAndDestroyOthers("Collectable");	
			}
			
			// The kept layout is activated before its label and texture are looked up.
			getAll.SetActive(true);
			
			Util.GetComponent(getAll.transform, ref itemNameLabel, "ItemName");
			Util.GetComponent(getAll.transform, ref itemTexture, "ItemTexture/Image");
			
			itemNameLabel.text = _reward.item.name;
			SetItemTexture(_reward.item);
			
			GameObject starObject = Util.FindChild(getAll, "StarRating");
			
			// Handle stars
			if (starObject != null)
			{
				// A rating above zero is drawn; a zero rating removes the star widget.
				if (_reward.item.stars > 0.0f)
				{
					StarRatingScript starRating = starObject.GetComponent<StarRatingScript>();
					starRating.SetStarRating(true, _reward.item.stars, false);
				}
				else
				{
					GameObject.Destroy(starObject);
				}
			}
			
			// Handle item part count
			GameObject itemPartRoot = Util.FindChild(getAll, "PartRoot");
			if (itemPartRoot != null)
			{
				// A part count of 3 shows as "x 3"; zero removes the part widget.
				if (_reward.itemPartCount > 0)
				{
					UILabel itemPartCountLabel = null;
					Util.GetComponent(itemPartRoot.transform, ref itemPartCountLabel, "PartInfo/count");				
					itemPartCountLabel.text = string.Format("x {0}", _reward.itemPartCount);
				}
				else
				{
					GameObject.Destroy(itemPartRoot);
				}
			}
		}
	}
	
	private GameObject GetChildByNameAndDestroyOthers(string name)
	{
		// Each object from getChildObjects with another name is destroyed; if several match, all
		// survive and the last is returned, and if none match the result is null.
		GameObject[] allChildren = UnityUtils.getChildObjects(gameObject);
		GameObject rObj = null;
		foreach (GameObject child in allChildren)
		{
			if (child.name == name)
			{	
				rObj = child;
			}
			else
			{
				GameObject.Destroy(child);
			}
		}
		return rObj;
	}
	
	private void SetItemTexture(BaseShopItem item)
	{
		// Uses the itemTexture found in Init, so Init must look it up before calling this.
		ItemTextureDownload.SetTexture(item, itemTexture, Util.GetParent(itemTexture.gameObject), false, string.Empty);
	}
}
