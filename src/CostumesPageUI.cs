/*
 * Runs one shop panel in two modes: browsing a list of costumes and the helmets that fit the
 * current costume, or showing a single costume pack. In costume mode, Activate picks a starting
 * costume, and LoadCostumeItem and LoadHelmetItem each reset the panel through ClearUI before
 * setting the buttons, stats, page indicator and weapon plates. They also ask the owning screen,
 * through delegates, to load 3D models; that screen later calls the matching *Loaded callback to
 * show the hidden buttons again. The current and previous costume and helmet, plus the helmet list
 * rebuilt by SetButtonsForCostume, are shared by every navigation, purchase and equip handler, so
 * costume setup has to run before helmet browsing. Purchase events come in through
 * OnItemPurchased, which is subscribed in Awake and removed in OnDestroy.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;

public class CostumesPageUI : MonoBehaviour {
    /// <summary>
    /// Called by LoadCostumeItem with the current costume and helmet whenever the costume model has
    /// to be built again; the buttons come back through OnCostumeHelmetModelLoaded.
    /// </summary>
    public delegate void LoadCostumeModel(CostumeShopItem costume, HelmetShopItem helmet);
    /// <summary>
    /// Called when only the helmet changes, from LoadCostumeItem or LoadHelmetItem.
    /// </summary>
    public delegate void LoadHelmetModel(HelmetShopItem helmet);
    /// <summary>
    /// Called once at the end of the pack overload of Activate; the buy button stays disabled until
    /// OnCostumePackModelLoaded reports the same pack id.
    /// </summary>
    public delegate void LoadPackModel(CostumePackShopItem shopItem);

    /// <summary>
    /// Every LoadCostumeItem call in this class passes this false value as getEquippedHelmet. So
    /// the equipped helmet is fetched again only when no helmet is current or the costume type
    /// changes.
    /// </summary>
    private const bool m_OnCostumeChangeGetEquippedHelmet = false;
    private const bool m_EnableHelmetOnEquippedCostumesOnly = false;

    [SerializeField]
    private GameObject avatarInfo;

    [SerializeField]
    private GameObject packInfo;

    [SerializeField]
    private UILabel description1;
    [SerializeField]
    private UILabel description2;

    [SerializeField]
    private UISprite cursor1;
    [SerializeField]
    private UISprite cursor2;

    [SerializeField]
    private UITexture weaponItemTexture;

    [SerializeField]
    private UISimpleButton previousCostumeButton;
    [SerializeField]
    private UISimpleButton nextCostumeButton;

    [SerializeField]
    private UIMainButton equipButton;
    [SerializeField]
    private UIMainButton goggleButton;
    [SerializeField]
    private UIMainButton switchButton;

    [SerializeField]
    private GameObject weaponItemRoot;
    [SerializeField]
    private LeaderboardWeaponPlate[] weaponItems;

    [SerializeField]
    private GameObject packWeaponItemRoot;
    [SerializeField]
    private LeaderboardWeaponPlate[] packWeapons;

    [SerializeField]
    private GameObject ConsumableList;
    [SerializeField]
    private GameObject[] ConsumableItems;
    /// <summary>
    /// -1 means no consumable image is shifted. Any other value is the ConsumableItems index whose
    /// "image" child PopulateConsumables moved left by mImageOffset, and DeActivate moves it back.
    /// </summary>
    private int mConsumableButtonOffsetID = -1;

    [SerializeField]
    private UIMainButton pvEButton;
    [SerializeField]
    private UIMainButton specOpsButton;
    [SerializeField]
    private UIMainButton mysteryBoxButton;
    [SerializeField]
    private UIMainButton constructButton;
    [SerializeField]
    private UIMainButton tieredSpenderButton;
    [SerializeField]
    private UIMainButton dailyBonusButton;
    [SerializeField]
    private UIMainButton buyButton;
    [SerializeField]
    private UIMainButton _button1;

    [SerializeField]
    private UILabel helpInfo;
    [SerializeField]
    private UILabel attachmenType;
    [SerializeField]
    private UILabel attachmentName;
    [SerializeField]
    private UILabel statValue;
    [SerializeField]
    private UILabel statValue_2;
    [SerializeField]
    private UILabel statTitle;
    [SerializeField]
    private StarRatingScript starRating;

    [SerializeField]
    private UILabel partsTitle;
    [SerializeField]
    private UILabel partsCount;
    [SerializeField]
    private UISprite partsIcon;
    [SerializeField]
    private GameObject partsInfo;
    [SerializeField]
    private Texture2D HCTexture;

    [SerializeField]
    private Color descriptionColor;

    private LoadCostumeModel m_costumeModelLoadDelegate;
    private LoadHelmetModel m_helmetModelLoadDelegate;
    private LoadPackModel m_costumePackLoadDelegate;

    /// <summary>
    /// The list passed to the costume overload of Activate. Paging, the page indicator and the next
    /// and previous lookups all match entries in it by reference.
    /// </summary>
    private List<CostumeShopItem> m_costumeItemList;
    /// <summary>
    /// Rebuilt each time SetButtonsForCostume runs. LoadHelmetItem, GetHelmetIndex and the helmet
    /// next and previous lookups read it, so they need costume setup to have run for the current
    /// costume first.
    /// </summary>
    private List<HelmetShopItem> m_helmetListForCurrentCostume;

    private CostumeShopItem m_currentCostumeItem;
    /// <summary>
    /// Kept by SetAsCurrentCostumeItem so LoadCostumeItem can tell whether the costume really
    /// changed before it asks for a model load again.
    /// </summary>
    private CostumeShopItem m_previousCostumeItem;
    private HelmetShopItem m_currentHelmetItem;
    private HelmetShopItem m_previousHelmetItem;

    /// <summary>
    /// Parent of equipButton, cached in Awake. It is hidden while the shown item's package is still
    /// downloading and shown again by the model-loaded callbacks.
    /// </summary>
    private GameObject m_ButtonGroup;

    [SerializeField]
    private GameObject pageIndicatorRoot;
    /// <summary>
    /// Created lazily on the first costume-mode Activate. LoadCostumeItem and LoadHelmetItem use it
    /// without a null check, so costume mode needs that Activate call first.
    /// </summary>
    private PageIndicator m_pageIndicator;

    /// <summary>
    /// Set by both Activate overloads and cleared by DeActivate. OnItemPurchased ignores events
    /// while this is false.
    /// </summary>
    private bool mIsActive;

    private CostumePackShopItem m_currentCostumePackShopItem;

    private float mImageOffset;
    /// <summary>
    /// Created once by SetTexture, reused for later loads, and released in OnDestroy.
    /// </summary>
    BundleHandle mBundleHandle;

    /// <summary>
    /// On screens at least 1500 pixels high, both weapon roots are scaled by 1.3. The costume
    /// weapon root keeps its saved position, while the pack weapon root moves to a fixed spot. The
    /// purchase subscription made here is removed in OnDestroy.
    /// </summary>
    void Awake()
    {
        if (UIUtil.ScreenHeight() >= 1500)
        {
            Vector3 l_pos = weaponItemRoot.transform.localPosition;
            weaponItemRoot.transform.localScale = new Vector3(1.3f,1.3f, 1f);
            weaponItemRoot.transform.localPosition = l_pos;
            packWeaponItemRoot.transform.localScale = new Vector3(1.3f, 1.3f, 1f);
            packWeaponItemRoot.transform.localPosition = new Vector3(390,-415,0);
        }
        Main.Instance.Events.onItemPurchased += OnItemPurchased;

        m_ButtonGroup = equipButton.transform.parent.gameObject;
    }

    public bool IsActive()
    {
        return mIsActive;
    }

    /// <summary>
    /// Clearing the helmet makes the next LoadCostumeItem fetch the equipped helmet again, because
    /// a null current helmet takes the refetch branch.
    /// </summary>
    public void DeActivate()
    {
        mIsActive = false;

        m_currentHelmetItem = null;

        // Undoes the shift that SetConsumableInfo made. For example, the 15.5 subtracted from the
        // image's x is added back, and the index goes back to -1 so the shift is not undone twice.
        if (mConsumableButtonOffsetID != -1)
        {
            UITexture texture = Util.FindChildInHierarchy(ConsumableItems[mConsumableButtonOffsetID], "image").GetComponent<UITexture>();
            Vector3 pos = texture.transform.localPosition;
            pos.x += mImageOffset;
            texture.transform.localPosition = pos;
            mConsumableButtonOffsetID = -1;
        }
    }

    /// <summary>
    /// Picks the starting costume in this order: the first equipped costume; if none is equipped,
    /// the last bought one, since ownedCostume is overwritten on each bought item; otherwise the
    /// first item. For example, with [A bought, B bought, C] and nothing equipped, B is shown.
    /// Every branch passes loadWeapons and forceLoadModel as true, so weapons and the model load
    /// even if this costume was shown before.
    /// </summary>
    public void Activate(List<CostumeShopItem> items, LoadCostumeModel costumeModelLoadDelegate, LoadHelmetModel helmetModelLoadDelegate)
    {
        mIsActive = true;

        HdDebug.Assert(items != null && items.Count > 0);
        // On a null or empty list nothing is cleared or loaded, but mIsActive has already been set
        // to true.
        if (items == null || items.Count == 0)
            return;

        ClearUI();
        if (m_pageIndicator == null)
        {

            m_pageIndicator = PageIndicator.Create(pageIndicatorRoot.transform);
        }

        m_costumeItemList = items;

        m_costumeModelLoadDelegate = costumeModelLoadDelegate;
        m_helmetModelLoadDelegate = helmetModelLoadDelegate;

        CostumeShopItem equippedCostume = null;
        CostumeShopItem ownedCostume = null;

        foreach (CostumeShopItem c in items)
        {
            if (c.IsEquipped())
            {
                equippedCostume = c;
                break;
            }
            else if (c.IsBought())
            {
                ownedCostume = c;
            }
        }

        if (equippedCostume != null)
        {
            LoadCostumeItem(equippedCostume, true, true, m_OnCostumeChangeGetEquippedHelmet);
        }
        else if (ownedCostume != null)
        {
            LoadCostumeItem(ownedCostume, true, true, m_OnCostumeChangeGetEquippedHelmet);
        }
        else
        {
            LoadCostumeItem(items[0], true, true, m_OnCostumeChangeGetEquippedHelmet);
        }
    }

    /// <summary>
    /// Shows one costume. It returns before touching the UI if the costume has no data, so the
    /// panel keeps its previous state. Otherwise it clears the panel, makes the costume current,
    /// updates the indicator and weapons, chooses the helmet, asks for a model load, and then sets
    /// the buttons and the stat text.
    /// </summary>
    private void LoadCostumeItem(CostumeShopItem costumeItem, bool loadWeapons, bool forceLoadModel, bool getEquippedHelmet)
    {
        CostumeData costumedata = costumeItem.GetCostumeData();
        if (costumedata == null)
            return;
        ClearUI();

        // This has to run before the index lookup and the reload test below, because both read the
        // current and previous costume.
        SetAsCurrentCostumeItem(costumeItem);

        // The page number is the costume's position in m_costumeItemList; an item not found there
        // shows as page 0.
        m_pageIndicator.Initialize(m_costumeItemList.Count, GetCostumeIndex(m_currentCostumeItem), PageIndicator.eAlignment.CENTER, 10);
        gameObject.SetActive(true);
        avatarInfo.SetActive(true);
        weaponItemRoot.SetActive(true);

        // Only Activate passes true. Navigation and purchase reloads pass false, so the plates
        // keep the weapon ids set on the first load, and EnableWeaponsRoot turns them back on
        // after ClearUI hid them.
        if (loadWeapons)
        {
            //--Set SMG weapon
            string shortId = Main.Instance.PlayerInfo.weapons.GetWeaponNameAccordingToRange(WeaponData.RangeType.Short, costumedata.CostumeType);
            // Each plate shows the player's weapon for one range and this costume type. Clicking
            // it opens that weapon's shop page, and going back from there reopens the costume
            // shop.
            SetWeaponInfo(weaponItems[0], shortId, delegate() { Main.Instance.Nui.OpenShopScreen(shortId, delegate() { Main.Instance.Nui.OpenShopScreenCostumes(); }); });

            //--Set AR weapon
            string mediumId = Main.Instance.PlayerInfo.weapons.GetWeaponNameAccordingToRange(WeaponData.RangeType.Medium, costumedata.CostumeType);
            SetWeaponInfo(weaponItems[1], mediumId, delegate() { Main.Instance.Nui.OpenShopScreen(mediumId, delegate() { Main.Instance.Nui.OpenShopScreenCostumes(); }); });

            //--Set SR weapon
            string longId = Main.Instance.PlayerInfo.weapons.GetWeaponNameAccordingToRange(WeaponData.RangeType.Long, costumedata.CostumeType);
            SetWeaponInfo(weaponItems[2], longId, delegate() { Main.Instance.Nui.OpenShopScreen(longId, delegate() { Main.Instance.Nui.OpenShopScreenCostumes(); }); });
        }

        EnableWeaponsRoot();

        //Only switch helmets if they are not the same as the given costume's copy.
        bool switchHelmet = false;
        // Moving between two costumes of the same type keeps the helmet being previewed. Moving to
        // another type, or having no helmet yet, makes the helmet equipped for that type current.
        // SetAsCurrentHelmetItem asserts that the lookup found a HelmetShopItem.
        if (m_currentHelmetItem == null || m_currentHelmetItem.CostumeType != costumedata.CostumeType || getEquippedHelmet)
        {
            //--Get Helmet

            switchHelmet = true;
            string equippedhel = Main.Instance.PlayerInfo.helmets.GetEquippedHelmet(costumedata.CostumeType);
            SetAsCurrentHelmetItem(Main.Instance.ShopData.storeConfig.FindItemById(equippedhel) as HelmetShopItem);
        }

        //If the costume is a new one, load its model. Otherwise, load the helmet model if it is a new one.
        if (forceLoadModel || m_currentCostumeItem != m_previousCostumeItem || m_previousCostumeItem == null)
        {
            if (m_costumeModelLoadDelegate != null)
            {
                m_costumeModelLoadDelegate(m_currentCostumeItem, m_currentHelmetItem);
                // Do not call OnCostumeHelmetModelLoaded here. It is called through a delegate at the end of loading the model.
            }
            switchHelmet = false; // loading costume also loads helmet
        }

        if (switchHelmet && m_helmetModelLoadDelegate != null)
        {
            m_helmetModelLoadDelegate(m_currentHelmetItem);
            // Do not call OnHelmetModelLoaded here. It is called through a delegate at the end of loading the model.
        }

        // The buttons must be set after the helmet is chosen, because SetButtonsForCostume
        // rebuilds the helmet list that the helmet navigation then needs.
        SetButtonsForCostume(m_currentCostumeItem, false);
        SetItemInfo(costumeItem);
    }

    /// <summary>
    /// Shows the switch-helmet row again only if a click handler is set, meaning there was more
    /// than one helmet or helmet mode is on. It also shows the button group that the download check
    /// may have hidden.
    /// </summary>
    public void OnCostumeHelmetModelLoaded(string costumeID)
    {
        //--Show the button after the model is loaded
        if (switchButton.onClick != null)
            Util.GetParent(switchButton.gameObject).SetActive(true);

        m_ButtonGroup.SetActive(true);
    }

    /// <summary>
    /// Same effect as OnCostumeHelmetModelLoaded, for helmet-only loads.
    /// </summary>
    public void OnHelmetModelDownloaded(string helmetID)
    {
        if (switchButton.onClick != null)
            Util.GetParent(switchButton.gameObject).SetActive(true);

        m_ButtonGroup.SetActive(true);
    }

    /// <summary>
    /// Matches by reference. If the costume is not in the list, it asserts and returns 0, so the
    /// indicator falls back to the first page.
    /// </summary>
    private int GetCostumeIndex(CostumeShopItem costumeitem)
    {
        for (int i = 0; i < m_costumeItemList.Count; i++)
        {
            if (m_costumeItemList[i] == costumeitem)
            {
                return i;
            }
        }

        HdDebug.Assert(false);

        return 0;
    }

    /// <summary>
    /// Same lookup over the helmet list of the current costume, with the same fallback to 0.
    /// </summary>
    private int GetHelmetIndex(HelmetShopItem helmetshopItem)
    {
        for (int i = 0; i < m_helmetListForCurrentCostume.Count; i++)
        {
            if (m_helmetListForCurrentCostume[i] == helmetshopItem)
            {
                return i;
            }
        }

        HdDebug.Assert(false);

        return 0;
    }

    /// <summary>
    /// Calling this with the item that is already current makes previous and current equal, and
    /// that is what stops LoadCostumeItem from rebuilding the model.
    /// </summary>
    private void SetAsCurrentCostumeItem(CostumeShopItem costumeitem)
    {
        m_previousCostumeItem = m_currentCostumeItem;
        m_currentCostumeItem = costumeitem;
    }

    private void SetAsCurrentHelmetItem(HelmetShopItem helmetitem)
    {
        HdDebug.Assert(helmetitem != null);
        m_previousHelmetItem = m_currentHelmetItem;
        m_currentHelmetItem = helmetitem;
    }

    /// <summary>
    /// Shows one helmet for the current costume. Unlike LoadCostumeItem, it always calls the helmet
    /// delegate, even for the same helmet. It also relies on m_helmetListForCurrentCostume that
    /// SetButtonsForCostume built earlier.
    /// </summary>
    private void LoadHelmetItem(HelmetShopItem item)
    {
        ClearUI();
        SetAsCurrentHelmetItem(item);

        m_pageIndicator.Initialize(m_helmetListForCurrentCostume.Count, GetHelmetIndex(m_currentHelmetItem), PageIndicator.eAlignment.CENTER, 10);

        if (m_helmetModelLoadDelegate != null)
        {
            m_helmetModelLoadDelegate(m_currentHelmetItem);
        }

        avatarInfo.SetActive(true);

        SetButtonsForHelmet(item, false);
        SetItemInfo(item);

        EnableWeaponsRoot();
    }

    /// <summary>
    /// Turns a button on or off through its parent object, which holds the button and its frame.
    /// </summary>
    private void SetButtonState(UISimpleButton button, bool active)
    {
        if (button != null)
        {
            Util.GetParent(button.gameObject).SetActive(active);
        }
    }

    /// <summary>
    /// Tweens the active ShopScreen between the costume's body view and helmet view. The positions
    /// and angles are stored as strings in the costume data. A true argument goes from body to
    /// helmet, and false goes back.
    /// </summary>
    private void Zoom(bool zoomin)
    {
        HdDebug.Assert(m_currentCostumeItem != null);

        CostumeData costume_data = Main.Instance.Data.costumes[m_currentCostumeItem.costume];
        if (zoomin)
        {
            ShopScreen frontScreen = Main.Instance.Nui.windowManager.FindActiveWindowOfType<ShopScreen>();
            frontScreen.TweenPlaceFromTo(Util.StringToVector(costume_data.shopScreenPos), Util.StringToVector(costume_data.shopScreenHelmetPos));
            frontScreen.TweenModelRotationFromTo(Util.StringToVector(costume_data.shopScreenAngle), Util.StringToVector(costume_data.shopScreenHelmetAngle));
        }
        else
        {
            ShopScreen frontScreen = Main.Instance.Nui.windowManager.FindActiveWindowOfType<ShopScreen>();
            frontScreen.TweenPlaceFromTo(Util.StringToVector(costume_data.shopScreenHelmetPos), Util.StringToVector(costume_data.shopScreenPos));
            frontScreen.TweenModelRotationFromTo(Util.StringToVector(costume_data.shopScreenHelmetAngle), Util.StringToVector(costume_data.shopScreenAngle));
        }
    }

    /// <summary>
    /// Sets the action buttons for a costume by state. An equipped costume gets a disabled
    /// "equipped" button. A bought costume gets an Equip button. An unbought costume gets a price
    /// button if it has a price. Without a price, parts decide: for example, 3 of 5 parts shows "3
    /// / 5", 5 of 5 shows Construct, and 0 of 0 fails the greater-than-zero test and falls to
    /// SetButtonsActions. The tweenPosition argument is not read here.
    /// </summary>
    private void SetButtonsForCostume(CostumeShopItem item, bool tweenPosition)
    {
        //Update buttons
        CostumeData cData = Main.Instance.Data.costumes[item.costume];

        //Update equip button
        bool isEquipped = Main.Instance.PlayerInfo.costumes.IsEquipped(item.id);

        if (!isEquipped)
        {
            if (item.IsBought())
            {
                equipButton.gameObject.SetActive(true);
                equipButton.SetText(Singleton<HdLocalizationManager>.Instance.Localize("loc_equip"));
                equipButton.SetStyle(UIMainButton.Style.Normal);
                // Saves the player after equipping, even when the costume was already equipped.
                equipButton.onClick = delegate()
                {
                    if (!item.IsEquipped())
                    {
                        item.Equip();
                    }
                    Main.Instance.PlayerInfo.Save();
                };
            }
            else
            {
                int percentCollected = Main.Instance.PlayerInfo.costumes.GetCostumePartsCollected(item.id);
                int percentNeeded = item.GetCostumeData().costumeParts;

                equipButton.gameObject.SetActive(false);
                // The primary price comes first. The second currency is offered only when the
                // primary price is zero.
                if (item.price > 0 || item.price2 > 0)
                {
                    partsInfo.gameObject.SetActive(false);
                    if (item.price > 0)
                    {
                        _button1.gameObject.SetActive(true);
                        _button1.SetText(UIUtil.FormatCurrencyIconFromFont(item.currency), UIUtil.FormatValueForCurrency(item.price, item.currency));
                        // After buying, the current costume is reloaded with forceLoadModel false.
                        // This refreshes the buttons and info without rebuilding the model.
                        _button1.onClick = delegate()
                        {
                            item.Purchase();
                            LoadCostumeItem(m_currentCostumeItem, false, false, m_OnCostumeChangeGetEquippedHelmet);
                        };
                        _button1.SetStyle(UIMainButton.Style.Positive);
                    }
                    else if (item.price2 > 0)
                    {
                        _button1.gameObject.SetActive(true);
                        _button1.SetText(UIUtil.FormatCurrencyIconFromFont(item.currency2), UIUtil.FormatValueForCurrency(item.price2, item.currency2));
                        _button1.onClick = delegate()
                        {
                            item.PurchaseForSecondPrice();
                            LoadCostumeItem(m_currentCostumeItem, false, false, m_OnCostumeChangeGetEquippedHelmet);
                        };
                        _button1.SetStyle(UIMainButton.Style.Normal);
                    }

                    // For priced items this only hides the mystery box button and clears the help
                    // text.
                    SetButtonsActions(item);
                }
                else if (percentCollected < percentNeeded)
                {
                    _button1.gameObject.SetActive(false);
                    partsCount.text = string.Format("{0} / {1}", percentCollected, percentNeeded);
                    SetButtonsActions(item);
                }
                else if (percentCollected >= percentNeeded && percentCollected > 0)
                {
                    _button1.gameObject.SetActive(false);
                    partsCount.text = string.Empty;
                    constructButton.gameObject.SetActive(true);
                    // ForgeCostume buys the costume only if it is not bought yet. The reload then
                    // turns the buttons into the Equip state.
                    constructButton.onClick = delegate()
                    {
                        ForgeCostume(item);
                        LoadCostumeItem(m_currentCostumeItem, false, false, m_OnCostumeChangeGetEquippedHelmet);
                    };
                }
                else
                {
                    SetButtonsActions(item);
                }
            }
        }
        else
        {
            equipButton.gameObject.SetActive(true);
            equipButton.SetText(Singleton<HdLocalizationManager>.Instance.Localize("loc_equipped"));
            equipButton.SetStyle(UIMainButton.Style.Disabled);
            equipButton.onClick = null;
        }

        //Update next/previous buttons
        {
            // The neighbours are worked out now and captured by the closures. The handlers are
            // replaced on every load, so they always match the costume being shown.
            CostumeShopItem nextItem = GetNextCostume();
            CostumeShopItem prevItem = GetPrevCostume();

            nextCostumeButton.gameObject.SetActive(nextItem != null);
            if (nextItem != null)
            {
                nextCostumeButton.SetText(Singleton<HdLocalizationManager>.Instance.Localize("loc_next"));
                nextCostumeButton.onClick = delegate()
                {
                    if (nextItem != null)
                    {
                        LoadCostumeItem(nextItem, false, false, m_OnCostumeChangeGetEquippedHelmet);
                    }
                };
            }

            previousCostumeButton.gameObject.SetActive(prevItem != null);
            if (prevItem != null)
            {
                previousCostumeButton.SetText(Singleton<HdLocalizationManager>.Instance.Localize("loc_previous"));
                previousCostumeButton.onClick = delegate()
                {
                    if (prevItem != null)
                    {
                        LoadCostumeItem(prevItem, false, false, m_OnCostumeChangeGetEquippedHelmet);
                    }
                };
            }
        }

        //Update switch helmet button
        Util.FindChild(switchButton, "Label1").GetComponent<UILabel>().text = Singleton<HdLocalizationManager>.Instance.Localize("loc_helmet");
        // Because && binds tighter than ||, a helmet of this costume type is listed if it is
        // owned, or if it is both visible for the current tier and tagged. The switch button
        // appears only when there is more than one helmet to browse.
        m_helmetListForCurrentCostume = Main.Instance.ShopData.storeConfig.AllHelmetItems.Where(m => m.CostumeType == cData.CostumeType && (m.IsOwned() || m.VisibleForCurrentTier() && m.IsTagged())).ToList<HelmetShopItem>();
        if (m_helmetListForCurrentCostume.Count > 1)
        {
            // Zooms to the head and enters helmet mode on the helmet already current, so helmet
            // paging starts from the one being previewed.
            switchButton.onClick = delegate()
            {
                Zoom(true);
                HdDebug.Assert(m_currentHelmetItem != null);
                LoadHelmetItem(m_currentHelmetItem);
            };

            Util.GetParent(switchButton.gameObject).SetActive(true);
        }
        else
        {
            switchButton.onClick = null;
            Util.GetParent(switchButton.gameObject).SetActive(false);
        }

        // While this costume's package is still downloading, the switch row and the button group
        // stay hidden. The model-loaded callbacks show them again.
        if (Singleton<PackageDataManager>.Instance.IsDownloadingItem(cData.id))
        {
            Util.GetParent(switchButton.gameObject).SetActive(false);
            m_ButtonGroup.gameObject.SetActive(false);
        }
    }
    
    /// <summary>
    /// Buys the helmet only if it is not bought yet, so a second Construct click does not buy it
    /// twice.
    /// </summary>
    private void ForgeHelmet(HelmetShopItem shopitem)
    {
        if (!shopitem.IsBought())
        {
            shopitem.Purchase();
        }
    }

    private void ForgeCostume(CostumeShopItem shopitem)
    {
        if (!shopitem.IsBought())
        {
            shopitem.Purchase();
        }
    }

    /// <summary>
    /// Does the same job as SetButtonsForCostume for a helmet. Equip state is checked per costume
    /// type, because a helmet is equipped onto a type. Price buttons do not reload the page here;
    /// OnItemPurchased equips the helmet and updates the equip button instead. The tweenPosition
    /// argument is not read here.
    /// </summary>
    private void SetButtonsForHelmet(HelmetShopItem item, bool tweenPosition)
    {
        HdDebug.Assert(m_currentCostumeItem != null);
        //Update buttons
        CostumeData cData = Main.Instance.Data.costumes[m_currentCostumeItem.costume];

        //Update equip button
        if (!Main.Instance.PlayerInfo.helmets.IsEquipped(item.id, cData.CostumeType))
        {
            if (item.IsBought())
            {
                equipButton.gameObject.SetActive(true);
                equipButton.SetText(Singleton<HdLocalizationManager>.Instance.Localize("loc_equip"));
                equipButton.SetStyle(UIMainButton.Style.Normal);
                // Changes the button in place to the disabled "equipped" state instead of
                // reloading, so the helmet model is not asked for again.
                equipButton.onClick = delegate()
                {
                    if (!item.IsEquipped())
                    {
                        HdDebug.Assert(item is HelmetShopItem);
                        item.Equip(cData.CostumeType);
                        equipButton.SetText(Singleton<HdLocalizationManager>.Instance.Localize("loc_equipped"));
                        equipButton.SetStyle(UIMainButton.Style.Disabled);
                        equipButton.onClick = null;
                        Main.Instance.PlayerInfo.Save();
                    }
                };
            }
            else
            {
                int percentCollected = Main.Instance.PlayerInfo.helmets.GetHelmetPartsCollected(item.id);
                int percentNeeded = item.GetHelmetData().helmetParts;

                if (item.price > 0 || item.price2 > 0)
                {
                    partsInfo.gameObject.SetActive(false);
                    if (item.price > 0)
                    {
                        _button1.gameObject.SetActive(true);
                        _button1.SetText(UIUtil.FormatCurrencyIconFromFont(item.currency), UIUtil.FormatValueForCurrency(item.price, item.currency));
                        _button1.onClick = delegate()
                        {
                            item.Purchase();
                        };
                        _button1.SetStyle(UIMainButton.Style.Positive);
                    }
                    else if (item.price2 > 0)
                    {
                        _button1.gameObject.SetActive(true);
                        _button1.SetText(UIUtil.FormatCurrencyIconFromFont(item.currency2), UIUtil.FormatValueForCurrency(item.price2, item.currency2));
                        _button1.onClick = delegate()
                        {
                            item.PurchaseForSecondPrice();
                        };
                        _button1.SetStyle(UIMainButton.Style.Normal);
                    }

                    SetButtonsActions(item);
                }
                else if (percentCollected < percentNeeded)
                {
                    _button1.gameObject.SetActive(false);
                    partsCount.text = string.Format("{0} / {1}", percentCollected, percentNeeded);
                    SetButtonsActions(item);
                }
                else if (percentCollected >= percentNeeded && percentCollected > 0)
                {
                    _button1.gameObject.SetActive(false);
                    partsCount.text = string.Empty;
                    constructButton.gameObject.SetActive(true);
                    // After forging, the same helmet is reloaded, so the buttons move to the Equip
                    // state and the helmet delegate runs again.
                    constructButton.onClick = delegate()
                    {
                        ForgeHelmet(item);
                        LoadHelmetItem(m_currentHelmetItem);
                    };
                }
                else
                {
                    SetButtonsActions(item);
                }
            }
        }
        else
        {
            equipButton.gameObject.SetActive(true);
            equipButton.SetText(Singleton<HdLocalizationManager>.Instance.Localize("loc_equipped"));
            equipButton.SetStyle(UIMainButton.Style.Disabled);
            equipButton.onClick = null;
        }

        //Update next/prev buttons
        {
            // Uses the shared next and previous buttons, so in helmet mode they page through
            // helmets instead of costumes.
            HelmetShopItem nextitem = GetNextHelmet();
            HelmetShopItem previtem = GetPrevHelmet();

            nextCostumeButton.gameObject.SetActive(nextitem != null);
            if (nextitem != null)
            {
                nextCostumeButton.SetText(Singleton<HdLocalizationManager>.Instance.Localize("loc_next"));
                nextCostumeButton.onClick = delegate()
                {
                    if (nextitem != null)
                    {
                        LoadHelmetItem(nextitem);
                    }
                };
            }

            previousCostumeButton.gameObject.SetActive(previtem != null);
            if (previtem != null)
            {
                previousCostumeButton.SetText(Singleton<HdLocalizationManager>.Instance.Localize("loc_previous"));
                previousCostumeButton.onClick = delegate()
                {
                    if (previtem != null)
                    {
                        LoadHelmetItem(previtem);
                    }
                };
            }
        }

        //Update switch helmet button
        switchButton.onClick = delegate()
        {
            Zoom(false);
            HdDebug.Assert(m_currentCostumeItem != null);
            LoadCostumeItem(m_currentCostumeItem, false, false, m_OnCostumeChangeGetEquippedHelmet);
        };
        Util.FindChild(switchButton, "Label1").GetComponent<UILabel>().text = Singleton<HdLocalizationManager>.Instance.Localize("loc_armor");

        //Hide buttons when helmet is being downloaded
        if (Singleton<PackageDataManager>.Instance.IsDownloadingItem(item.id))
        {
            Util.GetParent(switchButton.gameObject).SetActive(false);
            m_ButtonGroup.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Reacts only while the page is active and only to a purchase of the helmet being shown. That
    /// helmet is equipped at once onto the current costume's type, and the price button changes to
    /// a disabled "equipped" button. Costume purchases are refreshed by the reload in their click
    /// handlers instead.
    /// </summary>
    private void OnItemPurchased(string id)
    {
        if (!mIsActive)
            return;

        if (m_currentHelmetItem != null && m_currentHelmetItem.id == id)
        {
            HdDebug.Assert(m_currentCostumeItem != null);
            m_currentHelmetItem.Equip(m_currentCostumeItem.GetCostumeData().CostumeType);
            if (_button1 != null)
                _button1.gameObject.SetActive(false);
            if (equipButton != null)
            {
                equipButton.gameObject.SetActive(true);
                equipButton.SetText(Singleton<HdLocalizationManager>.Instance.Localize("loc_equipped"));
                equipButton.SetStyle(UIMainButton.Style.Disabled);
                equipButton.onClick = null;
            }
        }
    }

    /// <summary>
    /// Walks the list and remembers the item seen last. When it reaches the current helmet, it
    /// returns that item. With [H1, H2, H3], current H2 gives H1, while current H1, or a helmet not
    /// in the list, gives null.
    /// </summary>
    private HelmetShopItem GetPrevHelmet()
    {
        HdDebug.Assert(m_currentCostumeItem != null && m_currentHelmetItem != null && m_helmetListForCurrentCostume != null && m_helmetListForCurrentCostume.Count > 0);

        HelmetShopItem bestmatch = null;
        foreach (HelmetShopItem item in m_helmetListForCurrentCostume)
        {
            if (m_currentHelmetItem == item)
            {
                return bestmatch;
            }

            bestmatch = item;
        }

        return null;
    }

    /// <summary>
    /// Raises a flag when it passes the current helmet and returns the item right after it. With
    /// [H1, H2, H3], H2 gives H3, and H3 or a helmet not in the list gives null.
    /// </summary>
    private HelmetShopItem GetNextHelmet()
    {
        HdDebug.Assert(m_currentCostumeItem != null && m_currentHelmetItem != null && m_helmetListForCurrentCostume != null && m_helmetListForCurrentCostume.Count > 0);

        HelmetShopItem bestmatch = null;
        bool found = false;
        foreach (HelmetShopItem item in m_helmetListForCurrentCostume)
        {
            if (found)
            {
                bestmatch = item;
                break;
            }
            if (!found && m_currentHelmetItem == item)
            {
                found = true;
            }
        }

        return bestmatch;
    }

    /// <summary>
    /// Same scheme as GetPrevHelmet, applied to m_costumeItemList.
    /// </summary>
    private CostumeShopItem GetPrevCostume()
    {
        HdDebug.Assert(m_currentCostumeItem != null && m_costumeItemList != null && m_costumeItemList.Count > 0);

        CostumeShopItem bestmatch = null;
        foreach (CostumeShopItem item in m_costumeItemList)
        {
            if (m_currentCostumeItem == item)
            {
                return bestmatch;
            }

            bestmatch = item;
        }

        return null;
    }

    /// <summary>
    /// Same scheme as GetNextHelmet, applied to m_costumeItemList.
    /// </summary>
    private CostumeShopItem GetNextCostume()
    {
        HdDebug.Assert(m_currentCostumeItem != null && m_costumeItemList != null && m_costumeItemList.Count > 0);

        CostumeShopItem bestmatch = null;
        bool found = false;
        foreach (CostumeShopItem item in m_costumeItemList)
        {
            if (found)
            {
                bestmatch = item;
                break;
            }
            if (!found && m_currentCostumeItem == item)
            {
                found = true;
            }
        }

        return bestmatch;
    }

    /// <summary>
    /// Fills the stat block. Base health is zero-padded to three digits, so 85 shows as "085". For
    /// costumes only, the player-health perk bonus, cut down to an int, follows as " + 20" and so
    /// on, or " + 0" when there is no such perk.
    /// </summary>
    private void SetItemInfo(CommonShopItem item)
    {
        if (item == null)
            return;

        if (item is CostumeShopItem)
        {
            int incrementalValue = 0;

            IPerk incPerk = Main.Instance.perkManager.GetPerk(PerkPropsTableData.ePerkTypes.PLAYER_HEALTH, true);
            if (incPerk != null && incPerk is PerkPlayerHealth)
            {
                incrementalValue = (int)(incPerk as PerkPlayerHealth).GetHealthIncrement();
            }

            attachmenType.text = Singleton<HdLocalizationManager>.Instance.Localize("loc_armor") + " :";
            CostumeShopItem costume = item as CostumeShopItem;
            CostumeData cData = costume.GetCostumeData();
            attachmentName.text = Singleton<HdLocalizationManager>.Instance.Localize(costume.name);
            statValue.text = cData.baseHealth.ToString("000");
            statValue_2.text = " + " + incrementalValue.ToString();
            statTitle.text = Singleton<HdLocalizationManager>.Instance.Localize("loc_defence");

            starRating.SetStarRating(true, cData.stars, false);
        }
        else if (item is HelmetShopItem)
        {
            attachmenType.text = Singleton<HdLocalizationManager>.Instance.Localize("loc_helmet") + " :";
            HelmetShopItem helmet = item as HelmetShopItem;
            HelmetData hData = helmet.GetHelmetData();
            attachmentName.text = Singleton<HdLocalizationManager>.Instance.Localize(helmet.name);
            statValue.text = hData.baseHealth.ToString("000");
            statValue_2.text = string.Empty;
            statTitle.text = Singleton<HdLocalizationManager>.Instance.Localize("loc_defence");

            starRating.SetStarRating(true, hData.stars, false);
        }
    }

    /// <summary>
    /// Hides the panel parts that the loaders turn back on as needed. It does not touch the switch
    /// row, the next and previous buttons, the consumable list or the description labels, so their
    /// old state stays until something sets them.
    /// </summary>
    private void ClearUI()
    {
        packInfo.SetActive(false);
        avatarInfo.SetActive(false);

        pvEButton.gameObject.SetActive(false);
        specOpsButton.gameObject.SetActive(false);
        mysteryBoxButton.gameObject.SetActive(false);
        tieredSpenderButton.gameObject.SetActive(false);
        dailyBonusButton.gameObject.SetActive(false);

        buyButton.gameObject.SetActive(false);
        equipButton.gameObject.SetActive(false);
        constructButton.gameObject.SetActive(false);
        _button1.gameObject.SetActive(false);

        partsInfo.gameObject.SetActive(false);

        weaponItemRoot.SetActive(false);
        foreach (var w in weaponItems)
            w.gameObject.SetActive(false);

        packWeaponItemRoot.SetActive(false);
        foreach (var w in packWeapons)
            w.gameObject.SetActive(false);

        helpInfo.text = string.Empty;
    }

    /// <summary>
    /// Turns on every weapon plate with whatever item it last showed. LoadCostumeItem counts on
    /// this after ClearUI when loadWeapons is false.
    /// </summary>
    private void EnableWeaponsRoot()
    {
        weaponItemRoot.SetActive(true);
        foreach (var w in weaponItems)
            w.gameObject.SetActive(true);
    }

    /// <summary>
    /// Chooses how an unbought item is offered. Priced items just get the mystery box button and
    /// help text cleared. Otherwise the item's dynamic tags are checked in this order: "iap",
    /// "Mys", "DB", "MissionReward". The first match wins. An item with none of them triggers an
    /// assert and keeps the buttons as ClearUI left them.
    /// </summary>
    private void SetButtonsActions(CommonShopItem item)
    {
        if (item.price > 0 || item.price2 > 0)
        {
            mysteryBoxButton.gameObject.SetActive(false);
            helpInfo.text = string.Empty;
        }
        else if (item.IsDynamicShopItemTagPresent("iap"))
        {
            mysteryBoxButton.gameObject.SetActive(false);
            _button1.gameObject.SetActive(true);
            _button1.onClick = delegate()
            {
                OnIAPButtonClicked();
            };
            _button1.SetText(Singleton<HdLocalizationManager>.Instance.Localize("loc_packs"));
        }
        else if (item.IsDynamicShopItemTagPresent("Mys"))
        {
            // Only this path shows the parts panel, along with a hint that the item comes from the
            // mystery box.
            partsInfo.gameObject.SetActive(true);
            mysteryBoxButton.gameObject.SetActive(true);

            mysteryBoxButton.onClick = delegate()
            {
                OpenMysteryBoxItem(item, delegate()
                {
                    Main.Instance.Nui.OpenShopScreenCostumes();
                });
            };
            helpInfo.text = Singleton<HdLocalizationManager>.Instance.Localize("loc_get_from_mysterybox");
        }
        else if (item.IsDynamicShopItemTagPresent("DB"))
        {
            dailyBonusButton.gameObject.SetActive(true);
            dailyBonusButton.onClick = delegate()
            {
                OpenDailyRewarItem(item, delegate()
                {
                    Main.Instance.Nui.OpenShopScreenCostumes();
                });
            };
        }
        else if (item.IsDynamicShopItemTagPresent("MissionReward"))
        {
            _button1.gameObject.SetActive(true);
            _button1.onClick = delegate()
            {
                Main.Instance.Nui.ShowInfoPopup(Singleton<HdLocalizationManager>.Instance.Localize("loc_gear_mission_title"), Singleton<HdLocalizationManager>.Instance.Localize("loc_gear_mission_desc"), false);
            };
            _button1.SetText(Singleton<HdLocalizationManager>.Instance.Localize("loc_gear_mission_button"));
        }
        else
        {
            HdDebug.Assert(false);
        }
    }

    /// <summary>
    /// Opens the costume-pack tab with the most expensive unbought active pack selected, and going
    /// back returns to the costume shop. If no pack qualifies, it asserts and does nothing.
    /// </summary>
    private void OnIAPButtonClicked()
    {
        CostumePackShopItem item = GetHighestCostumePackItem();
        if (item != null)
        {
            Main.Instance.Nui.OpenShopScreenAndSelectItem("costumePack", item.id, delegate()
            {
                Main.Instance.Nui.OpenShopScreenCostumes();
            });
        }
        else
        {
            HdDebug.Assert(false);
        }
    }

    private void OpenPackForItem(CommonShopItem item, System.Action backAction)
    {
        Main.Instance.Nui.OpenShopScreenPacks(backAction);
    }

    private void OpenSpecOpMissionForItem(CommonShopItem item, System.Action backAction)
    {
        Main.Instance.Nui.OpenMissionsScreenSelectLTM();
    }

    private void OpenDailyRewarItem(CommonShopItem item, System.Action backAction)
    {
        Main.Instance.Nui.OpenDailyBonusScreen(backAction);
    }

    private void OpenTieredSpenderItem(CommonShopItem item, System.Action backAction)
    {
        Main.Instance.Nui.OpenTierSpenderScreen(backAction);
    }

    /// <summary>
    /// Passes the item id so the mystery box screen opens with that item picked.
    /// </summary>
    private void OpenMysteryBoxItem(CommonShopItem item, System.Action backAction)
    {
        Main.Instance.Nui.OpenShopScreenMysteryBoxAndPickItem(item.id, backAction);
    }

    private void OpenPvEEvent(CommonShopItem item, System.Action backAction)
    {
        Main.Instance.Nui.OpenPvEScreen(backAction);
    }

    //CostumePack stuffs
    public void Activate(CostumePackShopItem item, LoadPackModel loadModelDelegate)
    {
        mIsActive = true;

        m_costumePackLoadDelegate = loadModelDelegate;

        m_currentCostumePackShopItem = item;

        if (item == null)
            return;

        ClearUI();
        gameObject.SetActive(true);

        packInfo.SetActive(true);

        buyButton.gameObject.SetActive(true);
        buyButton.isDisabled = true;

        // Both description strings get two color arguments: the page's description color and the
        // shared text color.
        string cColor = UIUtil.ToNGUIString(descriptionColor);
        string wColor = UIUtil.ToNGUIString(Main.Instance.Nui.colors.fontText);
        description1.text = Singleton<HdLocalizationManager>.Instance.LocalizeFormat(item.description, cColor, wColor);
        description2.text = Singleton<HdLocalizationManager>.Instance.LocalizeFormat(item.description2, cColor, wColor);
        // Each bullet cursor appears only when its description text is present.
        UIUtil.SetActive(cursor1, !string.IsNullOrEmpty(item.description));
        UIUtil.SetActive(cursor2, !string.IsNullOrEmpty(item.description2));

        //Set weapons
        PopulateWeaponsInPackInfo(item);

        // set consumables
        PopulateConsumables(item);

        IAPShopItem iapItem = item.GetIAPItem();
        IAPShopItem defautIAPItem = item.DeafultIAP;

        // When the pack's current IAP is its default, only that price is shown. Otherwise the
        // default IAP's price is passed as a third value beside the current one. Packs without an
        // IAP show their in-game currency price.
        if (iapItem != null)
        {
            if (item.DeafultIAP == iapItem)
                buyButton.SetText("", iapItem.GetPrice().ToString());
            else
                buyButton.SetText("", iapItem.GetPrice().ToString(), defautIAPItem.GetPrice().ToString());
        }
        else
        {
            buyButton.SetText(UIUtil.FormatCurrencyIconFromFont(item.currency), UIUtil.FormatValueForCurrency(item.price, item.currency));
        }

        // The network check runs at click time, so going offline after the page opens still shows
        // the popup and skips the purchase.
        buyButton.onClick = delegate()
        {
            if (App.Instance.GetNetworkReachability() == NetworkReachability.NotReachable)
            {
                InfoPopup popup = InfoPopup.Open();
                popup.Init(
                    Singleton<HdLocalizationManager>.Instance.Localize("network_error"),
                    Singleton<HdLocalizationManager>.Instance.Localize("loc_message_network_required"));
                popup.AddButton(Singleton<HdLocalizationManager>.Instance.Localize("generic_ok"));
                return;
            }

            item.Purchase();
        };

        if (m_costumePackLoadDelegate != null)
        {
            m_costumePackLoadDelegate(item);
        }
    }

    /// <summary>
    /// Fills a plate and shows it. A click action is attached only when the plate has a
    /// UILandingGlowButton.
    /// </summary>
    private void SetWeaponInfo(LeaderboardWeaponPlate weaponPlate, string weaponId, System.Action action = null)
    {
        if (weaponPlate == null)
            return;

        weaponPlate.SetItem(weaponId);
        weaponPlate.gameObject.SetActive(true);

        var b = weaponPlate.GetComponent<UILandingGlowButton>();
        if (b != null)
            b.onClick = action;
    }

    /// <summary>
    /// Used for pack plates. It sets the star-rating icon override and, unlike SetWeaponInfo,
    /// attaches no click action.
    /// </summary>
    private void SetArnoldPackWeaponInfo(LeaderboardWeaponPlate weaponPlate, string weaponId, System.Action action = null)
    {
        if (weaponPlate == null)
            return;

        weaponPlate.SetItem(weaponId);
        weaponPlate.gameObject.SetActive(true);
        weaponPlate.OverrideStarRatingIcon(true);
    }

    /// <summary>
    /// Puts the first three weapons in the pack into packWeapons[0] to [2] and skips any more. The
    /// root is shown only when at least one weapon was placed.
    /// </summary>
    private void PopulateWeaponsInPackInfo(CostumePackShopItem item)
    {
        int i = 0;

        List<CommonShopItem> commonItemsInPack = ShopPackData.GetAllCommonItemsInPack(item.id);

        if (commonItemsInPack != null)
        {
            foreach (var commonItem in commonItemsInPack)
            {
                if (commonItem is WeaponShopItem)
                {
                    WeaponShopItem weaponItem = commonItem as WeaponShopItem;
                    if (i < 3)
                    {
                        SetArnoldPackWeaponInfo(packWeapons[i], weaponItem.id);
                        i++;
                    }
                }
            }
        }

        if (i > 0)
        {
            packWeaponItemRoot.SetActive(true);
        }
    }

    /// <summary>
    /// Hides every slot, then fills slots in the dictionary's enumeration order with each
    /// consumable's image and amount. If the pack holds hard currency, that goes into the next free
    /// slot with its image shifted. For example, two consumables plus currency use slots 0 and 1,
    /// then slot 2 shifted 15.5 left, and mConsumableButtonOffsetID becomes 2.
    /// </summary>
    private void PopulateConsumables(CostumePackShopItem item)
    {
        ConsumableList.SetActive(false);
        int i = 0;
        for (i = 0; i < ConsumableItems.Length; i++)
            ConsumableItems[i].SetActive(false);

        i = 0;
        Dictionary<CommonShopItem, int> commonItemsInPack = ShopPackData.GetAllCommonItemsWithAmount(item.id);

        if (commonItemsInPack != null)
        {
            foreach (var commonItem in commonItemsInPack)
            {
                if (commonItem.Key is ConsumableShopItem)
                {
                    ConsumableShopItem consumableItem = commonItem.Key as ConsumableShopItem;
                    SetConsumableInfo(ConsumableItems[i], consumableItem.imageTexture, commonItem.Value);
                    i++;
                }
            }
        }

        if (ShopPackData.GetHCAmountInFTBPack(item.id) != -1)
        {
            mImageOffset = 15.5f;
            // The index is recorded so DeActivate can move this slot's image back by mImageOffset.
            SetConsumableInfo(ConsumableItems[i], HCTexture, ShopPackData.GetHCAmountInFTBPack(item.id), mImageOffset);
            mConsumableButtonOffsetID = i;
        }

        if (i > 0)
        {
            ConsumableList.SetActive(true);
        }
    }

    /// <summary>
    /// The count label is 'x' followed by the amount, so 5 shows as "x5". A non-zero offset is
    /// subtracted from the image's local x.
    /// </summary>
    private void SetConsumableInfo(GameObject item, Texture texture, int count, float imageoffset = 0)
    {
        UITexture consumabletexture = Util.FindChildInHierarchy(item, "image").GetComponent<UITexture>();
        UILabel countlabel = Util.FindChildInHierarchy(item, "count").GetComponent<UILabel>();

        consumabletexture.mainTexture = texture;
        countlabel.text = string.Format("{0}{1}", 'x', count);

        if (imageoffset != 0)
        {
            Vector3 pos = consumabletexture.transform.localPosition;
            pos.x -= imageoffset;
            consumabletexture.transform.localPosition = pos;
        }

        item.SetActive(true);
    }

    /// <summary>
    /// Loads "&lt;packImage&gt;.png" from the bundle manager without blocking, and the result
    /// arrives in OnAssetLoaded. The handle is built with the first asset name seen and reused for
    /// later loads.
    /// </summary>
    void SetTexture(CostumePackShopItem item)
    {
        string assetName = item.packImage + ".png";

        if (mBundleHandle == null)
        {
            mBundleHandle = new BundleHandle(assetName);
        }

        BundleManager.Instance.LoadAssetAsync(assetName, this.OnAssetLoaded, mBundleHandle, BundleJob.AssetType.Item);
    }

    /// <summary>
    /// Puts the loaded texture on the weapon texture, sets a white tint, and sizes it to the
    /// texture's pixel size.
    /// </summary>
    void OnAssetLoaded(UnityEngine.Object asset, string filePath)
    {
        HdDebug.Assert(asset != null, string.Format("Cannot load object {0}", filePath));

        if (weaponItemTexture != null)
        {
            UIUtil.SetTexture(weaponItemTexture, asset as Texture);
            weaponItemTexture.color = Color.white;
            weaponItemTexture.MakePixelPerfect();
        }
    }

    /// <summary>
    /// Releases the bundle handle and unsubscribes from purchase events, so no callbacks reach a
    /// destroyed component.
    /// </summary>
    void OnDestroy()
    {
        if (mBundleHandle != null)
        {
            mBundleHandle.Release();
            mBundleHandle = null;
        }

        Main.Instance.Events.onItemPurchased -= OnItemPurchased;
    }

    private void EnableButtons()
    {
        buyButton.isDisabled = false;
    }

    /// <summary>
    /// Enables buying only when the loaded model belongs to the pack now shown, so a late callback
    /// for an earlier pack leaves the button disabled.
    /// </summary>
    public void OnCostumePackModelLoaded(string costumePackID)
    {
        if (m_currentCostumePackShopItem != null && m_currentCostumePackShopItem.id == costumePackID)
        {

            EnableButtons();
        }
    }

    /// <summary>
    /// Skips bought packs and inactive variants and keeps the one with the strictly highest price.
    /// Ties keep the first found, so prices 100, 300, 300 select the first 300 pack. Only price is
    /// compared, not price2. It returns null when no pack qualifies.
    /// </summary>
    private CostumePackShopItem GetHighestCostumePackItem()
    {
        var packList = Main.Instance.ShopData.storeConfig.AllCostumePackItems;

        CostumePackShopItem _item = null;
        foreach (var item in packList)
        {
            if (item.IsBought())
                continue;

            if (!item.IsActivePackVariant())
                continue;

            if (_item != null)
            {
                if (_item.price < item.price)
                    _item = item;
            }
            else
            {
                _item = item;
            }
        }

        return _item;
    }
}
