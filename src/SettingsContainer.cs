/*
 * Builds the pause or settings panel inside a PausePopup. In a game scene it attaches the pause
 * prefab with objectives, resume and quit; otherwise it attaches the settings prefab with
 * notification, Facebook login and purchase-restore controls. Both variants get sound, music and
 * sensitivity sliders that write through getter/setter pairs as they move. Save, cancel and
 * activate work is collected in three delegate chains that the setup methods append to;
 * deactivation runs the save chain, which ends by persisting the settings object. Purchase restore
 * coordinates a progress popup, a timeout coroutine and the store callback, and whichever of the
 * last two finishes first wins.
 */
using UnityEngine;
using System.Collections;

public class SettingsContainer : PausePopupContainer {
    private const float textPosX = -15f; // Matches the anchor point of the slider text

    /// <summary>
    /// _elementsLayout is the grid that AddSlider and AddToggle place rows into, and _settingsCount
    /// names and indexes those rows.
    /// </summary>
    private UIGridLayout _elementsLayout;
    private UIPanel mSettingsMenu;
    private UILabel mMenuTitle;
    private UILabel mObjectiveTitle;
    private UILabel mObjective1Text;
    private UILabel mObjective2Text;
    private UnityEngine.Transform mObjective2;
    private UIMainButton mResume;
    private UIMainButton mQuit;
    /// <summary>
    /// mTitle, mSlider and mToggle are reused by every SetSlider and SetToggle call, so they hold
    /// only the last control set up.
    /// </summary>
    private UILabel mTitle;
    private UISimpleSlider mSlider;
    private UISettingsToggle mToggle;
    private int _settingsCount;

    /// <summary>
    /// They start as no-op lambdas, so += can append to them and the chains can be invoked without
    /// null checks.
    /// </summary>
    private System.Action _onActivate = () => { };
    private System.Action _onSave = () => { };
    private System.Action _onCancel = () => { };

    private UISimpleButton mFbLoginButton;

    private UIMainButton mIapRestoreButton;
    /// <summary>
    /// Set only when a restore succeeded and returned items; it is checked on deactivate to refresh
    /// costume details.
    /// </summary>
    private bool mItemsRestored;
    /// <summary>
    /// _restoringPopup and _restoreTimeoutCoroutine live while a restore is in flight; the store
    /// callback and the timeout each clear both, whichever runs first.
    /// </summary>
    private IAPRestorePopup _restoringPopup;
    private UnityEngine.Coroutine _restoreTimeoutCoroutine;

    /// <summary>
    /// inGame picks the prefab and decides which controls are built; width and height are the space
    /// the parent window provides.
    /// </summary>
    public override void Init(PausePopup parentWindow, float width, float height) {
        bool inGame = SceneLoader.IsGameScene();
        bool tutorialRunning = Tutorial.IsRunning();
        // The quit button is hidden while a tutorial runs.
        bool showQuitButton = !tutorialRunning;

        if (inGame) {
            mSettingsMenu = AttachPrefab<UIPanel>("PauseScreen", cachedTransform);

            Util.GetComponent(mSettingsMenu, ref mMenuTitle, "Left/Title");
            Util.GetComponent(mSettingsMenu, ref mObjectiveTitle, "Left/Objective");
            Util.GetComponent(mSettingsMenu, ref mObjective1Text, "Left/ObjectiveList/Objective1/Data");
            Util.GetComponent(mSettingsMenu, ref mObjective2Text, "Left/ObjectiveList/Objective2/Data");
            Util.GetComponent(mSettingsMenu, ref mObjective2, "Left/ObjectiveList/Objective2");
            Util.GetComponent(mSettingsMenu, ref mResume, "Right/ResumeButton");
            Util.GetComponent(mSettingsMenu, ref mQuit, "Right/QuitButton");

            mMenuTitle.text = Singleton<HdLocalizationManager>.Instance.Localize("loc_pause");
            mObjectiveTitle.text = Singleton<HdLocalizationManager>.Instance.Localize("loc_objectives");
            string objective1 = Singleton<HdLocalizationManager>.Instance.Localize(Singleton<MissionManager>.Instance.CurrentMissionData.Objective1);
            string objective2 = Singleton<HdLocalizationManager>.Instance.Localize(Singleton<MissionManager>.Instance.CurrentMissionData.Objective2);

            mObjective1Text.text = objective1;
            // An empty localized second objective hides its whole row instead of showing a blank
            // line.
            if (string.IsNullOrEmpty(objective2)) {
                mObjective2.gameObject.SetActive(false);
            } else {
                mObjective2.gameObject.SetActive(true);
                mObjective2Text.text = objective2;
            }

            mQuit.gameObject.SetActive(showQuitButton);
            if (showQuitButton) {
                string strQuitMsgBody;
                // PvE event missions get their own body text for the quit confirmation; the title
                // and buttons are shared.
                if (Singleton<MissionManager>.Instance.CurrentMissionData.GetMissionClass() == MissionData.MissionClass.PVEEvent) {
                    strQuitMsgBody = Singleton<HdLocalizationManager>.Instance.Localize("loc_pve_quit_mission_body");
                } else {
                    strQuitMsgBody = Singleton<HdLocalizationManager>.Instance.Localize("loc_popup_quit_mission_body");
                }
                SetButton(mQuit, Singleton<HdLocalizationManager>.Instance.Localize("loc_button_quit_mission"),
                    UIMainButton.Style.Negative,
                    () => {
                        // Quitting asks for confirmation: No only dismisses, while Yes closes the
                        // pause window, quits the mission at once and closes the objective popup.
                        InfoPopup p = InfoPopup.Open();
                        p.Init(Singleton<HdLocalizationManager>.Instance.Localize("loc_popup_quit_mission_title"),
                            strQuitMsgBody);
                        p.AddButton(Singleton<HdLocalizationManager>.Instance.Localize("loc_button_no"),
                            UIMainButton.Style.Negative);
                        p.AddButton(Singleton<HdLocalizationManager>.Instance.Localize("loc_button_yes"),
                            UIMainButton.Style.Positive,
                            () => {
                                parentWindow.Close();
                                Scene.Mission.QuitMissionImmediately();
                                Main.Instance.Nui.CloseObjectivePopup();
                            });
                    });
            }

            SetButton(mResume, Singleton<HdLocalizationManager>.Instance.Localize("loc_button_resume"), UIMainButton.Style.Positive, () => { parentWindow.Close(); });

            // Sound is paused when the pause screen opens and resumed only through the resume
            // button; both calls are passed 0.2.
            Zenmetor.SoundManager.SoundManager.Instance.PauseSoundSystem(0.2f);
            // SetButton assigns onClick outright, so this handler is appended only after it; added
            // earlier, it would be overwritten.
            mResume.onClick += () => {
                Zenmetor.SoundManager.SoundManager.Instance.ResumeSoundSystem(0.2f);
            };
        } else {
            mSettingsMenu = AttachPrefab<UIPanel>("SettingsScreen", cachedTransform);
        }


        // create a label for the settings screen
        _elementsLayout = AttachElement<UIGridLayout>(null, cachedTransform);
        // In game the grid is 250 units shorter and raised by 100; for example, a height of 600
        // gives 350, while out of game the grid keeps 600 at y 0.
        _elementsLayout.Height = height - (inGame ? 250 : 0);
        Util.SetLocal(_elementsLayout.cachedTransform, 0, inGame ? 100 : 0, 0);
        SetZOrder(_elementsLayout, -1);

        // The volume sliders show the stored value raised to 0.4 and store the slider value raised
        // to 2.5, and these are inverses. A stored 0.25 shows as about 0.574, and a slider at 0.5
        // stores about 0.177, so the low end of the slider changes volume in small steps.
        System.Func<float> soundGetter = () => { return Mathf.Pow((float) Main.Instance.RobocopSettings.SoundVolume, 0.4f); };
        System.Func<float, float> soundSetter = (val) => { Main.Instance.RobocopSettings.SoundVolume = Mathf.Pow(val, 2.5f); return val; };

        System.Func<float> musicGetter = () => { return Mathf.Pow((float) Main.Instance.RobocopSettings.MusicVolume, 0.4f); };
        System.Func<float, float> musicSetter = (val) => { Main.Instance.RobocopSettings.MusicVolume = Mathf.Pow(val, 2.5f); return val; };

        // Sensitivity is shown at half its stored value and doubled on write, so a stored 2 shows
        // as 1 and a slider at 0.8 stores 1.6.
        System.Func<float> sensitivityGetter = () => { return (float) Main.Instance.RobocopSettings.Sensitivity / 2f; };
        System.Func<float, float> sensitivitySetter = (val) => { Main.Instance.RobocopSettings.Sensitivity = val * 2f; return val; };

        // The slider paths differ because the two prefabs nest their controls under different
        // parents.
        if (inGame) {
            SetSlider("Left/Sound", Singleton<HdLocalizationManager>.Instance.Localize("loc_option_sound"), soundGetter, soundSetter, "generic_button_tap");
            SetSlider("Left/Music", Singleton<HdLocalizationManager>.Instance.Localize("loc_option_music"), musicGetter, musicSetter, "generic_button_tap");
            SetSlider("Left/Sensitivity", Singleton<HdLocalizationManager>.Instance.Localize("loc_option_sensitivity"), sensitivityGetter, sensitivitySetter, "generic_button_tap");
        } else {
            SetSlider("Top/Menu/Sound", Singleton<HdLocalizationManager>.Instance.Localize("loc_option_sound"), soundGetter, soundSetter, "generic_button_tap");
            SetSlider("Top/Menu/Music", Singleton<HdLocalizationManager>.Instance.Localize("loc_option_music"), musicGetter, musicSetter, "generic_button_tap");
            SetSlider("Top/Menu/Sensitivity", Singleton<HdLocalizationManager>.Instance.Localize("loc_option_sensitivity"), sensitivityGetter, sensitivitySetter,
                "generic_button_tap");

            // The notification toggle exists only on the settings screen, and its value is written
            // through the save chain, not live.
            SetToggle("Top/Menu/SettingToggle", Singleton<HdLocalizationManager>.Instance.Localize("loc_option_notifications"), () => Main.Instance.GetNotificationSetting(), (val) => { Main.Instance.OnNotificationChanged(val); });

            mFbLoginButton = Util.FindChildInHierarchy(mSettingsMenu, "Top/Menu/FbLoginButton").GetComponent<UISimpleButton>();
            // The login button is shown only when the Facebook plugin is enabled; otherwise it is
            // hidden and gets no handler.
            bool fbEnabled = Singleton<PluginManager>.Instance.Facebook.Enabled;
            mFbLoginButton.gameObject.SetActive(fbEnabled);

            if (fbEnabled) {
                UpdateFbLoginButtonState();
                mFbLoginButton.onClick = OnFbLoginButtonClicked;
            }

            mIapRestoreButton = Util.FindChildInHierarchy(mSettingsMenu, "Top/Menu/IapRestoreButton").GetComponent<UIMainButton>();
            // A restore that succeeded earlier is recorded in player stats, so the button stays
            // disabled across openings.
            if (Main.Instance.PlayerInfo.stats.IapItemsRestored) {
                // disable the button if items already restored
                mIapRestoreButton.isDisabled = true;
            } else {
                mIapRestoreButton.isDisabled = false;
                mIapRestoreButton.onClick = OnIapRestoreButtonClicked;
            }
            // Reset in this branch so that costume details reload only for a restore done during
            // this opening.
            mItemsRestored = false;
        }

        // Appended last, so the toggle setters already in the chain run before the settings are
        // persisted.
        _onSave += () => { Main.Instance.RobocopSettings.Save(); };
    }

    /**
     * Callback when deactivated.
     */
    protected override void OnDeactivate() {
        base.OnDeactivate();

        // save on close
        _onSave();

        // The refresh is skipped in game scenes, on other screens, and when nothing was restored.
        bool inGame = SceneLoader.IsGameScene();
        NUIScreen screen = Main.Instance.Nui.screen;
        if (!inGame && mItemsRestored && screen != null && screen is HomeScreen) {
            // Need to reload costume details if costumes were unlocked by restoring IAPs,
            // so that costume details are displayed even before the costumes are used.
            HomeScreen homeScreen = (screen as HomeScreen);
            homeScreen.UpdateCostumeDetails();
        }
    }

    /// <summary>
    /// Finds the Title label and the SettingSlider under the given path, sets the label, then wires
    /// the slider so each change writes straight to the setting through valueSetter before showing
    /// the current value. The handler captures valueSetter rather than mSlider, so earlier sliders
    /// keep working after the field moves on to the next slider.
    /// </summary>
    private void SetSlider(string sliderPath, string title, System.Func<float> valueGetter, System.Func<float, float> valueSetter, string soundName) {
        string path = sliderPath + "/Title";
        Util.GetComponent(mSettingsMenu, ref mTitle, path);
        mTitle.text = title;

        path = sliderPath + "/SettingSlider";
        Util.GetComponent(mSettingsMenu, ref mSlider, path);
        float currentValue = valueGetter();
        mSlider.onValueChanged = (float val) => { valueSetter(val); };
        mSlider.progressValue = currentValue;
        mSlider.SetEndSmoothedSoundName(soundName);
    }

    /// <summary>
    /// Sets the text, style, click action and press sound on an existing button and replays its
    /// appear animation with 0.2; any previous onClick, including appended handlers, is replaced.
    /// </summary>
    private void SetButton(UIMainButton button, string text, UIMainButton.Style style, System.Action action) {
        button.SetText(text);
        button.onClick = null;
        button.SetStyle(style);
        button.onClick = action;
        button.PlayAppearAnimation(0.2f);
        button.pressSound = "generic_button_tap";
    }

    /// <summary>
    /// Finds the toggle's title and On/Off labels under togglePath, localizes them and loads the
    /// current value. It appends to all three chains: activate reloads the stored value, save
    /// writes the toggle's state, and cancel writes the stored value back. These closures read the
    /// mToggle field, so they act on whichever toggle SetToggle found last.
    /// </summary>
    private void SetToggle(string togglePath, string title, System.Func<bool> valueGetter, System.Action<bool> valueSetter) {
        string path = togglePath + "/Title";
        Util.GetComponent(mSettingsMenu, ref mTitle, path);
        mTitle.text = title;

        UILabel labelOn = Util.FindChildInHierarchy(mSettingsMenu, togglePath + "/LabelOn").GetComponent<UILabel>();
        labelOn.text = Singleton<HdLocalizationManager>.Instance.Localize("loc_on");
        UILabel labelOff = Util.FindChildInHierarchy(mSettingsMenu, togglePath + "/LabelOff").GetComponent<UILabel>();
        labelOff.text = Singleton<HdLocalizationManager>.Instance.Localize("loc_off");

        Util.GetComponent(mSettingsMenu, ref mToggle, togglePath);
        SetZOrder(mToggle, -1);
        mToggle.toggle = valueGetter();

        _onActivate += () => { mToggle.toggle = valueGetter(); };
        _onSave += () => { valueSetter(mToggle.toggle); };
        _onCancel += () => { valueSetter(valueGetter()); };
    }

    /// <summary>
    /// Overload that passes string.Empty as the sound name.
    /// </summary>
    private void AddSlider(string title, System.Func<float> valueGetter, System.Func<float, float> valueSetter, Color c) {
        AddSlider(title, valueGetter, valueSetter, c, string.Empty);
    }

    /// <summary>
    /// Builds a label-and-slider row in code instead of finding it in the prefab, and adds it to
    /// the grid at the next index. The slider writes live; save re-applies its final value and
    /// cancel restores the value read at creation. Example: a slider created at 0.6 and dragged to
    /// 0.2 writes 0.6 back on cancel.
    /// </summary>
    private void AddSlider(string title, System.Func<float> valueGetter, System.Func<float, float> valueSetter, Color c, string soundName) {
        // _settingsCount makes container names unique and is incremented when the row is added to
        // the grid.
        UnityEngine.Transform container = new UnityEngine.GameObject("setting" + _settingsCount).transform;
        SetZOrder(container, -1);

        // create the label on the left
        UILabel label = AttachLabel(29f, 0, container);
        label.pivot = UIWidget.Pivot.Right;
        label.transform.localPosition = new UnityEngine.Vector3(textPosX, 0f, -1f); // Anchor point
        label.text = title;

        // create the slider on the right
        float currentValue = valueGetter();
        UISimpleSlider slider = AttachPrefab<UISimpleSlider>("SettingSlider", container);
        slider.SetColor(c);
        slider.transform.localPosition = new UnityEngine.Vector3(50, 0f, 0f);
        slider.onValueChanged = (float val) => { valueSetter(val); };
        slider.progressValue = currentValue;
        slider.SetEndSmoothedSoundName(soundName);

        _elementsLayout.AddItem(container, 0, _settingsCount++);

        _onSave += () => { valueSetter(slider.progressValue); };
        _onCancel += () => { valueSetter(currentValue); };
    }

    /// <summary>
    /// Uses the same row layout as AddSlider, with the toggle at x 200. Unlike the slider, it
    /// writes nothing until the save chain runs, and activate refreshes it from the stored value.
    /// </summary>
    private void AddToggle(string title, System.Func<bool> valueGetter, System.Action<bool> valueSetter) {
        UnityEngine.Transform container = new UnityEngine.GameObject("setting" + _settingsCount).transform;
        SetZOrder(container, -1);

        // create the label on the left
        UILabel label = AttachLabel(29f, 0, container);
        label.pivot = UIWidget.Pivot.Right;
        label.transform.localPosition = new UnityEngine.Vector3(textPosX, 0f, -1f); // Anchor point
        label.text = title;

        // create the toggle on the right
        UISettingsToggle toggle = AttachPrefab<UISettingsToggle>("SettingToggle", container);
        Util.SetLocalX(toggle.transform, 200);
        toggle.toggle = valueGetter();
        _elementsLayout.AddItem(container, 0, _settingsCount++);

        _onActivate += () => { toggle.toggle = valueGetter(); };
        _onSave += () => { valueSetter(toggle.toggle); };
        _onCancel += () => { valueSetter(valueGetter()); };
    }

    private void UpdateFbLoginButtonState() {
        PluginFacebook fb = Singleton<PluginManager>.Instance.Facebook;

        // The button reads login while logged out and logout while logged in.
        mFbLoginButton.SetText(!fb.IsLoggedIn ? Singleton<HdLocalizationManager>.Instance.Localize("loc_fb_login") :
                                   Singleton<HdLocalizationManager>.Instance.Localize("loc_fb_logout"));

        // Update HUD FB button state as well, if HUD is present
        if (Main.Instance.Nui.screen is BaseHomeScreen) {
            HomeOverlay hud = Main.Instance.Nui.windowManager.FindActiveWindowOfType<HomeOverlay>();
            if (hud != null) {
                hud.UpdateFbButtonState();
            }
        }
    }

    /// <summary>
    /// Logout is immediate. Login disables the button until the callback, which re-enables it and
    /// refreshes both button texts. After a successful login it checks the first-login reward; on
    /// error it shows a failure popup with the speaker texture hidden; if neither happens, nothing
    /// more is shown.
    /// </summary>
    private void OnFbLoginButtonClicked() {
        PluginFacebook fb = Singleton<PluginManager>.Instance.Facebook;

        if (fb.IsLoggedIn) {
            fb.Logout();
            UpdateFbLoginButtonState();
        } else {
            mFbLoginButton.enabled = false;
            fb.Login(PluginFacebook.DefaultScopes,
                     (bool bError) => {
                         mFbLoginButton.enabled = true;
                         UpdateFbLoginButtonState();
                         if (fb.IsLoggedIn) {
                             FacebookManager.instance.CheckRewardForFirstLogin();
                         } else if (bError) {
                             InfoPopup p = InfoPopup.Open();
                             p.Init(Singleton<HdLocalizationManager>.Instance.Localize("Facebook"),
                                    Singleton<HdLocalizationManager>.Instance.LocalizeFormat("loc_fb_login_failed_text"));
                             GameObject block = Util.FindChild(p, "SpeakerTexture") as GameObject;
                             if (block != null) {
                                 block.SetActive(false);
                             }
                             p.AddButton(Singleton<HdLocalizationManager>.Instance.Localize("generic_ok"));
                         }
                     });
        }
    }

    /// <summary>
    /// Puts the popup into its in-progress state: the restoring message, the spinner on, and its
    /// first button hidden.
    /// </summary>
    private void ShowRestoringPopup(IAPRestorePopup restoringPopup) {
        restoringPopup.Init(Singleton<HdLocalizationManager>.Instance.Localize("loc_iap_restore_title"),
            Singleton<HdLocalizationManager>.Instance.LocalizeFormat("loc_iap_restoring_msg")
        );
        restoringPopup._button1.gameObject.SetActive(false);
        restoringPopup.ShowSpinner(true);
    }

    /// <summary>
    /// Without network it shows an error popup and starts nothing. Otherwise it disables the
    /// button, opens the progress popup, starts the timeout and then calls RestoreItems; the
    /// callback and the timeout each close the progress popup and open a result popup.
    /// </summary>
    private void OnIapRestoreButtonClicked() {
        if (App.Instance.GetNetworkReachability() == NetworkReachability.NotReachable) {
            InfoPopup errorPopup = InfoPopup.Open();
            errorPopup.Init(Singleton<HdLocalizationManager>.Instance.Localize("network_error"),
                Singleton<HdLocalizationManager>.Instance.Localize("loc_message_network_required"));
            errorPopup.AddButton(Singleton<HdLocalizationManager>.Instance.Localize("generic_ok"));
            return;
        }

        PluginIap.RestoreDelegate onRestoreDone = (PluginIap.Result result, bool bRestoredAny) => {
                        // Stop the timeout coroutine if running
                        if (_restoreTimeoutCoroutine != null) {
                            StopCoroutine(_restoreTimeoutCoroutine);
                            _restoreTimeoutCoroutine = null;
                        }

                        // Null when the timeout already fired and closed the progress popup; a
                        // late callback still shows its own result.
                        if (_restoringPopup != null) {
                            _restoringPopup.Close();
                            _restoringPopup = null;
                        }

                        IAPRestorePopup restoreResultPopup = IAPRestorePopup.Open();
                        string key;
                        // Success, with or without items, marks the restore done in player stats
                        // and keeps the button disabled; cancel and failure re-enable it for
                        // another try.
                        if (result == PluginIap.Result.Success) {
                            if (bRestoredAny) {
                                key = "loc_iap_restore_suceeded";
                                // Only a restore that returned items triggers the costume refresh
                                // on deactivate.
                                mItemsRestored = true;
                            } else {
                                key = "loc_iap_restore_no_items";
                            }

                            // disable the restore button
                            mIapRestoreButton.isDisabled = true;
                            Main.Instance.PlayerInfo.stats.IapItemsRestored = true;
                        } else if (result == PluginIap.Result.Cancel) {
                            // some platforms do call callback with cancelled status, if user cancels
                            key = "loc_iap_restore_cancelled";
                            mIapRestoreButton.isDisabled = false;
                        } else {
                            key = "loc_iap_restore_failed";
                            mIapRestoreButton.isDisabled = false;
                        }

                        restoreResultPopup.Init(Singleton<HdLocalizationManager>.Instance.Localize("loc_iap_restore_title"),
                            Singleton<HdLocalizationManager>.Instance.LocalizeFormat(key)
                        );
                        restoreResultPopup._button1.gameObject.SetActive(true);
                        restoreResultPopup.ShowSpinner(false);
                    };

        // disable before calling restore, in case callback is called synchronously (for example as in IAPSimulation)
        mIapRestoreButton.isDisabled = true;

        // show the in-progress popup & hide button
        _restoringPopup = IAPRestorePopup.Open();
        ShowRestoringPopup(_restoringPopup);

        // Check for timeout
        _restoreTimeoutCoroutine = StartCoroutine(CheckForRestoreTimeout());

        Singleton<PluginManager>.Instance.Iap.RestoreItems(onRestoreDone);
    }

    /// <summary>
    /// Waits RestoreTimeout minutes, so 2 becomes 120 seconds. Reaching the end means the callback
    /// never arrived, because the callback stops this coroutine. It then closes the progress popup,
    /// re-enables the button and shows the timed-out result.
    /// </summary>
    private IEnumerator CheckForRestoreTimeout() {
        float timeout = Singleton<PluginManager>.Instance.Iap.RestoreTimeout;
        timeout *= 60f;  // convert mins to seconds
        yield return new WaitForSeconds(timeout);

        HdDebug.Log("IAP Restore has timedout.");
        _restoreTimeoutCoroutine = null;

        _restoringPopup.Close();
        _restoringPopup = null;

        // enable the restore button
        mIapRestoreButton.isDisabled = false;

        IAPRestorePopup restoreResultPopup = IAPRestorePopup.Open();
        restoreResultPopup.Init(Singleton<HdLocalizationManager>.Instance.Localize("loc_iap_restore_title"),
            Singleton<HdLocalizationManager>.Instance.Localize("loc_iap_restore_timedout")
        );
        restoreResultPopup._button1.gameObject.SetActive(true);
        restoreResultPopup.ShowSpinner(false);
    }
}
