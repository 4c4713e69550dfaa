/*
 * Runs a mystery-box roll. OnActivate builds the layout and a hidden claim button and starts a
 * 3-second CountdownTimer, and Init supplies the box name. Update keeps redrawing a random item
 * from the box until the timer stops. The last item drawn is then shown and granted once, and the
 * claim button, which closes the popup, appears.
 */
using System.Linq;
using UnityEngine;

public class BoxPopup : NUIPopup
{
	private string boxName;

	private CountdownTimer timer;

	private BoxData item;

	private UILabel _titleLabel;

	private UILabel _textLabel;

	private UISimpleButton _button;

	private UIGridLayout _buttons;

	public static BoxPopup Open()
	{
		return Open<BoxPopup>();
	}

	protected override void OnActivate()
	{
		UISprite background = AttachPrefab<UISprite>("PopupBack", base.transform);
		UIUtil.SetSize(background, 1100f, 600f);
		_titleLabel = AttachLabel(46f, 900);
		SetZOrder(_titleLabel, -1);
		LayoutAbsolute(_titleLabel, UIAnchorCustom.Side.Top, 0f, -100f, background);
		_titleLabel.text = Singleton<HdLocalizationManager>.Instance.Localize("loc_mystery_box_title");
		_textLabel = AttachLabel(34f, 900);
		SetZOrder(_textLabel, -1);
		LayoutAbsolute(_textLabel, UIAnchorCustom.Side.Center, 0f, 0f, background);
		_buttons = new GameObject("Buttons").AddComponent<UIGridLayout>();
		Util.SetParentAndReset(_buttons.transform, base.transform);
		_buttons.Width = 1000f;
		SetZOrder(_buttons, -1);
		LayoutAbsolute(_buttons, UIAnchorCustom.Side.Bottom, 0f, 100f, background);
		_button = AttachPrefab<UISimpleButton>("PopupButton", base.transform);
		_button.SetText(Singleton<HdLocalizationManager>.Instance.Localize("loc_mystery_box_get_reward"));
		_button.gameObject.SetActive(false);
		_button.onClick = Close;
		_buttons.AddItemInRow(_button.gameObject);
		// Update returns early while timer is null, and it later sets timer to null to mark the
		// reward as granted.
		timer = new CountdownTimer(3f);
		base.OnActivate();
	}

	public void Init(string boxName)
	{
		this.boxName = boxName;
	}

	private void Update()
	{
		if (timer == null)
		{
			return;
		}
		if (timer.IsRunning() || item == null)
		{
			// How often a redraw happens is left to Util.DoRarely, keyed on this popup and "spin",
			// with the timer's progress divided by 3 as its argument.
			if (Util.DoRarely(this, "spin", timer.Progress() / 3f))
			{
				_textLabel.text = string.Empty;
				// The chance line names the first valuable item in the box, not the item just
				// drawn.
				BoxData valuableItem = BoxData.AllInBox(boxName).Where((BoxData b) => b.IsValuable()).FirstOrDefault();
				if (valuableItem != null)
				{
					_textLabel.text += Singleton<HdLocalizationManager>.Instance.LocalizeFormat("loc_mystery_box_reward_chance", valuableItem.GetItemName());
				}
				_textLabel.text += "\n\n";
				item = BoxData.GetFromBox(boxName);
				_textLabel.text += item.GetItemName();
			}
			return;
		}
		// Reached only once: item holds the final draw, and nulling timer below stops later Update
		// calls at the first check.
		_textLabel.text = $"\n\n {Singleton<HdLocalizationManager>.Instance.LocalizeFormat("loc_mystery_box_reward_item", item.GetItemName())}";
		_button.gameObject.SetActive(true);
		timer = null;
		string contentName = string.Empty;
		// XP and currencies go straight into stats, with contentName such as "sc_50". Any other
		// item is looked up in the shop and given amount times.
		if (BoxData.numerics.Contains(item.item))
		{
			contentName = item.item + "_" + item.amount;
			StatsSave.Controller stats = Main.Instance.PlayerInfo.stats;
			if (item.item == "xp")
			{
				stats.xp += item.amount;
			}
			else if (item.item == "sc")
			{
				stats.EarnMoney("soft", item.amount, "MysteryBox", "Reward");
			}
			else if (item.item == "hc")
			{
				stats.EarnMoney("hard", item.amount, "MysteryBox", "Reward");
			}
			else if (item.item == "rp")
			{
				stats.EarnMoney("rp", item.amount, "MysteryBox", "Reward");
			}
		}
		else
		{
			CommonShopItem commonShopItem = Main.Instance.ShopData.GetStoreItem(item.GetItem()) as CommonShopItem;
			contentName = commonShopItem.nameId;
			for (int i = 0; i < item.amount; i++)
			{
				commonShopItem.Give(false);
			}
		}
		GameAnalytics.LogMysteryBoxContent(boxName, string.Empty, contentName);
	}
}
