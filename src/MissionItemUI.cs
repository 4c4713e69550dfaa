/*
 * Shows one selectable mission entry and starts that mission when its play button is pressed.
 * Difficulty and MissionData must be assigned through their properties before SetData runs,
 * because SetData reads both to fill the icon, the colored difficulty label, the attack
 * recommendation and the victory points. Start binds the button to OnButtonClick. When the
 * internet is reachable, OnButtonClick writes difficulty-based values into the held MissionData,
 * hands it to MissionManager and the game launcher, and saves player stats.
 */
using UnityEngine;

public class MissionItemUI : MonoBehaviour
{
    public UIImageButton playButton;
    public UILabel label1;
    public UILabel label2;
    public UILabel victoryPoints;

	public UISprite icon;

    private Mission.Difficulty difficulty;

    private MissionData mMissionData;

    // Use this for initialization
    void Start()
    {
        // The button's GameObject name is passed as its id; OnButtonClick ignores the id.
        playButton.SetDelegateForButtonClicked(OnButtonClick, playButton.gameObject.name);
    }

    // Update is called once per frame
    void Update()
    {

    }

    public void SetData()
    {
        // Fallback text that only remains when the difficulty is not Hard, Normal or Easy.
        label1.text = Difficulty.ToString();
        // A mission type matching none of the three strings leaves the sprite unchanged.
        if (mMissionData.missionType == "ShortRange")
        {
			icon.spriteName = "mission_shot_gun_skew";
        }
        if (mMissionData.missionType == "MidRange")
        {
			icon.spriteName = "mission_mid_gun_skew";
        }
        if (mMissionData.missionType == "LongRange")
        {
			icon.spriteName = "mission_long_gun_skew";
        }

        if (Difficulty == Mission.Difficulty.Hard)
        {
            label1.color = new Color(1.0f, 0.0627451f, 0.2509804f, 1.0f); // red
            label1.text = HdLocalizationManager.Instance.Localize("hard");
        }
        if (Difficulty == Mission.Difficulty.Normal)
        {
            label1.color = new Color(0.99215686f, 0.7254902f, 0.011764706f, 1.0f); // yellow
            label1.text = HdLocalizationManager.Instance.Localize("loc_normal");
        }
        if (Difficulty == Mission.Difficulty.Easy)
        {
            label1.color = new Color(0.17254902f, 1.0f, 0.5058824f, 1.0f); // green
            label1.text = HdLocalizationManager.Instance.Localize("loc_easy");
        }
        // Reads the backing field, which holds the same value as Difficulty.
        label2.text = string.Format("{0} {1}", HdLocalizationManager.Instance.Localize("loc_attack"), PVEConfig.Instance.GetAttackRecommendation(difficulty));
        victoryPoints.text = PVEConfig.Instance.GetBaseVictoryPoints(difficulty).ToString();
    }

    // Events
    void OnButtonClick(UIImageButton button, string buttonId, string userData)
    {
        // Refreshes reachability before reading it; when offline, the click does nothing.
        InternetReachability.Instance.ForceUpdate();
        if (!InternetReachability.Instance.Reachable)
        {
            return;
        }
        GlobalAssaultEventData eventData = MissionManager.Instance.GetSavedPVEEventData();
        // The PlayerPrefs key is the event start date as text, and -1 is the default for a key
        // never written. So ShowPvePlacement is raised only on the first play of each event date.
        string key = eventData.startDate.ToString();

        if (PlayerPrefs.GetInt(key, -1) == -1)
        {
            MissionManager.Instance.ShowPvePlacement = true;
            PlayerPrefs.SetInt(key, 0);
        }
        // These writes change the same MissionData object this item holds, so they travel with it
        // into MissionManager and the level launch.
        mMissionData.diffID = PVEConfig.Instance.CalculateDifficultyID(difficulty).ToString();
        mMissionData.rewardVp = PVEConfig.Instance.GetBaseVictoryPoints(difficulty);
        mMissionData.PVEMissionWeight = 0.0f;

        MissionManager.Instance.CurrentMissionData = mMissionData;
        Main.Instance.AppGame.TryGoToGameLevelForPVE(mMissionData, mMissionData.Difficulty);
        // Stats are written after the launch call, and SaveImmediate then persists them.
        Main.Instance.PlayerInfo.stats.attackRecommendedPrev = PVEConfig.Instance.attackRecommended_saved;
        Main.Instance.PlayerInfo.stats.PvEDifficulty = (int)difficulty;
        Main.Instance.PlayerInfo.SaveImmediate();
    }



    public MissionData MissionData
    {
        get { return mMissionData; }
        set { mMissionData = value; }
    }

    public Mission.Difficulty Difficulty
    {
        get { return difficulty; }
        set { difficulty = value; }
    }
}
