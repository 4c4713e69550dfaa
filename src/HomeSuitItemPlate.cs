/*
 * Shows the player's equipped costume on a home-screen plate: its name, summed upgrade level, mini
 * icon and a large cropped image, plus the overall stats upgrade total. Awake subscribes to the
 * upgrade-completed and costume-equipped events. Each of those handlers ignores its arguments and
 * calls Refresh, which rebuilds every label and texture from current player and shop data.
 * OnDestroy removes both subscriptions when Main still exists. Start wires the upgrade button to
 * the stats upgrade screen and runs the first Refresh, and AddAppearAnimations adds
 * costume-specific effects ahead of the base appear sequence.
 */
using UnityEngine;

public class HomeSuitItemPlate : HomeItemPlate
{
	public GameObject costumeBlock;
	public UISprite costumeBack;
	public UILabel costumeNameLabel;
	public UILabel costumeLevelLabel;
	public UITexture costumeMiniIcon;

	void Awake()
	{
		Main.Instance.Events.onUpgradeCompleted += OnUpgradeCompleted;
		Main.Instance.PlayerInfo.costumes.onCostumeEquipped += OnCostumeEquipped;
	}

	void Start()
	{
		button1.SetText(HdLocalizationManager.Instance.Localize("UPGRADE"));
		button1.onClick = () => Main.Instance.Nui.OpenStatsUpgradeScreen();

		Refresh();
	}

	void OnDestroy()
	{
		// Unsubscribing is skipped once Main no longer exists, so this object can be destroyed
		// after Main without touching a missing instance.
		if (Main.Exists)
		{
			Main.Instance.Events.onUpgradeCompleted -= OnUpgradeCompleted;
			Main.Instance.PlayerInfo.costumes.onCostumeEquipped -= OnCostumeEquipped;
		}
	}

	void OnUpgradeCompleted(string entityId, UpgradesSave.Upgrade u)
	{
		Refresh();
	}

	void OnCostumeEquipped(string costume)
	{
		Refresh();
	}

	void Refresh()
	{
		// Running plate animations are stopped before the labels and textures below are rewritten.
		StopAllAnimations();
		string costume = Main.Instance.PlayerInfo.costumes.GetEquippedCostume();
		var shopItem = Main.Instance.ShopData.GetCostumeShopItemByCostume(costume);
		var costumeData = shopItem.GetCostumeData();
		var upgradesTotal = costumeData.upgradeSumNode;

		bool canBeUpgraded = shopItem.CanBeUpgraded();

		costumeNameLabel.text = shopItem.name;
		// The level shown is the summed node count of the costume's upgrade sum node, turned into
		// text by concatenation with an empty string.
		costumeLevelLabel.text = upgradesTotal.summedNodes + "";
		UIUtil.SetTexture(costumeMiniIcon, shopItem.miniIcon);
		// The costume block with its name, level and mini icon is shown only while the shop item
		// can still be upgraded.
		costumeBlock.gameObject.SetActive(canBeUpgraded);

		var statsTotal = Main.Instance.Data.statsUpgradeSumNode;
		statLabel.text = HdLocalizationManager.Instance.Localize("STATS");
		// This value is the global stats upgrade sum and not the costume's own, so a sum of 12
		// reads as the suit symbol followed by 12.
		statValueLabel.text = string.Format("{0}{1}", UIUtil.SuitSymbol, statsTotal.summedNodes);

		UIUtil.SetTexture(icon, shopItem.imageTexture);
		UIUtil.SetSize(icon, 365, 365);
		UIUtil.SetCrop(icon, 1, 0.7f);
	}

	override protected void AddAppearAnimations(UIAnimationList anims, UIAnimationAlpha alphaGeneral, float delay)
	{
		// The costume widgets join the shared alpha fade before their own per-widget animations
		// are added.
		alphaGeneral.AddWidget(costumeNameLabel);
		alphaGeneral.AddWidget(costumeLevelLabel);
		alphaGeneral.AddWidget(costumeBack);
		alphaGeneral.AddWidget(costumeMiniIcon);

		// Timings are offsets from delay: the name types in at +0.3 and distorts at +0.4, and the
		// level types at +0.5 and distorts at +0.7, each for 0.4s. With delay 1 the name types
		// from 1.3 to 1.7. Typing components are added anew on every call, while the distortion
		// component is reused through GetOrAddComponent.
		anims.Add(costumeNameLabel.gameObject.AddComponent<UIAnimationTypingText>().Setup(delay + 0.3f, 0.4f));
		anims.Add(AnimationPresets.SetupPresetForText(Util.GetOrAddComponent<UIAnimationShaderDistortionTextureLabel>(costumeNameLabel.gameObject)).Setup(delay + 0.4f, 0.4f));
		anims.Add(costumeLevelLabel.gameObject.AddComponent<UIAnimationTypingText>().Setup(delay + 0.5f, 0.4f));
		anims.Add(AnimationPresets.SetupPresetForText(Util.GetOrAddComponent<UIAnimationShaderDistortionTextureLabel>(costumeLevelLabel.gameObject)).Setup(delay + 0.7f, 0.4f));

		// The background grows from 0.001 to full scale over 0.4s, starting at delay itself and
		// before the text effects.
		anims.Add(costumeBack.gameObject.AddComponent<UIAnimationScaleRelative>().Setup(new Vector2(0.001f, 0.001f), Vector2.one, delay, 0.4f, Interpolators.EasingType.Linear));

		base.AddAppearAnimations(anims, alphaGeneral, delay);
	}
}
