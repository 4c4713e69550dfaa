/*
 * Plain data row for one tier: name, images, icons, rating, difficulty, special flag and base
 * power.
 */
using UnityEngine;

public class TierData : BaseData
{
	public string name;
	public string lockedImage;
	public float rating;
	public string difficulty;
	public bool isSpecial;
    public string vipIcon;
    public string pveIcon;
    public string weaponTrialsIcon;
    public string arnoldTrialsIcon;
    public int basePower;
}
