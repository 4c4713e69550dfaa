/*
 * Drives the text layer of the HUD: alert, task, score, center tip, left-hand tip, kill counter
 * and a mission objective countdown. Awake resolves child widgets by path and blanks or hides
 * them. The Show and Reset methods are called by gameplay code to change what is displayed. While
 * a countdown is running, Update refreshes the timer text and its mission-type caption every frame
 * and may play a one-time warning voice line. When the player dies or the timer stops running,
 * Update clears the timer and plays a failure voice line picked from the player type or the
 * mission's objectiveType.
 */
using System;
using UnityEngine;

#pragma warning disable CS0612 // Type or member is obsolete

public class HudInfo : HudComponent
{
  public const float scoreReplaceTime = 1.2f;

  UILabel _alertLabel;
  UILabel _timer;
  Transform _timerBlock;
  UILabel _timerType;
  UILabel _timerFooter;
  UILabel _score;
  UILabel _killCount;
  UILabel _killCountDisplayLabel;
  UILabel _taskLabel;
  UIAnimation _taskLabelAnim;
  UILabel _centerTipLabel;

  UTCountdownTimer mMissionObjectiveTimer;
  UIPanel _leftTipHandLabel;

  /// <summary>
  /// Once set, this flag stays set for the component's lifetime, so at most one ending warning is
  /// played.
  /// </summary>
  bool timerLapseInstructionGiven;

  void Awake()
  {
    Util.GetComponent(this, ref _alertLabel, "Center/AlertLabel");
    Util.GetComponent(this, ref _timer, "Top/TimerBlock/TimerLabel");
    Util.GetComponent(this, ref _timerBlock, "Top/TimerBlock");
    Util.GetComponent(this, ref _timerType, "Top/TimerBlock/TypeLabel");
    Util.GetComponent(this, ref _timerFooter, "Top/TimerBlock/FooterLabel");
    Util.GetComponent(this, ref _score, "Center/Score");
    Util.GetComponent(this, ref _taskLabel, "TopLeft/PauseButton/TaskLabel");
    Util.GetComponent(this, ref _centerTipLabel, "Top/CenterTip/CenterTipLabel");
    Util.GetComponent(this, ref _leftTipHandLabel, "BottomLeft/LeftTouchZoneTip");
    Util.GetComponent(this, ref _killCount, "TopLeft/Objective/ObjectiveInfo/KillCounter");
    Util.GetComponent(this, ref _killCountDisplayLabel, "TopLeft/Objective/ObjectiveInfo/KillCounterLabel");

    _timerFooter.text = Singleton<HdLocalizationManager>.Instance.Localize("Minutes");
    _alertLabel.text = string.Empty;
    _score.text = string.Empty;
    _taskLabel.text = string.Empty;
    _leftTipHandLabel.gameObject.SetActive(false);
    _centerTipLabel.transform.parent.gameObject.SetActive(false);
  }

  public void Init(HudPointShooting hudPointShooting, HudTouch hudTouch)
  {
  }

  protected override void OnPlayerRegistered()
  {
    // Clears leftover timer and kill-counter text when a player is registered.
    _timer.text = string.Empty;
    _alertLabel.text = string.Empty;
    _killCount.text = string.Empty;
    _killCountDisplayLabel.text = string.Empty;
  }

  public void ShowAlertMessage(string message)
  {
  }

  public void ShowTaskMessage(string message)
  {
    _taskLabel.text = message;

    // Each call adds a new typing animation component to the label, running 0.4 s with sinusoidal
    // easing, and keeps only the latest in _taskLabelAnim.
    _taskLabelAnim = _taskLabel.gameObject.AddComponent<UIAnimationTypingText>()
      .Setup(0, 0.4f, Interpolators.EasingType.SinusoidalOutIn);
    _taskLabelAnim.Play();
  }

  public void ShowMissionObjectiveTimer(float countDownTime)
  {
    // An existing timer is restarted with the new length rather than replaced. Either way the
    // timer block is shown, and Update takes over from there.
    if (mMissionObjectiveTimer != null)
    {
      mMissionObjectiveTimer.Run(countDownTime);
    }

    else
    {
      mMissionObjectiveTimer = new UTCountdownTimer(countDownTime);
    }

    _timerBlock.gameObject.SetActive(true);
  }

  public void ResetMissionObjectiveTimer()
  {
    // Dropping the reference is what stops Update from tracking and announcing the countdown.
    mMissionObjectiveTimer = null;
    _timer.text = string.Empty;
    _timerBlock.gameObject.SetActive(false);
  }

  public void ShowKillCounter(int goalCount, string displayLabel)
  {
    // A null or empty label keeps whatever caption was shown before.
    if (!string.IsNullOrEmpty(displayLabel))
    {
      _killCountDisplayLabel.text = displayLabel;
    }
    _killCount.text = string.Format("0 / {0}", goalCount);

    UIUtil.SetActive(_killCountDisplayLabel, true);
    UIUtil.SetActive(_killCount, true);
  }

  public void UpdateKillCounter(int newCount, int goalCount)
  {
    // Updates are ignored while the counter is hidden, for example after ResetKillCounter, so the
    // text stays empty.
    if (UIUtil.IsActive(_killCount))
    {
      _killCount.text = string.Format("{0} / {1}", newCount, goalCount);
    }
  }

  public void ResetKillCounter()
  {
    _killCountDisplayLabel.text = string.Empty;
    UIUtil.SetActive(_killCountDisplayLabel, false);

    _killCount.text = string.Empty;
    UIUtil.SetActive(_killCount, false);
  }

  public void ShowScore(string text)
  {
    _score.text = text;
    // Alpha is reset to 1 before starting the tween, so a new score is fully visible for 1 s and
    // then fades to 0 over 0.1 s.
    _score.alpha = 1f;

    var t = TweenAlpha.Begin(_score.gameObject, 0.1f, 0);
    t.delay = 1f;
  }

  public void ShowLeftHandTip(bool show)
  {
    _leftTipHandLabel.gameObject.SetActive(show);
  }

  public void ShowCenterTipLabel(string text)
  {
    ShowCenterTipLabel(text, Color.white, Color.white);
  }

  public void ShowCenterTipLabel(string text, Color color1, Color color2)
  {
    // Null or empty text hides the whole tip container. Both overloads expect a TweenColor on the
    // label object.
    _centerTipLabel.transform.parent.gameObject.SetActive(!string.IsNullOrEmpty(text));
    _centerTipLabel.text = text;
    _centerTipLabel.gameObject.GetComponent<TweenColor>().from = color1;
    _centerTipLabel.gameObject.GetComponent<TweenColor>().to = color2;
  }

  public T AnimateCenterTip<T>() where T : UIAnimation
  {
    // Each call adds a fresh animation component, and the caller configures and plays it.
    return _centerTipLabel.gameObject.AddComponent<T>();
  }

  void Update()
  {
    if (_player == null) return;

    // Time Label
    if (mMissionObjectiveTimer != null)
    {
      if (mMissionObjectiveTimer.IsRunning())
      {
        var time = mMissionObjectiveTimer.LeftTime();
        // Minutes are floored and seconds use a two-digit pattern. For example, 125.4 s left
        // displays as "2 : 05".
        _timer.text = string.Format("{0} : {1:00}", Math.Floor(time / 60), time % 60);
        var missionType = Singleton<HdLocalizationManager>.Instance.Localize(Singleton<MissionManager>.Instance.CurrentMissionData.Title2);
        var timerType = Singleton<HdLocalizationManager>.Instance.Localize("obj_timer");
        _timerType.text = missionType + " " + timerType;

        // If the player dies mid-countdown, the timer is cleared first, so this branch fires once.
        // The failure line is chosen by isRobot.
        if (_player.IsDead || _player.IsDying())
        {
          mMissionObjectiveTimer = null;
          ResetMissionObjectiveTimer();

          if (_player.isRobot)
            App.Instance.PlayArnoldVoiceOver("Fail_Arnold", Scene.Player.transform.position);
          else
            App.Instance.PlayArnoldVoiceOver("Fail_Lopez", Scene.Player.transform.position);
        }
        else
        {
          if (!timerLapseInstructionGiven)
          {
            // The threshold is rerolled between 10 and 15 s every frame until a warning fires.
            // Survival objectives warn inside that window, and bomb objectives warn at 5 s or
            // less.
            float leftTimeToLapse = UnityEngine.Random.Range(10.0f, 15.0f); ;
            var objectiveType = Singleton<MissionManager>.Instance.CurrentMissionData.objectiveType;
            if (!String.IsNullOrEmpty(objectiveType))
            {
              if (objectiveType.Contains("Survival") && time <= leftTimeToLapse)
              {
                timerLapseInstructionGiven = true;
                App.Instance.PlayArnoldVoiceOver("SurvivalTimerEnding", Scene.Player.transform.position);
              }
              else if (objectiveType.Contains("Bomb") && time <= 5)
              {
                timerLapseInstructionGiven = true;
                App.Instance.PlayArnoldVoiceOver("BombDetonateAlert", Scene.Player.transform.position);
              }
            }
          }
        }
      }

      else
      {
        // A timer that exists but is no longer running is treated as time up: it is cleared, and
        // the objective type is matched by substring, with "Bomb_Plant" checked before "Kill_All".
        mMissionObjectiveTimer = null;
        ResetMissionObjectiveTimer();

        var objectiveType = Singleton<MissionManager>.Instance.CurrentMissionData.objectiveType;
        if (!String.IsNullOrEmpty(objectiveType))
        {
          if (objectiveType.Contains("Bomb_Plant"))
          {
            App.Instance.PlayArnoldVoiceOver("Fail_TimeUp", Scene.Player.transform.position);
          }
          else if (objectiveType.Contains("Kill_All"))
          {
            App.Instance.PlayArnoldVoiceOver("Fail_TimeUpKillAll", Scene.Player.transform.position);
          }
        }
      }
    }

    // About every half second, the current task typing animation is re-enabled if it was turned
    // off.
    if (Util.DoRarely(this, "update", 0.5f))
    {
      if (_taskLabelAnim != null) _taskLabelAnim.enabled = true;
    }
  }
}
