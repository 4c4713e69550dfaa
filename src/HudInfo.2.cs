/*
 * Shows the top-row alert, task and score labels, the mission objective countdown and the animated
 * centre tip. Awake resolves the widgets from child paths before HudScreen calls Init. Each Show
 * method sets the text and activates the label's object, and the timer methods turn the countdown
 * label on or off. AnimateCenterTip strips every UIAnimation of another type from the centre-tip
 * anchor, then adds a fresh one of the requested type.
 */
using UnityEngine;

public class HudInfo : HudComponent
{
    private HudTouch _hudTouch;
    //top
    private UILabel _labelAlert;
    private UILabel _labelTask;
    private UILabel _labelScore;
    private UILabel mMissionObjectiveTimerLabel;

    //center
    private UIAnchor _anchorCenterTip;
    private UIScaleColorAnimation _colorAnimationCenterTip;
    private UIColor _centerTipColor;

    private void Awake()
    {
        GetComponent(out _labelAlert, "Top/AlertLabel");
        GetComponent(out _labelTask, "Top/TaskLabel");
        GetComponent(out _labelScore, "Top/ScoreLabel");
        GetComponent(out mMissionObjectiveTimerLabel, "Top/TimerBlock/TimerLabel");
        

        GetComponent(out _anchorCenterTip, "Center/CenterTipAnchor");
        GetComponent(out _colorAnimationCenterTip, "Center/CenterTipAnchor/CenterTipTextLabel");
        GetComponent(out _centerTipColor, "Center/CenterTipAnchor/CenterTipTextLabel");
    }

    public void Init(HudScan accuracyIndicator, HudTouch hudTouch)
    {
        _hudTouch = hudTouch;
    }

    public void PlayerMainTypeChange()
    {
        // A change of the player's main type hides any running objective countdown.
        ResetMissionObjectiveTimer();
    }

    public void ShowAlertMessage(string text)
    {
        _labelAlert.text = text;
        _labelAlert.gameObject.SetActive(true);
    }

    public void ShowTaskMessage(string text)
    {
        _labelTask.text = text;
        _labelTask.gameObject.SetActive(true);
    }

    public void ShowScore(string text)
    {
        _labelScore.text = text;
        _labelScore.gameObject.SetActive(true);
    }

    public void ShowLeftHandTip(bool show)
    {
    }

    public void ShowCenterTipLabel(string text, Color color1, Color color2)
    {
    }

    public void ShowCenterTipLabel(string text)
    {
    }

    public void ShowMissionObjectiveTimer(float countDownTime)
    {
        mMissionObjectiveTimerLabel.gameObject.SetActive(true);
        // Tweens the label's number from 0 to countDownTime over 0.5 s and plays it once, shown in
        // the "00.00" format.
        TweenNumber tweenNum = TweenNumber.Begin(mMissionObjectiveTimerLabel.gameObject, 0.5f, 0, countDownTime);
        tweenNum.format = "00.00";
        tweenNum.style = UITweener.Style.Once;
    }

    public void ResetMissionObjectiveTimer()
    {
        mMissionObjectiveTimerLabel.gameObject.SetActive(false);
    }

    public void ResetKillCounter()
    {
        Main.Instance.Statistics.missionStatistics.ClearKillCounter();
    }

	public T AnimateCenterTip<T>() where T : UIAnimation
	{
		foreach(UIAnimation anim in _anchorCenterTip.gameObject.GetComponents<UIAnimation>()) {
			// The comparison is on the exact type, so a subclass of T counts as a different type
			// and is removed as well.
			if (anim.GetType() != typeof(T)) {
				anim.Remove ();
			}
		}
		// The anchor is activated before the new animation is added, so the returned component
		// sits on an active object.
		_anchorCenterTip.gameObject.SetActive (true);
		return _anchorCenterTip.gameObject.AddComponent<T>();
	}
}
