/*
 * Perk list popup: each AddPerkDetails call clones a template block, fills its title and details,
 * parents it under the grid and re-lays out the grid. Disabling the popup clears the grid and
 * destroys the popup object.
 */
using UnityEngine;

/// <summary>
/// Script for Resistance Base Perk Popup.
/// </summary>
public class ResistanceBasePerkPopup : NUIPopup {

    [SerializeField]
    private UISimpleButton closeButton;
    [SerializeField]
    private UIGrid perksGrid;
    [SerializeField]
    private GameObject perkInfoBlock;
    [SerializeField]
    private UIDraggablePanel draggablePanel;

    private PerkInfoBlock _perkInfoBlockScript;
    private GameObject _perkInfoInstance;
    private Vector3  defaultPos = new Vector3(0f, 0f, -6f);

    public static ResistanceBasePerkPopup Open()
    {
        return NUIWindow.Open<ResistanceBasePerkPopup>();
    }

    void Awake()
    {
        closeButton.onClick = Close;
    }

    public void AddPerkDetails(string title, string details)
    {
        _perkInfoInstance = Instantiate(perkInfoBlock) as GameObject;
        _perkInfoInstance.SetActive(true);
        _perkInfoBlockScript = _perkInfoInstance.GetComponent<PerkInfoBlock>();
        _perkInfoBlockScript.SetDetails(title, details);
        // Reparenting keeps the world transform, so scale and position are reset to local values
        // before the grid repositions the block.
        _perkInfoInstance.transform.parent = perksGrid.transform;
        _perkInfoInstance.transform.localScale = Vector3.one;
        _perkInfoInstance.transform.localPosition = defaultPos;
        perksGrid.Reposition();
    }

    void OnDisable()
    {
        // Because the popup destroys itself on disable, each Open builds a new one.
        perksGrid.DestoryChildren();
        Destroy(this.gameObject);

    }
}
