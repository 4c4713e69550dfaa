/*
 * Plays a chain of cutscenes one after another, then calls a callback. LoadCutscene stores the
 * chain and calls PrepareCutscene. That method builds an AfterEffectAnimation and runs a chain of
 * async loads: data.xml, then ChannelEvents.xml, then the audio bundle. Each callback starts the
 * next step, and CutSceneAudioBundleLoaded either plays the animation or shows a play button.
 * While the animation plays, Update fires timed subtitle and sound events and keeps the frame in
 * step with the music. OnAnimationComplete tears the cutscene down and starts the next name in the
 * chain, or finishes the chain.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Zenmetor.SoundManager;
using Zenmetor.SoundManager.Internals;
using UnionAssets.FLE;
using UnityEngine;

public class CutsceneScreen : BaseHomeScreen
{
	public static CutsceneScreen Open()
	{
		return NUIWindow.Open<CutsceneScreen>();
	}

	protected override bool IsWithHomeOverlay()
	{
		return false;
	}

	/// <summary>
	/// Each frame during playback, fires every unexecuted channel event whose executeAtFrame is
	/// already behind the current frame. The check is strict, so an event at frame 10 fires once
	/// currentFrame reaches 11.
	/// </summary>
	private void Update()
	{
		if (!this.currentAnim || !this.IsPlaying()) return;

		foreach (CutsceneScreen.ChannelEvent current in this.channelEvents)
		{
			if (!current.executed && current.executeAtFrame < this.currentAnim.currentFrame)
			{
				CutsceneScreen.ChannelEvent.ChannelType type = current.type;
				// SUBTITLE shows text and BGM switches music. SFX and VO both play the named
				// effect at the screen's position. Any other type is only marked executed.
				if (type != CutsceneScreen.ChannelEvent.ChannelType.SUBTITLE)
				{
					if (type != CutsceneScreen.ChannelEvent.ChannelType.BGM)
					{
						if (type != CutsceneScreen.ChannelEvent.ChannelType.SFX)
						{
							if (type != CutsceneScreen.ChannelEvent.ChannelType.VO)
							{
								if (type == CutsceneScreen.ChannelEvent.ChannelType.CHANGE_TIME_SCALE)
								{
								}
							}
							else
							{
								ISoundEffect effect = global::Zenmetor.SoundManager.SoundManager.Instance.GetEffect(current.commonStr);
								if (effect != null)
								{
									effect.Play(base.transform.position);
									effect.Dispose();
								}
							}
						}
						else
						{
							ISoundEffect effect = global::Zenmetor.SoundManager.SoundManager.Instance.GetEffect(current.commonStr);
							if (effect != null)
							{
								effect.Play(base.transform.position);
								effect.Dispose();
							}
						}
					}
					else if (!string.IsNullOrEmpty(current.commonStr))
					{
						// Tells Home that cutscene music is playing and turns on the audio sync
						// step below. A BGM event with an empty name is marked executed and leaves
						// the music alone.
						App.Instance.StopMusic();
						App.Instance.PlayMusic(current.commonStr);
						if (Home.instance != null)
						{
							Home.instance._playingCutSceneMusic = true;
							Home.instance._musicIsPlaying = false;
						}
						this.bgmPlaying = true;
					}
				}
				else
				{
					UIAnimationUtil.StopAllUIAnimations(this.textAnimation);
					this.subtitlesText.text = Singleton<HdLocalizationManager>.Instance.Localize(current.commonStr);
					// The typing duration is 0.04 s per character, so a 50-character subtitle
					// types over 2 s.
					this.textAnimation.duration = (float)this.subtitlesText.text.Length * 0.04f;
					UIAnimationUtil.PlayAllUIAnimations(this.textAnimation);
				}
				current.executed = true;
			}
		}
		// Fired events are removed after the loop, because changing the list inside the foreach
		// would throw.
		this.channelEvents.RemoveAll((CutsceneScreen.ChannelEvent ce) => ce.executed == true);
		if (this.bgmPlaying)
		{
			SoundManagerImplementation soundManagerImplementation = global::Zenmetor.SoundManager.SoundManager.Instance as SoundManagerImplementation;
			float playingAudioClipTimeProgress = soundManagerImplementation.GetPlayingAudioClipTimeProgress();
			if (playingAudioClipTimeProgress > 0f)
			{
				// Compares animation progress, clamped to 1, with clip progress, both rounded to
				// one decimal. If they differ, the frame jumps to match the audio. Example: 300
				// frames at frame 120 gives 0.4, and audio at 0.53 rounds to 0.5. They differ, so
				// the frame becomes (int)(300*0.53) = 159.
				float num = (float)this.currentAnim.currentFrame / (float)this.currentAnim.totalFrames;
				float num2 = (float)Math.Round((double)Math.Min(num, 1f), 1);
				float num3 = (float)Math.Round((double)playingAudioClipTimeProgress, 1);
				if (num2 != num3)
				{
					this.currentAnim.currentFrame = (int)((float)this.currentAnim.totalFrames * playingAudioClipTimeProgress);
				}
			}
		}
	}

	protected override void OnActivate()
	{
		base.OnActivate();
		// Sets the static end-of-tutorial flag when the screen opens during the tutorial state
		// named FourthStateName. Only this line sets it, and this class never clears it.
		if (Main.Instance && Main.Instance.Tutorial && Main.Instance.Tutorial.state != null && Main.Instance.Tutorial.state.name == Tutorial.FourthStateName)
		{
			CutsceneScreen._isEndOfTutorial = true;
		}
		Util.SetParentAndReset(base.gameObject, Main.Instance.GetUIAnchorBySide(UIAnchor.Side.Center).gameObject);
		// Sizes the background at an aspect of 1.778 to the screen height, so a height of 1080
		// gives about 1920 x 1080. Screens wider than 2048 are sized by width instead.
		float num = 1.778f;
		UIUtil.SetSize(this.screenBG, UIUtil.ScreenHeight() * num, UIUtil.ScreenHeight());
		if (UIUtil.ScreenWidth() > 2048f)
		{
			UIUtil.SetSize(this.screenBG, UIUtil.ScreenWidth(), UIUtil.ScreenWidth() / num);
		}
		this.subtitleBar.SetActive(false);
		// These handlers are cleared again in OnDeactivate.
		this.playButton.onClick = new Action(this.Play);
		this.screenButton.onClick = new Action(this.OnScreenButtonPress);
		this.skipButton.onClick = new Action(this.OnStartOrSkipButtonPress);
	}

	protected override void OnDeactivate()
	{
		this.playButton.onClick = null;
		this.screenButton.onClick = null;
		this.skipButton.onClick = null;
		base.OnDeactivate();
	}

	/// <summary>
	/// Tears down the current animation, the pending events, both bundle handles, the subtitle and
	/// skip button, and the music. Each step is guarded, so it can run when nothing is loaded. It
	/// also nulls currentCutsceneName and cutscenePath.
	/// </summary>
	private void UnloadCurrentCutscene()
	{
		if (this.currentAnim)
		{
			this.currentAnim.Stop();
			UnityEngine.Object.Destroy(this.currentAnim.gameObject);
			this.channelEvents.Clear();
			this.currentAnim = null;
		}
		if (this.cutsceneHandle != null)
		{
			this.cutsceneHandle.Release();
			this.cutsceneHandle = null;
		}
		if (this.cutsceneAudioHandle != null)
		{
			this.cutsceneAudioHandle.Release();
			this.cutsceneAudioHandle = null;
		}
		this.subtitlesText.text = string.Empty;
		this.skipButton.gameObject.SetActive(false);
		UIAnimationUtil.StopAllUIAnimations(this.textAnimation);
		Main.GC();
		this.bgmPlaying = false;
		this.currentCutsceneName = null;
		this.cutscenePath = null;
		App.Instance.StopMusic();
		if (Home.instance != null)
		{
			Home.instance._playingCutSceneMusic = false;
		}
		Main.GC();
	}

	/// <summary>
	/// The list is kept by reference and consumed as cutscenes play. It must hold at least one
	/// name, or index 0 throws.
	/// </summary>
	public void LoadCutscene(List<string> cutsceneNames, Action _postAnimCallback)
	{
		this.custceneChain = cutsceneNames;
		this.postAnimCallback = _postAnimCallback;
		this.PrepareCutscene(this.custceneChain[0]);
	}
	
	private void PrepareCutscene(string cutsceneName)
	{
		// Drops the head of the chain before loading, so OnAnimationComplete moves on to the next
		// entry.
		this.custceneChain.Remove(cutsceneName);
		this.UnloadCurrentCutscene();
		string bookendsPath = Main.Instance.Settings.GetString("bookends_path").Value;
		string cutscenePath = bookendsPath + cutsceneName + "/";

		string owningBundle = BundleManager.Instance.GetOwningBundle(cutscenePath + "Data/data.xml");
		// If no bundle owns data.xml, this cutscene counts as complete, and the chain moves on or
		// ends.
		if (owningBundle == null)
		{
			HdDebug.Log("Cutscene Missing");
			this.OnAnimationComplete();
			return;
		}

		this.loadingProgressGO.SetActive(true);
		this.ScreenButtonEnable(false);
		UIUtil.SetActive(this.screenBG, true);
		UIUtil.SetActive(this.nameSprite, true);
		TweenAlpha.Begin(this.screenBG.gameObject, 0.01f, 1f);
		TweenAlpha.Begin(this.nameSprite.gameObject, 0.01f, 1f);
		this.subtitleBar.SetActive(false);
		this.cutscenePath = cutscenePath;
		this.currentCutsceneName = cutsceneName;
		this.pressToStart = false;
		this.failToLoadData = false;
		// Creates a new host object for the animation under the perspective camera, placed at the
		// top-left anchor with identity rotation and unit scale.
		GameObject gameObject = new GameObject();
		this.currentAnim = gameObject.AddComponent<AfterEffectAnimation>();
		this.currentAnim.transform.parent = this.prespectiveCamera.transform;
		this.currentAnim.transform.localPosition = this.cameraTopLeft.transform.localPosition;
		this.currentAnim.transform.localRotation = Quaternion.identity;
		this.currentAnim.transform.localScale = Vector3.one;
		// These events drive chaining and set failToLoadData.
		this.currentAnim.addEventListener("animation_complete", new EventHandlerFunction(this.OnAnimationComplete));
		this.currentAnim.addEventListener("animation_failedtoload", new EventHandlerFunction(this.OnAnimationFailedToLoad));
		this.cutsceneHandle = new BundleHandle("CutscenesBundleHandle");
		// First async step: data.xml, handled by OnDataLoaded.
		BundleManager.Instance.LoadAssetAsync(this.cutscenePath + "Data/data.xml", new BundleManager.LoadAssetCallback(this.OnDataLoaded), this.cutsceneHandle, BundleJob.AssetType.Config);
		if (CutsceneScreen.GetCutSceneSequenceNumber(cutsceneName) == 2)
		{
			GameAnalytics.LogTutorialStepCompleted(Tutorial.Step.LoadingScreen1);
		}
	}
	
	private void OnDataLoaded(object assetData, string assetPath)
	{
		if (assetData != null)
		{
			this.currentAnim.dataFile = (assetData as TextAsset);
		}
		// ChannelEvents.xml is optional. When it is missing, the next step is called directly with
		// null so loading carries on.
		string owningBundle = BundleManager.Instance.GetOwningBundle(this.cutscenePath + "Data/ChannelEvents.xml");
		if (owningBundle == null)
		{
			this.OnChannelDataLoaded(null, null);
		}
		else
		{
			BundleManager.Instance.LoadAssetAsync(this.cutscenePath + "Data/ChannelEvents.xml", new BundleManager.LoadAssetCallback(this.OnChannelDataLoaded), this.cutsceneHandle, BundleJob.AssetType.Config);
		}
	}
	
	private void OnChannelDataLoaded(object assetData, string assetPath)
	{
		if (assetData != null)
		{
			this.LoadChannelData(assetData as TextAsset);
		}
		// Builds the audio bundle name from the path. Slashes become underscores, the text is
		// lowercased, bundledata becomes audio, and trailing underscores are trimmed. Example:
		// "BundleData/Cut/Intro/" becomes "audio_cut_intro".
		string audioBundleName = this.cutscenePath.Replace("/", "_").ToLower();
		audioBundleName = audioBundleName.Replace("bundledata", "audio").TrimEnd(new char[]
		{
			'_'
		});
		string bundlePath = BundleManager.Instance.GetBundlePath(audioBundleName);
		// With no bundle path, loading goes on right away and no audio handle is created.
		if (!string.IsNullOrEmpty(bundlePath))
		{
			this.cutsceneAudioHandle = new BundleHandle(audioBundleName);
			BundleManager.Instance.LoadBundleAsync(audioBundleName, new BundleManager.LoadBundleCallback(this.CutSceneAudioBundleLoaded), this.cutsceneAudioHandle, BundleJob.AssetType.Audio);
		}
		else
		{
			this.CutSceneAudioBundleLoaded(audioBundleName);
		}
	}
	
	private void CutSceneAudioBundleLoaded(string name)
	{
		AudioListener component = Main.Instance.Nui.uiCamera.GetComponent<AudioListener>();
		if (component != null)
		{
			component.enabled = true;
		}
		// The animation takes its textures from the Textures folder and uses the same handle that
		// loaded data.xml. That handle is released once the animation data has been set up.
		this.currentAnim.imagesFolder = this.cutscenePath + "Textures/";
		this.currentAnim.bundleHandle = this.cutsceneHandle;
		this.currentAnim.Loop = false;
		this.currentAnim.PlayOnStart = false;
		this.currentAnim.OnAnimationDataChange();
		this.cutsceneHandle.Release();
		// If animation_failedtoload has set the flag, the cutscene is skipped as though it had
		// completed.
		if (this.failToLoadData)
		{
			this.OnAnimationComplete();
		}
		else
		{
			Transform[] componentsInChildren = this.currentAnim.GetComponentsInChildren<Transform>();
			foreach (Transform transform in componentsInChildren)
			{
				// Moves every transform in the animation hierarchy onto the Cutscenes layer.
				Util.SetLayer(transform.gameObject, LayerMask.NameToLayer("Cutscenes"));
			}
			this.loadingProgressGO.SetActive(false);
			// pressToStart comes from ChannelEvents.xml. When true the screen waits for the play
			// button, otherwise playback starts at once.
			if (this.pressToStart)
			{
				this.ShowPlayButton(true, false);
			}
			else
			{
				this.Play();
			}
		}
	}
	
	/// <summary>
	/// Resumes the downloads paused in Play and marks the cutscene as shown. Then it unloads and
	/// either prepares the next chained name, which loops back through the load steps, or clears
	/// the chain and calls the callback.
	/// </summary>
	public void OnAnimationComplete()
	{
		Singleton<CacheManager>.Instance.ResumeDownload();
		Main.Instance.PlayerInfo.missions.MarkCutsceneAsShown(this.currentCutsceneName);
		this.UnloadCurrentCutscene();
		if (this.custceneChain.Count > 0)
		{
			this.PrepareCutscene(this.custceneChain[0]);
		}
		else
		{
			this.custceneChain = null;
			if (this.postAnimCallback != null)
			{
				this.postAnimCallback();
			}
		}
	}
	
	public void OnAnimationFailedToLoad()
	{
		this.failToLoadData = true;
	}
	
	public void OnScreenButtonPress()
	{
		this.ShowSkipButton(true, false);
	}
	
	/// <summary>
	/// Logs the skip step for this cutscene's sequence number. Any number other than 1 to 3,
	/// including -1, logs SkipFirstCutscene. It then stops the animation and completes.
	/// </summary>
	public void OnStartOrSkipButtonPress()
	{
		int cutSceneSequenceNumber = CutsceneScreen.GetCutSceneSequenceNumber(this.currentCutsceneName);
		Tutorial.Step step = Tutorial.Step.SkipFirstCutscene;
		switch (cutSceneSequenceNumber)
		{
		case 1:
			step = Tutorial.Step.SkipFirstCutscene;
			break;
		case 2:
			step = Tutorial.Step.SkipSecondCutscene;
			break;
		case 3:
			step = Tutorial.Step.SkipFinalCutScene;
			break;
		}
		GameAnalytics.LogTutorialStepCompleted(step);
		this.currentAnim.Stop();
		this.OnAnimationComplete();
	}
	
	public bool IsPlaying()
	{
		return this.currentAnim && this.currentAnim.isPlaying;
	}
	
	/// <summary>
	/// Pauses downloads until OnAnimationComplete. It fades the background and name sprite out over
	/// 0.5 s, and when the background fade ends they are hidden and the subtitle bar is shown.
	/// </summary>
	private void Play()
	{
		Singleton<CacheManager>.Instance.PauseDownload();
		this.currentAnim.Play();
		TweenAlpha tweenAlpha = TweenAlpha.Begin(this.screenBG.gameObject, 0.5f, 0f);
		TweenAlpha.Begin(this.nameSprite.gameObject, 0.5f, 0f);
		tweenAlpha.onFinished = delegate(UITweener UITweener)
		{
			this.ScreenBGFadeFinish();
		};
		this.ShowPlayButton(false, false);
		this.ShowSkipButton(true, false);
		int cutSceneSequenceNumber = CutsceneScreen.GetCutSceneSequenceNumber(this.currentCutsceneName);
		if (cutSceneSequenceNumber == 1)
		{
			GameAnalytics.LogTutorialStepCompleted(Tutorial.Step.Cinematic1);
		}
		else if (cutSceneSequenceNumber == 2)
		{
			GameAnalytics.LogTutorialStepCompleted(Tutorial.Step.Cinematic2);
		}
		else if (cutSceneSequenceNumber == 3)
		{
			GameAnalytics.LogTutorialStepCompleted(Tutorial.Step.Cinematic3);
		}
	}
	
	private void ScreenBGFadeFinish()
	{
		UIUtil.SetActive(this.screenBG, false);
		UIUtil.SetActive(this.nameSprite, false);
		this.subtitleBar.SetActive(true);
	}

	private void LoadChannelData(TextAsset textAsset)
	{
		if (textAsset == null)
		{
			return;
		}
		HdXmlReader hdXmlReader = new HdXmlReader(textAsset, string.Empty);
		XmlDocument doc = hdXmlReader.GetDoc();
		XmlNode xmlNode = doc["channel_events"];
		// Reads only press_to_start and channel_event children. Missing attributes fall back to
		// type UNKNOWN via "na", frame -1 and text "na". A frame of -1 fires on the first Update
		// where currentFrame is 0 or more.
		for (XmlNode xmlNode2 = xmlNode.FirstChild; xmlNode2 != null; xmlNode2 = xmlNode2.NextSibling)
		{
			if (xmlNode2.Name == "press_to_start")
			{
				// An unparseable value leaves pressToStart false, because TryParse sets its out
				// value to false on failure.
				bool.TryParse(xmlNode2.InnerXml, out this.pressToStart);
			}
			if (xmlNode2.Name == "channel_event")
			{
				CutsceneScreen.ChannelEvent item = new CutsceneScreen.ChannelEvent
				{
					type = CutsceneScreen.ChannelEvent.StringToEnum(HdXmlUtils.GetString(xmlNode2, "type", "na")),
					executeAtFrame = HdXmlUtils.GetInt(xmlNode2, "executeAtFrame", -1),
					commonStr = HdXmlUtils.GetString(xmlNode2, "commonStr", "na")
				};
				this.channelEvents.Add(item);
			}
		}
	}
	
	public void ShowPlayButton(bool show, bool instant = false)
	{
		if (show)
		{
			int cutSceneSequenceNumber = CutsceneScreen.GetCutSceneSequenceNumber(this.currentCutsceneName);
			if (cutSceneSequenceNumber == 1)
			{
				GameAnalytics.LogTutorialStepCompleted(Tutorial.Step.TutorialStart);
			}
			
			this.playButton.gameObject.SetActive(true);
			// After fading in, the button pulses ping-pong between full and 0.25 alpha every 0.75
			// s.
			TweenAlpha tweenAlpha = TweenAlpha.Begin(this.playButton.gameObject, (!instant) ? 0.5f : 0.1f, 1f);
			tweenAlpha.onFinished = delegate(UITweener tweener)
			{
				TweenAlpha tweenAlpha2 = TweenAlpha.Begin(this.playButton.gameObject, 0.75f, 0.25f);
				tweenAlpha2.style = UITweener.Style.PingPong;
			};
		}
		else
		{
			TweenAlpha tweenAlpha = TweenAlpha.Begin(this.playButton.gameObject, (!instant) ? 0.5f : 0.1f, 0f);
			tweenAlpha.onFinished = delegate(UITweener UITweener)
			{
				this.playButton.gameObject.SetActive(false);
			};
		}
	}
	
	public void ShowSkipButton(bool show, bool instant = false)
	{
		if (show)
		{
			this.skipButton.gameObject.SetActive(true);
			TweenAlpha.Begin(this.skipButton.gameObject, (!instant) ? 1.5f : 0.1f, 1f);
		}
		else
		{
			TweenAlpha tweenAlpha = TweenAlpha.Begin(this.skipButton.gameObject, (!instant) ? 1.5f : 0.1f, 0f);
			UITweener.OnFinished onFinished = delegate(UITweener UITweener)
			{
				this.skipButton.gameObject.SetActive(false);
			};
			// An instant hide deactivates the button at once. Otherwise it is deactivated when the
			// fade ends.
			if (instant)
			{
				onFinished(null);
			}
			else
			{
				tweenAlpha.onFinished = onFinished;
			}
		}
	}
	
	private void ScreenButtonEnable(bool enable)
	{
		this.screenButton.gameObject.SetActive(enable);
	}
	
	/// <summary>
	/// Returns a 1-based position counted over the comma lists of each mission's preBookend and
	/// then postBookend, in the missions dictionary's enumeration order. Example: a first mission
	/// with pre "c1,c2" and post "c3" gives c3 the number 3. Returns -1 when the name is not found.
	/// </summary>
	private static int GetCutSceneSequenceNumber(string cutsceneName)
	{
		int num = 1;
		foreach (MissionData current in Main.Instance.Data.missions.Values)
		{
			if (!string.IsNullOrEmpty(current.preBookend))
			{
				string[] array = Util.Split(current.preBookend, new string[]
				{
					","
				});
				string[] array2 = array;
				for (int i = 0; i < array2.Length; i++)
				{
					string text = array2[i];
					if (text == cutsceneName)
					{
						return num;
					}
					num++;
				}
			}
			if (!string.IsNullOrEmpty(current.postBookend))
			{
				string[] array = Util.Split(current.postBookend, new string[]
				{
					","
				});
				string[] array3 = array;
				for (int j = 0; j < array3.Length; j++)
				{
					string text2 = array3[j];
					if (text2 == cutsceneName)
					{
						return num;
					}
					num++;
				}
			}
		}
		return -1;
	}
	
	/// <summary>
	/// Releases both handles in case the screen is destroyed partway through a load.
	/// </summary>
	private void OnDestroy()
	{
		if (this.cutsceneHandle != null)
		{
			this.cutsceneHandle.Release();
			this.cutsceneHandle = null;
		}
		if (this.cutsceneAudioHandle != null)
		{
			this.cutsceneAudioHandle.Release();
			this.cutsceneAudioHandle = null;
		}
		Main.GC();
	}

	private static bool _isEndOfTutorial;
	
	private List<CutsceneScreen.ChannelEvent> channelEvents = new List<CutsceneScreen.ChannelEvent>();
	
	private List<string> custceneChain;
	
	private AfterEffectAnimation currentAnim;
	
	private Action postAnimCallback;
	
	private bool failToLoadData;
	
	private bool pressToStart;
	
	private bool bgmPlaying;
	
	private string currentCutsceneName;
	
	private string cutscenePath;
	
	private BundleHandle cutsceneHandle;
	
	private BundleHandle cutsceneAudioHandle;
	
	public UISprite screenBG;
	
	public UISprite nameSprite;
	
	public GameObject subtitleBar;
	
	public GameObject cameraTopLeft;
	
	public Camera prespectiveCamera;
	
	public UILabel subtitlesText;
	
	public UISimpleButton screenButton;
	
	public UISimpleButton skipButton;
	
	public UISimpleButton playButton;
	
	public UIAnimationTypingText textAnimation;
	
	public GameObject loadingProgressGO;
	
	public static bool isEndOfTutorial
	{
		get
		{
			return CutsceneScreen._isEndOfTutorial;
		}
	}
	
	/// <summary>
	/// One timed cue from ChannelEvents.xml. executed marks it as fired so Update can remove it.
	/// </summary>
	private class ChannelEvent
	{
		public enum ChannelType
		{
			SUBTITLE,
			BGM,
			SFX,
			VO,
			CHANGE_TIME_SCALE,
			UNKNOWN
		}
		
		public CutsceneScreen.ChannelEvent.ChannelType type = CutsceneScreen.ChannelEvent.ChannelType.UNKNOWN;
		
		public int executeAtFrame = -1;
		
		public string commonStr = string.Empty;
		
		public bool executed;
		
		/// <summary>
		/// Matches exactly and is case-sensitive. Any other string, including "na", maps to
		/// UNKNOWN.
		/// </summary>
		public static CutsceneScreen.ChannelEvent.ChannelType StringToEnum(string _enumStr)
		{
			switch (_enumStr)
			{
			case "SUBTITLE":
				return ChannelEvent.ChannelType.SUBTITLE;
			case "BGM":
				return ChannelEvent.ChannelType.BGM;
			case "SFX":
				return ChannelEvent.ChannelType.SFX;
			case "VO":
				return ChannelEvent.ChannelType.VO;
			case "CHANGE_TIME_SCALE":
				return ChannelEvent.ChannelType.CHANGE_TIME_SCALE;
			}
			return CutsceneScreen.ChannelEvent.ChannelType.UNKNOWN;
		}
	}
}
