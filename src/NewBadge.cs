/*
 * Shows or hides a "new" label and two badge sprites. Init decides badgeActive from the shop's
 * newly unlocked weapons and specials according to screenType. It then toggles whichever widgets
 * are assigned and starts a looping colour animation on the label. Init runs from Awake and
 * OnEnable, and again through Refresh after OnSelect. Init(item) first binds a shop item and
 * switches packs and boxes to Specials. For weapons, a badge lasts for a window of
 * newBadgeShowTimer days counted from the recorded shop entry time.
 */
using UnityEngine;
using System;

public class NewBadge : MonoBehaviour
{
	public UILabel newLabel;
	public UISprite newBadge1;
	public UISprite newBadge2;

	public enum ScreenType
	{
		MainPage,
		WeaponsScreen,
		OnWeapon,
		MainPageSpecials,
		Specials,
		Invalid
	}

	public ScreenType screenType = ScreenType.WeaponsScreen;
	public WeaponData.RangeType range;

	long dateDefault;
	/// <summary>
	/// This field initializer reads Main.Instance when the component is constructed, so Main must
	/// exist by then. A timer of 3 gives a three-day window.
	/// </summary>
	TimeSpan oneDaySpan = new TimeSpan(Main.Instance.Data.common.newBadgeShowTimer, 0, 0, 0);

	bool badgeActive = false;

	public bool IsBadgeActive {
		get
		{
			return badgeActive;
		}
	}

	BaseShopItem thisItem = null;

	public void Init(BaseShopItem item)
	{
		// Packs and boxes always use Specials mode, whatever value was set in the inspector.
		if (item is PackShopItem || item is BoxShopItem)
		{
			screenType = ScreenType.Specials;
		}
		thisItem = item;
		Init();
	}

	public void Init()
	{
		badgeActive = false;
		var weaponsNewUnlocked = Main.Instance.ShopData.GetAllNewWeaponsUnlocked();
		bool weaponI = weaponsNewUnlocked != null && weaponsNewUnlocked.Count > 0;
		if (weaponI)
		{
			// On the main page the badge is on if any newly unlocked weapon entered the shop less
			// than one window ago.
			if (screenType == ScreenType.MainPage)
			{
				bool everWeaponShopEntryIsBigger = false;
				foreach (WeaponShopItem newWeapon in weaponsNewUnlocked)
				{
					TimeSpan elapsedTime = Main.Instance.PlayerInfo.weapons.GetWeaponShopEntryElapsedTime(newWeapon.id);
					everWeaponShopEntryIsBigger = elapsedTime < oneDaySpan; // Проверяем время показа бейджа
					if (everWeaponShopEntryIsBigger)
					{
						break;
					}
				}
				badgeActive = everWeaponShopEntryIsBigger;
			}
			else if (screenType == ScreenType.WeaponsScreen)
			{
				// On the weapons screen only new weapons whose range equals this badge's range
				// count.
				bool notesearly = false;
				bool everWeaponShopEntryIsBigger = false;
				foreach (WeaponShopItem weaponShopItem in weaponsNewUnlocked)
				{
					notesearly = weaponShopItem.GetWeaponData().GetRange() == range;
					TimeSpan elapsedTime = Main.Instance.PlayerInfo.weapons.GetWeaponShopEntryElapsedTime(weaponShopItem.id);
					everWeaponShopEntryIsBigger = elapsedTime < oneDaySpan; // Проверяем время показа бейджа
					if (notesearly && everWeaponShopEntryIsBigger)
					{
						break;
					}
				}
				badgeActive = notesearly ? everWeaponShopEntryIsBigger : false;
			}
			else if (screenType == ScreenType.OnWeapon)
			{
				if (thisItem != null && weaponsNewUnlocked != null && weaponsNewUnlocked.Count > 0)
				{
					if (weaponsNewUnlocked.Contains(thisItem as WeaponShopItem))
					{
						// dateDefault is never assigned, so this is the zero-tick DateTime. An
						// entry time equal to it counts as not yet recorded and is set to now,
						// which starts this item's window.
						DateTime tickDef = new DateTime(dateDefault);
						DateTime dateNow = Main.Instance.PlayerInfo.weapons.GetWeaponShopEntryTime(thisItem.id);
						if (dateNow == tickDef)
						{
							Main.Instance.PlayerInfo.weapons.SetWeaponShopEntryTime(thisItem.id, Util.UnReliableUtcNow);
						}
						// With a three-day window, an entry recorded one day ago keeps the badge
						// on, and one recorded three or more days ago turns it off.
						if (Main.Instance.PlayerInfo.weapons.GetWeaponShopEntryElapsedTime(thisItem.id) >= oneDaySpan)
						{
							badgeActive = false;
						}
						else
						{
							badgeActive = true;
						}
					}
				}
				else
				{
					badgeActive = false;
				}
			}
		}
		else
		{
			badgeActive = false;
		}

		// The specials checks run after the weapon checks and can overwrite badgeActive, but only
		// for MainPageSpecials and Specials.
		var specialsNewUnlocked = Main.Instance.ShopData.GetAllNewSpecialsUnlocked();
		bool specialsI = specialsNewUnlocked != null && specialsNewUnlocked.Count > 0;
		if (specialsI)
		{
			if (screenType == ScreenType.MainPageSpecials)
			{
				if (specialsNewUnlocked != null && specialsNewUnlocked.Count > 0)
				{
					badgeActive = true;
				}
				else
				{
					badgeActive = false;
				}
			}
			else if (screenType == ScreenType.Specials)
			{
				if (thisItem != null && specialsNewUnlocked != null && specialsNewUnlocked.Count > 0)
				{
					if (specialsNewUnlocked.Contains(thisItem as StoreConfigItem))
					{
						badgeActive = true;
					}
				}
				else
				{
					badgeActive = false;
				}
			}
		}

		if (newLabel != null)
		{
			newLabel.gameObject.SetActive(badgeActive);
		}

		if (newBadge1 != null)
		{
			newBadge1.gameObject.SetActive(badgeActive);
		}

		if (newBadge2 != null)
		{
			newBadge2.gameObject.SetActive(badgeActive);
		}

		// An existing UIAnimationColor is reused. It ping-pongs between white and black over 2s,
		// and is kept rather than destroyed when a cycle ends.
		if (badgeActive && newLabel != null)
		{
			newLabel.text = HdLocalizationManager.Instance.Localize("loc_new");
			UIAnimationColor animLabel = newLabel.GetComponent<UIAnimationColor>();
			if (animLabel == null)
			{
				animLabel = newLabel.gameObject.AddComponent<UIAnimationColor>().Setup(Color.white, Color.black, 0f, 2f, Interpolators.EasingType.BackInOut);
			}
			animLabel.destroyOnFinish = false;
			animLabel.looped = true;
			animLabel.pingPong = true;
			animLabel.Play();
		}
	}

	public void OnSelect()
	{
		if (thisItem != null)
		{
			if (screenType == ScreenType.OnWeapon)
			{
				// Moving the entry time back by a whole window makes the elapsed time at least one
				// window, so the following Refresh hides the badge.
				DateTime timeToSubtract = Util.UnReliableUtcNow.Subtract(oneDaySpan);
				Main.Instance.PlayerInfo.weapons.SetWeaponShopEntryTime(thisItem.id, timeToSubtract);
				Refresh();
			}
			else if (screenType == ScreenType.Specials && thisItem != null)
			{
				// Recording the special as displayed comes before Refresh, so the recomputed
				// new-specials list can drop this item.
				Main.Instance.PlayerInfo.specials.AddNewTagDisplayedInfo(thisItem.id);
				Refresh();
			}
		}
	}

	void OnEnable()
	{
		Init();
	}

	void Refresh()
	{
		Init();
	}

	void Awake()
	{
		Init();
	}

	void Start()
	{
	}

	void Update()
	{
	}
}
