using System;
using System.Collections.Generic;

/// <summary>
/// One video offer: where it is shown, after which mission end, how often, and the localisation
/// keys of its pop-up. Accepting the offer plays a video through App.WatchVideo.
/// </summary>
public class CVAPlacementData : BaseData
{
	public string placement;

	/// <summary>
	/// Read as a MissionEndOptions name; Both takes every end, including the Invalid that
	/// non-mission placements pass.
	/// </summary>
	public string endOption = "Both";

	/// <summary>
	/// How many videos this offer may play in all; 0 means no limit.
	/// </summary>
	public int maxShows;

	public string title;
	public string text;
	public string itemName;
	public string buttonText;
	public string closeButtonText;
	public string actionText;

	public CVAPlacementType PlacementType
	{
		get
		{
			return HdUtils.stringToEnum<CVAPlacementType>(this.placement);
		}
	}

	public MissionEndOptions EndOption
	{
		get
		{
			return HdUtils.stringToEnum<MissionEndOptions>(this.endOption);
		}
	}

	public static void CheckAll(IEnumerable<CVAPlacementData> data)
	{
	}

	/// <summary>
	/// Shows the offer when it belongs to this placement and mission end and has shows left. The
	/// trigger is recorded when the pop-up opens, the show when the player accepts the video.
	/// </summary>
	public bool TryShow(CVAPlacementType type, MissionEndOptions endOption, MissionData mission)
	{
		if (this.PlacementType != type)
		{
			return false;
		}
		if (this.EndOption != MissionEndOptions.Both && this.EndOption != endOption)
		{
			return false;
		}
		StatsSave.Controller stats = Main.Instance.PlayerInfo.stats;
		if (this.maxShows > 0 && stats.GetCVAInfo(this.id).shown >= this.maxShows)
		{
			return false;
		}
		stats.RegisterCVATriggered(this.id);
		HdLocalizationManager loc = Singleton<HdLocalizationManager>.Instance;
		CVAInfoPopup.Open().Init(loc.Localize(this.title), loc.Localize(this.text), loc.Localize(this.itemName), loc.Localize(this.buttonText), loc.Localize(this.closeButtonText), loc.Localize(this.actionText), null, delegate
		{
			stats.RegisterCVAShown(this.id);
			App.Instance.WatchVideo(this);
		});
		return true;
	}
}
