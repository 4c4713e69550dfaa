/*
 * Shows an upgrade tree for a weapon, a costume or the player stats and lets the player pick a
 * node and pay for it. OpenTree clears the previous tree, instantiates one icon per displayable
 * node in columns by group, then two delayed coroutines run: ResetPosition draws connector sprites
 * between nodes and their parents once positions are settled, and SelectDefaultUpgrade picks and
 * scrolls to a starting node. SelectNode and SetNodeVisual share mSelectedNode, mLastSelectedNode,
 * _weaponItem and _costumeItem to fill the title, description, cost buttons and power labels.
 * Update polls timers, costs and plate flags every frame, and completed-upgrade events redraw the
 * tree.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public sealed class UpgradeScreen : BaseHomeScreen
{
	public UpgradeScreen()
	{
	}

	public float colSpacing = 300f;

	public float rowSpacing = 300f;

	public GameObject normalNodePrefab;

	public GameObject chaseNodePrefab;

	public UISprite mSideLine;

	public GameObject simpleConnectedPrefab;

	public GameObject complexConnectedPrefab;

	/// <summary>
	/// Width that RepositionButtons gives to both purchase buttons, whichever of them are visible.
	/// </summary>
	public float buttonsWidth = 400f;

	/// <summary>
	/// Backing flag for the weapon power panel; SetPowerBadgeRequirement turns it on and Clear
	/// turns it off, so a new tree starts with the panel hidden.
	/// </summary>
	private bool _showPowerBadge;

	private UILabel _powerTitle;

	private UILabel _powerValue;

	private UILabel _powerMax;

	private UIDraggablePanel _dragPanel;

	private UIPanelOffscreenDisabler _panelOffscreenDisabler;

	private Transform _treeContainer;

	/// <summary>
	/// Supplies connectionActive and connectionLocked, the two colours ConnectNode gives connectors
	/// depending on whether the parent node is completed.
	/// </summary>
	public UpgradeNodesSettings settings;

	public bool ShowPowerBadge
	{
		get
		{
			return this._showPowerBadge;
		}
		set
		{
			this._showPowerBadge = value;
		}
	}

	public static UpgradeScreen Open()
	{
		return NUIWindow.Open<UpgradeScreen>();
	}

	public UIDraggablePanel dragPanel
	{
		get
		{
			return this._dragPanel;
		}
	}

	/// <summary>
	/// The setter deselects the old plate only when a different plate is assigned, so assigning the
	/// same plate again leaves it selected. It also cancels any pending scroll, so FocusOnPlate has
	/// to be called after the assignment to take effect.
	/// </summary>
	public UpgradeTreeNodePlate selectedPlate
	{
		get
		{
			return this._selectedPlate;
		}
		set
		{
			if (this._selectedPlate != null && this._selectedPlate != value)
			{
				this._selectedPlate.selected = false;
			}
			this._selectedPlate = value;
			if (this._selectedPlate != null)
			{
				this._selectedPlate.selected = true;
			}
			this._scrollToSelectedPlate = false;
		}
	}

	private void Awake()
	{
		// The draggable panel and the tree container are the same child object, so node icons and
		// connectors are parented directly inside the scrolling list.
		this._dragPanel = base.transform.Find("Center/NodeRoot/List").GetComponent<UIDraggablePanel>();
		this._treeContainer = base.transform.Find("Center/NodeRoot/List");
		// Moves the container 70 world units down and forces z to 0 before any icons are added, so
		// all node local positions are measured from the moved origin.
		Vector3 position = this._treeContainer.position;
		this._treeContainer.position = new Vector3(position.x, position.y - 70f, 0f);
		base.GetComponent<StatsGrid>(ref this._statsGrid, "Left/StatsGrid");
		this._statsGrid.Init(5);
		base.GetComponent<UIMainButton>(ref this._button1, "Bottom/Buttons/Button1");
		base.GetComponent<UIMainButton>(ref this._button2, "Bottom/Buttons/Button2");
		base.GetComponent<UILabel>(ref this._infoLabel, "Bottom/InfoStats/UpgradeLabel1");
		base.GetComponent<UILabel>(ref this._stateLabel, "Bottom/Buttons/StateLabel");
		base.GetComponent<UILabel>(ref this._titleLabel, "Top/TitleLabel");
		base.GetComponent<UILabel>(ref this._powerLabel, "Bottom/InfoStats/PowerLabel");
		base.GetComponent<UILabel>(ref this._attackLabel, "Bottom/InfoStats/AttackLabel");
		base.GetComponent<UpgradeWeaponPower>(ref this.weaponPowerPanel, "Bottom/UpgradePower");
		base.GetComponent<UILabel>(ref this._powerTitle, "Top/PowerInfo/PowerTitle");
		base.GetComponent<UILabel>(ref this._powerValue, "Top/PowerInfo/PowerValue");
		base.GetComponent<UILabel>(ref this._powerMax, "Top/PowerInfo/PowerMax");
		base.GetComponent<Transform>(ref this.directionBar, "Bottom/InfoStats/Directionbar");
		// The third-currency button is an inspector field, so it must be assigned before Awake
		// runs; its click always goes through OnUpgradeButtonPressed.
		this.upgradeUsingThirdCurrencyButton.onClick = delegate()
		{
			this.OnUpgradeButtonPressed();
		};
		this.checkMark.gameObject.SetActive(false);
		base.GetComponent<UITexture>(ref this._tierIcon, "Top/TierIcon");
		base.GetComponent<UITexture>(ref this._miniIcon, "Left/MiniIcon");
		base.GetComponent<UILabel>(ref this._timerTitle, "Center/Timer/TitleLabel");
		base.GetComponent<UILabel>(ref this._timerTime, "Center/Timer/TimeLabel");
		base.GetComponent<ShopModelCamera>(ref this._modelCamera, "Left/ModelCamera");
		// Only a BoxCollider is resized; another collider type keeps its authored size and is not
		// re-enabled here.
		BoxCollider boxCollider = this._modelCamera.collider as BoxCollider;
		if (boxCollider != null)
		{
			// Collider size is the screen width minus 900 by 770 UI units, divided by the camera's
			// local scale so the size holds in the camera's local space. Example: ScreenWidth 2048
			// and scale 2 give a width of (2048 - 900) / 2 = 574.
			float num = UIUtil.ScreenWidth() - 900f;
			float num2 = 770f;
			// Negated position of the model camera in this screen's local space, i.e. the offset
			// back to the screen origin; the centre below shifts it 450 left and 150 up before
			// dividing by scale.
			Vector3 vector = -base.transform.InverseTransformPoint(this._modelCamera.transform.position);
			boxCollider.size = new Vector3(num / this._modelCamera.transform.localScale.x, num2 / this._modelCamera.transform.localScale.y, 0f);
			boxCollider.center = new Vector3((vector.x - 450f) / this._modelCamera.transform.localScale.x - 0.3f, (vector.y + 150f) / this._modelCamera.transform.localScale.y, -0.05f);
			this._modelCamera.EnableCollider(true, true);
		}
		this._timerTitle.text = Singleton<HdLocalizationManager>.Instance.Localize("loc_upgrade_progress");
		this._attackLabel.text = Singleton<HdLocalizationManager>.Instance.Localize("loc_attack");
		// Adds a typing animation to the info label if none exists, seeded with the label's
		// current text and the two timings given.
		UIAnimationTypingText orAddComponent = Util.GetOrAddComponent<UIAnimationTypingText>(this._infoLabel.gameObject);
		orAddComponent.Setup(this._infoLabel.text, 0.3f, 0.4f, Interpolators.EasingType.Linear);
		// Both prefabs are kept inactive as templates; AddNodeTraverse activates each copy it
		// instantiates.
		this.normalNodePrefab.SetActive(false);
		this.chaseNodePrefab.SetActive(false);
		this._timerTitle.gameObject.SetActive(false);
		this._timerTime.gameObject.SetActive(false);
		// Stops the prompt animation and resets the third-currency button to unit scale before the
		// screen is first shown.
		this.Prompt3CUpgrade(false);
	}

	private void Start()
	{
		this._button1.SetStyle(UIMainButton.Style.Normal);
		this._button2.SetStyle(UIMainButton.Style.Positive);
	}

	protected override bool ArePRButtonsVisible()
	{
		return false;
	}

	protected override void OnActivate()
	{
		// Puts the home view into back-button-only mode, turns off its camera and darkens the
		// background while this screen is open.
		Home.instance.SwitchView(Home.Views.OnlyBack);
		Home.instance.robocopView.robocopCamera.Toggle(false);
		Home.instance.robocopView.bgTexture.color = new Color(0.15686275f, 0.15686275f, 0.15686275f, 1f);
		// Subscribed here and removed in OnDeactivate; the pair must stay balanced or the handler
		// would run on a closed screen or run twice per event.
		Main.Instance.Events.onUpgradeCompleted += this.OnUpgradeCompleted;
		this._timerTitle.gameObject.SetActive(false);
		this._timerTime.gameObject.SetActive(false);
		base.OnActivate();
	}

	protected override void OnDeactivate()
	{
		// Clear runs before the unsubscribe, so every icon and connector is destroyed while the
		// screen is still listening.
		this.Clear();
		Main.Instance.Events.onUpgradeCompleted -= this.OnUpgradeCompleted;
		base.OnDeactivate();
	}

	/// <summary>
	/// Refreshes the whole tree, not just the upgrade it receives: every node state is recomputed,
	/// connectors are rebuilt so their colours match the new completions, and the current node is
	/// reselected so the buttons and labels update. Finally every completed upgrade is marked as
	/// already shown to the player.
	/// </summary>
	private void OnUpgradeCompleted(string entityId, UpgradesSave.Upgrade u)
	{
		this.RefreshNodeData();
		this.ClearConnectors();
		// Unity's bool test on a component is false for both null and destroyed objects, so a node
		// left over from an earlier, cleared tree is skipped.
		if (this.mLastSelectedNode)
		{
			this.DrawConnectedLines(this.mLastSelectedNode.NodeData.treeId);
		}
		if (this.mSelectedNode)
		{
			this.SelectNode(this.mSelectedNode);
		}
		Main.Instance.PlayerInfo.upgrades.MarkAllCompletedUpgradesInfromedToUser();
	}

	public void OpenTree(WeaponShopItem weaponItem)
	{
		// _weaponItem must be set before the private OpenTree, which reads it for third-currency
		// nodes. Clearing the download flag keeps SelectNode from calling SetNodeVisual until
		// OnWeaponModelDownloaded runs.
		this._weaponItem = weaponItem;
		this._costumeItem = null;
		this._isCurrentModelDownloaded = false;
		this.OpenTree(weaponItem.GetUpgradeTreeId(), weaponItem.GetUpgradeTreeEntity());
		UpgradeTreeData.WeaponNodeData summaryWeaponUpgrade = Main.Instance.PlayerInfo.upgrades.GetSummaryWeaponUpgrade(this._weaponItem.GetWeaponData().id);
		// An empty model id in the summary upgrade means no model-changing upgrade is applied, so
		// the base weapon is shown; otherwise the upgraded model is looked up in the weapons data.
		if (summaryWeaponUpgrade.weaponModelId == string.Empty)
		{
			this._modelCamera.SetModel(weaponItem.GetWeaponData());
		}
		else
		{
			WeaponData weaponData = Main.Instance.Data.weapons[summaryWeaponUpgrade.weaponModelId];
			HdDebug.Assert(weaponData != null, string.Format("{0} is not present in Firearms.xml", summaryWeaponUpgrade.weaponModelId));
			this._modelCamera.SetModel(weaponData);
		}
	}

	public UIBaseButton GetBuyButton1()
	{
		return this._button1;
	}

	public UIBaseButton GetBuyButton2()
	{
		return this._button2;
	}

	public void OpenTree(CostumeShopItem costumeItem)
	{
		this._weaponItem = null;
		this._costumeItem = costumeItem;
		this.OpenTree(costumeItem.GetUpgradeTreeId(), costumeItem.GetUpgradeTreeEntity());
		// Costume previews are rendered together with the helmet the player currently has
		// equipped.
		this._modelCamera.SetModel(costumeItem.GetCostumeData(), Main.Instance.PlayerInfo.helmets.GetEquippedHelmetData(CostumeData.eCostumeType.Player));
	}

	/// <summary>
	/// Needs a weapon tree to be open, because it reads _weaponItem.attackPower. It must be called
	/// after OpenTree, since OpenTree's Clear turns the badge off again.
	/// </summary>
	public void SetPowerBadgeRequirement(float requirement, Action backAction)
	{
		this.weaponPowerPanel.Init(this._weaponItem.attackPower, requirement, backAction);
		this.ShowPowerBadge = true;
		this.UpdatePowerBadge();
	}

	/// <summary>
	/// Shows or hides the power panel from the flag, and when it is shown passes the current attack
	/// power so the panel can compare it with the requirement.
	/// </summary>
	public void UpdatePowerBadge()
	{
		this.weaponPowerPanel.gameObject.SetActive(this.ShowPowerBadge);
		if (this.ShowPowerBadge)
		{
			this.weaponPowerPanel.OnWeaponPowerUpgrade(this._weaponItem.attackPower);
		}
	}

	public void Prompt3CUpgrade(bool active)
	{
		// The animation is looked up once from the button and cached for later calls.
		if (this.upgrade3CPropmptAnimation == null)
		{
			this.upgrade3CPropmptAnimation = this.upgradeUsingThirdCurrencyButton.gameObject.GetComponent<UIAnimation>();
		}
		if (this.upgrade3CPropmptAnimation != null)
		{
			// Both scales are reset to 1 before Play or Stop, so the button is back at unit size
			// whatever frame the animation was left on.
			Util.SetScaleX(this.upgradeUsingThirdCurrencyButton.gameObject.transform, 1f);
			Util.SetScaleY(this.upgradeUsingThirdCurrencyButton.gameObject.transform, 1f);
			if (active)
			{
				if (this.upgrade3CPropmptAnimation != null)
				{
					this.upgrade3CPropmptAnimation.Play();
				}
			}
			else if (this.upgrade3CPropmptAnimation != null)
			{
				this.upgrade3CPropmptAnimation.Stop();
			}
		}
	}

	/// <summary>
	/// With neither item set, SelectNode falls through to its stats branch and titles the screen
	/// with the suit upgrade count.
	/// </summary>
	public void OpenStatsTree()
	{
		this._weaponItem = null;
		this._costumeItem = null;
		this.OpenTree("stats", "player");
	}

	private void OpenTree(string treeId, string entityId)
	{
		// Tears down every icon, connector and model of the previous tree before anything new is
		// created.
		this.Clear();
		UpgradeTreeData upgradeTreeData;
		Main.Instance.Data.upgradeTrees.TryGetValue(treeId, out upgradeTreeData);
		List<UpgradeTreeData.NodeData> list = Main.Instance.Data.nodesList[treeId];
		if (list != null)
		{
			this.AddNodeTraverse(treeId, list, null, entityId);
		}
		// After the menu tutorial, the default selection runs as a coroutine started by name,
		// which waits 0.2 s so ResetPosition (0.1 s) has already reset the panel.
		if (Tutorial.IsMenuTutorialFinished())
		{
			base.StartCoroutine("SelectDefaultUpgrade");
		}
		else
		{
			this.SelectDefaultUpgrade();
			this._titleLabel.text = Singleton<HdLocalizationManager>.Instance.Localize(this._weaponItem.name);
			this.SetBulletIcon();
		}
		this._statsGrid.PlayAppearAnimation();
		this.upgradeUsingThirdCurrencyButton.gameObject.SetActive(false);
		// Only weapon trees, detected by their first node, set up the third-currency button.
		// Non-block third-currency nodes are not drawn as icons; they appear through this button
		// instead.
		if (list != null && list[0] is UpgradeTreeData.WeaponNodeData)
		{
			for (int i = 0; i < list.Count; i++)
			{
				if (list[i].isThirdCurrencyNode && !list[i].isBlockNode)
				{
					UpgradeTreeData.WeaponNodeData weaponNodeData = list[i] as UpgradeTreeData.WeaponNodeData;
					// The first uncompleted node with a model id shows the ammo offer and ends the
					// scan. A completed one shows the "upgraded to" text with the check mark but
					// the scan continues, so a later uncompleted node replaces it.
					if (!list[i].IsCompleted(this._weaponItem.GetUpgradeTreeEntity()))
					{
						if (!string.IsNullOrEmpty(weaponNodeData.weaponModelId))
						{
							WeaponShopItem weaponShopItem = Main.Instance.ShopData.storeConfig.FindItemById(weaponNodeData.weaponModelId) as WeaponShopItem;
							WeaponData weaponData = weaponShopItem.GetWeaponData();
							WeaponData.AmmoType ammunitionBase = weaponData.ammunitionBase;
							this.upgradeUsingThirdCurrencyButton.gameObject.SetActive(true);
							this.upgradeUsingThirdCurrencyButton.SetText(string.Empty, string.Empty);
							this.upgradeButtonText1.text = UIUtil.ToNGUIString(UIUtil.GetAmmoColor(ammunitionBase)) + UIUtil.GetAmmoName(ammunitionBase) + "\n" + UIUtil.ToNGUIString(Color.white) + Singleton<HdLocalizationManager>.Instance.Localize("loc_ammo_upgrade");
							// Example: a node with powerAdd 15 gives "+ 15" followed by the
							// localized attack word.
							this.upgradeButtonText2.text = string.Format("+ {0} {1}", weaponNodeData.powerAdd, Singleton<HdLocalizationManager>.Instance.Localize("loc_attack"));
							this.checkMark.gameObject.SetActive(false);
							UIUtil.SetAmmoTexture(this.bulletIcon, ammunitionBase);
							break;
						}
					}
					else if (list[i].IsCompleted(this._weaponItem.GetUpgradeTreeEntity()) && !string.IsNullOrEmpty(weaponNodeData.weaponModelId))
					{
						WeaponShopItem weaponShopItem2 = Main.Instance.ShopData.storeConfig.FindItemById(weaponNodeData.weaponModelId) as WeaponShopItem;
						WeaponData weaponData2 = weaponShopItem2.GetWeaponData();
						WeaponData.AmmoType ammunitionBase2 = weaponData2.ammunitionBase;
						this.upgradeUsingThirdCurrencyButton.gameObject.SetActive(true);
						this.upgradeUsingThirdCurrencyButton.SetText(string.Empty, string.Empty);
						this.upgradeButtonText1.text = UIUtil.ToNGUIString(Main.Instance.Nui.colors.upgradeDone) + Singleton<HdLocalizationManager>.Instance.Localize("loc_upgraded_to") + " " + UIUtil.ToNGUIString(UIUtil.GetAmmoColor(ammunitionBase2)) + UIUtil.GetAmmoName(ammunitionBase2);
						this.upgradeButtonText2.text = string.Empty;
						this.checkMark.gameObject.SetActive(true);
						UIUtil.SetAmmoTexture(this.bulletIcon, ammunitionBase2);
					}
				}
			}
		}
		this.SetNodeVisual();
		// Node buttons and scroll input stay disabled until OnWeaponModelDownloaded re-enables
		// them. During the tutorial the third-currency button is hidden again, whatever the scan
		// above decided.
		this.EnableButtonsForTutorial(false);
		if (Tutorial.IsRunning())
		{
			this.upgradeUsingThirdCurrencyButton.gameObject.SetActive(false);
		}
	}

	public void RefreshNodeData()
	{
		// Asks each node icon to recompute its state from saved upgrade data; icons without an
		// UpgradeTreeNode are skipped.
		for (int i = 0; i < this.upgradeIcons.Count; i++)
		{
			UpgradeTreeNode component = this.upgradeIcons[i].GetComponent<UpgradeTreeNode>();
			if (component != null)
			{
				component.UpdateState();
			}
		}
	}

	/// <summary>
	/// Builds one plate per displayable node of the entity's tree and lays them out in columns by
	/// group. The parent argument is not used here.
	/// </summary>
	private void AddNodeTraverse(string treeId, List<UpgradeTreeData.NodeData> nodes, UpgradeTreeNodePlate parent, string entityId)
	{
		// Maps each group number to its nodes. Each dictionary entry becomes one column, placed in
		// enumeration order rather than sorted by group number.
		Dictionary<int, List<UpgradeTreeData.NodeData>> dictionary = (from m in nodes
		group m by m.@group).ToDictionary((IGrouping<int, UpgradeTreeData.NodeData> g) => g.Key, (IGrouping<int, UpgradeTreeData.NodeData> g) => g.ToList<UpgradeTreeData.NodeData>());
		// num is the current column x, num2 the next row y, num3 a uniform scale and num4 how far
		// the next column starts to the right.
		float num = 0f;
		float num2 = 0f;
		float num3 = 1f;
		float num4 = 260f * num3;
		using (Dictionary<int, List<UpgradeTreeData.NodeData>>.Enumerator enumerator = dictionary.GetEnumerator())
		{
			while (enumerator.MoveNext())
			{
				KeyValuePair<int, List<UpgradeTreeData.NodeData>> keyValuePair = enumerator.Current;
				for (int i = 0; i < keyValuePair.Value.Count; i++)
				{
					// Third-currency nodes are skipped unless they are block nodes, so they take
					// no row and no icon.
					if (!keyValuePair.Value[i].isThirdCurrencyNode || keyValuePair.Value[i].isBlockNode)
					{
						// num4 is reset for every displayable node, so the last such node in a
						// group decides the column width; a group with none keeps the previous
						// width.
						num4 = 260f * num3;
						GameObject gameObject = UnityEngine.Object.Instantiate(this.normalNodePrefab) as GameObject;
						if (keyValuePair.Value[i].isBlockNode)
						{
							// Block nodes use chaseNodePrefab instead of the normal template.
							gameObject = (UnityEngine.Object.Instantiate(this.chaseNodePrefab) as GameObject);
						}
						gameObject.SetActive(true);
						gameObject.transform.parent = this._treeContainer;
						UIImageButton componentInChildren = gameObject.GetComponentInChildren<UIImageButton>();
						if (componentInChildren != null)
						{
							// The node id travels as the click's user data and is logged in
							// OnButtonPressed.
							componentInChildren.SetDelegateForButtonClicked(new UIImageButton.OnButtonClicked(this.OnButtonPressed), keyValuePair.Value[i].id);
						}
						UpgradeTreeNode component = gameObject.GetComponent<UpgradeTreeNode>();
						if (component != null)
						{
							component.UpgradeNodeID = keyValuePair.Value[i].id;
						}
						// component is used here without the null guard above, so both prefabs
						// must carry UpgradeTreeNode.
						component.Init(keyValuePair.Value[i], entityId);
						this.upgradeIcons.Add(gameObject);
						Vector3 vector;
						vector.x = num;
						// A block node sits half a column to the right and one row down, and
						// doubles the column advance. Example: with the column at x = 260, it is
						// placed at (390, -185) and the next column starts at 780.
						if (keyValuePair.Value[i].isBlockNode)
						{
							vector.x = num + 130f * num3;
							num4 = 520f * num3;
						}
						vector.y = num2;
						if (keyValuePair.Value[i].isBlockNode)
						{
							vector.y = -185f * num3;
						}
						vector.z = 0f;
						Vector3 localPos = vector;
						gameObject.transform.localPosition = localPos;
						gameObject.transform.localScale = new Vector3(num3, num3, 1f);
						// Rows step down 185 per node, so three normal nodes in one column sit at
						// y = 0, -185 and -370; the next column starts again at y = 0.
						num2 -= 185f * num3;
						// Each icon's own UIPanel is destroyed, so its widgets are drawn and
						// clipped by the list's panel instead.
						UIPanel component2 = gameObject.GetComponent<UIPanel>();
						if (component2 != null)
						{
							UnityEngine.Object.Destroy(component2);
						}
					}
				}
				num += num4;
				num2 = 0f;
			}
		}
		// Runs on Main.Instance, so the coroutine is not tied to this component's own coroutine
		// list.
		Main.Instance.StartCoroutine(this.ResetPosition(treeId));
	}

	private IEnumerator ResetPosition(string treeId)
	{
		// The 0.1 s wait lets the new icons settle, so the anchor positions read by
		// CalculatePoints are final before connectors are placed.
		yield return new WaitForSeconds(0.1f);
		this._dragPanel.panel.Refresh();
		this._dragPanel.ResetPosition();
		// A drag scale with zero y and z limits dragging to the horizontal axis.
		this._dragPanel.scale = new Vector3(1f, 0f, 0f);
		this.DrawConnectedLines(treeId);
		yield break;
	}

	/// <summary>
	/// Adds connectors without removing old ones, so callers that redraw must call ClearConnectors
	/// first, as OnUpgradeCompleted does. Non-block nodes get one connector from parentNode1; block
	/// nodes get one connector from each of up to three parents.
	/// </summary>
	public void DrawConnectedLines(string treeId)
	{
		List<UpgradeTreeData.NodeData> list = Main.Instance.Data.nodesList[treeId];
		int maxGroup = list.Select((UpgradeTreeData.NodeData m) => m.group).Max();
		// A tree whose highest group is 0 has no group-1+ nodes to connect, so only existing
		// connectors are removed.
		if (maxGroup == 0)
		{
			this.ClearConnectors();
			return;
		}
		GameObject nodeIcon = null;
		GameObject parent1Icon = null;
		GameObject parent2Icon = null;
		GameObject parent3Icon = null;
		// i runs 0..maxGroup-1 and serves group i+1, so every group from 1 up to the highest is
		// visited.
		for (int i = 0; i < maxGroup; i++)
		{
			List<UpgradeTreeData.NodeData> groupNodes = (from m in list
			where m.@group == i + 1
			select m).ToList<UpgradeTreeData.NodeData>();
			for (int j = 0; j < groupNodes.Count; j++)
			{
				if (!groupNodes[j].isBlockNode)
				{
					string parentNode = groupNodes[j].parentNode1;
					bool leftIsChaseNode = false;
					// Looks up the parent's data to learn whether it is a block node, which
					// decides the connector shape.
					for (int k = 0; k < list.Count; k++)
					{
						if (list[k].id == parentNode)
						{
							leftIsChaseNode = list[k].isBlockNode;
							break;
						}
					}
					// All four icon slots are reset per node so a match from the previous node
					// cannot leak into this one.
					nodeIcon = (parent1Icon = (parent2Icon = (parent3Icon = null)));
					for (int l = 0; l < this.upgradeIcons.Count; l++)
					{
						UpgradeTreeNode component = this.upgradeIcons[l].GetComponent<UpgradeTreeNode>();
						if (component != null)
						{
							if (component.UpgradeNodeID == parentNode)
							{
								parent1Icon = this.upgradeIcons[l];
							}
							if (component.UpgradeNodeID == groupNodes[j].id)
							{
								nodeIcon = this.upgradeIcons[l];
							}
						}
					}
					if (nodeIcon != null && parent1Icon != null)
					{
						UpgradeTreeNode component2 = parent1Icon.GetComponent<UpgradeTreeNode>();
						// A connector is drawn in the active colour when the parent node it starts
						// from is completed for its entity.
						bool active = component2.NodeData.IsCompleted(component2.WeaponEntityId);
						if (!leftIsChaseNode)
						{
							this.ConnectNode(parent1Icon, nodeIcon, active, false, false, 0, 0);
						}
						else if (parent1Icon != null)
						{
							component2 = parent1Icon.GetComponent<UpgradeTreeNode>();
							bool active2 = component2.NodeData.IsCompleted(component2.WeaponEntityId);
							// The child's index in its group picks the block parent's exit anchor.
							// Example: the second node (j = 1) gets rightNodeCount 2 and attaches
							// to "Right2".
							this.ConnectNode(parent1Icon, nodeIcon, active2, true, false, 0, j + 1);
						}
					}
				}
				else
				{
					nodeIcon = (parent1Icon = (parent2Icon = (parent3Icon = null)));
					for (int m = 0; m < this.upgradeIcons.Count; m++)
					{
						UpgradeTreeNode component3 = this.upgradeIcons[m].GetComponent<UpgradeTreeNode>();
						if (component3 != null)
						{
							if (component3.UpgradeNodeID == groupNodes[j].parentNode1)
							{
								parent1Icon = this.upgradeIcons[m];
							}
							if (component3.UpgradeNodeID == groupNodes[j].parentNode2)
							{
								parent2Icon = this.upgradeIcons[m];
							}
							if (component3.UpgradeNodeID == groupNodes[j].parentNode3)
							{
								parent3Icon = this.upgradeIcons[m];
							}
							if (component3.UpgradeNodeID == groupNodes[j].id)
							{
								nodeIcon = this.upgradeIcons[m];
							}
						}
					}
					// Each found parent is connected with its slot number 1, 2 or 3, which selects
					// the block node's Left, Left2 or Left3 anchor in ConnectNode.
					if (nodeIcon != null)
					{
						if (parent1Icon != null)
						{
							UpgradeTreeNode component4 = parent1Icon.GetComponent<UpgradeTreeNode>();
							bool active3 = component4.NodeData.IsCompleted(component4.WeaponEntityId);
							this.ConnectNode(parent1Icon, nodeIcon, active3, false, true, 1, 0);
						}
						if (parent2Icon != null)
						{
							UpgradeTreeNode component5 = parent2Icon.GetComponent<UpgradeTreeNode>();
							bool active4 = component5.NodeData.IsCompleted(component5.WeaponEntityId);
							this.ConnectNode(parent2Icon, nodeIcon, active4, false, true, 2, 0);
						}
						if (parent3Icon != null)
						{
							UpgradeTreeNode component6 = parent3Icon.GetComponent<UpgradeTreeNode>();
							bool active5 = component6.NodeData.IsCompleted(component6.WeaponEntityId);
							this.ConnectNode(parent3Icon, nodeIcon, active5, false, true, 3, 0);
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// leftPosition is the screen point of the right node's leftAnchorName child.
	/// rightPosition is the screen point of the left node's rightAnchorName child. midPos is their
	/// midpoint in world space, where the connector sprite is centred.
	/// </summary>
	private void CalculatePoints(GameObject leftNodeObject, GameObject rightNodeObject, string leftAnchorName, string rightAnchorName, ref Vector3 leftPosition, ref Vector3 rightPosition, ref Vector3 midPos)
	{
		leftPosition = Vector3.zero;
		rightPosition = Vector3.zero;
		midPos = Vector3.zero;
		GameObject leftAnchor = HdGameObjectUtils.FindChildRecursively(rightNodeObject, leftAnchorName);
		GameObject rightAnchor = HdGameObjectUtils.FindChildRecursively(leftNodeObject, rightAnchorName);
		// The two screen points serve only to measure horizontal and vertical gaps; the sprite
		// itself is placed at the world-space midpoint.
		leftPosition = Main.Instance.Nui.uiCamera.cachedCamera.WorldToScreenPoint(leftAnchor.transform.position);
		rightPosition = Main.Instance.Nui.uiCamera.cachedCamera.WorldToScreenPoint(rightAnchor.transform.position);
		midPos = (rightAnchor.transform.position + leftAnchor.transform.position) / 2f;
	}

	/// <summary>
	/// Chooses a prefab, anchors and shape for one link. With no block node at either end it uses
	/// the plain prefab at 15 units high. When one end is a block node, slot 1 or 3 uses the
	/// complex prefab sized to the vertical gap, and slot 2 uses the plain prefab 12 high. Any
	/// other slot number leaves connector null and nothing is drawn.
	/// </summary>
	private void ConnectNode(GameObject leftNodeObject, GameObject rightNodeObject, bool active, bool leftIsChaseNode, bool rightIsChaseNode, int leftNodeCount = 0, int rightNodeCount = 0)
	{
		Vector3 leftPosition = Vector3.zero;
		Vector3 rightPosition = Vector3.zero;
		Vector3 pos = Vector3.zero;
		Quaternion rotation = Quaternion.Euler(0f, 0f, 0f);
		this.CalculatePoints(leftNodeObject, rightNodeObject, "Left", "Right", ref leftPosition, ref rightPosition, ref pos);
		float gapWidth = Math.Abs(leftPosition.x - rightPosition.x);
		float lineHeight = 15f;
		// Converts screen pixels to units of a 2048-wide UI. Example: on a 1024-pixel screen
		// uiScale is 2, so a 100-pixel gap gives an x scale of 200.
		float uiScale = 2048f / Screen.width;
		GameObject connector = null;
		if (!leftIsChaseNode && !rightIsChaseNode)
		{
			connector = (UnityEngine.Object.Instantiate(this.simpleConnectedPrefab) as GameObject);
			connector.SetActive(true);
		}
		if (rightIsChaseNode)
		{
			if (leftNodeCount == 1)
			{
				connector = (UnityEngine.Object.Instantiate(this.complexConnectedPrefab) as GameObject);
				connector.SetActive(true);
				lineHeight = Math.Abs(leftPosition.y - rightPosition.y) * uiScale;
			}
			if (leftNodeCount == 2)
			{
				this.CalculatePoints(leftNodeObject, rightNodeObject, "Left2", "Right", ref leftPosition, ref rightPosition, ref pos);
				connector = (UnityEngine.Object.Instantiate(this.simpleConnectedPrefab) as GameObject);
				connector.SetActive(true);
				lineHeight = 12f;
			}
			if (leftNodeCount == 3)
			{
				this.CalculatePoints(leftNodeObject, rightNodeObject, "Left3", "Right", ref leftPosition, ref rightPosition, ref pos);
				connector = (UnityEngine.Object.Instantiate(this.complexConnectedPrefab) as GameObject);
				connector.SetActive(true);
				lineHeight = Math.Abs(leftPosition.y - rightPosition.y) * uiScale;
				// Slot 3 mirrors the complex sprite about X so it reaches the lower anchor, while
				// slot 1 on a block left end mirrors it about Y.
				rotation = Quaternion.Euler(180f, 0f, 0f);
			}
		}
		if (leftIsChaseNode)
		{
			if (rightNodeCount == 1)
			{
				connector = (UnityEngine.Object.Instantiate(this.complexConnectedPrefab) as GameObject);
				connector.SetActive(true);
				lineHeight = Math.Abs(leftPosition.y - rightPosition.y) * uiScale;
				rotation = Quaternion.Euler(0f, 180f, 0f);
			}
			if (rightNodeCount == 2)
			{
				this.CalculatePoints(leftNodeObject, rightNodeObject, "Left", "Right2", ref leftPosition, ref rightPosition, ref pos);
				connector = (UnityEngine.Object.Instantiate(this.simpleConnectedPrefab) as GameObject);
				connector.SetActive(true);
				lineHeight = 12f;
			}
			if (rightNodeCount == 3)
			{
				this.CalculatePoints(leftNodeObject, rightNodeObject, "Left", "Right3", ref leftPosition, ref rightPosition, ref pos);
				connector = (UnityEngine.Object.Instantiate(this.complexConnectedPrefab) as GameObject);
				connector.SetActive(true);
				lineHeight = Math.Abs(leftPosition.y - rightPosition.y) * uiScale;
				rotation = Quaternion.Euler(0f, 0f, 0f);
			}
		}
		if (connector != null)
		{
			UISprite component = connector.GetComponent<UISprite>();
			if (active)
			{
				component.color = this.settings.connectionActive;
			}
			else
			{
				component.color = this.settings.connectionLocked;
			}
			this.connectors.Add(connector);
			// Parented to the tree container so the link scrolls with the nodes, and listed so
			// ClearConnectors can destroy it.
			connector.transform.parent = this._treeContainer;
			connector.transform.position = pos;
			connector.transform.localScale = new Vector3(gapWidth * uiScale, lineHeight, 1f);
			connector.transform.localRotation = rotation;
		}
	}

	public void ClearConnectors()
	{
		// Each object is detached before Destroy because Unity destroys objects only at the end of
		// the frame, and a detached one can no longer be found inside the container during that
		// frame.
		while (this.connectors.Count > 0)
		{
			this.connectors[0].transform.parent = null;
			UnityEngine.Object.Destroy(this.connectors[0]);
			this.connectors.RemoveAt(0);
		}
	}

	private void OnButtonPressed(UIImageButton button, string buttonID, string userData)
	{
		Debug.Log(string.Format("Upgrade id is {0}", userData));
		// The clicked button is a child of the node, so the node is found by searching up its
		// parents.
		UpgradeTreeNode componentInParent = button.gameObject.GetComponentInParent<UpgradeTreeNode>();
		this.SelectNode(componentInParent);
		Zenmetor.SoundManager.ISoundEffect effect = Zenmetor.SoundManager.SoundManager.Instance.GetEffect("menu_item_click");
		if (effect != null)
		{
			effect.Play(base.transform.position);
			// The effect handle is disposed right after Play; it is obtained fresh for each click.
			effect.Dispose();
		}
	}

	private void SetPower(float power, float maxPower)
	{
		this._powerTitle.text = Singleton<HdLocalizationManager>.Instance.Localize("loc_attack");
		// Value and maximum sit in separate labels. Example: power 120 and max 300 give "120[-]/"
		// in white and "300".
		this._powerValue.text = UIUtil.ToNGUIString(Color.white) + power.ToString() + "[-]/";
		this._powerMax.text = maxPower.ToString();
	}

	private void Reposition()
	{
		using (List<UpgradeTreeBranch>.Enumerator enumerator = this._branches.GetEnumerator())
		{
			while (enumerator.MoveNext())
			{
				UpgradeTreeBranch upgradeTreeBranch = enumerator.Current;
				upgradeTreeBranch.Reposition();
			}
		}
	}

	private void Clear()
	{
		// Removes plates and branches, destroys every node icon and connector, empties the model
		// and hides the power badge. mSelectedNode and mLastSelectedNode are left set; once
		// destroyed they test as null through Unity's overloaded comparison.
		using (Dictionary<UpgradeTreeData.NodeData, UpgradeTreeNodePlate>.Enumerator enumerator = this._nodePlates.GetEnumerator())
		{
			while (enumerator.MoveNext())
			{
				KeyValuePair<UpgradeTreeData.NodeData, UpgradeTreeNodePlate> keyValuePair = enumerator.Current;
				keyValuePair.Value.Remove();
			}
		}
		using (List<UpgradeTreeBranch>.Enumerator enumerator2 = this._branches.GetEnumerator())
		{
			while (enumerator2.MoveNext())
			{
				UpgradeTreeBranch upgradeTreeBranch = enumerator2.Current;
				upgradeTreeBranch.Remove();
			}
		}
		this._nodePlates.Clear();
		this._branches.Clear();
		// The cast selects the WeaponData overload of SetModel, which would otherwise be ambiguous
		// for a null argument.
		this._modelCamera.SetModel((WeaponData)null);
		while (this.upgradeIcons.Count > 0)
		{
			this.upgradeIcons[0].transform.parent = null;
			UnityEngine.Object.Destroy(this.upgradeIcons[0]);
			this.upgradeIcons.RemoveAt(0);
		}
		this.ShowPowerBadge = false;
		this.UpdatePowerBadge();
		this.ClearConnectors();
		this.Prompt3CUpgrade(false);
	}

	private void FocusOnPlate(UpgradeTreeNodePlate plate)
	{
		// Only plates right of the viewport centre request a scroll; Update clears the request
		// once the plate is centred or the player drags.
		if (Main.Instance.Nui.uiCamera.cachedCamera.WorldToViewportPoint(plate.cachedTransform.position).x > 0.5)
		{
			this._scrollToSelectedPlate = true;
		}
	}

	private bool IsAnyAnimationPlaying()
	{
		return this._currentAnimations.IsPlaying();
	}

	private void Refresh()
	{
	}

	public void SelectPlate(UpgradeTreeData.NodeData node, bool needScroll)
	{
	}

	private IEnumerator SelectDefaultUpgrade()
	{
		// Waits 0.2 s, after ResetPosition's 0.1 s panel reset, so the shift below is not
		// overwritten.
		yield return new WaitForSeconds(0.2f);
		int _nodeCount = 0;
		UpgradeTreeNode deafultNode = null;
		while (_nodeCount < this.upgradeIcons.Count)
		{
			UpgradeTreeNode script = this.upgradeIcons[_nodeCount].GetComponent<UpgradeTreeNode>();
			// Picks the first icon that is Available, or a block node that is upgrading. If none
			// matches, the last icon is used and _nodeCount ends equal to the icon count.
			if (script != null && (script.currentState == UpgradeTreeNode.State.Available || (script.currentState == UpgradeTreeNode.State.Upgrading && script.NodeData.isBlockNode)))
			{
				deafultNode = script;
				break;
			}
			_nodeCount++;
		}
		if (deafultNode == null)
		{
			deafultNode = this.upgradeIcons[this.upgradeIcons.Count - 1].GetComponent<UpgradeTreeNode>();
		}
		UIPanel _panel = this.dragPanel.GetComponent<UIPanel>();
		// Scrolls only when the chosen icon is past index 2, so trees whose start is among the
		// first three icons keep their reset position.
		if (_panel && _nodeCount > 2)
		{
			Vector4 _clipRange = _panel.clipRange;
			Vector3 vPos = _panel.gameObject.transform.localPosition;
			float _nodeWidth = deafultNode.mButton.GetComponent<BoxCollider>().size.x;
			// Moving the panel by -d and its clip centre by +d shifts the content while the
			// visible window stays put. Example: node x 780, width 200, panel x 0, clip w 600 give
			// d = 780 - 100 - 0 - 300 = 380.
			float _diffX = deafultNode.gameObject.transform.localPosition.x - _nodeWidth / 2f - vPos.x - _clipRange.w / 2f;
			vPos.x -= _diffX;
			_panel.gameObject.transform.localPosition = vPos;
			_clipRange.x += _diffX;
			_panel.clipRange = _clipRange;
		}
		deafultNode.UpdateState();
		this.SelectNode(deafultNode);
		this.SetNodeVisual();
		yield break;
	}

	public void SetWeaponModel()
	{
		// Uses the same model choice as OpenTree for weapons, then refreshes the power badge.
		// Resetting the download flag stops SelectNode redrawing until the new model reports it
		// has loaded.
		UpgradeTreeData.WeaponNodeData summaryWeaponUpgrade = Main.Instance.PlayerInfo.upgrades.GetSummaryWeaponUpgrade(this._weaponItem.GetWeaponData().id);
		this._isCurrentModelDownloaded = false;
		if (summaryWeaponUpgrade.weaponModelId == string.Empty)
		{
			this._modelCamera.SetModel(this._weaponItem.GetWeaponData());
		}
		else
		{
			WeaponData weaponData = Main.Instance.Data.weapons[summaryWeaponUpgrade.weaponModelId];
			HdDebug.Assert(weaponData != null, string.Format("{0} is not present in Firearms.xml", summaryWeaponUpgrade.weaponModelId));
			this._modelCamera.SetModel(weaponData);
		}
		this.UpdatePowerBadge();
	}

	/// <summary>
	/// Fills the panel for the weapon model that a third-currency upgrade switched to. It hides
	/// both purchase buttons and the direction bar and shows the completed state on the
	/// third-currency button. It then replaces _weaponItem with the new shop item, so later calls
	/// read that weapon's power.
	/// </summary>
	public void SelectNodeAfterThirdCurrencyUpdate(UpgradeTreeData.WeaponNodeData weaponData)
	{
		this._statsGrid.ClearStats();
		this._powerLabel.text = string.Empty;
		this._stateLabel.text = string.Empty;
		WeaponShopItem weaponShopItem = Main.Instance.ShopData.storeConfig.FindItemById(weaponData.weaponModelId) as WeaponShopItem;
		if (weaponShopItem != null)
		{
			this._titleLabel.text = Singleton<HdLocalizationManager>.Instance.Localize(weaponShopItem.name);
			this.SetTierNearTitle(-1);
			this.SetBulletIcon(this._tierIcon, weaponShopItem.GetWeaponData());
			this.SetMiniIcon(null);
		}
		this._button1.gameObject.SetActive(false);
		this._button2.gameObject.SetActive(false);
		this.directionBar.gameObject.SetActive(false);
		this.upgradeUsingThirdCurrencyButton.gameObject.SetActive(false);
		List<UpgradeTreeData.NodeData> list = Main.Instance.Data.nodesList[weaponData.treeId];
		if (list != null && list[0] is UpgradeTreeData.WeaponNodeData)
		{
			for (int i = 0; i < list.Count; i++)
			{
				if (list[i].isThirdCurrencyNode && !list[i].isBlockNode)
				{
					UpgradeTreeData.WeaponNodeData weaponNodeData = list[i] as UpgradeTreeData.WeaponNodeData;
					// Unlike OpenTree, this scan only handles completed nodes and does not stop
					// early, so the last completed node with a model id sets the button text.
					if (list[i].IsCompleted(this._weaponItem.GetUpgradeTreeEntity()) && !string.IsNullOrEmpty(weaponNodeData.weaponModelId))
					{
						WeaponShopItem weaponShopItem2 = Main.Instance.ShopData.storeConfig.FindItemById(weaponNodeData.weaponModelId) as WeaponShopItem;
						WeaponData weaponData2 = weaponShopItem2.GetWeaponData();
						WeaponData.AmmoType ammunitionBase = weaponData2.ammunitionBase;
						this.upgradeUsingThirdCurrencyButton.gameObject.SetActive(true);
						this.upgradeUsingThirdCurrencyButton.SetText(string.Empty, string.Empty);
						this.upgradeButtonText1.text = UIUtil.ToNGUIString(Main.Instance.Nui.colors.upgradeDone) + Singleton<HdLocalizationManager>.Instance.Localize("loc_upgraded_to") + " " + UIUtil.ToNGUIString(UIUtil.GetAmmoColor(ammunitionBase)) + UIUtil.GetAmmoName(ammunitionBase);
						this.upgradeButtonText2.text = string.Empty;
						this.checkMark.gameObject.SetActive(true);
						UIUtil.SetAmmoTexture(this.bulletIcon, ammunitionBase);
					}
				}
			}
		}
		string text = weaponData.GetNodeDescription();
		float nodeUpgradeValue = weaponData.GetNodeUpgradeValue();
		if (nodeUpgradeValue != 0f)
		{
			text += UIUtil.ToNGUIString(Main.Instance.Nui.colors.storePositive);
			if (nodeUpgradeValue > 0f)
			{
				text += "  +";
			}
			else
			{
				text += " ";
			}
			this._infoLabel.text = text + nodeUpgradeValue.ToString();
		}
		else
		{
			this._infoLabel.text = string.Empty;
		}
		this._infoLabel.text = string.Empty;
		if (this._weaponItem != null)
		{
			this._statsGrid.height = 328f;
			Util.SetLocal(this._statsGrid.transform, 40f, -330f, 0f);
			// The power label still reads the previous _weaponItem here, because the new item is
			// assigned only afterwards.
			this._powerLabel.text = this._weaponItem.attackPower.ToString();
			this._stateLabel.text = Singleton<HdLocalizationManager>.Instance.Localize("loc_completed");
		}
		this._weaponItem = weaponShopItem;
		this.SetPower(this._weaponItem.attackPower, this._weaponItem.powerMax);
		this.RefreshPanel();
		this._button1.PlayAppearAnimation(0f);
		this._button2.PlayAppearAnimation(0.2f);
	}

	public void SelectNode(UpgradeTreeNode script)
	{
		this._statsGrid.ClearStats();
		this._powerLabel.text = string.Empty;
		this._stateLabel.text = string.Empty;
		// The first node selected becomes mLastSelectedNode as well, so SetNodeVisual has a
		// previous node to restore later.
		this.mSelectedNode = script;
		if (this.mLastSelectedNode == null)
		{
			this.mLastSelectedNode = this.mSelectedNode;
		}
		if (this._weaponItem != null)
		{
			this._titleLabel.text = this._weaponItem.name;
			this.SetTierNearTitle(-1);
			this.SetBulletIcon();
			this.SetMiniIcon(null);
			this.UpdatePowerBadge();
		}
		else if (this._costumeItem != null)
		{
			CostumeData costumeData = this._costumeItem.GetCostumeData();
			UpgradeTreeData.CostumeNodeData upgradeSumNode = costumeData.upgradeSumNode;
			// Costume trees show the name with summed and maximum upgrades. Example: "Jacket 3/10"
			// when 3 of 10 nodes are done.
			this._titleLabel.text = string.Format("{0} {1}/{2}", this._costumeItem.name, upgradeSumNode.summedNodes, upgradeSumNode.summedNodesMax);
			this.SetTierNearTitle(-1);
			this.SetBulletIcon();
			this.SetMiniIcon(this._costumeItem.miniIcon);
		}
		else
		{
			UpgradeTreeData.StatNodeData statsUpgradeSumNode = Main.Instance.Data.statsUpgradeSumNode;
			this._titleLabel.text = string.Format("{0} {1}/{2}", Singleton<HdLocalizationManager>.Instance.Localize("loc_suit_upgrades"), UIUtil.SuitSymbol + statsUpgradeSumNode.summedNodes, statsUpgradeSumNode.summedNodesMax);
			this.SetTierNearTitle(-1);
			this.SetBulletIcon();
			this.SetMiniIcon(null);
		}
		// The panel is redrawn only once the current model has downloaded; before that only the
		// title area is updated.
		if (this._isCurrentModelDownloaded)
		{
			this.SetNodeVisual();
		}
	}

	public void SetNodeVisual()
	{
		// Unity's bool test on the component also treats a destroyed node from a cleared tree as
		// absent.
		if (!this.mSelectedNode)
		{
			return;
		}
		this.directionBar.gameObject.SetActive(false);
		// selectState becomes Selected only for Available and Upgraded nodes, and only then is the
		// node's state overwritten below.
		UpgradeTreeNode.State selectState = UpgradeTreeNode.State.Locked;
		UpgradeTreeNode script = this.mSelectedNode;
		// The state is copied before it may be overwritten with Selected, so the power preview
		// below can still tell whether the node was Upgraded.
		UpgradeTreeNode.State currentState = script.currentState;
		this._button1.gameObject.SetActive(false);
		this._button2.gameObject.SetActive(false);
		bool active = false;
		bool active2 = false;
		// Block third-currency nodes charge third and hard currency; other nodes charge soft and
		// hard. A button is shown only for a positive price on a node that is neither locked nor
		// completed, and during the tutorial the third-currency button stays hidden.
		if (script.NodeData.isThirdCurrencyNode && script.NodeData.isBlockNode)
		{
			active = (script.NodeData.thirdCurrency > 0 && script.currentState != UpgradeTreeNode.State.Locked && !script.NodeData.IsCompleted(script.WeaponEntityId) && !Tutorial.IsRunning());
			active2 = (script.NodeData.hardCurrency > 0 && script.currentState != UpgradeTreeNode.State.Locked && !script.NodeData.IsCompleted(script.WeaponEntityId));
			// Until the spec-ops tutorial has been shown, the first button leads to GoToSpecOps
			// instead of buying.
			if (Main.Instance.PlayerInfo.stats.thirdCurrecyToSpecOpsTutorialShown)
			{
				this._button1.onClick = delegate()
				{
					script.Buy3();
				};
			}
			else
			{
				this._button1.onClick = delegate()
				{
					this.GoToSpecOps();
				};
			}
			this._button2.onClick = delegate()
			{
				script.Buy2();
			};
		}
		else
		{
			active = (script.NodeData.softCurrency > 0 && script.currentState != UpgradeTreeNode.State.Locked && !script.NodeData.IsCompleted(script.WeaponEntityId));
			active2 = (script.NodeData.hardCurrency > 0 && script.currentState != UpgradeTreeNode.State.Locked && !script.NodeData.IsCompleted(script.WeaponEntityId));
			this._button1.onClick = delegate()
			{
				script.Buy1();
			};
			this._button2.onClick = delegate()
			{
				script.Buy2();
			};
		}
		this._button1.gameObject.SetActive(active);
		this._button2.gameObject.SetActive(active2);
		UIUtil.SetFontSize(this._button2.label1, 40f);
		UIUtil.SetFontSize(this._button1.label1, 40f);
		// The timer group is visible only while the node is upgrading.
		this._timerTitle.cachedTransform.parent.gameObject.SetActive(script.currentState == UpgradeTreeNode.State.Upgrading);
		string text = string.Empty;
		float nodeUpgradeValue = script.NodeData.GetNodeUpgradeValue();
		UpgradeTreeData.UpgradeType upgradeType = script.NodeData.GetUpgradeType();
		string text2 = string.Empty;
		// These types are stored as fractions and shown as percentages with one decimal. Example:
		// 0.125 becomes "12.5%"; other types print the raw value, so 5 becomes "5".
		if (upgradeType == UpgradeTreeData.UpgradeType.WeaponReloadTimeAdd || upgradeType == UpgradeTreeData.UpgradeType.WeaponRateOfFire || upgradeType == UpgradeTreeData.UpgradeType.WeaponCriticalDamage || upgradeType == UpgradeTreeData.UpgradeType.WeaponCriticalDamageProbablity || upgradeType == UpgradeTreeData.UpgradeType.WeaponOverheatCooldown || upgradeType == UpgradeTreeData.UpgradeType.WeaponHeatPerShot)
		{
			text2 += (nodeUpgradeValue * 100f).ToString("0.0");
			text2 += "%";
		}
		else
		{
			text2 += nodeUpgradeValue.ToString();
		}
		if (nodeUpgradeValue != 0f)
		{
			if (nodeUpgradeValue > 0f)
			{
				text = Singleton<HdLocalizationManager>.Instance.Localize("loc_adds");
				text = text + UIUtil.ToNGUIString(Main.Instance.Nui.colors.storePositive) + " +" + text2;
			}
			else if (nodeUpgradeValue < 0f)
			{
				text = Singleton<HdLocalizationManager>.Instance.Localize("loc_reduces");
				text = text + UIUtil.ToNGUIString(Main.Instance.Nui.colors.storePositive) + " " + text2;
			}
			else
			{
				text += " ";
			}
			text = text + " " + UIUtil.ToNGUIString(Color.white) + script.NodeData.GetNodeDescription();
			this._infoLabel.text = text;
		}
		else
		{
			this._infoLabel.text = string.Empty;
		}
		if (script.currentState == UpgradeTreeNode.State.Available)
		{
			selectState = UpgradeTreeNode.State.Selected;
		}
		else if (script.currentState == UpgradeTreeNode.State.Upgrading)
		{
			this._stateLabel.text = Singleton<HdLocalizationManager>.Instance.Localize("loc_complete_now");
			this._button1.gameObject.SetActive(false);
			this._button2.SetText(UIUtil.ToNGUIString(UIUtil.HcColor), UIUtil.FormatCurrencyString(script.GetInstantUpgradeHCCost(), "hard", true));
			this._button2.onClick = delegate()
			{
				script.Buy2();
			};
			this._button2.gameObject.SetActive(true);
		}
		else if (script.currentState == UpgradeTreeNode.State.Locked)
		{
			this._stateLabel.text = Singleton<HdLocalizationManager>.Instance.Localize("loc_locked");
		}
		else if (script.currentState == UpgradeTreeNode.State.Upgraded)
		{
			this._stateLabel.text = Singleton<HdLocalizationManager>.Instance.Localize("loc_completed");
			selectState = UpgradeTreeNode.State.Selected;
		}
		if (selectState == UpgradeTreeNode.State.Selected)
		{
			script.currentState = selectState;
		}
		if (script.currentState == UpgradeTreeNode.State.Selected)
		{
			script.SetCurrentStateVisual();
			if (script.NodeData.isBlockNode && script.NodeData.isThirdCurrencyNode)
			{
				this._button1.SetText(UIUtil.FormatCurrencyIconFromFont("rp"), UIUtil.FormatValueForCurrency(script.NodeData.thirdCurrency, "rp"));
				this._button2.SetText(UIUtil.FormatCurrencyIconFromFont("hard"), UIUtil.FormatValueForCurrency(script.NodeData.hardCurrency, "hard"));
			}
			else
			{
				this._button1.SetText(UIUtil.FormatCurrencyIconFromFont("soft"), UIUtil.FormatValueForCurrency(script.NodeData.softCurrency, "soft"));
				this._button2.SetText(UIUtil.FormatCurrencyIconFromFont("hard"), UIUtil.FormatValueForCurrency(script.NodeData.hardCurrency, "hard"));
			}
			// The previously selected node goes back to Upgraded or Available so only one node
			// looks selected.
			if (this.mLastSelectedNode != null && this.mLastSelectedNode != script && this.mLastSelectedNode.currentState == UpgradeTreeNode.State.Selected)
			{
				if (this.mLastSelectedNode.NodeData.IsCompleted(this.mLastSelectedNode.WeaponEntityId))
				{
					this.mLastSelectedNode.currentState = UpgradeTreeNode.State.Upgraded;
				}
				else
				{
					this.mLastSelectedNode.currentState = UpgradeTreeNode.State.Available;
				}
				this.mLastSelectedNode.SetCurrentStateVisual();
			}
			this.mLastSelectedNode = script;
			if (!script.NodeData.IsCompleted(script.WeaponEntityId))
			{
				// The direction bar appears only for a selected node that can still be bought.
				this.directionBar.gameObject.SetActive(true);
			}
		}
		else if (this.mLastSelectedNode)
		{
			this.mLastSelectedNode.currentState = UpgradeTreeNode.State.Available;
			this.mLastSelectedNode.UpdateState();
		}
		if (this._weaponItem != null && script.NodeData is UpgradeTreeData.WeaponNodeData)
		{
			this._statsGrid.height = 328f;
			Util.SetLocal(this._statsGrid.transform, 40f, -330f, 0f);
			UpgradeTreeData.WeaponNodeData weaponNodeData = script.NodeData as UpgradeTreeData.WeaponNodeData;
			bool flag = currentState == UpgradeTreeNode.State.Upgraded;
			// Upgraded nodes show only the current power; others add the gain. Example: attack 120
			// and 135 with the upgrade give "120 + 15".
			string text3 = (!flag) ? (UIUtil.ToNGUIString(Main.Instance.Nui.colors.storePositive) + " + " + (this._weaponItem.GetPowerWithUpgrade(weaponNodeData) - this._weaponItem.attackPower)) : string.Empty;
			this._powerLabel.text = this._weaponItem.attackPower + text3;
		}
		else if (this._weaponItem == null && script.NodeData is UpgradeTreeData.StatNodeData)
		{
			this._statsGrid.height = 191f;
			Util.SetLocal(this._statsGrid.transform, 145f, -430f, 0f);
		}
		// Power is shown only when a weapon tree is open.
		if (this._weaponItem != null)
		{
			this.SetPower(this._weaponItem.attackPower, this._weaponItem.powerMax);
		}
		this.RefreshPanel();
		this._button1.PlayAppearAnimation(0f);
		this._button2.PlayAppearAnimation(0.2f);
		if (script.currentState == UpgradeTreeNode.State.Selected && this._button1.gameObject.activeSelf && script.NodeData.isThirdCurrencyNode && script.NodeData.isBlockNode && !Main.Instance.PlayerInfo.stats.thirdCurrecyToSpecOpsTutorialShown)
		{
			// The spec-ops tutorial is invoked by name after 0.1 s, once the first button is
			// visible so the tip can point at it.
			base.Invoke("ForceSpecOpsTutorial", 0.1f);
		}
	}

	private void GoToSpecOps()
	{
		// Re-enables the controls that ForceSpecOpsTutorial disabled, then sets the shown flag so
		// later selections wire the first button to Buy3.
		this.upgradeUsingThirdCurrencyButton.isDisabled = false;
		this._button2.isDisabled = false;
		HomeOverlay homeOverlay = Main.Instance.Nui.windowManager.FindActiveWindowOfType<HomeOverlay>();
		if (homeOverlay != null)
		{
			homeOverlay.SetBankButtonStatus(true);
		}
		Main.Instance.Tutorial.tip.Hide();
		MissionsScreen.IgnoreArnoldTrial = true;
		Main.Instance.Nui.OpenMissionsScreenSelectLTM();
		Main.Instance.PlayerInfo.stats.thirdCurrecyToSpecOpsTutorialShown = true;
	}

	private void ForceSpecOpsTutorial()
	{
		TutorialInfoPopup tutorialInfoPopup = TutorialInfoPopup.Open();
		tutorialInfoPopup.Init(Singleton<HdLocalizationManager>.Instance.Localize("Tutorial_bigNode_Title"), Singleton<HdLocalizationManager>.Instance.Localize("Tutorial_bigNode_Text"), Singleton<HdLocalizationManager>.Instance.Localize("generic_ok"), Tutorial.Speakers.Kim, delegate
		{
			this.SetBackButtonAction(null);
			Main.Instance.Tutorial.tip.SetTarget(this._button1.transform, TutorialTip.Side.Right);
			HomeOverlay homeOverlay = Main.Instance.Nui.windowManager.FindActiveWindowOfType<HomeOverlay>();
			if (homeOverlay != null)
			{
				homeOverlay.SetBankButtonStatus(false);
			}
			this.upgradeUsingThirdCurrencyButton.isDisabled = true;
			this._button2.isDisabled = true;
			this.EnableButtonsForTutorial(false);
		});
	}

	public void OnWeaponModelDownloaded()
	{
		// Re-enables the node buttons that OpenTree disabled and lets later SelectNode calls
		// redraw the panel.
		this.EnableButtonsForTutorial(true);
		this._isCurrentModelDownloaded = true;
	}

	public bool IsWeaponLoaded()
	{
		return this._modelCamera.IsModelLoaded();
	}

	public void EnableButtonsForTutorial(bool enable)
	{
		for (int i = 0; i < this.upgradeIcons.Count; i++)
		{
			UpgradeTreeNode component = this.upgradeIcons[i].GetComponent<UpgradeTreeNode>();
			if (component != null)
			{
				component.mButton.collider.enabled = enable;
			}
		}
		// The drag panel's "Input" child collider is switched together with the node colliders, so
		// scrolling is blocked as well while they are disabled.
		Util.FindChild(this._dragPanel, "Input").collider.enabled = enable;
	}

	public UpgradeTreeNode GetNodeForTutorial(bool select)
	{
		UpgradeTreeNode component = this.upgradeIcons[0].GetComponent<UpgradeTreeNode>();
		// Sets only the first icon's visual; its currentState is left as it is.
		component.SetVisual((!select) ? UpgradeTreeNode.State.Available : UpgradeTreeNode.State.Selected);
		return component;
	}

	private void RepositionButtons()
	{
		int num = 0;
		num += ((!this._button1.gameObject.activeSelf) ? 0 : 1);
		num += ((!this._button2.gameObject.activeSelf) ? 0 : 1);
		this._button1.SetSize((num != 2) ? this.buttonsWidth : this.buttonsWidth, this._button1.height);
		this._button2.SetSize(this.buttonsWidth, this._button2.height);
	}

	private void SetTierNearTitle(int tier)
	{
	}

	private void SetBulletIcon()
	{
		if (this._weaponItem == null)
		{
			UIUtil.SetActive(this._tierIcon, false);
			return;
		}
		this.SetBulletIcon(this._tierIcon, this._weaponItem.GetWeaponData());
	}

	private void SetBulletIcon(UITexture icon, WeaponData weaponData)
	{
		// On success the icon is made pixel perfect and then cut to 59 % of that size; if no ammo
		// texture is set, the icon is hidden.
		bool flag = UIUtil.SetAmmoTexture(icon, weaponData.ammunitionBase);
		if (flag)
		{
			this._tierIcon.MakePixelPerfect();
			Util.SetScale(icon.cachedTransform, icon.cachedTransform.localScale.x * 0.59f, icon.cachedTransform.localScale.y * 0.59f, icon.cachedTransform.localScale.z);
		}
		UIUtil.SetActive(icon, flag);
	}

	private void SetMiniIcon(Texture icon)
	{
		UIUtil.SetTexture(this._miniIcon, icon);
		this._miniIcon.gameObject.SetActive(icon != null);
		// The icon is placed 90 units past half the title's text width. Example: title at x 0 and
		// 300 wide gives x = 240.
		this._miniIcon.cachedTransform.localPosition = this._titleLabel.cachedTransform.localPosition + new Vector3(UIUtil.GetTextSize(this._titleLabel).x / 2f + 90f, 0f, 0f);
	}

	private void Update()
	{
		// Nothing is updated while bundles are loading or game data is incomplete.
		if (BundleManager.Instance.IsBusy() || !Main.Instance.Data.IsFullyLoaded)
		{
			return;
		}
		bool flag = false;
		using (Dictionary<UpgradeTreeData.NodeData, UpgradeTreeNodePlate>.ValueCollection.Enumerator enumerator = this._nodePlates.Values.GetEnumerator())
		{
			while (enumerator.MoveNext())
			{
				UpgradeTreeNodePlate upgradeTreeNodePlate = enumerator.Current;
				flag = (flag || upgradeTreeNodePlate.stateChanged);
			}
		}
		// At most one result animation starts per frame, in the order completed, failed, success;
		// each flag is cleared so it plays once.
		if (this._selectedPlate != null)
		{
			if (this._selectedPlate.justCompleted)
			{
				this.PlayTextAnimation(Singleton<HdLocalizationManager>.Instance.Localize("loc_completed"), "complete");
				this._selectedPlate.justCompleted = false;
			}
			else if (this._selectedPlate.justFailed)
			{
				this.PlayTextAnimation(Singleton<HdLocalizationManager>.Instance.Localize("loc_upgrade_failure"), "fail");
				this._selectedPlate.justFailed = false;
			}
			else if (this._selectedPlate.justSuccess)
			{
				this.PlayTextAnimation(Singleton<HdLocalizationManager>.Instance.Localize("loc_upgrade_success"), "success");
				this._selectedPlate.justSuccess = false;
			}
		}
		// Plate state changes wait until no text animation is playing, so a result animation is
		// not cut off by a refresh.
		if (flag && !this.IsAnyAnimationPlaying())
		{
			using (Dictionary<UpgradeTreeData.NodeData, UpgradeTreeNodePlate>.ValueCollection.Enumerator enumerator2 = this._nodePlates.Values.GetEnumerator())
			{
				while (enumerator2.MoveNext())
				{
					UpgradeTreeNodePlate upgradeTreeNodePlate2 = enumerator2.Current;
					upgradeTreeNodePlate2.stateChanged = false;
					upgradeTreeNodePlate2.UpdateState();
				}
			}
			using (List<UpgradeTreeBranch>.Enumerator enumerator3 = this._branches.GetEnumerator())
			{
				while (enumerator3.MoveNext())
				{
					UpgradeTreeBranch upgradeTreeBranch = enumerator3.Current;
					upgradeTreeBranch.UpdateState();
				}
			}
			this.Refresh();
		}
		if (this.mSelectedNode && this.mSelectedNode.currentState == UpgradeTreeNode.State.Upgrading)
		{
			// The instant-completion cost is recomputed every frame while the node upgrades, in a
			// smaller font than SetNodeVisual uses.
			int instantUpgradeHCCost = this.mSelectedNode.GetInstantUpgradeHCCost();
			this._button2.SetText(UIUtil.ToNGUIString(UIUtil.HcColor), UIUtil.FormatCurrencyString(instantUpgradeHCCost, "hard", true));
			UIUtil.SetFontSize(this._button2.label1, 29f);
		}
		if (this.selectedPlate != null && this._timerTime.gameObject.activeInHierarchy && this.selectedPlate.GetUpgrade() != null)
		{
			TimeSpan upgradeTimeLeft = this.selectedPlate.GetUpgrade().GetUpgradeTimeLeft();
			if (upgradeTimeLeft != TimeSpan.MaxValue)
			{
				long ticks = upgradeTimeLeft.Ticks;
				// Negative time is clamped to zero and shown as a time of day. Example: 1 h 2 min
				// 3 s shows "01:02:03"; a day or more wraps around. TimeSpan.MaxValue means the
				// time could not be computed.
				this._timerTime.text = new DateTime((ticks <= 0L) ? 0L : ticks).ToString("HH:mm:ss");
			}
			else
			{
				this._timerTime.text = Singleton<HdLocalizationManager>.Instance.Localize("loc_timer_error");
			}
		}
		if (this._selectedPlate != null && this._scrollToSelectedPlate)
		{
			// Any horizontal drag momentum above 0.005 cancels the scroll request, as does the
			// plate coming within 1 % of the viewport centre.
			if (Mathf.Abs(this._dragPanel.currentMomentum.x) > 0.005f)
			{
				this._scrollToSelectedPlate = false;
			}
			else
			{
				Vector3 vector = Main.Instance.Nui.uiCamera.cachedCamera.WorldToViewportPoint(this._selectedPlate.transform.position);
				float num = vector.x - 0.5f;
				if (Mathf.Abs(num) < 0.01f)
				{
					this._scrollToSelectedPlate = false;
				}
			}
		}
	}

	private void PlayTextAnimation(string text, string animId)
	{
		this._currentAnimations.StopAndClear();
		this._stateLabel.text = text;
		this._timerTitle.cachedTransform.parent.gameObject.SetActive(false);
		// Button visibility is saved before hiding, and the finish callback of the longest
		// animation restores it and clears the label.
		bool b1Visible = this._button1.gameObject.activeSelf;
		bool b2Visible = this._button2.gameObject.activeSelf;
		this._button1.gameObject.SetActive(false);
		this._button2.gameObject.SetActive(false);
		UIAnimationUtil.GetAllUIAnimationsById(this._stateLabel, animId, delegate(UIAnimation a)
		{
			this._currentAnimations.Add(a.Play());
		});
		this._currentAnimations.GetLongest().onFinish = delegate()
		{
			this._stateLabel.text = string.Empty;
			this._button1.gameObject.SetActive(b1Visible);
			this._button2.gameObject.SetActive(b2Visible);
		};
	}

	private void OnUpgradeButtonPressed()
	{
		this.Prompt3CUpgrade(false);
		List<UpgradeTreeData.NodeData> list = Main.Instance.Data.nodesList[this._weaponItem.GetUpgradeTreeId()];
		if (list == null)
		{
			return;
		}
		for (int i = 0; i < list.Count; i++)
		{
			// Acts on the first uncompleted non-block third-currency node with a model id; the
			// ammo tutorial popup comes first, once per player, then the upgrade popup.
			if (list[i].isThirdCurrencyNode && !list[i].IsCompleted(this._weaponItem.GetUpgradeTreeEntity()) && !list[i].isBlockNode)
			{
				UpgradeTreeData.WeaponNodeData nodeData = list[i] as UpgradeTreeData.WeaponNodeData;
				if (!string.IsNullOrEmpty(nodeData.weaponModelId))
				{
					if (!Main.Instance.PlayerInfo.stats.ammoUpgradeTutorialShown)
					{
						TutorialInfoPopup tutorialInfoPopup = TutorialInfoPopup.Open();
						string arg = UIUtil.FormatCurrencyIconFromFont("rp");
						string arg2 = UIUtil.ToNGUIString(Main.Instance.Nui.colors.fontTC) + Singleton<HdLocalizationManager>.Instance.Localize("loc_spec_op") + "[-]";
						tutorialInfoPopup.Init(Singleton<HdLocalizationManager>.Instance.Localize("Tutorial_AmmoUpgrade_Title"), Singleton<HdLocalizationManager>.Instance.LocalizeFormat("Tutorial_AmmoUpgrade_Text", new object[]
						{
							arg,
							arg2
						}), Singleton<HdLocalizationManager>.Instance.Localize("generic_ok"), Tutorial.Speakers.Kim, delegate
						{
							Main.Instance.PlayerInfo.stats.ammoUpgradeTutorialShown = true;
							this.ShowAmmoUpgradePopup(nodeData);
						});
					}
					else
					{
						this.ShowAmmoUpgradePopup(nodeData);
					}
					break;
				}
			}
		}
	}

	private void ShowAmmoUpgradePopup(UpgradeTreeData.WeaponNodeData nodeData)
	{
		WeaponShopItem weaponShopItem = Main.Instance.ShopData.storeConfig.FindItemById(nodeData.weaponModelId) as WeaponShopItem;
		WeaponData weaponData = weaponShopItem.GetWeaponData();
		string modelPath = weaponData.modelPath;
		string bundleKeyForAssetPath = BundleManager.Instance.GetBundleKeyForAssetPath(modelPath, ".fbx");
		// When the new model's bundle is not in the local manifest and the game is offline, a
		// notice is shown instead of the purchase popup.
		bool flag = Singleton<CacheManager>.Instance.IsFilePresentInLocalManifest(bundleKeyForAssetPath);
		if (!flag && Singleton<CacheManager>.Instance.OfflineMode)
		{
			TutorialInfoPopup tutorialInfoPopup = TutorialInfoPopup.Open();
			tutorialInfoPopup.Init(Singleton<HdLocalizationManager>.Instance.Localize("loc_ammo_upgrade_online_title"), Singleton<HdLocalizationManager>.Instance.Localize("loc_ammo_upgrade_online_text"), Singleton<HdLocalizationManager>.Instance.Localize("generic_ok"), Tutorial.Speakers.Kim, delegate
			{
			});
		}
		else
		{
			AmmoUpgradePopUp ammoUpgradePopUp = AmmoUpgradePopUp.Open();
			ammoUpgradePopUp.UpgradeNode = nodeData;
			ammoUpgradePopUp.WeaponEntityId = this._weaponItem.GetUpgradeTreeEntity();
			ammoUpgradePopUp.Init();
		}
	}

	public UIMainButton button2
	{
		get
		{
			return this._button2;
		}
	}

	public UIMainButton button1
	{
		get
		{
			return this._button1;
		}
	}

	private int GetHealth()
	{
		// Percentage of completed health upgrades, rounded with Mathf.RoundToInt, which rounds
		// halves to even. Example: 3 of 8 gives 37.5, rounded to 38.
		return Mathf.RoundToInt(100f * (float)Main.Instance.Data.healthUpgradesCompleted / (float)Main.Instance.Data.healthUpgradesTotal);
	}

	private int GetHealthWithoutUpgrade(UpgradeTreeData.StatNodeData node)
	{
		// Removes one completed upgrade only if the node is a health node, giving the value before
		// that node. Example: 3 of 8 gives 2 of 8, i.e. 25.
		return Mathf.RoundToInt(100f * (float)(Main.Instance.Data.healthUpgradesCompleted + ((node.GetUpgradeType() != UpgradeTreeData.UpgradeType.StatsHealth) ? 0 : -1)) / (float)Main.Instance.Data.healthUpgradesTotal);
	}

	private int GetHealthWithUpgrade(UpgradeTreeData.StatNodeData node)
	{
		// Adds one only for a health node, giving the value after buying it. Example: 3 of 8
		// becomes 4 of 8, i.e. 50.
		return Mathf.RoundToInt(100f * (float)(Main.Instance.Data.healthUpgradesCompleted + ((node.GetUpgradeType() != UpgradeTreeData.UpgradeType.StatsHealth) ? 0 : 1)) / (float)Main.Instance.Data.healthUpgradesTotal);
	}

	private int GetScan()
	{
		// Same rounded percentage as GetHealth, for scan upgrades; the two variants below adjust
		// by one only for StatsScan nodes.
		return Mathf.RoundToInt(100f * (float)Main.Instance.Data.scanUpgradesCompleted / (float)Main.Instance.Data.scanUpgradesTotal);
	}

	private int GetScanWithoutUpgrade(UpgradeTreeData.StatNodeData node)
	{
		return Mathf.RoundToInt(100f * (float)(Main.Instance.Data.scanUpgradesCompleted + ((node.GetUpgradeType() != UpgradeTreeData.UpgradeType.StatsScan) ? 0 : -1)) / (float)Main.Instance.Data.scanUpgradesTotal);
	}

	private int GetScanWithUpgrade(UpgradeTreeData.StatNodeData node)
	{
		return Mathf.RoundToInt(100f * (float)(Main.Instance.Data.scanUpgradesCompleted + ((node.GetUpgradeType() != UpgradeTreeData.UpgradeType.StatsScan) ? 0 : 1)) / (float)Main.Instance.Data.scanUpgradesTotal);
	}

	private int GetPointShooting()
	{
		// Same percentage for point-shooting upgrades; the two variants below adjust by one only
		// for StatsTapToFire nodes.
		return Mathf.RoundToInt(100f * (float)Main.Instance.Data.pointShootingUpgradesCompleted / (float)Main.Instance.Data.pointShootingUpgradesTotal);
	}

	private int GetPointShootingWithoutUpgrade(UpgradeTreeData.StatNodeData node)
	{
		return Mathf.RoundToInt(100f * (float)(Main.Instance.Data.pointShootingUpgradesCompleted + ((node.GetUpgradeType() != UpgradeTreeData.UpgradeType.StatsTapToFire) ? 0 : -1)) / (float)Main.Instance.Data.pointShootingUpgradesTotal);
	}

	private int GetPointShootingWithUpgrade(UpgradeTreeData.StatNodeData node)
	{
		return Mathf.RoundToInt(100f * (float)(Main.Instance.Data.pointShootingUpgradesCompleted + ((node.GetUpgradeType() != UpgradeTreeData.UpgradeType.StatsTapToFire) ? 0 : 1)) / (float)Main.Instance.Data.pointShootingUpgradesTotal);
	}

	/// <summary>
	/// Shown for weapon trees that have a non-block third-currency node with a model id, either as
	/// an offer or as a completed entry with the check mark.
	/// </summary>
	public UIMainButton upgradeUsingThirdCurrencyButton;

	public UIAnimation upgrade3CPropmptAnimation;

	public UILabel upgradeButtonText1;

	public UILabel upgradeButtonText2;

	private UpgradeWeaponPower weaponPowerPanel;

	public Transform checkMark;

	public UITexture bulletIcon;

	public Transform directionBar;

	public UILabel _attackLabel;

	private ShopModelCamera _modelCamera;

	/// <summary>
	/// The node last shown as Selected; SetNodeVisual returns it to Upgraded or Available when
	/// another node takes the selection.
	/// </summary>
	private UpgradeTreeNode mLastSelectedNode;

	private UpgradeTreeNode mSelectedNode;

	private UpgradeTreeNodePlate _selectedPlate;

	/// <summary>
	/// Node GameObjects in creation order. Index 0 is the tutorial node, the last entry is the
	/// fallback default, and Clear destroys them all.
	/// </summary>
	private List<GameObject> upgradeIcons = new List<GameObject>();

	/// <summary>
	/// Connector sprites owned by this screen; only ClearConnectors destroys them.
	/// </summary>
	private List<GameObject> connectors = new List<GameObject>();

	private UIAnimationList _currentAnimations = new UIAnimationList(16);

	private Dictionary<UpgradeTreeData.NodeData, UpgradeTreeNodePlate> _nodePlates = new Dictionary<UpgradeTreeData.NodeData, UpgradeTreeNodePlate>(32);

	private List<UpgradeTreeBranch> _branches = new List<UpgradeTreeBranch>(64);

	private bool _isCurrentModelDownloaded;

	private UILabel _infoLabel;

	private UILabel _stateLabel;

	private UILabel _titleLabel;

	private UILabel _powerLabel;

	private StatsGrid _statsGrid;

	private UIMainButton _button1;

	private UIMainButton _button2;

	private UITexture _tierIcon;

	private UITexture _miniIcon;

	private UILabel _timerTitle;

	private UILabel _timerTime;

	/// <summary>
	/// Each OpenTree overload sets at most one of _weaponItem and _costumeItem; both null means the
	/// stats tree, and that choice drives the titles and panel layout in SelectNode.
	/// </summary>
	private WeaponShopItem _weaponItem;

	private CostumeShopItem _costumeItem;

	/// <summary>
	/// Scroll request raised by FocusOnPlate and cleared by the selectedPlate setter or by Update.
	/// </summary>
	private bool _scrollToSelectedPlate;
}
