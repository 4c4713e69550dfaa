using UnityEngine;

/// <summary>
/// One reward bundle row; each count is applied only when greater than zero.
/// </summary>
public class RewardTableData : BaseDataWithDLC {
	public string		desc;			// description of the reward

	public int			mysteryBoxSpin;
	public string		mysteryBoxID;	// if this is specified, mystery box spin field will be ignored
		
	public int		medKit;			// how many medkit ? 0 if not specified
	public int			emp;			// how many emp ? 0 if not specified
	public int			grenade;		// how many grenade ? 0 if not specified
	public int			rocket;			// how many rocket ? 0 if not specified

	public int		softCurrency;	// how many soft currency ? 0 if not specified
	public int		hardCurrency;	// how many hard currency ? 0 if not specified
	public int		thirdCurrency;	// how many third (new) currency ? 0 if not specified

	public int		weaponParts;	// how many parts of the weapon below
	/// <summary>
	/// When set, TierSpenderData uses this id as a dictionary key with weaponParts as its count.
	/// </summary>
	public string	weaponID;		// weaponID in this version, music ID is also included in here
};
