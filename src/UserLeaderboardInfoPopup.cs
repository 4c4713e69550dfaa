/*
 * Shows a leaderboard entry's name, points and rank, then fetches that player's three equipped
 * weapons from a server. The popup is cached and reused. Init fills the text, hides the weapon
 * grid, shows a loading message and starts the request. The callback then shows the grid with
 * short-, mid- and long-range weapons, or replaces the loading text with an error.
 */
using UnityEngine;
using System.Collections.Generic;

public class UserLeaderboardInfoPopup: NUIPopup
{
    [SerializeField]
    private UILabel mUserName;

    [SerializeField]
    private UILabel mVictoryPoints;

    [SerializeField]
    private UILabel mPlayerRank;

    [SerializeField]
    private GameObject mGrid;

    [SerializeField]
    private LeaderboardWeaponPlate weaponItem1;

    [SerializeField]
    private LeaderboardWeaponPlate weaponItem2;

    [SerializeField]
    private LeaderboardWeaponPlate weaponItem3;

    [SerializeField]
    private UISimpleButton mCloseButton;

    [SerializeField]
    private GameObject mLoading;

    [SerializeField]
    private UILabel mLoadingText;

    public static UserLeaderboardInfoPopup Open()
    {
        NUIWindow window = NUIWindow.Open<UserLeaderboardInfoPopup>();
        return window as UserLeaderboardInfoPopup;
    }

    /// <summary>
    /// Returning true keeps the popup cached for reuse, so Init resets the grid and loading state
    /// on each use.
    /// </summary>
    public override bool IsCached()
    {
        return true;
    }

    public bool UseAnimation
    {
        get;
        set;
    }

    void Awake()
    {
        mCloseButton.onClick = Close;    
    }
	
    protected override void OnActivate()
    {
        base.OnActivate();

		if (Zenmetor.SoundManager.SoundManager.Instance != null)
		{
			Zenmetor.SoundManager.ISoundEffect pupopup = Zenmetor.SoundManager.SoundManager.Instance.GetEffect("notification");
			if (pupopup != null)
			{
				pupopup.Play();
				pupopup.Dispose();
			}
		}
    }

    public void Init(string name, double points, long rank)
    {
        string namePve = Main.Instance.PlayerInfo.stats.GetGlobalAssaultNickName();

        // Names other than the player's own global-assault nickname go through the profanity
        // checker before display.
        string nameChanged = (namePve == name) ? name : ProfanityChecker.Instance.ValidateAndCorrectName(name);
        SetLeaderboardInfo(nameChanged, points, rank);

        mGrid.SetActive(false);
        mLoading.SetActive(true);
        mLoadingText.text = HdLocalizationManager.Instance.Localize("loc_pve_checking_name_server");

        // The server is queried with the name as received, not the corrected display name.
        RDSWrapper.Instance.GetPlayerInfo(name, GetPlayerInfoCallback);
    }

    public void GetPlayerInfoCallback(bool success, object retVal)
    {
        if (success)
        {
            mLoading.SetActive(false);

            if (retVal is Dictionary<string, object>)
            {
                Dictionary<string, object> playerInfo = retVal as Dictionary<string, object>;
                // A missing key gives an empty id, and a non-string value gives null through the
                // as cast.
                string id1 = playerInfo.ContainsKey("ShortRangeWeapon") ? playerInfo["ShortRangeWeapon"] as string : string.Empty;
                string id2 = playerInfo.ContainsKey("MidRangeWeapon") ? playerInfo["MidRangeWeapon"] as string : string.Empty;
                string id3 = playerInfo.ContainsKey("LongRangeWeapon") ? playerInfo["LongRangeWeapon"] as string : string.Empty;
                mGrid.SetActive(true);
                SetWeaponInfo(id1, id2, id3);
            }
            else
            {
                // Here the loading view is already hidden and the grid stays hidden, so no weapons
                // are shown.
                Debug.LogWarning("*** Invalid player info received from the server ***");
            }
        }
        else
        {
            // On failure the loading indicator stays visible and shows the localized error text.
            mLoadingText.text = HdLocalizationManager.Instance.Localize("loc_pve_cannot_connect_to_server");
        }
    }

    public void SetWeaponInfo(string weaponId1 = "", string weaponId2 = "", string weaponId3 = "")
    {
        // Short Range
        weaponItem1.SetItem(weaponId1);

        // Medium Range
        weaponItem2.SetItem(weaponId2);

        // Long Range
        weaponItem3.SetItem(weaponId3);
    }

    public void SetLeaderboardInfo(string name, double points, long rank)
    {
        mUserName.text      = name;
        mVictoryPoints.text = string.Format("{0}", points);
        // The rank is shown one higher than passed; for example, rank 4 displays as "#5".
        mPlayerRank.text    = string.Format("{0} #{1}", HdLocalizationManager.Instance.Localize("loc_rank"), (rank + 1));
    }

}
