/*
 * Shows the result of a base defense module upgrade: two perk stats with their current and
 * upgraded values, any perk the node unlocks, the module model and a title for the module type.
 * Init does all the work: GetPerkStatValues totals the pending stat gains along the upgrade path,
 * UpdateWidgetInfo fills the widgets that have a non-zero gain, and those widgets are stacked
 * around a centre point. Init also gives the node's reward if it has not been rewarded yet, and
 * wires Continue to run the caller's callback before closing.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class BaseDefenseNodeUpgradeInfoPopup : NUIPopup
{

	[SerializeField]
	private Transform centerReferenceTrnfm;
	/// <summary>
	/// Vertical distance between stacked stat widgets, also used to centre the group.
	/// </summary>
	[SerializeField]
	private float gapHeight;

	[SerializeField]
	private UILabel title;

	[SerializeField]
	private UIMainButton continueButton; 
	[SerializeField]
	private UILabel continueButtonText;	
    
	[SerializeField]
	private Transform baseModelParent;
	[SerializeField]
	private BaseDefenseModuleUI baseModuleUi;
	[Serializable]
	internal class StatWidgetInfo
	{
		public Transform statGrpTrnsfm;
		public UILabel  statNameTxt;
		public UILabel  statPrevValueTxt;
		public UILabel  statNextValueTxt;
	}
	[SerializeField]
	private StatWidgetInfo[] mStatWidgets;
	[SerializeField]
	private Transform perkGrp;
	[SerializeField]
	private UILabel perkName;

	[SerializeField]
	private Color mNormalColor;
	[SerializeField]
	private Color mHighlightColor;

	public static BaseDefenseNodeUpgradeInfoPopup Open() 
	{
		return NUIWindow.Open<BaseDefenseNodeUpgradeInfoPopup>();
	}
		
	public UIBaseButton ButtonContinue
	{
		get{
			return continueButton;
		}
	}
     
	/// <summary>
	/// Expects a node whose moduleId exists in the module table; the callback may be null.
	/// </summary>
	public void Init(BaseDefenseUpgradeNode upgradeNode, Action onClosedCallback)
	{
		BaseDefenseModuleData moduleData = Main.Instance.Data.baseDefenseModules[upgradeNode.moduleId];
		int statWidgetIndex = 0;

		string name1 =  "stat1 for "+moduleData;
		float currentStat1= 0;
		float upgradeStat1= 150;

		string name2 =  "stat1 for "+moduleData;
		float currentStat2= 0;
		float upgradeStat2= 150;
		
		if(moduleData.ModuleType == BaseDefenseModuleData.eModuleType.VAULT)
		{
			GetPerkStatValues(ref currentStat1,ref upgradeStat1,ref name1,PerkPropsTableData.ePerkTypes.CURRENCY_3C_SUPPLY_LIMIT,upgradeNode,moduleData);
			GetPerkStatValues(ref currentStat2,ref upgradeStat2,ref name2,PerkPropsTableData.ePerkTypes.CURRENCY_3C_SUPPLY_FILL_RATE,upgradeNode,moduleData);
		}
		else if(moduleData.ModuleType == BaseDefenseModuleData.eModuleType.BARRACKS)
		{
			GetPerkStatValues(ref currentStat1,ref upgradeStat1,ref name1,PerkPropsTableData.ePerkTypes.SQUAD_MATE_DAMAGE,upgradeNode,moduleData);
			GetPerkStatValues(ref currentStat2,ref upgradeStat2,ref name2,PerkPropsTableData.ePerkTypes.SQUAD_MATE_HEALTH,upgradeNode,moduleData);
		}	
		else if(moduleData.ModuleType == BaseDefenseModuleData.eModuleType.FORTIFICATION)
		{
			GetPerkStatValues(ref currentStat1,ref upgradeStat1,ref name1,PerkPropsTableData.ePerkTypes.COVER_POINT_HP,upgradeNode,moduleData);
			GetPerkStatValues(ref currentStat2,ref upgradeStat2,ref name2,PerkPropsTableData.ePerkTypes.TURRET_HP,upgradeNode,moduleData);
		}

		foreach(var statInfo in mStatWidgets)
			statInfo.statGrpTrnsfm.gameObject.SetActive(false);

		List<StatWidgetInfo> statInfoList = new List<StatWidgetInfo>();

		// A gain of zero, which GetPerkStatValues returns for an owned node, hides that stat row.
		if(upgradeStat1 != 0)
		{
			UpdateWidgetInfo(mStatWidgets,statWidgetIndex, name1 ,(int)currentStat1 ,(int)(currentStat1 + upgradeStat1));
			statInfoList.Add(mStatWidgets[statWidgetIndex]);
			statWidgetIndex++;
		}
		if(upgradeStat2 != 0)
		{
			UpdateWidgetInfo(mStatWidgets,statWidgetIndex, name2 ,(int)currentStat2 ,(int)(currentStat2 + upgradeStat2));
			statInfoList.Add(mStatWidgets[statWidgetIndex]);
			statWidgetIndex++;
		}
		
		float currentY = 0;
		{	
			// Centres the visible rows on the reference point: with two rows, gapHeight 80 and a
			// centre y of 0, the rows land at 40 and -40.
			float gapSpace = (statInfoList.Count-1) * gapHeight;
			currentY = centerReferenceTrnfm.localPosition.y + gapSpace/2;
		}
		for(int widgetInfoIndex = 0;widgetInfoIndex< statInfoList.Count;widgetInfoIndex ++)
		{
			Vector3 pos = statInfoList[widgetInfoIndex].statGrpTrnsfm.localPosition;
			pos.y = currentY;
			statInfoList[widgetInfoIndex].statGrpTrnsfm.localPosition = pos;
			statInfoList[widgetInfoIndex].statGrpTrnsfm.gameObject.SetActive(true);
			currentY -= gapHeight;
		}
		statInfoList.Clear();

		PerkPropsTableData perkPropsTableData;
		if(upgradeNode != null && upgradeNode.GlobalPerks.Length > 0)
		{
			perkGrp.gameObject.SetActive(true);
			// Only the first global perk is named in the perk line.
			perkPropsTableData = Main.Instance.perkManager.GetPerkPropData(upgradeNode.GlobalPerks[0]);
			if(perkPropsTableData != null)
			{
				perkName.text = UIUtil.ToNGUIString(mNormalColor) + Singleton<HdLocalizationManager>.Instance.Localize("loc_build_to_unlocked_perk") +"  "+
				UIUtil.ToNGUIString(mHighlightColor) + Singleton<HdLocalizationManager>.Instance.Localize(perkPropsTableData.title);
			}
		}
		else
		{
			perkGrp.gameObject.SetActive(false);
		}

		GameObject modelObject = GameObject.Instantiate(moduleData.GetModelObject()) as GameObject;
		modelObject.SetActive(true);
		baseModuleUi.SetModel(modelObject,baseModelParent.gameObject);
		baseModuleUi.SetBaseTier(Main.Instance.PlayerInfo.baseDefenseUpgrades.GetCurrentBaseLevel());
		
		if(moduleData.ModuleType == BaseDefenseModuleData.eModuleType.BARRACKS)
		{
			title.text = Singleton<HdLocalizationManager>.Instance.Localize("loc_barracks_upgraded");
		}
		else if(moduleData.ModuleType == BaseDefenseModuleData.eModuleType.FORTIFICATION)
		{
			title.text = Singleton<HdLocalizationManager>.Instance.Localize("loc_fortifications_upgraded");
		}
		else if(moduleData.ModuleType == BaseDefenseModuleData.eModuleType.VAULT)
		{
			title.text = Singleton<HdLocalizationManager>.Instance.Localize("loc_vault_upgraded");
		}
		else
		{
			HdDebug.Assert(false);
		}

		// The reward is given after the stats are read, so the values shown reflect the state
		// before this call.
		if(upgradeNode != null && !upgradeNode.IsRewardedAlready())
		{
			upgradeNode.Give();
		}
		
		// Assigning the handler, rather than adding one, replaces any handler left from an earlier
		// Init.
		continueButton.onClick = ()=>
		{
			if(onClosedCallback != null)
				onClosedCallback();
			Close();
		};

		Zenmetor.SoundManager.ISoundEffect effect = Zenmetor.SoundManager.SoundManager.Instance.GetEffect("menu_upgrade_item");
		if (effect != null)
		{
			effect.Play();
			effect.Dispose();
		}

	}
	/// <summary>
	/// The current value comes from the perk manager. For an unowned node, the gain is the sum of
	/// the matching perk's update stat over every unowned node in the current base level's list, up
	/// to and including this node. Example: A owned, B unowned giving +10, then the target C giving
	/// +20, sums to 30.
	/// </summary>
	void GetPerkStatValues(ref float currentValue,ref float upgradeValue, ref string name,PerkPropsTableData.ePerkTypes perkType,BaseDefenseUpgradeNode node,BaseDefenseModuleData moduleData)
	{
		bool isShouldBeOwned = true;
		
		currentValue = Main.Instance.perkManager.GetStat(perkType);
		IPerk perk = Main.Instance.perkManager.GetPerk(perkType);
		HdDebug.Assert(perk != null);
		name = perk.GetTitleName();
		if(node.IsOwned())
		{
			upgradeValue = 0;
		}
		else
		{
			List<BaseDefenseUpgradeNode> nodeList  = moduleData.GetUpgradeNodes(Main.Instance.PlayerInfo.baseDefenseUpgrades.GetCurrentBaseLevel());		
			HdDebug.Assert(nodeList != null && nodeList.Contains(node) == isShouldBeOwned);
			float statToUpgrade = 0;
			for(int index = 0; index<nodeList.Count; index++)
			{
				if(!nodeList[index].IsOwned())
				{
					// A node that has no perk of this type adds nothing.
					PerkPropsTableData tableData = GetPerkDataForPerkType(nodeList[index].InvasionPerks,perkType);
					if(tableData != null)
					{
						statToUpgrade += Main.Instance.perkManager.GetStatOfUpdate(tableData);
					}
				}
				if(node == nodeList[index])
				{
					break;
				}
			}
			upgradeValue = statToUpgrade;
		}
	}
	/// <summary>
	/// Returns the first listed perk of the given type, or null when none matches; every id must
	/// exist in the perk table.
	/// </summary>
	PerkPropsTableData GetPerkDataForPerkType(string[] perkIDs ,PerkPropsTableData.ePerkTypes type)
	{
		for(int i = 0 ; i < perkIDs.Length; i ++)
		{
			PerkPropsTableData tableData  = Main.Instance.Data.perkPropsTableData[perkIDs[i]];
			if(tableData.PerkType == type)
			{
				return tableData;
			}
		}
		return null;
	}
	void UpdateWidgetInfo(StatWidgetInfo[] widgetInfo,int indexOfArray,string name,int prevValue,int nextValue)
	{
		HdDebug.Assert(indexOfArray < widgetInfo.Length,"Array over flow");
		widgetInfo[indexOfArray].statNameTxt.text = name;
		widgetInfo[indexOfArray].statPrevValueTxt.text = prevValue.ToString();
		widgetInfo[indexOfArray].statNextValueTxt.text = nextValue.ToString();
	}
}
