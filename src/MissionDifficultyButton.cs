/*
 * Difficulty choice button whose selected state swaps a selection sprite for a tile texture.
 */
using UnityEngine;

public class MissionDifficultyButton : UISimpleButton
{
    private UISprite _selection;
    private UITexture _tiles;

    protected override void Awake()
	{
        base.Awake();
        GetComponent(ref _selection, "Selection");
        GetComponent(ref _tiles, "Tiles");

        background.color = Main.Instance.Nui.colors.mainButtonNormal;
	}

	/// <summary>
	/// The selection sprite is resized with the button so the highlight covers it.
	/// </summary>
	public override void SetSize(float width, float height)
	{
        UIUtil.SetSize(_selection, width, height);

        base.SetSize(width, height);
	}

    /// <summary>
    /// The getter reads only the selection sprite's active flag.
    /// </summary>
    public bool selected
	{
		set
		{
            _selection.gameObject.SetActive(value);
            _tiles.gameObject.SetActive(!value);
		}
		get
		{
            return _selection.gameObject.activeSelf;
		}
	}
}
