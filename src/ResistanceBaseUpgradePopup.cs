/*
 * Shows a popup that reports how strong the player's base is, as one colored localized word, and
 * lets the player either dismiss it or start the invasion mission. Button handlers are wired once
 * in Awake, where the close and upgrade buttons both just close the popup. The label is refreshed
 * in OnEnable each time the popup's object becomes active.
 */
using System;
using UnityEngine;
 
public class ResistanceBaseUpgradePopup : NUIPopup
{
	[SerializeField]
	private UILabel basePower;
	
	[SerializeField]
	private UISimpleButton close;
	
	[SerializeField]
	private UILandingGlowButton buttonContinue;
	
	[SerializeField]
	private UISimpleButton buttonUpgrade;
	
	public static ResistanceBaseUpgradePopup Open()
	{
		return NUIWindow.Open<ResistanceBaseUpgradePopup>();
	}
	
	private void Awake()
	{
		this.close.onClick = new Action(this.Close);
		this.buttonUpgrade.onClick = new Action(this.Close);
		this.buttonContinue.onClick = delegate
			{
				Singleton<InvasionManager>.Instance.StartInvasionMission();
				this.Close();
			};
	}
	
	private void OnEnable()
	{
		int basePowerCondition = Singleton<InvasionManager>.Instance.GetBasePowerCondition();
		// Condition 0 gives white "strong" and 1 gives yellow "vulnerable". Condition 2 and any
		// other value fall back to red "weak". The bracketed hex codes are NGUI color tags, each
		// closed by [-].
		switch (basePowerCondition)
		{
		case 0:
			this.basePower.text = string.Format("[ffffff]{0}[-]", Singleton<HdLocalizationManager>.Instance.Localize("loc_strong"));
			break;
		case 1:
			this.basePower.text = string.Format("[ffff00]{0}[-]", Singleton<HdLocalizationManager>.Instance.Localize("loc_vulnerable"));
			break;
		case 2:
			this.basePower.text = string.Format("[ff0000]{0}[-]", Singleton<HdLocalizationManager>.Instance.Localize("loc_weak"));
			break;
		default:
			this.basePower.text = string.Format("[ff0000]{0}[-]", Singleton<HdLocalizationManager>.Instance.Localize("loc_weak"));
			break;
		}
	}
}
