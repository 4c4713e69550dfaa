/*
 * Shows an item offer with a negative button that only closes and a positive button that runs the
 * given action and then closes. Init fills the title, text and buttons. SetTierAndName then lays
 * out the tier icon or mini texture beside the name. If an image path is given, the item image is
 * loaded and cropped.
 */
using UnityEngine;

public class EnoughCurrencyPopup : NUIPopup
{
	public UIPopupTitle Title;
	public UILabel TextLabel;
	public UIMainButton Button1;
	public UIMainButton Button2;
	public UITexture ItemTexture;
    public UITexture ItemMiniTexture;
	public UISprite TierIcon;
	public UILabel NameLabel;

	public static EnoughCurrencyPopup Open()
	{
		return NUIWindow.Open<EnoughCurrencyPopup>();
	}

	private void Awake()
	{
		Button1.pressSound = "generic_button_tap";
		Button2.pressSound = "generic_button_tap";
	}

	public void Init(string title, string text, string imagePath, int tier, Texture miniTexture, string itemText, System.Action positiveAction, string buttonText1, string buttonText2)
	{
		Title.SetText(title);
		TextLabel.text = text;
		
		Button1.gameObject.SetActive(!string.IsNullOrEmpty(buttonText1));
		if(Button1.gameObject.activeSelf)
		{
			Button1.SetText(buttonText1);
			Button1.SetStyle(UIMainButton.Style.Negative);
			Button1.onClick = () => Close();
		}

        Button2.gameObject.SetActive(!string.IsNullOrEmpty(buttonText2));
        if (Button2.gameObject.activeSelf)
        {
            Button2.SetText(buttonText2);
            Button2.SetStyle(UIMainButton.Style.Positive);
            Button2.onClick = positiveAction;
            Button2.onClick += () => Close();
            if (Button1 != null) {
                Button2.SinchronizeTextSizes (Button1);
            }
        }

        SetTierAndName(tier, itemText, miniTexture);

		ItemTexture.gameObject.SetActive(!string.IsNullOrEmpty(imagePath));
		if(!string.IsNullOrEmpty(imagePath))
		{
			UIUtil.SetTexture(ItemTexture, imagePath);

            //To fit the "cut off" Robonic Eye image. 
            float percentOfTextureDisplayed = .8f;
            // The rect keeps the texture's top 80% (v from 0.2 to 1), and the height is set to 0.8
            // of the width; for example, 300 wide gives 240 high.
            ItemTexture.uvRect = new Rect(0, 1 - percentOfTextureDisplayed, 1, percentOfTextureDisplayed);
            UIUtil.SetHeight(ItemTexture, UIUtil.GetWidth(ItemTexture) * percentOfTextureDisplayed);
		}
	}

    public void SetTierAndName(int tier, string nameItem, Texture miniTexture)
    {
        TierIcon.gameObject.SetActive(tier >= 0);
        // A tier of 0 or more shows the tier icon; the mini texture shows only when there is no
        // tier and a texture is given.
        ItemMiniTexture.gameObject.SetActive (tier < 0 && miniTexture != null);
        UIUtil.SetupTierIcon(TierIcon, tier);
        UIUtil.SetTexture(ItemMiniTexture, miniTexture);
        NameLabel.text = nameItem;

        if (tier >= 0 || miniTexture != null) {
            float width;
            Vector2 tSize = UIUtil.GetTextSize (NameLabel);
            // Width is the text width plus a 20 gap plus the visible icon's width. Both icons go
            // to -width/2 and the label to +width/2. For example, text 200 and icon 60 give 280,
            // so the icons sit at -140 and the label at 140.
            width = tSize.x + 20 + ((tier < 0) ? UIUtil.GetWidth (ItemMiniTexture) : UIUtil.GetWidth (TierIcon));
            Util.SetLocalX (TierIcon.cachedTransform, -width / 2);
            Util.SetLocalX (ItemMiniTexture.cachedTransform, -width / 2);
            Util.SetLocalX (NameLabel.cachedTransform, width / 2 );
        }
        //If we don't have an item image, then position the text to the center 
        else {
            Util.SetLocalX (NameLabel.cachedTransform, UIUtil.GetTextSize (NameLabel).x / 2);
        }
    }
}
