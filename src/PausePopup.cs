/*
 * Builds the pause/options popup, with a left column of menu items and a content area that shows
 * one PausePopupContainer page at a time. OnActivate sizes the window for the current scene,
 * builds the menu and opens the settings page. Each menu item either swaps the page through
 * SelectContainer or runs its own action. Items are found by GameObject name, which is set to the
 * id, so page type names also serve as item ids. Releases on the close button feed a hidden
 * gesture that opens a diagnostic page.
 */
using UnityEngine;

public class PausePopup : BasePopup
{
    private UIGridLayout _menuGrid = null;
	private UIPopupTitle _selected = null;
	private PausePopupContainer _currentContainer = null;
	
	private UIPanel 	mSettingsScreen = null;
	private Transform	_objectiveInfo;

    private SimpleBadge m_helpBadge = null;

	public static PausePopup Open()
	{
		return Open<PausePopup>(null);
	}

	protected override void OnActivate()
	{
        base.OnActivate();

        // This is true outside the game scene. There the popup is larger, shows its background and
        // close button, and lists the menu items; in the game scene only the settings page
        // appears.
        bool inSceneGame = !SceneLoader.IsGameScene();
        
        SetSize(inSceneGame ? 1500 : 1100, inSceneGame ? 1000 : 800);

        _menuGrid = AttachElement<UIGridLayout>(null, cachedTransform);
        _menuGrid.Height = UIUtil.GetHeight(_background) - 100;

        Util.SetLocalZ(_menuGrid.cachedTransform, -10);
        LayoutAbsolute(_menuGrid, UIAnchorCustom.Side.Left, 85, 0, _background);

        
        LayoutAbsolute(_closeButton, UIAnchorCustom.Side.TopRight, -117, -80, _background);
        _closeButton.gameObject.transform.localScale = new Vector3(1.2f, 1.2f, 1.2f);

        closeButtonEnabled = inSceneGame;

        UIUtil.SetActive(_background, inSceneGame);
        if (!inSceneGame)
            mBackPanel.gameObject.SetActive(false);

        // Hides the objective info popup under the sibling CenterAnchor while this popup is open,
        // and OnDeactivate shows it again.
        _objectiveInfo = transform.parent.FindChild("CenterAnchor");
        _objectiveInfo = _objectiveInfo.FindChild("ObjectiveInfoPopup(Clone)");

        if(_objectiveInfo != null)
        {
            _objectiveInfo.gameObject.SetActive(false);
        }

        if (inSceneGame)
        {
			AddMenuItem<SettingsContainer>(Singleton<HdLocalizationManager>.Instance.Localize("loc_option_settings_title"));
			AddMenuItem<AboutContainer>(Singleton<HdLocalizationManager>.Instance.Localize("loc_option_about_title"));
			AddMenuItem<CreditsContainer>(Singleton<HdLocalizationManager>.Instance.Localize("loc_option_credits_title"));
			AddMenuItem<HelpContainer>(Singleton<HdLocalizationManager>.Instance.Localize("loc_option_help_title"));
						
			AddMenuItem("privacy", Singleton<HdLocalizationManager>.Instance.Localize("loc_option_privacy_title"), () =>
			{
				Application.OpenURL("http://www.publisher.example/legal");
			});
			
			AddMenuItem("licences", Singleton<HdLocalizationManager>.Instance.Localize("loc_option_licenses_title"), () =>
            {
                Application.OpenURL("http://www.publisher.example/attributions#terminatorgenisys");
            });
        }

		// The settings page opens on every activation, in both scenes.
		SelectContainer<SettingsContainer>();
		
		// The handler is added here and removed in OnDeactivate, so repeated activations do not
		// stack handlers.
		_closeButton.onPress += OnMagicButtonPress;
	}
	
	protected override void OnDeactivate()
	{
	    base.OnDeactivate();
		
		_closeButton.onPress -= OnMagicButtonPress;

		if(_objectiveInfo != null) _objectiveInfo.gameObject.SetActive(true);
	}

    /// <summary>
    /// Help gets no page: it launches the help service and clears both the badge and the stored
    /// notification count. Any other type replaces the current page, sizes the new page from the
    /// background and highlights the matching menu item.
    /// </summary>
    private void SelectContainer<T>()
        where T : PausePopupContainer
    {
		string typeName = typeof(T).ToString();

		if( typeName == "HelpContainer" )
		{
            Singleton<PluginManager>.Instance.HelpShift.LaunchHelp();
            m_helpBadge.SetNotification(0);
            Singleton<PluginManager>.Instance.HelpShift.NotificationCount = 0;
		}
		else
		{
			if (_currentContainer != null)
			{
				// The check uses the string form, which contains the type name, so selecting the
				// page already shown does nothing.
				if (_currentContainer.ToString().Contains(typeof(T).ToString()))
				{
					return;
				}
				
				_currentContainer.Remove();
			}

			// Outside the game scene the page starts 220 to the right. For a background 1500 wide
			// and 1000 high, the page gets a width of 1500-220-370=910 and a height of 880.
			float containerStartX = ( SceneLoader.IsGameScene() ? 0 : 220 );

			_currentContainer = AttachElement<T>(null, cachedTransform);
			Util.SetLocalX(_currentContainer.cachedTransform, containerStartX);
            Util.SetLocalY(_currentContainer.cachedTransform, -20);
		    _currentContainer.Init(this, UIUtil.GetWidth(_background) - containerStartX - 370, UIUtil.GetHeight(_background) - 120);
			
            SelectMenuItem(typeName);
		}
    }

    private void AddMenuItem<T>(string title)
        where T : PausePopupContainer
    {
        AddMenuItem(typeof(T).ToString(), title, 
                    () => SelectContainer<T>());
    }

    private UIPopupTitle AddMenuItem(string id, string title, System.Action onClick)
    {
        return AddMenuItem(id, title, Color.white, onClick);
    }

    /// <summary>
    /// Help uses its own title prefab. A prefab that carries a SimpleBadge gets the current help
    /// notification count, and the badge is kept so that selecting Help can clear it.
    /// </summary>
    private UIPopupTitle AddMenuItem(string id, string title, Color color, System.Action onClick)
    {
        UIPopupTitle menuItem;

		if( id == "HelpContainer" )
		{
			menuItem = AttachElement<UIPopupTitle>("SettingsHelpTitle", cachedTransform);
		}
		else
		{
            menuItem = AttachElement<UIPopupTitle>("SettingsTitle", cachedTransform);
		}

        menuItem.name = id;
        UIUtil.SetFontSize(menuItem.label, 30);
        menuItem.label.text = title;

        menuItem.AddTempComponent<BoxCollider>();

        UIBaseButton btn = menuItem.AddTempComponent<UIBaseButton>();
        // The tap area is 435 by 130, centred 130 units to the right of the item's origin.
        btn.boxCollider.size = new Vector3(435, 130, 0);
        btn.boxCollider.center = new Vector3(130, 0, 0);
        
        btn.onPress = (pressed) => menuItem.Highlight(pressed);
        btn.onClick = onClick;

        SimpleBadge badge = menuItem.gameObject.GetComponentInChildren<SimpleBadge>();
        
        if(badge != null)
        {
            int number = Singleton<PluginManager>.Instance.HelpShift.NotificationCount;
            
            badge.SetNotification(number);
            m_helpBadge = badge;
        }

        ToggleMenuItem(menuItem, false);

        // Each item is wrapped in a child named Container, so SelectMenuItem can find it by the
        // path Container/id.
        GameObject container = new GameObject("Container");
        Util.AddChildAndReset(container.transform, menuItem.cachedTransform);
        _menuGrid.AddItemInCol(container);

        return menuItem;
    }

    /// <summary>
    /// An unknown id leaves no item selected.
    /// </summary>
    protected void SelectMenuItem(string id)
    {
        ToggleMenuItem(_selected, false);
        _selected = null;

        GameObject child = Util.FindChild(_menuGrid, "Container/" + id);
        if (child != null)
        {
            _selected = child.GetComponent<UIPopupTitle>();
        }
        ToggleMenuItem(_selected, true);
    }

    // Visually handle the buttons (active/not active)
    private void ToggleMenuItem(UIPopupTitle item, bool on)
    {
        if (item != null)
        {
            if(on)
            {
                item.Highlight(on);
            }
            else
            {
                item.Highlight(false);
            }
        }
    }

    private int magic = 0;
    /// <summary>
    /// Each release within 0.1 of the bottom-right viewport corner adds one to the count; from the
    /// second such release on, the secret page is selected.
    /// </summary>
    public void OnMagicButtonPress(bool isPressed)
    {
        if(!isPressed)
        {
            Vector3 pos = UICamera.currentCamera.ScreenToViewportPoint(UICamera.currentTouch.pos);
            
            if(Vector3.Distance(pos, new Vector3(1 ,0, pos.z)) < 0.1f)
            {
                ++magic;
            }
                              
            if(magic > 1)
            {
                SelectContainer<SecretContainer>();
            }
        }
    }
}
