/*
 * Shows a regular upgrade node: a value label, an optional sprite icon, and for suit-unlock or
 * weapon-icon nodes a large costume or weapon texture. Each frame while Upgrading, Update either
 * redraws the fill bar from the remaining time or, once the upgrade stops running, calls
 * UpdateState so the node moves on. Completion clones the back, icon and label into a temporary
 * panel that zooms and fades over the plate. The clones are tracked in _needRemoveObjects so
 * Remove can destroy any still alive. OnStateChanged raises stateChanged for live changes and
 * picks the animation for the new state.
 */
using System.Collections.Generic;
using UnityEngine;

public class UpgradeTreeNodePlateCommon : UpgradeTreeNodePlate
{
    private UILabel _label;
    private UISprite _backFill;
    private UISprite _icon;
    private UITexture _iconSuit;
    private UISprite _blob;
    /// <summary>
    /// Temporary completion plates. The list is recreated empty on every Init and its entries are
    /// destroyed in Remove.
    /// </summary>
    private List<GameObject> _needRemoveObjects;

    public static UpgradeTreeNodePlateCommon Create()
    {
        return NUIElement.Create<UpgradeTreeNodePlateCommon>();
    }

    protected override void Awake()
    {
        base.Awake();
        GetComponent(out _label, "Label");
        GetComponent(out _backFill, "BackFill");
        GetComponent(out _icon, "Icon");
        GetComponent(out _iconSuit, "IconSuit");
        GetComponent(out _blob, "Blob");
    }

    private bool isSuitUnlock {
        get {
            return node.GetUpgradeType() == UpgradeTreeData.UpgradeType.StatsSuit;
        }
    }

    private bool isWeaponIcon {
        get {
            return node.GetUpgradeType() == UpgradeTreeData.UpgradeType.WeaponIcon;
        }
    }

    /// <summary>
    /// Suit-unlock and weapon-icon nodes show the _iconSuit texture; Init hides it for all other
    /// nodes.
    /// </summary>
    private bool isBigIcon {
        get {
            return isWeaponIcon || isSuitUnlock;
        }
    }

    public override void Init( UpgradeTreeData.NodeData node_
        , string weapon
        , UpgradeNodesSettings settings
    )
    {
        // base.Init may already schedule PlayCompleteAnimation, but at init Invoke delays it by 1
        // s, so the list created next exists before it runs.
        base.Init(node_, weapon, settings);
        _needRemoveObjects = new List<GameObject>();

        if (isSuitUnlock) {
            // Cast to StatNodeData for its suit unlock level, which selects the costume shop item
            // whose image is shown at 205 by 205.
            var unlock = (node as UpgradeTreeData.StatNodeData).suitUnlock;
            var costumeItem = Main.Instance.ShopData.GetCostumeShopItemBySuitUnlockLevel(unlock);
            UIUtil.SetTexture(_iconSuit, costumeItem.image);
            UIUtil.SetSize(_iconSuit, 205f, 205f);
        }

        if (isWeaponIcon) {
            // Costume nodes show the costume texture for the entity id at 205 by 205. Other
            // weapon-icon nodes show the weapon texture at 150 by 150.
            if (node_ is UpgradeTreeData.CostumeNodeData) {
                UIUtil.SetTexture(_iconSuit, Main.Instance.ShopData.GetCostumeShopItemByCostume(weapon).imageTexture);
                UIUtil.SetSize(_iconSuit, 205f, 205f);
            } else {
                UIUtil.SetTexture(_iconSuit, Main.Instance.ShopData.GetWeaponShopItemByWeapon(weapon).imageTexture);
                UIUtil.SetSize(_iconSuit, 150f, 150f);
            }
        }

        _iconSuit.gameObject.SetActive(isBigIcon);
        // The sprite icon shows only when the type setting names one, and it is resized by the
        // setting's icon scale.
        bool hasIconName = !string.IsNullOrEmpty(_setting.iconName);
        _icon.gameObject.SetActive(hasIconName);
        if (hasIconName) {
            _icon.spriteName = _setting.iconName;
            UIUtil.ResizeToSpriteSize(_icon, _setting.iconScale);
        }
        // Commas become dots, e.g. "1,5" shows as "1.5". The icon then sits 24 units up when the
        // label is non-empty, and centred otherwise.
        _label.text = node.label.Replace(",", ".");
        Util.SetLocalY(_icon.cachedTransform, !string.IsNullOrEmpty(_label.text) ? 24f : 0f);
    }

    /// <summary>
    /// Weapon-icon nodes, and suit nodes with an unlock level of 1 or less, cannot be selected. All
    /// others defer to the base, which allows selection.
    /// </summary>
    public override bool CanBeSelected()
    {
        var upgradeType = node.GetUpgradeType();
        if (upgradeType == UpgradeTreeData.UpgradeType.WeaponIcon
            || (
                    upgradeType == UpgradeTreeData.UpgradeType.StatsSuit
                    && (node as UpgradeTreeData.StatNodeData).suitUnlock <= 1)
            ) {
            return false;
        }
        return base.CanBeSelected();
    }

    protected override void UpdateVisual()
    {
        // The base sets the scale first, and the back uses the locked colour until Upgraded. The
        // blob is tinted but kept at alpha 0 until its animations play. Big-icon nodes get a white
        // outline; others show the outline in the type colour only when Available. The fill shows
        // only while Upgrading, and the icon has alpha 0.7 when Upgraded and 0.2 otherwise.
        base.UpdateVisual();
        _back.color = !IsUpgraded() ? _settings.upgradeLockedBackColor : _setting.backColor;
        UIUtil.ResizeToSpriteSize(_back, 1f);
        _blob.color = _setting.backColor;
        _blob.alpha = 0;

        if (isBigIcon) {
            _outline.color = Color.white;
        } else {
            _outline.color = _setting.backColor;
            _outline.alpha = state == State.Available ? 1 : 0;
        }

        UIUtil.ResizeToSpriteSize(_backFill, 1f);
        _backFill.color = _setting.backColor;
        _backFill.gameObject.SetActive(state == State.Upgrading);

        _icon.alpha = state == State.Upgraded ? 0.7f : 0.2f;

        if (state == State.Upgrading && _upgrade != null) {
            // f is the fraction of time left, so the fill is its complement. For example,
            // upgradeTime 100 with 25 s left gives f = 0.25 and a fill of 0.75. A zero or negative
            // upgradeTime gives a full fill, and Clamp01 keeps overdue values in range.
            float f = node.upgradeTime <= 0 ? 0.0f : (float)_upgrade.GetUpgradeTimeLeft().TotalSeconds / node.upgradeTime;
            _backFill.fillAmount = 1f - Mathf.Clamp01(f);
        } else if (state == State.Upgraded) {
            // Locked and Available leave fillAmount unchanged, but the fill object is hidden in
            // those states.
            _backFill.fillAmount = 1;
        }
    }

    public override bool IsBreakthroughNode()
    {
        return false;
    }

    protected override void Update()
    {
        base.Update();

        // Polls only while Upgrading. It redraws progress while the record still runs; otherwise
        // it re-derives state so the finished timer moves the plate on.
        if (state == State.Upgrading) {
            if (_upgrade.IsUpgrading()) {
                UpdateVisual();
            } else {
                UpdateState();
            }
        }
    }

    protected override void OnStateChanged(bool fromInit)
    {
        // Live changes to Available, Locked or Upgrading raise stateChanged here. A change to
        // Upgraded leaves that to the completion animation's finish.
        if (state == State.Available) {
            if (!fromInit) {
                stateChanged = true;
            }
            PlayBecomeAvailable();
        } else if (state == State.Upgraded) {
            if (!fromInit || ShouldPlayComplete()) {
                // Invoke finds the method by name, so renaming PlayCompleteAnimation breaks this
                // call. The delay is 0 s for a live change and 1 s at Init.
                Invoke("PlayCompleteAnimation", !fromInit ? 0f : 1f);
            }
        } else {
            if (!fromInit) {
                stateChanged = true;
            }
            UpdateVisual();
        }
    }

    public override string GetDescription()
    {
        return node.GetNodeDescription();
    }

    public override string GetUpgradeDescription()
    {
        return node.GetNodeUpgradeValue().ToString();
    }

    public override void PlayCompleteAnimation()
    {
        // The clone plate is a sibling with its own UIPanel, a copied transform and a z of -10. It
        // scales from 5 to 1 over 0.93 s, fades in over 0.15 s, and fades out over 0.7 s starting
        // at 0.73 s. At 1.43 s it is destroyed, the plate redraws, and stateChanged and
        // justCompleted are raised.
        var newPlate = new GameObject("UnlockedPlate").transform;
        Util.SetParentAndReset(newPlate, cachedTransform.parent);
        newPlate.gameObject.layer = Const.LayerGui;
        newPlate.gameObject.AddComponent<UIPanel>();
        _needRemoveObjects.Add(newPlate.gameObject);

        var backFill = (Instantiate(_back.gameObject) as GameObject).GetComponent<UISprite>();
        backFill.color = _setting.backColor;
        backFill.cachedTransform.parent = newPlate;
        Util.CopyLocalFrom(backFill.cachedTransform, _back.cachedTransform);

        var icon = (Instantiate(_icon.gameObject) as GameObject).transform;
        icon.parent = newPlate;
        Util.CopyLocalFrom(icon, _icon.cachedTransform);

        var label = (Instantiate(_label.gameObject) as GameObject).transform;
        label.parent = newPlate;
        Util.CopyLocalFrom(label, _label.cachedTransform);

        Util.CopyLocalFrom(newPlate, cachedTransform);
        Util.SetLocalZ(newPlate, -10f);

        newPlate.gameObject.AddComponent<UIAnimationScaleRelative>()
            .Setup(5f, 1f, 0f, 0.93f, Interpolators.EasingType.ExponentialOut)
            .Play();
        newPlate.gameObject.AddComponent<UIAnimationAlphaPanel>()
            .Setup(0f, 1f, 0f, 0.15f, Interpolators.EasingType.Linear)
            .Play();
        var alphaAnim = newPlate.gameObject.AddComponent<UIAnimationAlphaPanel>()
            .Setup(1f, 0f, 0f, 0.7f, Interpolators.EasingType.Linear);
        alphaAnim.delayBeforeStart = 0.73f;
        alphaAnim.onFinish += () => {
            Destroy(newPlate.gameObject);
            UpdateVisual();
            stateChanged = true;
            justCompleted = true;
        };
        alphaAnim.Play();

        UIAnimationUtil.PlayAllUIAnimations(_blob);

        // At 0.73 s, as the clone starts fading, the real back tweens from its current colour to
        // the type colour over 0.2 s.
        var backToOriginalColorAnim
            = _back.gameObject.AddComponent<UIAnimationColor>()
                .Setup(
                        _back.color
                        , _setting.backColor
                        , 0.73f
                        , 0.2f
                        , Interpolators.EasingType.Linear
                    );
        backToOriginalColorAnim.Play();

        // The selection grows to 1.3 times its original scale starting at 0.15 s, and pingPong
        // brings it back.
        var completeScaleAnim
            = _selection.gameObject.AddComponent<UIAnimationScaleAbsolute>()
                .Setup(
                        _selectionOriginalScale
                        , _selectionOriginalScale * 1.3f
                        , 0.15f
                        , 0.63f
                        , Interpolators.EasingType.ExponentialIn                      
                    );
        completeScaleAnim.pingPong = true;
        
        completeScaleAnim.Play();

        // Marked so a later Init at Upgraded does not replay the animation.
        if (_upgrade != null) {
            _upgrade.completePlayed = true;
        }
    }

    public void PlayBecomeAvailable()
    {
        // Outline animation tagged "available". Its finish redraws so the outline settles into the
        // state's look, replacing any earlier onFinish.
        var availableAnim = UIAnimationUtil.GetUIAnimationById(_outline, "available");
        availableAnim.onFinish = () => {
            UpdateVisual();
        };
        availableAnim.Play();
    }

    public override void Remove()
    {
        // Stops the blob and the first colour and scale tweens found on the back and the
        // selection, since GetComponent returns only one of possibly several. It then destroys
        // clone plates that their own fade has not yet destroyed.
        UIAnimationUtil.StopAllUIAnimations(_blob);
        var backToLockedColorAnim = _back.gameObject.GetComponent<UIAnimationColor>();
        if (backToLockedColorAnim) {
            backToLockedColorAnim.Stop();
        }
        var selectionAnimationToHide = _selection.gameObject.GetComponent<UIAnimationScaleAbsolute>();
        if (selectionAnimationToHide) {
            selectionAnimationToHide.Stop();
        }
        // The list is null until Init has run.
        if (_needRemoveObjects != null) {
            for( int i = 0; i < _needRemoveObjects.Count; i++ ) {
                if( _needRemoveObjects[i] != null ) {
                    Destroy( _needRemoveObjects[i] );
                }
            }
        }
        base.Remove();
    }
}
