/*
 * Popup that shows a caller-supplied message about a needed vault upgrade, with buttons to close
 * it or to jump to the base upgrade screen.
 */
using UnityEngine;

/// <summary>
/// Popup telling the player that a vault upgrade is required.
/// </summary>
public class VaultUpgradeRequiredPopup : NUIPopup
{
	#region Data Fields

	[SerializeField]
	private UIMainButton closeButton;
	[SerializeField]
	private UIMainButton vaultButton;
	[SerializeField]
	private UILabel message;
	[SerializeField]
    private UILabel title;
	
	#endregion //Data fields
	
	#region properties
	#endregion //properties
	
	#region events and delegates
	#endregion //events and delegates
	
	#region Functions

	public static VaultUpgradeRequiredPopup Open()
	{
		VaultUpgradeRequiredPopup window = NUIWindow.Open<VaultUpgradeRequiredPopup>();

		return window;
	}


    private static System.Action _onContinue;


	/// <summary>
	/// Handlers are wired once here, so they stay the same however many times Init is called.
	/// </summary>
	void Awake()
	{
		closeButton.onClick = Close;

		// Opens the base upgrade screen with the vault module selected; this handler leaves the
		// popup itself open.
		vaultButton.onClick = delegate()
		{
			Main.Instance.Nui.OpenResistanceBaseUpgradeScreen(null).InitializeAndSelectModule(BaseDefenseModuleData.eModuleType.VAULT, -1);

		};
	}

	public void Init(string sMessage)
	{
		message.text = sMessage;
	}

	#endregion //Functions
}
