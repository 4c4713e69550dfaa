/*
 * Loading-screen view that sizes its background to the screen, shows progress on a slider, and
 * shows either an asset-validation status line or rotating localized tips. RefreshData reads the
 * validator state: while checking or downloading, it writes status and detail text and zeroes the
 * tip timer. Otherwise it calls SetRandomFlavourText, which counts the timer down and, when it
 * reaches zero, shows a random tip and removes it from the list. Once the list is empty, it is
 * reloaded from settings, so each tip shows once per cycle.
 */
using UnityEngine;
using System.Collections.Generic;
using Zenmetor.Localization;

public class LoadingScreen_GUI : MonoBehaviour
{
	public UILabel mLoadingText;
	public UISprite mBackground;
	public GameObject mTextObjects;
	public UISprite mRotateCircle;
	public UIAnimationTypingText textAnimation;
	private List<string> mFlavourTextList;
	private string mFlavourMessage;
	private string mStatusMessage;
	private float mFlavourTextTimer = 0f;
	public float mFlavourTextTime = 5f;
	public UISlider mProgressBar;
		
	private void Awake()
	{
		mStatusMessage = string.Empty;
		mFlavourMessage = string.Empty;
		mLoadingText.text = string.Empty;
		
		float bgRatio = 1.778f; //16:9		
		// Fits the height at 16:9; for example, a 1536-pixel height gives a width of about 2731.
		UIUtil.SetSize(mBackground, UIUtil.ScreenHeight()* bgRatio, UIUtil.ScreenHeight());
		
		if (UIUtil.ScreenWidth() > 2048f) // on wider devices, such as iPad, the bg texture would end before the screen edge
        {
			UIUtil.SetSize(mBackground, UIUtil.ScreenWidth(), UIUtil.ScreenWidth()/bgRatio);
        }
		
		mFlavourTextList = new List<string>();
		
		LoadFlavourTexts();
	}
	
	private void LoadFlavourTexts()
	{
		// Without settings the list stays empty, and SetRandomFlavourText retries the load later.
		if (Main.Instance.Settings == null)
		{
			return;
		}
		
		// A missing count leaves the list unchanged; a count of N loads keys loc_flavour_text_1
		// through loc_flavour_text_N.
		HdSettingsInt res = Main.Instance.Settings.GetInt("flavour_text_count");
		
		if (res != null)
		{
			int flavourTextCount = res.Value;
			mFlavourTextList.Clear();
			
			for(int index = 1; index <= flavourTextCount; index++)
			{
				mFlavourTextList.Add(Singleton<HdLocalizationManager>.Instance.Localize("loc_flavour_text_" + index));
			}
		}
	}
	
	// Set it here again to reset the flavour text timer and show the text as soon as we open the screen
	private void OnEnable()
	{
        mFlavourTextTimer = 0f;
	}
	


	/// <summary>
	/// SetLoadingValue
	/// </summary>
	public void SetLoadingValue( float val )
	{
		if ( mProgressBar != null )
		{
			mProgressBar.sliderValue = val;
		}
	}


    public void RefreshData()
    {
		if(Singleton<AssetValidator>.Instance.State == AssetValidator.eState.Checking)
		{
			mStatusMessage = Singleton<HdLocalizationManager>.Instance.Localize("loc_checking");
			mFlavourMessage = Singleton<HdLocalizationManager>.Instance.Localize("loc_updates");
			mFlavourTextTimer = 0f;

			SetUpdateText(mStatusMessage, mFlavourMessage, false);
		}
		else if(Singleton<AssetValidator>.Instance.State == AssetValidator.eState.Downloading)
		{
			mStatusMessage = Singleton<HdLocalizationManager>.Instance.Localize("downloading");
			mFlavourMessage = Singleton<AssetValidator>.Instance.GetDownloadStatusString();
			mFlavourTextTimer = 0f;

			SetUpdateText(mStatusMessage, mFlavourMessage, false);
		}
		else
		{
			SetUpdateText(mStatusMessage, mFlavourMessage, true);
		}
    }
	
	public void SetUpdateText(string statusText,string flavourText, bool showTips)
	{
		if(showTips)
		{
			SetRandomFlavourText();
		}else
		{
			// Joins the status and detail text with a space.
			mLoadingText.text = string.Format("{0} {1}", statusText, flavourText);	
		}
	}
	
	private void SetRandomFlavourText()
	{
		// The timer counts down only when this method is called, by the frame time of each call.
		mFlavourTextTimer -= Time.deltaTime;
		if (mFlavourTextTimer <= 0f)
		{
			// Regenerate
			if(mFlavourTextList.Count <= 0)
			{
				// The reloaded list is shown on a later call, since the timer is still at or below
				// zero.
				LoadFlavourTexts();
			}
			else
			{
				// Change the text
				int randomFlavourIndex = Random.Range(0, mFlavourTextList.Count);
				mLoadingText.text = mFlavourTextList[randomFlavourIndex];
				
				// Resent the timer
				mFlavourTextTimer = mFlavourTextTime;		
				// Removing the shown tip prevents repeats until the list runs out and is reloaded.
				mFlavourTextList.RemoveAt(randomFlavourIndex);		
			}
		}		
	}
}
