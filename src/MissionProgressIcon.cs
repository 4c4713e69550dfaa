/*
 * Shows one node of a mission progress track, either animating into its state or snapping straight
 * to it. SetData sends the selected icon and the one before it through PlayAnimations when
 * MissionsScreen.ShowProgressAnimations is on, and sends every other case through ShowStaticIcon.
 * Both paths first set the background and status sprite. PlayAnimations then fires Animator
 * triggers named after the states. ShowStaticIcon calls the public OnAnimationEnd directly, which
 * applies each final look and disables the animator. The boss flag and requirements result are
 * kept in fields because OnAnimationEnd reads them apart from SetData's arguments.
 */
using UnityEngine;

public class MissionProgressIcon : MonoBehaviour
{
    public enum IconState { unlocked, completed, requirementsMet, bossUnlocked };

    /// <summary>
    /// Green background used when requirements are met.
    /// </summary>
    private Color mSelectedColor = new Color(0.117f, 1.0f, 0.478f, 1.0f);
    /// <summary>
    /// Red background for an unlocked mission whose requirements are not met, including the
    /// bossUnlocked case.
    /// </summary>
    private Color mUpgradeRequiredColor = new Color(1.0f, 0.0f, 0.0f, 1.0f);
    /// <summary>
    /// Gray set as the background first on every SetData path; it also tints the status icon of
    /// uncompleted, unselected missions.
    /// </summary>
    private Color mUnselectedColor = new Color(0.23f, 0.23f, 0.23f, 1.0f);

    private bool _isBossFight;
    private bool _isFirstIcon;
    /// <summary>
    /// Set only when SetData handles a selected icon; bossUnlocked reads the last stored result.
    /// </summary>
    private bool _requirementsMet;

    public UISprite statusIcon;
    public UISprite backgroundIcon;
    public UISprite glowSprite;
    public UISprite bossFinishedIcon;

    /// <summary>
    /// Parent of the distortion_* children. The completed and requirementsMet states activate it
    /// and then switch on exactly one child: the tick or the status icon.
    /// </summary>
    public Transform distortion;

    public Transform distortion_bg;
    public Transform distortion_statusiconTop;
    public Transform distortion_statusiconBot;
    public Transform distortion_tick;
    public Transform distortion_bg2;
    public Transform distortion_statusIcon;
    public Transform distortion_streak;

    /// <summary>
    /// Turned off by the unlocked and requirementsMet states and by non-boss completion.
    /// </summary>
    public Transform unlockingDistortion;

    public Transform unlockingDistortion_statusIconLeft;
    public Transform unlockingDistortion_statusIconRight;
    public Transform unlockingDistortion_statusIconCenter;

    public Transform unlockingDistortion_bgLeft;
    public Transform unlockingDistortion_bgCenter;
    public Transform unlockingDistortion_bgRight;


    private Animator _anim;

    void Awake()
    {
        // Animator on the same GameObject; it receives the triggers and is disabled by
        // OnAnimationEnd.
        _anim = GetComponent<Animator>();
    }

    void Update()
    {
    } 

    public void SetData(MissionData missionData, bool isSelected, bool isBeforeSelected, bool isCompleted, bool IsBossFight, bool firstIcon)
    {
        _isBossFight = IsBossFight;
        _isFirstIcon = firstIcon;
        // Only the selected icon and the one just before it animate; everything else snaps to its
        // final look.
        if (MissionsScreen.ShowProgressAnimations && (isSelected || isBeforeSelected))
        {
            PlayAnimations(missionData, isSelected, isBeforeSelected, isCompleted, IsBossFight, firstIcon);
        }
        else
        {
            ShowStaticIcon(missionData, isSelected, isCompleted, IsBossFight, firstIcon);
        }
    }

    private void PlayAnimations(MissionData missionData, bool isSelected, bool isBeforeSelected, bool isCompleted, bool IsBossFight, bool firstIcon)
    {
        if (isSelected)
        {
            backgroundIcon.color = mUnselectedColor;
            // Null data, or data with no requirement specified, counts as not met.
            _requirementsMet = missionData != null && missionData.IsRequirementSpecified() && missionData.IsRequirementFullfilled();

            // During the tutorial the first icon is always shown as unmet.
            if (firstIcon && Tutorial.IsRunning())
            {
                _requirementsMet = false;
            }

            if (_requirementsMet)
            {
                // Boss icons always use the immediate trigger. Non-boss icons use the delayed
                // variant unless they are first in the track.
                if (IsBossFight)
                {
                    _anim.SetTrigger("requirementsMet");
                }
                else
                {
                    statusIcon.spriteName = "icon_skull_red_eyes";
                    if (_isFirstIcon)
                    {
                        _anim.SetTrigger("requirementsMet");
                    }
                    else
                    {
                        _anim.SetTrigger("requirementsMetWithDelay");
                    }
                }
            }
            else
            {
                if (IsBossFight)
                {
                    _anim.SetTrigger("unlocked");
                }
                else
                {
                    if (_isFirstIcon)
                    {
                        _anim.SetTrigger("unlocked");
                    }
                    else
                    {
                        _anim.SetTrigger("unlockedWithDelay");
                    }
                }
            }

            // Set after the trigger is fired, whichever branch ran.
            statusIcon.color = Color.white;
        }
        else
        {
            // Reached only for the icon just before the selected one, since SetData sends nothing
            // else here.
            backgroundIcon.color = mUnselectedColor;

            if (isCompleted)
            {
                if (isBeforeSelected)
                {
                    _anim.SetTrigger("completed");
                    
                }
            }
            else
            {
                // An uncompleted earlier icon gets no trigger; a non-boss one shows a gray skull
                // and a boss keeps its sprite, grayed.
                if (!IsBossFight)
                {
                    statusIcon.spriteName = "icon_skull_red_eyes";
                    statusIcon.MakePixelPerfect();
                }
                statusIcon.color = mUnselectedColor;

            }

        }
    }

    void ShowStaticIcon(MissionData missionData, bool isSelected, bool isCompleted, bool IsBossFight, bool firstIcon)
    {
        if (isSelected)
        {
            backgroundIcon.color = mUnselectedColor;
            _requirementsMet = missionData != null && missionData.IsRequirementSpecified() && missionData.IsRequirementFullfilled();

            if (firstIcon && Tutorial.IsRunning())
            {
                _requirementsMet = false;
            }

            if (_requirementsMet)
            {
                // Boss icons keep their current sprite; non-boss icons switch to the red-eyed
                // skull. Both end in requirementsMet.
                if (IsBossFight)
                {
                    OnAnimationEnd(IconState.requirementsMet);
                }
                else
                {
                    statusIcon.spriteName = "icon_skull_red_eyes";
                    OnAnimationEnd(IconState.requirementsMet);
                }
            }
            else
            {
                // The static path never uses bossUnlocked, so boss icons also get the plain
                // unlocked look here.
                OnAnimationEnd(IconState.unlocked);

            }
        }
        else
        {
            backgroundIcon.color = mUnselectedColor;

            // Unselected completed icons get the completed look; the remaining branch mirrors the
            // animated path without a trigger.
            if (isCompleted)
            {
                OnAnimationEnd(IconState.completed);
            }
            else
            {
                if (!IsBossFight)
                {
                    statusIcon.spriteName = "icon_skull_red_eyes";
                    statusIcon.MakePixelPerfect();
                }
                statusIcon.color = mUnselectedColor;

            }

        }
    }

    public void OnAnimationEnd(IconState theValue)
    {
        switch (theValue)
        {
            case IconState.completed:
                backgroundIcon.color = mUnselectedColor;
                // A boss shows its finished icon and keeps its status icon and animator as they
                // are.
                if (_isBossFight)
                {
                    bossFinishedIcon.enabled = true;
                }
                else
                {
                    statusIcon.enabled = false;
                    _anim.enabled = false;
                    // Only unlockingDistortion is null-checked, yet the distortion_* children are
                    // dereferenced inside, so they must be assigned whenever it is.
                    if (unlockingDistortion != null)
                    {
                        unlockingDistortion.gameObject.SetActive(false);
                        distortion.gameObject.SetActive(true);

                        distortion_bg.gameObject.SetActive(false);
                        distortion_statusiconTop.gameObject.SetActive(false);
                        distortion_statusiconBot.gameObject.SetActive(false);
                        distortion_tick.gameObject.SetActive(true);
                        distortion_bg2.gameObject.SetActive(false);
                        distortion_statusIcon.gameObject.SetActive(false);
                        distortion_streak.gameObject.SetActive(false);
                    }
                }
                // The glow turns on for both boss and non-boss completion.
                glowSprite.enabled = true;
                break;

            case IconState.unlocked:
                statusIcon.spriteName = "icon_skull_red_eyes";
                statusIcon.MakePixelPerfect();
                statusIcon.enabled = true;
                backgroundIcon.color = mUpgradeRequiredColor;
                backgroundIcon.gameObject.SetActive(true);
                // The animator is disabled so its clips stop driving these properties.
                _anim.enabled = false;
                // The check is on distortion, but unlockingDistortion is also dereferenced, so the
                // two must be assigned together.
                if (distortion != null)
                {
                    distortion.gameObject.SetActive(false);
                    unlockingDistortion.gameObject.SetActive(false);
                }
                break;

            case IconState.requirementsMet:
                backgroundIcon.color = mSelectedColor;
                statusIcon.enabled = true;
                glowSprite.enabled = true;
                _anim.enabled = false;
                if (unlockingDistortion != null)
                {
                    unlockingDistortion.gameObject.SetActive(false);
                    distortion.gameObject.SetActive(true);

                    distortion_bg.gameObject.SetActive(false);
                    distortion_statusiconTop.gameObject.SetActive(false);
                    distortion_statusiconBot.gameObject.SetActive(false);
                    distortion_tick.gameObject.SetActive(false);
                    distortion_bg2.gameObject.SetActive(false);
                    // Only the status-icon distortion child stays on, unlike the completed state's
                    // tick.
                    distortion_statusIcon.gameObject.SetActive(true);
                    distortion_streak.gameObject.SetActive(false);
                }
                break;

            case IconState.bossUnlocked:
                // Picks green or red from _requirementsMet, which is false by default until a
                // selected icon has been set.
                if (_requirementsMet)
                {
                    backgroundIcon.color = mSelectedColor;
                }
                else
                {
                    backgroundIcon.color = mUpgradeRequiredColor;
                }
                statusIcon.enabled = true;
                backgroundIcon.gameObject.SetActive(true);
                _anim.enabled = false;
                break;
            default:
                break;
        }
    }


}
