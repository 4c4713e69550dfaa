/*
 * Fills a UI plate with one weapon's details, looked up from the shop data by weapon id: its name,
 * attack power against its maximum, range icon, background, texture and star rating. SetItem hides
 * the plate first and shows it again only after every field is set. An empty id, a missing shop
 * item or missing weapon data therefore leaves it hidden. OverrideStarRatingIcon redraws the stars
 * for the weapon kept by the last SetItem, so it must follow a SetItem call that found an item.
 */
using UnityEngine;

public class LeaderboardWeaponPlate : MonoBehaviour
{
    [SerializeField]
    private UILabel mName;
    [SerializeField]
    private UILabel mPower;
    [SerializeField]
    private UILabel mPowerMax;
    [SerializeField]
    private UITexture mTexture;
    [SerializeField]
    private GameObject mWeaponTextureParent;
    [SerializeField]
    private GameObject mStarRating;
    [SerializeField]
    private UISprite mIcon;
    [SerializeField]
    private GameObject mBackPanelNormal;
    [SerializeField]
    private GameObject mBackPanelPlasma;

    private WeaponShopItem item;

    void ClearUI()
    {
        // Both backgrounds are turned off so that only the one chosen by the next successful
        // SetItem is active.
        gameObject.SetActive(false);

        if (mBackPanelNormal != null)
            mBackPanelNormal.SetActive(false);
        if (mBackPanelPlasma != null)
            mBackPanelPlasma.SetActive(false);
    }

    public void SetItem(string weaponItemId)
    {
        ClearUI();

        if (!string.IsNullOrEmpty(weaponItemId))
        {
            item = Main.Instance.ShopData.GetWeaponShopItemByWeapon(weaponItemId);
            if (item == null)
                return;
                            
            WeaponData weaponData = item.GetWeaponData();
            if (weaponData == null)
                return;

            mName.text = item.name;
            mPower.text = item.attackPower.ToString();
            mPowerMax.text = " /" + item.powerMax.ToString();

            // The short-range icon stays as the default when the range matches none of the three
            // cases.
            string imageName = "mission_shot_gun";
            WeaponData.RangeType range = weaponData.GetRange();
            if (range == WeaponData.RangeType.Short)
            {
                imageName = "mission_shot_gun";
            }
            else if (range == WeaponData.RangeType.Medium)
            {
                imageName = "mission_mid_gun";
            }
            else if (range == WeaponData.RangeType.Long)
            {
                imageName = "mission_long_gun";
            }

            mIcon.spriteName = imageName;
            mIcon.MakePixelPerfect();

            // PLM and PLP ammunition selects the plasma background and the alternate star style;
            // any other ammunition uses the normal background.
            bool isMachinaWeapon = weaponData.ammunition == WeaponData.AmmoType.PLM || weaponData.ammunition == WeaponData.AmmoType.PLP;
            if (mBackPanelPlasma != null && mBackPanelNormal != null)
            {
                if (isMachinaWeapon == true)
                {
                    mBackPanelPlasma.SetActive(true);
                }
                else
                {
                    mBackPanelNormal.SetActive(true);
                }
            }

            ItemTextureDownload.SetTexture( item, mTexture, Util.GetParent( mTexture.gameObject ), false, string.Empty );

            StarRatingScript starRatingScript = mStarRating.GetComponent<StarRatingScript>();
            float stars;
            if (starRatingScript != null)
            {
                stars = weaponData.stars;
                // Stars are hidden for a rating of 0 or less.
                starRatingScript.gameObject.SetActive(stars > 0f);
                starRatingScript.SetStarRating(isMachinaWeapon, stars, false);
            }

            gameObject.SetActive(true);
        }
    }

    public void OverrideStarRatingIcon(bool isGold)
    {
        StarRatingScript starRatingScript = mStarRating.GetComponent<StarRatingScript>();
        WeaponData weaponData = item.GetWeaponData();
        if (starRatingScript != null)
        {
            // Same star rule as in SetItem, with the caller choosing the star style instead of the
            // ammunition type.
            float stars = weaponData.stars;
            starRatingScript.gameObject.SetActive(stars > 0f);
            starRatingScript.SetStarRating(isGold, stars, false);
        }
    }
}
