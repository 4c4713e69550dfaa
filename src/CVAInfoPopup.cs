/*
 * Shows a titled message with an optional item image, an optional OK action and an optional close
 * button, then plays a tap sound on closing and may fire onVideoDone. Init picks the variant:
 * without an OK callback it is an information popup, and the close button appears only when it is
 * given text.
 */
using System;
using Zenmetor.SoundManager;
using UnityEngine;

public class CVAInfoPopup : NUIPopup
{
	private bool m_InfoPopup;

	private bool m_isClosedFromOkBtn;

	public UILabel m_toptext;

	public UILabel m_ActionText;

	public UILabel m_ItemName;

	public UILabel m_title;

	public UILabel m_ButtonText;

	public UIMainButton m_closeButton;

	public UIMainButton m_OkButton;

	public UITexture m_itemTexture;

	public Transform m_ItemImage;

	public static CVAInfoPopup Open()
	{
		return Open<CVAInfoPopup>("CVAInfoPopupNew");
	}

	public void Init(string titletext, string toptext, string itemName, string buttonText, string closeButtonText, string actionText, Texture2D image, Action onOkButtonClicked)
	{
		m_toptext.text = toptext;
		m_title.text = titletext;
		m_ButtonText.text = buttonText;
		m_ActionText.text = actionText;
		m_ItemName.text = itemName;
		if (onOkButtonClicked != null)
		{
			m_OkButton.gameObject.SetActive(true);
			m_OkButton.onClick = onOkButtonClicked;
			m_OkButton.SetText(buttonText);
			m_InfoPopup = false;
		}
		else
		{
			m_OkButton.gameObject.SetActive(false);
			m_InfoPopup = true;
		}
		if (!string.IsNullOrEmpty(closeButtonText))
		{
			m_closeButton.SetText(closeButtonText);
			m_closeButton.gameObject.SetActive(true);
		}
		else
		{
			m_closeButton.gameObject.SetActive(false);
		}
		m_closeButton.onClick = OnClosed;
		// Appending means the caller's callback runs before the popup closes.
		m_OkButton.onClick += CloseWindow;
		if (image != null)
		{
			m_ItemImage.gameObject.SetActive(true);
			UIUtil.SetTexture(m_itemTexture, image);
			m_itemTexture.MakePixelPerfect();
		}
		else
		{
			m_ItemImage.gameObject.SetActive(false);
		}
	}

	public void CloseWindow()
	{
		m_isClosedFromOkBtn = true;
		OnClosed();
	}

	public void OnClosed()
	{
		using (ISoundEffect soundEffect = SoundManager.Instance.GetEffect("generic_button_tap"))
		{
			if (soundEffect != null)
			{
				soundEffect.Play();
			}
		}
		// Leaving through the close button, or any close of the information variant, fires
		// onVideoDone here, once; the OK button of an offer does not.
		if (!m_isClosedFromOkBtn || m_InfoPopup)
		{
			Main.Instance.Events.onVideoDone.Invoke();
		}
		m_isClosedFromOkBtn = false;
		Close();
		// Clearing both handlers keeps a reused popup from running the previous callback or
		// stacking CloseWindow again on the next Init.
		m_OkButton.onClick = null;
		m_closeButton.onClick = null;
	}
}
