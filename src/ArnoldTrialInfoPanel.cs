/*
 * Fills a localized info panel and, each time it is enabled, picks one random mission of the
 * ArnoldTrial class, falling back to a random Grind mission when none exist. The play button,
 * wired in Start, checks the optional ControlStateController and plays a sound. It then marks the
 * scene as an Arnold trial, stores the chosen mission on the MissionManager and asks the game to
 * load it at Easy difficulty. Because the pick happens in OnEnable, showing the panel again can
 * select a different mission.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using Zenmetor.SoundManager;

public class ArnoldTrialInfoPanel : MonoBehaviour
{
    public UISprite backgroundImage;
    public UILandingGlowButton playButton;
		
    public UILabel titleText1;
    public UILabel titleText2;
    public UILabel arnoldText1;
    public UILabel arnoldText2;
    public UILabel arnoldText3;
    public UILabel arnoldText4;

	private ControlStateController controlStateController;

	private MissionData selectedMissionData;

    // Use this for initialization
    void Start()
    {
        playButton.SetDelegateForButtonClicked(OnPressButton, "play");

        // Screen height divided by dpi is the physical height in inches, so only tall physical
        // screens get the stretched background.
        if (Screen.height / Screen.dpi > 2.7f)
		{
			Vector3 backgroundImageScale = backgroundImage.transform.localScale;
			backgroundImageScale.y = 1271;
			backgroundImage.transform.localScale = backgroundImageScale;
		}        
    }

    void OnEnable()
    {
        controlStateController = GetComponent<ControlStateController>();
		
        titleText1.text = Singleton<HdLocalizationManager>.Instance.Localize("loc_wt_title1");
        titleText2.text = Singleton<HdLocalizationManager>.Instance.Localize("loc_wt_title2");
        arnoldText1.text = Singleton<HdLocalizationManager>.Instance.Localize("loc_at_text1");
        arnoldText2.text = Singleton<HdLocalizationManager>.Instance.Localize("loc_at_text2");
        arnoldText3.text = Singleton<HdLocalizationManager>.Instance.Localize("loc_at_text3");
        arnoldText4.text = Singleton<HdLocalizationManager>.Instance.Localize("loc_at_text4");

        // Gathers all missions whose class is ArnoldTrial; Random.Range with int bounds excludes
        // the upper bound, so any index from 0 to Count-1 can be chosen.
        List<MissionData> list = Main.Instance.Data.missions.Values.Where(m => m.GetMissionClass() == MissionData.MissionClass.ArnoldTrial).ToList();
        
        if (list.Count > 0)
        {
            selectedMissionData = list[UnityEngine.Random.Range(0, list.Count)];
        }
        else
        {
			HdDebug.Log("ERROR : No missions found with missionClass set to 'ArnoldTrial' ");
			// The fallback indexes the Grind list without checking its size, so it relies on at
			// least one Grind mission existing.
			list = Main.Instance.Data.missions.Values.Where(m => m.GetMissionClass() == MissionData.MissionClass.Grind).ToList();
			selectedMissionData = list[UnityEngine.Random.Range(0, list.Count)];
        }
    }

    void OnPressButton(UIBaseButton button, string buttonID, string userInfo)
    {
        // Presses are ignored only when a controller exists and is not Active; a panel without the
        // component always accepts them.
        if (controlStateController != null && controlStateController.State != ControlStateController.ControlState.Active) return;		
		ISoundEffect sound = Zenmetor.SoundManager.SoundManager.Instance.GetEffect("menu_proceed");
		if (sound != null)
		{
			sound.Play();
			((System.IDisposable)sound).Dispose();
		}

        // A mission with an empty scene name stops here, before any trial flag or current mission
        // is set.
        if (selectedMissionData.scene_name == string.Empty)
        {
            return;
        }

        // The trial flag is set before the level request so the loaded game can read it.
        Scene.isArnoldTrial = true;

		Singleton<MissionManager>.Instance.CurrentMissionData = selectedMissionData;

		Singleton<MissionManager>.Instance.CurrentMissionData = selectedMissionData;

        Main.Instance.AppGame.TryGoToGameLevel(selectedMissionData, Mission.Difficulty.Easy);
    }
}
