/*
 * Plays a short mission complete or failed banner. Init sets the two words and a positive or
 * negative color, then SetupAnim gives each label the same timed sequence. Callers poll
 * IsAnimationPlaying to know when it is over.
 */
using UnityEngine;

public class MissionResultPopup : NUIPopup {
    #region Inspector

    public UILabel label1;
    public UILabel label2;

    #endregion

    #region Logic

    private UIAnimationList _anims = new UIAnimationList(16);
    
    public static MissionResultPopup Open()
    {
        return NUIWindow.Open<MissionResultPopup>();
    }

    public override bool IsCached()
    {
        return false;
    }

    #endregion

    #region Outcome

    public void Init(bool fail)
    {
        label1.text = HdLocalizationManager.Instance.Localize("loc_mission");
        label2.text = !fail ? HdLocalizationManager.Instance.Localize("loc_complete") : HdLocalizationManager.Instance.Localize("loc_failed");

        label1.color = !fail ? Main.Instance.Nui.colors.statsPositive : Main.Instance.Nui.colors.statsNegative;
        label2.color = label1.color;

        SetupAnim(label1, true);
        SetupAnim(label2, false);

        _anims.Play();
    }

    /// <summary>
    /// Each label gets a fade in, a glow, distortion at 0.35 s, a 1600-unit slide left or right
    /// from 1.8 s and a fade out from 2.0 s, so both end at 2.3 s. Every animation in the list
    /// keeps its component on the label after finishing.
    /// </summary>
    private void SetupAnim(UILabel label, bool left)
    {
        GameObject labelObj = label.gameObject;

        _anims.Add(labelObj.AddComponent<UIAnimationAlpha>().Setup(0.0f, 1.0f, 0.2f, 0.3f, Interpolators.EasingType.Linear));

        UIAnimationRewardFx fx = labelObj.AddComponent<UIAnimationRewardFx>();
        fx.shift = new Vector3(0.0f, 0f, 0f);
        fx.scale.y = 2.4f;
        fx.delayBeforeStart = 0.0f;
        _anims.Add(fx);

        UIAnimation typing = AnimationPresets.SetupPresetForText(labelObj.AddComponent<UIAnimationShaderDistortionTextureLabel>()).Setup(0.0f, 0.2f, Interpolators.EasingType.Linear);
        typing.delayBeforeStart = 0.35f;
        _anims.Add(typing);

        UIAnimationMoveDelta move = labelObj.AddComponent<UIAnimationMoveDelta>().Setup(left ? -1600 : 1600, 0, 0, 0.5f, Interpolators.EasingType.ExponentialIn);
        move.delayBeforeStart = 1.8f;
        _anims.Add(move);

        UIAnimationAlpha alpha = labelObj.AddComponent<UIAnimationAlpha>().Setup(1.0f, 0.0f, 0, 0.3f, Interpolators.EasingType.Linear);
        alpha.delayBeforeStart = 2.0f;
        alpha.multiplyOriginal = false;
        alpha.animateChildren = false;
        _anims.Add(alpha);

        _anims.ForEach(a => a.destroyOnFinish = false);
    }

    public bool IsAnimationPlaying()
    {
        return _anims.IsPlaying();
    }
    #endregion
}
