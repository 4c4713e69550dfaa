/*
 * Gates entry to the Global Assault event behind a registered nickname and an event registration,
 * showing a spinner while server calls run and a status view with a retry button when they fail.
 * Start checks reachability, then shows either the nickname form or goes straight to event
 * registration. A successful nickname submit runs onSuccessRegistration, which Start sets to
 * RegisterToGlobalAssaultEvent. Event registration stores the returned bucket id and then
 * registers the nickname against that bucket. The static retry flag and timestamp let Update rerun
 * Start two seconds after the offline retry button is pressed.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Zenmetor.Localization;
using Zenmetor.SoundManager;

public class GlobalAssaultNickPopup : NUIPopup
{
    /// <summary>
    /// Spinner rotation in degrees per second; Update scales it by frame time and negates it for
    /// the z axis.
    /// </summary>
    const float rotateSpeed = 100;
    public static GlobalAssaultNickPopup Open()
    {
        return NUIWindow.Open<GlobalAssaultNickPopup>();
    }

    public override bool IsCached()
    {
        return false;
    }

    public UIMainButton buttonBack;
    public UIMainButton buttonSubmit;
    public UILabel nickNameLabel;

    public UILabel errorLabel;
    public GameObject errorInfo;
    const int MaxCharsinNick = 24;
    public GameObject spinnerObject;
    public GameObject spinnerCircle;
    public UILabel spinnerText;
    /// <summary>
    /// Input component on the nickname label, fetched in Awake; the spinner helpers disable it
    /// while a request runs, so the name cannot be edited mid-submit.
    /// </summary>
    UIInput input;

    public GameObject nicknameBlock;
    public UILabel statusMessage;
    public UILabel statusHeader;
    string _statusMsg;
    string _statusHeader;
    /// <summary>
    /// Static, so shared by every instance of this popup; Update reads them to schedule the delayed
    /// rerun of Start.
    /// </summary>
    static float retryStartTime;
    static bool needToRetry;
    /// <summary>
    /// Run once after the name service accepts a nickname, then cleared; cancel and the failure
    /// paths set it to null.
    /// </summary>
    public Action onSuccessRegistration;
    
    //Popup setup
    void Awake()
    {
        // Awake runs before Start, so input is set when Start first calls
        // HideButtonsAndShowSpinner, which disables it.
        input = nickNameLabel.GetComponent<UIInput>();
    }
    
    void Start()
    {
        // Offline players go straight to the no-internet status view; online players see the
        // spinner while the flow picks the next step.
        if (Singleton<InternetReachability>.Instance.Reachable)
        {
            HideButtonsAndShowSpinner(Singleton<HdLocalizationManager>.Instance.Localize("loc_pve_checking_name_server"));
            nicknameBlock.SetActive(false);
            statusMessage.gameObject.SetActive(false);
            statusMessage.text = string.Empty;
            statusHeader.gameObject.SetActive(false);
            statusHeader.text = string.Empty;

            // An empty stored nickname means the name must be chosen first, so event registration
            // is chained to run only after the name service accepts it.
            if (string.IsNullOrEmpty(Main.Instance.PlayerInfo.stats.GetGlobalAssaultNickName()))
            {
                onSuccessRegistration = RegisterToGlobalAssaultEvent;
                NamePopupInit(OnCancelButtonClick);
            }
            else
            {
                RegisterToGlobalAssaultEvent();
            }
        }
        //Internet not reachable
        else
        {
            // In the offline view, retry schedules a rerun of Start through Update rather than
            // calling it at once.
            onSuccessRegistration = null;
            _statusMsg = Singleton<HdLocalizationManager>.Instance.Localize("loc_pve_no_internet");
            _statusHeader = Singleton<HdLocalizationManager>.Instance.Localize("loc_no_internet");
            StatusPopupInit(OnCancelButtonClick, OnRetryButtonClick);
        }
    }
    void OnCancelButtonClick()
    {
        // Cleared before closing, so a name-service reply that arrives afterwards stores the name
        // but does not start event registration.
        onSuccessRegistration = null;
        Close();
        // When the home overlay is open, its stored back-button action is popped and run as part
        // of cancelling.
        HomeOverlay homeRef = Main.Instance.Nui.windowManager.FindActiveWindowOfType<HomeOverlay>();
        if (homeRef != null)
        {
            homeRef.PopAndExecuteBackButtonAction();
        }
    }
    void OnRetryButtonClick()
    {
        // Records when retry was pressed; Update calls Start once more than two seconds have
        // passed, and the spinner shows meanwhile.
        retryStartTime = Time.realtimeSinceStartup;
        needToRetry = true;
        HideButtonsAndShowSpinner(Singleton<HdLocalizationManager>.Instance.Localize("loc_pve_retry_connection"));
    }
    void RegisterToGlobalAssaultEvent()
    {
        HideButtonsAndShowSpinner(Singleton<HdLocalizationManager>.Instance.Localize("loc_pve_checking_name_server"));

        //register to PvE event
        if ((Main.Instance.PlayerInfo.stats.GlobalAssaultBucketId) == -1)
        {
            GlobalAssaultEventData eventData = Singleton<MissionManager>.Instance.GetCurrentActiveGlobalAssaultEventData();
            Singleton<RDSWrapper>.Instance.RegisterWithEvent(
                     eventData.id,
                     eventData.poolSize,
                     (success, bucketId, failRes) =>
                     {
                         if (success)
                         {
                             // The bucket id is saved before the nickname step, so a failed name
                             // registration is retried through RegisterNameToGlobalAssaultEvent
                             // without registering with the event again.
                             Main.Instance.PlayerInfo.stats.GlobalAssaultBucketId = bucketId;
                             Main.Instance.PlayerInfo.Save();
                             RegisterNameToGlobalAssaultEvent();
                         }
                         else
                         {
                             onSuccessRegistration = null;

                             // The wording depends on whether the connection is gone when the
                             // reply arrives; only the error-code branch appends the fail result
                             // and logs analytics.
                             if (!Singleton<InternetReachability>.Instance.Reachable)
                             {
                                 _statusMsg = Singleton<HdLocalizationManager>.Instance.Localize("loc_pve_reg_fail_no_internet");
                             }
                             else
                             {
                                 _statusMsg = Singleton<HdLocalizationManager>.Instance.Localize("loc_pve_reg_fail_error_code");
                                 _statusMsg = _statusMsg + " " + failRes.ToString();
                                 GameAnalytics.Log("PvE_Failure", "CUSTOM", "PVE_FAILURE", string.Format("error code : {0}", failRes.ToString()), 0, 0, false);
                             }

                             _statusHeader = Singleton<HdLocalizationManager>.Instance.Localize("loc_pve_failed_to_register");

                             // Retry repeats the whole event registration, bucket request
                             // included.
                             StatusPopupInit(OnCancelButtonClick, () => RegisterToGlobalAssaultEvent());
                         }
                     }
                  );
        }
        else//has already registered for this event
        {
            //pass the test -> hide this popup, and show the next popup
            this.Close();
            // The event detail popup opens only the first time; the shown flag is saved at once so
            // it is not offered again.
            if (!Main.Instance.PlayerInfo.stats.pveFirstClickPopopShown)
            {
                VIPEventDetailPopUp.Open(true);
                Main.Instance.PlayerInfo.stats.pveFirstClickPopopShown = true;
                Main.Instance.PlayerInfo.SaveImmediate();
            }
        }
    }

    void RegisterNameToGlobalAssaultEvent()
    {
        HideButtonsAndShowSpinner(Singleton<HdLocalizationManager>.Instance.Localize("loc_pve_checking_name_server"));
        //register to PvE event
        GlobalAssaultEventData eventData = Singleton<MissionManager>.Instance.GetCurrentActiveGlobalAssaultEventData();

        // Pairs the bucket id saved by the event registration step with the stored nickname.
        long bucketId = Main.Instance.PlayerInfo.stats.GlobalAssaultBucketId;
        string nickname = Main.Instance.PlayerInfo.stats.GetGlobalAssaultNickName();
        Singleton<RDSWrapper>.Instance.RegisterNameWithEvent(
                 eventData.id,
                 bucketId,
                 nickname,
                (success, failRes) =>
                {
                    if (success)
                    {
                        // On success the PvE save data is reset and everything is saved
                        // immediately, before the popup closes.
                        Main.Instance.PlayerInfo.stats.GlobalAssaultBucketId = bucketId;
                        Singleton<MissionManager>.Instance.ResetPVESaveData();

                        Main.Instance.PlayerInfo.SaveImmediate();
                        this.Close();

                        if (!Main.Instance.PlayerInfo.stats.pveFirstClickPopopShown)
                        {
                            VIPEventDetailPopUp.Open(true);
                            Main.Instance.PlayerInfo.stats.pveFirstClickPopopShown = true;
                            Main.Instance.PlayerInfo.SaveImmediate();
                        }
                    }
                    else
                    {
                        onSuccessRegistration = null;

                        if (!Singleton<InternetReachability>.Instance.Reachable)
                        {
                            _statusMsg = Singleton<HdLocalizationManager>.Instance.Localize("loc_pve_reg_fail_no_internet");
                        }
                        else
                        {
                            _statusMsg = Singleton<HdLocalizationManager>.Instance.Localize("loc_pve_reg_fail_error_code");
                            _statusMsg = _statusMsg + " " + failRes.ToString();
                            GameAnalytics.Log("PvE_Failure", "CUSTOM", "PVE_FAILURE", string.Format("error code {0}", failRes.ToString()), 0, 0, false);
                        }

                        _statusHeader = Singleton<HdLocalizationManager>.Instance.Localize("loc_pve_failed_to_register");

                        // Retry repeats only the name registration, reusing the saved bucket id.
                        StatusPopupInit(OnCancelButtonClick, () => RegisterNameToGlobalAssaultEvent());
                    }
                }
              );
    }
    
    //for updating spinner
    void Update()
    {
        // Fires only for a retry scheduled by OnRetryButtonClick; the flag is cleared first, so
        // Start reruns once per press.
        if (needToRetry && Time.realtimeSinceStartup - retryStartTime > 2)
        {
            needToRetry = false;
            Start();
        }

        if (spinnerObject.activeSelf)
        {
            // At 60 frames per second deltaTime is about 0.0167, so the circle turns about 1.67
            // degrees per frame.
            spinnerCircle.transform.Rotate(0, 0, -1 * rotateSpeed * Time.deltaTime);
        }
    }

    /// <summary>
    /// Entry for callers that set the popup up themselves: shows either a status view with the
    /// given texts and retry action, or the nickname form.
    /// </summary>
    public void Init(Action onCancelButtonClicked, bool isStatusPopup = false , Action onRetryButtonClicked = null, string statusMsg = "", string statusHeaderMsg = "")
    {
        if (isStatusPopup)
        {
            _statusMsg = statusMsg;
            _statusHeader = statusHeaderMsg;
            StatusPopupInit(onCancelButtonClicked, onRetryButtonClicked);
        }
        else
        {
            NamePopupInit(onCancelButtonClicked);
        }
    }

    /// <summary>
    /// Back runs the cancel action and submit becomes a retry button running the given action; the
    /// nickname block is hidden and the buttons are shown again.
    /// </summary>
    void StatusPopupInit(Action onCancelButtonClicked, Action onRetryButtonClicked)
    {
        buttonBack.onClick = onCancelButtonClicked;
        buttonSubmit.onClick = onRetryButtonClicked;
        buttonSubmit.SetText(Singleton<HdLocalizationManager>.Instance.Localize("loc_retry"));

        nicknameBlock.SetActive(false);
        statusMessage.gameObject.SetActive(true);
        statusMessage.text =  _statusMsg;
        statusHeader.gameObject.SetActive(true);
        statusHeader.text = _statusHeader;
        HideSpinnerAndShowButtons();
    }

    /// <summary>
    /// The submit action validates locally first, then asks the name service, and on success stores
    /// the nickname and runs onSuccessRegistration once.
    /// </summary>
    void NamePopupInit(Action onCancelButtonClicked)
    {
        //PVE registration without a name: PVE analytics
        GameAnalytics.Log("PvE_Prompt", "CUSTOM", "PVE_PROMPT", string.Empty, 0, 0, false);

        //normal case
        nicknameBlock.SetActive(true);
        statusMessage.gameObject.SetActive(false);
        nickNameLabel.text = string.Empty;
        buttonBack.onClick = onCancelButtonClicked;
        HideSpinnerAndShowButtons();
        buttonSubmit.SetText(Singleton<HdLocalizationManager>.Instance.Localize("loc_submit"));
        buttonSubmit.onClick = () => { 
            errorInfo.SetActive(false);
            HideButtonsAndShowSpinner(Singleton<HdLocalizationManager>.Instance.Localize("loc_pve_checking_name_server"));
            Dictionary<string, string> loadoutDictionary = new Dictionary<string, string>();
            CostumeData equippedCostumeData = Main.Instance.PlayerInfo.costumes.GetEquippedCostumeData();

            // Sends the weapon chosen for each range, short, medium and long, to match the
            // equipped costume type along with the nickname.
            loadoutDictionary.Add("ShortRangeWeapon", Main.Instance.PlayerInfo.weapons.GetWeaponNameAccordingToRange(WeaponData.RangeType.Short, equippedCostumeData.CostumeType));
            loadoutDictionary.Add("MidRangeWeapon", Main.Instance.PlayerInfo.weapons.GetWeaponNameAccordingToRange(WeaponData.RangeType.Medium, equippedCostumeData.CostumeType));
            loadoutDictionary.Add("LongRangeWeapon", Main.Instance.PlayerInfo.weapons.GetWeaponNameAccordingToRange(WeaponData.RangeType.Long, equippedCostumeData.CostumeType));

            // CheckNameValidity shows its own error and restores the buttons, so returning here
            // leaves the form ready for another try.
            if (!CheckNameValidity(nickNameLabel.text))
            {
                return;
            }
            Singleton<RDSWrapper>.Instance.AttemptRegisterNickWithNameService(
                   nickNameLabel.text,
                   loadoutDictionary,
                   (success, result) =>
                   {
                       // The nickname is stored only when the call succeeded and the server result
                       // is success; anything else goes to SetServerError.
                       if (success && result == RDSWrapper.ServerResult.success)
                       {
                           Main.Instance.PlayerInfo.stats.SetGlobalAssaultNickName(nickNameLabel.text);
                           Main.Instance.PlayerInfo.SaveImmediate();

                           if (onSuccessRegistration != null)
                           {
                               onSuccessRegistration();
                               // Cleared after running, so the continuation happens at most once
                               // per assignment.
                               onSuccessRegistration = null;
                           }
                           GameAnalytics.Log("PvE_Success", "CUSTOM", "PVE_SUCCESS", string.Empty, 0, 0, false);
                       }
                       else
                       {
                           SetServerError(result);
                       }
                   }
                );
        };
    }
    /// <summary>
    /// Checks run in order and the first failure sets the message: empty, under 4 characters, over
    /// 15, a space, an underscore, then the profanity check on the upper-cased name. For example
    /// "ab c" has length 4, passes both length checks and fails on the space.
    /// </summary>
    bool CheckNameValidity(string name)
    {
        string lowerCaseName = name.ToUpper();
        string errorStr = string.Empty;

        // Restores the submit label, which SetServerError may have changed to retry.
        buttonSubmit.SetText(Singleton<HdLocalizationManager>.Instance.Localize("loc_submit"));

        if (string.IsNullOrEmpty(name))
        {
            errorStr = Singleton<HdLocalizationManager>.Instance.Localize("loc_pve_nick_empty");
        }
        else if (name.Length < 4)
        {
            errorStr = Singleton<HdLocalizationManager>.Instance.Localize("loc_pve_nick_less_characters");
        }
        else if (name.Length > 15)
        {
            errorStr = Singleton<HdLocalizationManager>.Instance.Localize("loc_pve_nick_more_characters");
        }
        else if (name.Contains(" "))
        {
            errorStr = Singleton<HdLocalizationManager>.Instance.Localize("loc_pve_spaces_not_allowed");
        }
        else if (name.Contains("_"))
        {
            errorStr = Singleton<HdLocalizationManager>.Instance.Localize("loc_pve_nick_invalid");
        }
        else if (Singleton<ProfanityChecker>.Instance.IsNameValid(lowerCaseName) == ProfanityChecker.NameValidationResult.disallowed)
        {
            errorStr = Singleton<HdLocalizationManager>.Instance.Localize("loc_pve_nick_invalid_profane");
        }

        if (!string.IsNullOrEmpty(errorStr))
        {
            SetErrorInfo(errorStr);
            return false;
        }
        return true;
    }

    /// <summary>
    /// A taken nickname gets its own message; any other code shows the connection error with the
    /// code appended and relabels submit as retry, while submit still runs the same name request.
    /// </summary>
    void SetServerError(RDSWrapper.ServerResult errCode)
    {
        if (errCode == RDSWrapper.ServerResult.success)
        {
            return;
        }
        string errorStr = string.Empty;
        if (errCode == RDSWrapper.ServerResult.nickNameTaken)
        {
            errorStr = Singleton<HdLocalizationManager>.Instance.Localize("loc_pve_nick_taken");
        }
        else
        {
            errorStr = Singleton<HdLocalizationManager>.Instance.Localize("loc_pve_cannot_connect_to_server");
            errorStr = errorStr + " " + errCode;
            buttonSubmit.SetText(Singleton<HdLocalizationManager>.Instance.Localize("loc_retry"));
        }
        GameAnalytics.Log("PvE_Failure", "CUSTOM", "PVE_FAILURE", errCode.ToString(), 0, 0, false);
        SetErrorInfo(errorStr);
    }

    void SetErrorInfo(string errorStr)
    {
        errorInfo.SetActive(true);
        errorLabel.text = errorStr;
        HideSpinnerAndShowButtons();
    }

    /// <summary>
    /// The back and submit buttons stay hidden and input stays disabled until
    /// HideSpinnerAndShowButtons runs.
    /// </summary>
    void HideButtonsAndShowSpinner(string msg)
    {
        buttonBack.gameObject.SetActive(false);
        buttonSubmit.gameObject.SetActive(false);
        spinnerObject.SetActive(true);
        spinnerText.text = msg;
        input.enabled = false;
    }

    void HideSpinnerAndShowButtons()
    {
        buttonBack.gameObject.SetActive(true);
        buttonSubmit.gameObject.SetActive(true);
        spinnerObject.SetActive(false);
        input.enabled = true;
    }
}
