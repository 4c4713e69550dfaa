/*
 * Grants one-time and repeatable rewards for social actions, using a reward table that is loaded
 * asynchronously from a config file into a dictionary keyed by event name. A lazily created
 * singleton that survives scene loads starts that load in Awake and fills the dictionary in the
 * load callback. Each public trigger checks the plugin login state and, where needed, a once-only
 * flag in the player stats, then calls RewardForEvent. That method looks up the entry, lets
 * FbRewardItem grant it by reward kind, and shows a localized popup.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One table entry; rewardType selects both the reward kind and the shop item or currency, and
/// rewardValue gives the amount.
/// </summary>
internal class FbRewardItem : BaseData
{
	public float rewardValue;

	public string rewardType = string.Empty;

	/// <summary>
	/// Kinds are tested in order: currency, consumable, mystery box, weapon, so the first match
	/// wins. rewardValue is truncated by the int cast, e.g. 2.9 grants 2.
	/// </summary>
	public void GiveRewards()
	{
		if (string.IsNullOrEmpty(id))
		{
			return;
		}
		StatsSave.Controller stats = Main.Instance.PlayerInfo.stats;
		if (IsRewardCurrency())
		{
			stats.EarnMoney(rewardType, (int)rewardValue, "FacebookRewards", "Rewards");
		}
		else if (IsRewardConsumable())
		{
			CommonShopItem commonShopItem = Main.Instance.ShopData.GetStoreItem(rewardType) as CommonShopItem;
			if (commonShopItem != null)
			{
				commonShopItem.Give(false, (int)rewardValue);
			}
		}
		else if (IsRewardMysteryBox())
		{
			int mysteryBoxFreeSpinCount = stats.GetMysteryBoxFreeSpinCount(rewardType);
			// Adds to the stored free spins, e.g. 3 existing plus a value of 2 gives 5.
			stats.SetMysteryBoxFreeSpinCount(rewardType, mysteryBoxFreeSpinCount + (int)rewardValue);
		}
		else if (IsRewardWeapon())
		{
			CommonShopItem commonShopItem2 = Main.Instance.ShopData.GetStoreItem(rewardType) as CommonShopItem;
			if (commonShopItem2 != null && commonShopItem2 is WeaponShopItem && !IsUserOwningWeapon())
			{
				// A positive value grants that many weapon parts; zero or less grants the whole
				// weapon.
				if ((int)rewardValue > 0)
				{
					commonShopItem2.GiveItemPart((int)rewardValue);
				}
				else
				{
					commonShopItem2.Give(false, 0);
				}
			}
		}
	}

	/// <summary>
	/// False whenever rewardType names a shop item that is bought or has all parts collected,
	/// whatever kind of item it is.
	/// </summary>
	public bool CanBeRewarded()
	{
		if (IsUserOwningWeapon())
		{
			return false;
		}
		return true;
	}

	public bool IsUserOwningWeapon()
	{
		if (string.IsNullOrEmpty(rewardType))
		{
			return false;
		}
		CommonShopItem commonShopItem = Main.Instance.ShopData.GetStoreItem(rewardType) as CommonShopItem;
		if (commonShopItem == null)
		{
			return false;
		}
		return commonShopItem.IsBought() || commonShopItem.IsAllPartsCollected();
	}

	public bool IsRewardCurrency()
	{
		return rewardType == "soft" || rewardType == "hard" || rewardType == "rp";
	}

	public bool IsRewardConsumable()
	{
		return rewardType == "Medkit0" || rewardType == "EMPSingle" || rewardType == "GrenadeSingle" || rewardType == "RocketSingle";
	}

	public bool IsRewardMysteryBox()
	{
		// Matches "box_" anywhere in the type, not only as a prefix.
		return rewardType.Contains("box_");
	}

	public bool IsRewardWeapon()
	{
		CommonShopItem commonShopItem = Main.Instance.ShopData.GetStoreItem(rewardType) as CommonShopItem;
		return commonShopItem != null && commonShopItem is WeaponShopItem;
	}
}
public class FacebookManager : MonoBehaviour
{
	private const string kFacebookRewardsConfigFile = "FbRewards.xml";

	private static FacebookManager _instance;

	private BundleHandle _fileHandle;

	private Dictionary<string, FbRewardItem> _dictRewards;

	public static FacebookManager instance
	{
		get
		{
			// First access creates the manager object, which also triggers Awake and starts the
			// config load.
			if (_instance == null)
			{
				Init();
			}
			return _instance;
		}
	}

	private static void Init()
	{
		if (_instance == null)
		{
			GameObject gameObject = new GameObject("FacebookManager");
			_instance = gameObject.AddComponent<FacebookManager>();
			UnityEngine.Object.DontDestroyOnLoad(gameObject);
		}
	}

	private void Awake()
	{
		_fileHandle = new BundleHandle("FbRewardsHandle");
		// The dictionary stays null until OnRewardsDataLoaded runs, and until then RewardForEvent
		// grants nothing and returns false.
		BundleManager.Instance.LoadAssetAsync(HdUtils.GetConfigPath(kFacebookRewardsConfigFile), OnRewardsDataLoaded, _fileHandle, BundleJob.AssetType.Config);
	}

	public bool WasLoggedIn()
	{
		return Main.Instance.PlayerInfo.stats.facebookLoggedInOnce;
	}

	public void CheckRewardForFirstLogin()
	{
		// The flag is set before granting, so this reward is given at most once per saved profile.
		if (!Singleton<PluginManager>.Instance.Facebook.IsLoggedIn || Main.Instance.PlayerInfo.stats.facebookLoggedInOnce)
		{
			return;
		}
		Main.Instance.PlayerInfo.stats.facebookLoggedInOnce = true;
		RewardForEvent("FirstLogin");
	}

	public void CheckRewardsForFirstMessagePost()
	{
		if (Singleton<PluginManager>.Instance.Facebook.IsLoggedIn && !Main.Instance.PlayerInfo.stats.facebookMessagePostedOnce)
		{
			Main.Instance.PlayerInfo.stats.facebookMessagePostedOnce = true;
			RewardForEvent("PostFirstMessage");
		}
	}

	public void RewardForFriendInviteToGame()
	{
		if (Singleton<PluginManager>.Instance.Facebook.IsLoggedIn && !Main.Instance.PlayerInfo.stats.facebookFriendInvitedOnce)
		{
			Main.Instance.PlayerInfo.stats.facebookFriendInvitedOnce = true;
			RewardForEvent("InviteToGame");
		}
	}

	/// <summary>
	/// No once-only flag here or in RewardForWeaponUnlockPost, so every call grants again.
	/// </summary>
	public void RewardForFriendInviteToPVEEvent()
	{
		if (Singleton<PluginManager>.Instance.Facebook.IsLoggedIn)
		{
			RewardForEvent("InviteToPVEEvent");
		}
	}

	public void RewardForPVEResultsPost()
	{
		if (Singleton<PluginManager>.Instance.Facebook.IsLoggedIn && !Main.Instance.PlayerInfo.stats.facebookPVEResultPostedOnce)
		{
			Main.Instance.PlayerInfo.stats.facebookPVEResultPostedOnce = true;
			RewardForEvent("PostPVEResults");
		}
	}

	public void RewardForWeaponUnlockPost()
	{
		RewardForEvent("PostWeaponUnlock");
	}

	/// <summary>
	/// Returns true only when the event has a table entry. The popup text is "Reward" by default, a
	/// currency glyph plus formatted amount for currency, or the shop item name otherwise, and is
	/// then localized.
	/// </summary>
	private bool RewardForEvent(string strRewardEvent)
	{
		FbRewardItem value = null;
		if (_dictRewards != null && _dictRewards.TryGetValue(strRewardEvent, out value))
		{
			value.GiveRewards();
			string text = "Reward";
			Texture2D itemIconTexture = null;
			if (value.IsRewardCurrency())
			{
				text = UIUtil.FormatCurrencyIconFromFont(value.rewardType) + UIUtil.FormatValueForCurrency((int)value.rewardValue, value.rewardType);
				itemIconTexture = (Resources.Load("IAPs/gold_01") as Texture2D);
			}
			else
			{
				CommonShopItem commonShopItem = Main.Instance.ShopData.GetStoreItem(value.rewardType) as CommonShopItem;
				if (commonShopItem != null)
				{
					text = commonShopItem.name;
					itemIconTexture = (commonShopItem.imageTexture as Texture2D);
				}
			}
			CVAInfoPopup cVAInfoPopup = CVAInfoPopup.Open();
			string window_title = Singleton<HdLocalizationManager>.Instance.Localize("loc_reward_received");
			string message = Singleton<HdLocalizationManager>.Instance.Localize("loc_earned_item");
			string item_name = Singleton<HdLocalizationManager>.Instance.Localize(text);
			string text2 = Singleton<HdLocalizationManager>.Instance.Localize("generic_ok");
			string empty = string.Empty;
			string empty2 = string.Empty;
			Texture2D itemIconTexture2 = itemIconTexture;
			cVAInfoPopup.Init(window_title, message, item_name, text2, empty, empty2, itemIconTexture2, delegate
			{
			});
			return true;
		}
		return false;
	}

	private void OnRewardsDataLoaded(object assetData, string assetPath)
	{
		// Entries are read from the loaded asset under the "reward" element; the handle is
		// released once, since it is nulled after release.
		_dictRewards = Data.LoadIntoDictionary<FbRewardItem, FbRewardItem>(assetData, assetPath, "reward");
		if (_fileHandle != null)
		{
			_fileHandle.Release();
			_fileHandle = null;
		}
	}
}
