/*
 * Shows a breakthrough node as a lock texture that animates to success or failure. Outline and
 * back colours tween between the settings' locked, upgraded and failed colours. Sequences share
 * the _anims list: each entry point stops and clears it, adds lock animations, and hooks the
 * longest one's finish to clear the list and redraw. While a fail or complete sequence runs, a
 * looping sound instance is held in _iLoopSoundInstance; the sequence callbacks, OnDeactivate and
 * OnDestroy release it. PlayUpgradeFail is triggered from outside, while completion plays from
 * OnStateChanged when the state becomes Upgraded.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Zenmetor.SoundManager;

public class UpgradeTreeNodePlateBreakthrough : UpgradeTreeNodePlate
{
    /// <summary>
    /// lockEmpty shows until the node is upgraded, then lockFull. UpdateVisual only swaps them
    /// while no sequence in _anims is playing.
    /// </summary>
    public Material lockEmpty;
    public Material lockFull;
    UITexture _lock;
    UITexture _lockFx;
    UISprite _blob;
    UIPanel _flyDeltaPanel;
    UILabelCustom _flyDeltaLabel;
    UIAnimationList _flyDeltaAnimations;

    public static UpgradeTreeNodePlateBreakthrough Create()
    {
        return NUIElement.Create<UpgradeTreeNodePlateBreakthrough>();
    }

    /// <summary>
    /// Shared by the fail, complete and become-available sequences. Each one starts with
    /// StopAndClear, so starting one cuts off the previous one.
    /// </summary>
    UIAnimationList _anims = new UIAnimationList(8);
    /// <summary>
    /// Shader-fill animation tagged "fail" on the lock; PlayUpgradeFail rewrites its duration and
    /// threshold on every run.
    /// </summary>
    UIAnimationShaderBTFill _lockFailAnim;

    protected override void Awake()
    {
        // These children are cached before base.Awake, which caches the shared Back, Selection and
        // Outline sprites and the button.
        GetComponent(out _lock, "Lock");
        GetComponent(out _lockFx, "LockFx");
        GetComponent(out _blob, "Blob");
        GetComponent(out _flyDeltaLabel, "Label");
        _flyDeltaAnimations = new UIAnimationList(2);
        _flyDeltaAnimations.AddRange(_flyDeltaLabel.GetComponents<UIAnimation>());
        _lockFailAnim = UIAnimationUtil.GetUIAnimationById(_lock, "fail") as UIAnimationShaderBTFill;
        base.Awake();
    }

    /// <summary>
    /// Owned looping sound. On destroy it is only disposed; the other release paths stop it first.
    /// </summary>
    ISoundEffectInstance _iLoopSoundInstance = null;
    protected void OnDestroy()
    {
        if (_iLoopSoundInstance != null) {
            _iLoopSoundInstance.Dispose();
        }
    }

    public override void Init( UpgradeTreeData.NodeData node_
        , string weapon
        , UpgradeNodesSettings settings
    )
    {
        // base.Init runs UpdateState and may start a sequence before the delta label is cleared
        // and hidden.
        base.Init(node_, weapon, settings);
        _flyDeltaLabel.text = string.Empty;
        _flyDeltaLabel.gameObject.SetActive(false);
    }

    protected override void UpdateVisual()
    {
        // Back and outline use the upgraded colours only in Upgraded, and the outline is hidden
        // except in Available or Upgraded. The lock material and glow are left alone while a
        // sequence plays, so they are not overwritten mid-animation. Finish callbacks clear the
        // list before redrawing, so the final look still applies.
        bool upgraded = state == State.Upgraded;
        bool available = state == State.Available;
        _back.color = !upgraded ? _settings.btLockedColor : _settings.btUpgradedColor;
        _outline.color = !upgraded ? _settings.btAvailableOutlineColor : _settings.btUpgradedOutlineColor;
        _outline.alpha = (!upgraded && !available) ? 0 : 1;
        if (!_anims.IsPlaying()) {
            _lock.material = !upgraded ? lockEmpty : lockFull;
            _lockFx.alpha = !upgraded ? 0 : 1;
        }
        base.UpdateVisual();
    }

    public override bool IsBreakthroughNode()
    {
        return true;
    }

    public override string GetDescription()
    {
        return HdLocalizationManager.Instance.Localize("Breakthrough Node");
    }

    public override string GetUpgradeDescription()
    {
        return string.Empty;
    }

    public override void PlayUpgradeFail()
    {
        _anims.StopAndClear();
        // Each index pairs a fill duration with the threshold where the lock stops, and
        // Random.Range with int bounds picks 0 to 4. For index 2 the fill runs 1.125 s down to
        // 0.35, and the failure colours start after 1.125 * 0.75 + 0.5 = 1.34375 s.
        var lockFailDurations = new float[] {0.565f, 0.845f, 1.125f, 1.405f, 1.685f};
        var lockFailValues = new float[] {0.75f, 0.56f, 0.35f, 0.16f, 0.03f};
        int index = UnityEngine.Random.Range(0, lockFailDurations.Length);
        _lockFailAnim.duration = lockFailDurations[index];
        _lockFailAnim.thresholdTo = lockFailValues[index];
        _anims.Add(_lockFailAnim);
        float delay = lockFailDurations[index] * 0.75f + 0.5f;
        UIAnimationUtil.GetAllUIAnimationsById(_lock, "blink", (UIAnimation a) => {
            _anims.Add(a);
        });

        // These two tweens show the success colours over 0.5 s first, then the delayed failure
        // tweens below override them. They are not in _anims, so they do not count toward the
        // longest-animation callback.
        var outlineColorAnim
            = _outline.gameObject.AddComponent<UIAnimationColor>()
                .Setup(
                        _settings.btAvailableOutlineColor
                        , _settings.btUpgradedOutlineColor
                        , 0f
                        , 0.5f
                        , Interpolators.EasingType.Linear
                    );
        outlineColorAnim.Play();

        var backColorAnim
            = _back.gameObject.AddComponent<UIAnimationColor>()
                .Setup(
                        _settings.btLockedColor
                        , _settings.btUpgradedColor
                        , 0f
                        , 0.5f
                        , Interpolators.EasingType.Linear
                    );
        backColorAnim.Play();

        var failOutlineColorAnim
            = _outline.gameObject.AddComponent<UIAnimationColor>()
                .Setup(
                        _settings.btUpgradedOutlineColor
                        , _settings.btFailedColor
                        , 0f
                        , 0.1f
                        , Interpolators.EasingType.Linear
                    );
        failOutlineColorAnim.delayBeforeStart = delay;
        // When the outline reaches the failed colour, this marks justFailed and tints and plays
        // the blob. It also stops and releases the loop sound, and plays a one-shot failure sound
        // if that effect exists.
        failOutlineColorAnim.onFinish = () => {
            justFailed = true;
            _blob.color = _settings.btFailedColor;
            UIAnimationUtil.PlayAllUIAnimations(_blob);
            if (_iLoopSoundInstance != null) {
                _iLoopSoundInstance.Stop();
                _iLoopSoundInstance.Dispose();
                _iLoopSoundInstance = null;
            }

            ISoundEffect failSound = SoundManager.Instance.GetEffect("upgrade_break_failure");
            if (failSound != null) {
                failSound.Play();
                failSound.Dispose();
            }
        };

        var failBackColorAnim
            = _back.gameObject.AddComponent<UIAnimationColor>()
                .Setup(
                        _settings.btUpgradedColor
                        , _settings.btFailedColor
                        , 0f
                        , 0.1f
                        , Interpolators.EasingType.Linear
                    );
        failBackColorAnim.delayBeforeStart = delay;

        _anims.Add(failOutlineColorAnim);
        _anims.Add(failBackColorAnim);
        // When the longest listed animation ends, the list is cleared first so UpdateVisual
        // reapplies the lock material for the current state. stateChanged is then raised.
        _anims.GetLongest().onFinish = () => {
            _anims.StopAndClear();
            stateChanged = true;
            UpdateVisual();
        };
        _anims.Play();

        // The using block disposes only the effect handle. The spawned instance stays in
        // _iLoopSoundInstance until a release path stops it.
        using (ISoundEffect loopSound = SoundManager.Instance.GetEffect("upgrade_break_loop")) {
            _iLoopSoundInstance = loopSound.SpawnInstance();
            _iLoopSoundInstance.Play();
        }
    }

    /// <summary>
    /// Available plays the outline hint. Upgraded plays the completion sequence on a live change,
    /// or at Init only if it has not been shown yet. Locked and Upgrading do nothing here and rely
    /// on UpdateVisual.
    /// </summary>
    protected override void OnStateChanged(bool fromInit)
    {
        if (state == State.Available) {
            PlayBecomeAvailable();
        } else if (state == State.Upgraded) {
            if (!fromInit || ShouldPlayComplete()) {
                PlayUpgradeComplete();
            }
        }
    }

    /// <summary>
    /// Plays the lock glow, collects the lock's "complete" and "blink" animations, and fades
    /// outline and back to the upgraded colours over 0.5 s outside the list. When the longest
    /// listed animation ends, it tints and plays the blob, redraws, and sets stateChanged and
    /// justCompleted. It then releases the loop sound, shows the HP award popup if the record has
    /// one, and plays the success sound.
    /// </summary>
    private void PlayUpgradeComplete()
    {
        _anims.StopAndClear();
        UIAnimationUtil.PlayAllUIAnimations(_lockFx);
        UIAnimationUtil.GetAllUIAnimationsById(_lock, "complete", (UIAnimation a) => {
            _anims.Add(a);
        });
        UIAnimationUtil.GetAllUIAnimationsById(_lock, "blink", (UIAnimation a) => {
            _anims.Add(a);
        });
        var outlineColorAnim
            = _outline.gameObject.AddComponent<UIAnimationColor>()
                .Setup(
                        _settings.btAvailableOutlineColor
                        , _settings.btUpgradedOutlineColor
                        , 0f
                        , 0.5f
                        , Interpolators.EasingType.Linear
                    );
        outlineColorAnim.Play();

        var backColorAnim
            = _back.gameObject.AddComponent<UIAnimationColor>()
                .Setup(
                        _settings.btLockedColor
                        , _settings.btUpgradedColor
                        , 0f
                        , 0.5f
                        , Interpolators.EasingType.Linear
                    );
        backColorAnim.Play();

        _anims.GetLongest().onFinish = () => {
            _blob.color = _settings.btUpgradedColor;
            UIAnimationUtil.PlayAllUIAnimations(_blob);
            _anims.StopAndClear();
            stateChanged = true;
            UpdateVisual();
            justCompleted = true;

            if (_iLoopSoundInstance != null) {
                _iLoopSoundInstance.Stop();
                _iLoopSoundInstance.Dispose();
                _iLoopSoundInstance = null;
            }

            if (_upgrade.hasAwardedHP) {
                var awardPopup = InfoPopup.Open();
                awardPopup.Init(
                        HdLocalizationManager.Instance.Localize("loc_upgrade_award_title")
                        , HdLocalizationManager.Instance.LocalizeFormat("loc_hp_award_message", 2f)
                    );
                awardPopup.closeButtonEnabled = true;
                awardPopup.AddButton(
                        HdLocalizationManager.Instance.Localize("generic_ok")
                        , UIMainButton.Style.Positive
                        , null 
                    );
            }

            ISoundEffect completeSound = SoundManager.Instance.GetEffect("upgrade_break_success");
            if (completeSound != null) {
                completeSound.Play();
                completeSound.Dispose();
            }
        };
        _anims.Play();
        // Marked at the start rather than at the finish, so an Init during the sequence does not
        // replay it.
        if (_upgrade != null) {
            _upgrade.completePlayed = true;
        }
        using (ISoundEffect loopSound = SoundManager.Instance.GetEffect("upgrade_break_loop")) {
            _iLoopSoundInstance = loopSound.SpawnInstance();
            _iLoopSoundInstance.Play();
        }
    }

    public void PlayBecomeAvailable()
    {
        _anims.StopAndClear();
        // Outline animation tagged "loc_available"; the plate redraws when it finishes.
        _anims.Add(UIAnimationUtil.GetUIAnimationById(_outline, "loc_available"));
        _anims.GetLongest().onFinish = () => {
            UpdateVisual();
        };
        _anims.Play();
    }

    /// <summary>
    /// Stops and releases the loop sound so it does not keep playing while the plate is inactive.
    /// </summary>
    protected override void OnDeactivate()
    {
        base.OnDeactivate();
        if (_iLoopSoundInstance != null) {
            _iLoopSoundInstance.Stop();
            _iLoopSoundInstance.Dispose();
            _iLoopSoundInstance = null;
        }

    }

    /// <summary>
    /// Stops the listed sequence and the glow, then the first colour tween found on the back and on
    /// the outline. GetComponent returns only one of the possibly several tweens that earlier
    /// sequences added.
    /// </summary>
    public override void Remove()
    {
        _anims.StopAndClear();
        UIAnimationUtil.StopAllUIAnimations(_lockFx);
        var backToLockedColorAnim = _back.gameObject.GetComponent<UIAnimationColor>();
        if (backToLockedColorAnim) {
            backToLockedColorAnim.Stop();
        }
        var outlineToLockedColorAnim = _outline.gameObject.GetComponent<UIAnimationColor>();
        if (outlineToLockedColorAnim) {
            outlineToLockedColorAnim.Stop();
        }
        base.Remove();
    }
}
