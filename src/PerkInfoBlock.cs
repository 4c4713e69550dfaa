/*
 * Holds two label references and writes a perk's title and detail text into them.
 */
using UnityEngine;

public class PerkInfoBlock : MonoBehaviour {

    [SerializeField]
    private UILabel perkTitle;
    [SerializeField]
    private UILabel perkDetails;

    public void SetDetails(string title, string details) {
        perkTitle.text = title;
        perkDetails.text = details;
    }
}
