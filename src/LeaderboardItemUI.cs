/*
 * Fills one leaderboard row from a rank, name and score, and wires its optional info button to a
 * details popup.
 */
using UnityEngine;

public class LeaderboardItemUI : MonoBehaviour {
	public UISprite bg;
	public UISprite bgBorder;
	public UILabel ranklabel;
	public UILabel namelabel;
	public UILabel vpPointslabel;
	public UISimpleButton infoButton;

	public void Initialize(long rank, string name, double vpPoints) {
		// Rank arrives zero-based, so rank 0 displays as "1".
		ranklabel.text = string.Format("{0}", rank + 1);
		vpPointslabel.text = string.Format("{0}", vpPoints);

		string playerNickName = Main.Instance.PlayerInfo.stats.GetGlobalAssaultNickName();
		// Only names that differ from the local player's nickname pass through the profanity
		// checker.
		namelabel.text = playerNickName == name ? name : Singleton<ProfanityChecker>.Instance.ValidateAndCorrectName(name);

		if (infoButton != null) {
			infoButton.onClick = () => OpenPlayerInfo(name, vpPoints, rank);
		}

		var panels = GetComponentsInChildren<UIPanel>();
		if (panels != null) {
			foreach (UIPanel c in panels) {
				if (c != null) {
					// Destroys only the UIPanel components found on this object and its children,
					// and leaves their GameObjects in place.
					Destroy(c);
				}
			}
		}
	}

	private void OpenPlayerInfo(string name, double vpPoints, long rank) {
		var popup = UserLeaderboardInfoPopup.Open();
		popup.Init(name, vpPoints, rank);
	}
}
