/*
 * Drives the plate for one upgrade-tree node of one entity and turns clicks and purchases into
 * save-data changes. Awake must run first, because it caches the Back, Selection and Outline
 * sprites, the button and the selection animations that Init and the selected property use. Init
 * binds the node, entity id and type settings and deselects the plate. It then derives State from
 * the saved upgrade through UpdateState, which calls the subclass hook OnStateChanged, and finally
 * calls UpdateVisual. Buy routes by state into timed, hard-currency or instant completion, and
 * each route ends in UpdateState so the subclass reacts to the new save data.
 */
using System;
using UnityEngine;

public abstract class UpgradeTreeNodePlate : NUIElement
{
    /// <summary>
    /// Nothing outside sets this. UpdateState picks it from the saved upgrade record first, then
    /// from the node's lock and completion checks.
    /// </summary>
    public enum State
    {
        Locked = 0,
        Available = 1,
        Upgrading = 2,
        Upgraded = 3,
    }

    public UpgradeTreeData.NodeData node { get; private set; }
    public string entityId { get; private set; }

    /// <summary>
    /// Subclasses set these true when a state change or its animation ends. This class only sets
    /// stateChanged false in Awake, and clears the three just flags when the plate becomes
    /// selected.
    /// </summary>
    public bool stateChanged { get; set; }
    public bool justCompleted;
    public bool justFailed;
    public bool justSuccess;

    public float scale {
        get {
            return _setting.scale;
        }
    }

    /// <summary>
    /// Back sprite width times the type scale, e.g. 200 wide at scale 0.5 gives 100. It reads
    /// _setting, so it needs Init first.
    /// </summary>
    public float width {
        get {
            return UIUtil.GetWidth(_back) * scale;
        }
    }

    public State state { get; private set; }

    protected UISprite _back;
    protected UISprite _selection;
    protected UISprite _outline;

    private UIBaseButton _button;

    /// <summary>
    /// Captured in Awake before any animation touches it. It is the base for every selection scale
    /// tween and for the reset in UpdateVisual.
    /// </summary>
    protected Vector3 _selectionOriginalScale;

    private UIAnimationScaleAbsolute _selectionScaleAnim;
    private UIAnimationAlpha _selectionAlphaAnim;
    /// <summary>
    /// Optional breathing animation already present on the Selection sprite; it may be null.
    /// </summary>
    private UIAnimation _selectionBreathAnim;

    protected UpgradesSave.Upgrade _upgrade;

    public UpgradesSave.Upgrade GetUpgrade()
    {
        return _upgrade;
    }

    public Action<UpgradeTreeNodePlate> onClick;
    protected UpgradeNodesSettings _settings;
    protected UpgradeNodesSettings.UpgradeTypeSetting _setting;

    /// <summary>
    /// Starts true so that selected = false in Init passes the equality guard. The deselect path
    /// then runs, which stops the outline pulse and calls UpdateVisual.
    /// </summary>
    private bool _selected = true;

    /// <summary>
    /// True while a save record exists whose completion animation has not been shown yet.
    /// Subclasses use it to replay completion at Init.
    /// </summary>
    public bool ShouldPlayComplete()
    {
        return _upgrade != null && !_upgrade.completePlayed;
    }

    protected virtual void Awake()
    {
        GetComponent(out _back, "Back");
        GetComponent(out _selection, "Selection");
        GetComponent(out _outline, "Outline");
        this.stateChanged = false;
        this._selectionOriginalScale = _selection.cachedTransform.localScale;
        // This lookup runs before the two AddComponent calls below. If it ran after them and no
        // breathing animation existed, GetComponent could return the newly added alpha tween
        // instead of null.
        this._selectionBreathAnim = _selection.gameObject.GetComponent<UIAnimationAlpha>();
        _selectionScaleAnim = _selection.gameObject.AddComponent<UIAnimationScaleAbsolute>();
        _selectionAlphaAnim = _selection.gameObject.AddComponent<UIAnimationAlpha>();
        // Kept alive after finishing so the same components can be set up again and replayed on
        // every selection change.
        _selectionScaleAnim.destroyOnFinish = false;
        _selectionAlphaAnim.destroyOnFinish = false;
        _button = GetComponent<UIBaseButton>();
        _button.onClick += delegate {
            if (onClick != null) {
                onClick(this);
            }
        };
    }

    protected abstract void OnStateChanged(bool fromInit);
    public abstract bool IsBreakthroughNode();
    public abstract string GetDescription();
    public abstract string GetUpgradeDescription();

    /// <summary>
    /// _setting must be assigned before selected = false. Deselecting calls PlaySelecteed(true),
    /// which calls UpdateVisual, and that reads _setting.scale. UpdateState(true) forces
    /// OnStateChanged even when the state did not change.
    /// </summary>
    public virtual void Init( UpgradeTreeData.NodeData node_
        , string entity
        , UpgradeNodesSettings settings
    )
    {
        node = node_;
        entityId = entity;
        this._settings = settings;
        this._setting = _settings.GetSetting(node.GetUpgradeType());
        this.selected = false;
        // Stops the 1-to-0 fade that the deselect above has just started.
        _selectionAlphaAnim.Stop();
        UpdateState(true);
        UpdateVisual();
    }

    public virtual bool CanBeSelected()
    {
        return true;
    }

    public bool selected
    {
        get {
            return _selected;
        }

        // Repeated values are ignored. Selecting fades the selection sprite from 0 to 1 and
        // deselecting from 1 to 0, both over 0.4 s. Selecting also clears the just flags, shrinks
        // the selection from 2.1 times its original scale to 1 times, and restarts breathing after
        // 0.5 s. Finally the outline pulse plays when selected and stops when not.
        set {
            if (_selected == value) {
                return;
            }
            if (_selectionBreathAnim != null) {
                _selectionBreathAnim.Stop();
            }
            _selected = value;
            _selectionAlphaAnim.Setup(_selected ? 0 : 1, !_selected ? 0 : 1, 0.0f, 0.4f, Interpolators.EasingType.Linear).Play();
            if (_selected) {
                justCompleted = false;
                justFailed = false;
                justSuccess = false;
                // This is only reached while _selected is true, so the ternaries always resolve to
                // a shrink from 2.1 to 1.
                _selectionScaleAnim.Setup(
                        _selectionOriginalScale * (!_selected ? 1f : 2.1f)
                        , _selectionOriginalScale * (!_selected ? 2.1f : 1f)
                        , 0.0f
                        , 0.4f
                        , Interpolators.EasingType.ExponentialOut
                    ).Play();

                if (_selectionBreathAnim != null) {
                    _selectionBreathAnim.delayBeforeStart = 0.5f;
                    _selectionBreathAnim.Play();
                }
            }
            PlaySelecteed(!_selected);
        }
    }

    /// <summary>
    /// Buy1 pays the soft price (firstPrice true); Buy2 pays the hard price.
    /// </summary>
    public void Buy1()
    {
        Buy(true);
    }

    public void Buy2()
    {
        Buy(false);
    }

    /// <summary>
    /// Available: a popup refuses the purchase while the entity has any upgrade in process. A
    /// breakthrough node bought at the soft price only opens the chance popup after a funds check,
    /// and nothing is spent here. Otherwise the price is paid and the upgrade runs. Upgrading: the
    /// hard-currency instant completion is tried. Locked or Upgraded: only the closing state
    /// refresh happens.
    /// </summary>
    public virtual void Buy(bool firstPrice)
    {
        if (state == State.Available) {
            if (Main.Instance.PlayerInfo.upgrades.GetUpgradesInProcessCount(entityId) > 0) {
                Main.Instance.Nui.ShowInfoPopup(
                        HdLocalizationManager.Instance.Localize("You must finish researching other node.")
                        , false
                    );
            } else {
                if (IsBreakthroughNode() && firstPrice) {
                    if (CheckEnoughRunUpgradeMoney(firstPrice)) {
                        ChanceUpgradePopup.Open().Init(this);
                    }
                } else {
                    TryRunUpgrade(firstPrice);
                }
            }
        } else if (state == State.Upgrading) {
            InstantUpgrade();
        }
        UpdateState();
    }

    private bool CheckEnoughRunUpgradeMoney(bool firstPrice)
    {
        StatsSave.Controller stats = Main.Instance.PlayerInfo.stats;
        // firstPrice true means soft currency with node.softCurrency; false means hard currency
        // with node.hardCurrency. TryRunUpgrade uses the same mapping when it spends.
        var currencyType = !firstPrice ? "hard" : "soft";
        var amount = !firstPrice ? node.hardCurrency : node.softCurrency;
        var result = stats.IsEnoughMoney(
                currencyType
                , amount
            );
        if (!result) {
            Main.Instance.Nui.ShowNotEnoughMoney(currencyType, amount);
        }
        return result;
    }

    private bool CheckEnoughInstantUpgradeMoney()
    {
        StatsSave.Controller stats = Main.Instance.PlayerInfo.stats;
        var result = stats.IsEnoughMoney(
                "hard"
                , node.instantHC
            );
        if (!result) {
            Main.Instance.Nui.ShowNotEnoughMoney("hard", node.instantHC);
        }
        return result;
    }

    /// <summary>
    /// The confirm button text formats as yes, the instant price and the currency label, e.g. "Yes
    /// (30 HC)" for an instantHC of 30. That button calls InstantUpgrade; the no button is given no
    /// callback.
    /// </summary>
    private void ShowInstantUpgradePopup()
    {
        var popup = InfoPopup.Open();
        popup.Init(
                HdLocalizationManager.Instance.Localize("loc_instant_upgrade_title")
                , HdLocalizationManager.Instance.Localize("loc_instant_update_message")
            );
        popup.AddButton(
                string.Format(
                        "{0} ({1} {2})"
                        , HdLocalizationManager.Instance.Localize("loc_yes")
                        , node.instantHC
                        , HdLocalizationManager.Instance.Localize("loc_hc")
                    )
                , UIMainButton.Style.Positive
                , InstantUpgrade
            );
        popup.AddButton(
                HdLocalizationManager.Instance.Localize("loc_no")
            );
    }

    private bool CanRun(bool firstPrice)
    {
        return CheckEnoughRunUpgradeMoney(firstPrice);
    }

    private void TryRunUpgrade(bool firstPrice)
    {
        StatsSave.Controller stats = Main.Instance.PlayerInfo.stats;
        if (CanRun(firstPrice)) {
            // Spending is tagged with a source such as "e1_node4" for entity "e1" and node 4, with
            // the category "Upgrade".
            stats.SpendMoney(
                    !firstPrice ? "hard" : "soft"
                    , !firstPrice ? node.hardCurrency : node.softCurrency
                    , entityId + "_node" + node.nodeId
                    , "Upgrade"
                );
            RunUpgrade(firstPrice);
        }
    }

    /// <summary>
    /// The hard price completes the node at once through CompleteUpgrade(entityId, true). The soft
    /// price starts the timed upgrade through node.RunUpgrade. Both paths refresh state, and Buy
    /// refreshes again afterwards.
    /// </summary>
    private void RunUpgrade(bool firstPrice)
    {
        var currencyType = !firstPrice ? "hard" : "soft";
        if (currencyType == "hard") {
            node.CompleteUpgrade(entityId, true);
        } else {
            node.RunUpgrade(entityId);
        }
        UpdateState();
    }

    public virtual void PlayUpgradeFail()
    {
    }

    private void InstantUpgrade()
    {
        // Funds are checked before spending, so a shortfall only shows the not-enough-money prompt
        // and leaves the node unchanged.
        if (CheckEnoughInstantUpgradeMoney()) {
            Main.Instance.PlayerInfo.stats.SpendMoney(
                    "hard"
                    , node.instantHC
                    , entityId + "_node" + node.nodeId
                    , "Upgrade"
                );
            node.CompleteUpgrade(entityId, true);
            UpdateState();
        }
    }

    /// <summary>
    /// Completes the node without spending anything, passing false to CompleteUpgrade where the
    /// paid paths pass true.
    /// </summary>
    public void FreeInstantUpgrade()
    {
        node.CompleteUpgrade(entityId, false);
        UpdateState();
    }

    public void UpdateState()
    {
        UpdateState(false);
    }

    /// <summary>
    /// A saved record that is completed gives Upgraded, and one started as continuous gives
    /// Upgrading. Otherwise, and when no record exists, the node's lock check wins over its
    /// completion check. _upgrade keeps the last non-null record and is not cleared when the lookup
    /// returns null. OnStateChanged fires on an actual change, or always when fromInit is true.
    /// </summary>
    private void UpdateState(bool fromInit)
    {
        State oldState = state;
        UpgradesSave.Upgrade upgrade = Main.Instance.PlayerInfo.upgrades.GetUpgrade(entityId, node);
        if (upgrade != null) {
            _upgrade = upgrade;
            if (upgrade.completed) {
                state = State.Upgraded;
            } else {
                if (upgrade.hasBeenStartedContinuous) {
                    state = State.Upgrading;
                } else {
                    if (node.IsLocked(entityId)) {
                        state = State.Locked;
                    } else {
                        state = node.IsCompleted(entityId) ? State.Upgraded : State.Available;
                    }
                }
            }
        } else {
            if (node.IsLocked(entityId)) {
                state = State.Locked;
            } else {
                state = node.IsCompleted(entityId) ? State.Upgraded : State.Available;
            }
        }

        if (oldState != state || fromInit) {
            OnStateChanged(fromInit);
        }
    }

    protected virtual void UpdateVisual()
    {
        // Applies the type scale uniformly and undoes any selection scale tween. It also sets the
        // click box to 210 by 210 local units, which the transform scale then multiplies.
        cachedTransform.localScale = new Vector3(_setting.scale, _setting.scale, _setting.scale);
        _selection.cachedTransform.localScale = _selectionOriginalScale * 1f;
        _button.boxCollider.size = new Vector3(210f, 210f, 0f) * 1f;
    }

    public bool IsUpgraded()
    {
        return state == State.Upgraded;
    }

    public bool IsUpgrading()
    {
        // Upgrading is only assigned right after a non-null record is stored in _upgrade, so this
        // call has a record to ask.
        return state == State.Upgrading && _upgrade.IsUpgrading();
    }

    protected virtual void Update()
    {
    }

    public virtual void PlayCompleteAnimation()
    {
    }

    /// <summary>
    /// Outline animation tagged "selecteed", looked up on first use and then cached.
    /// </summary>
    UIAnimation _selecteedAnim;

    public void PlaySelecteed(bool stop)
    {
        if (_selecteedAnim == null) {
            _selecteedAnim = UIAnimationUtil.GetUIAnimationById(_outline, "selecteed");
        }

        // Playing pulses the outline. Stopping also reruns UpdateVisual to restore the plate and
        // selection scales.
        if (!stop) {
            _selecteedAnim.Play();
        } else {
            _selecteedAnim.Stop();
            UpdateVisual();
        }
    }
}
