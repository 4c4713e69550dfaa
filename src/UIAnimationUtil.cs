/*
 * Extension methods on MonoBehaviour that gather UIAnimation components from the same GameObject,
 * or from it and its children. They can play or stop them all or pick them out by id.
 */
using UnityEngine;
using System;

public static class UIAnimationUtil {
    public static void PlayAllUIAnimations(this MonoBehaviour component) {
        var animations = component.gameObject.GetComponents<UIAnimation>();
        foreach (var anim in animations) {
            anim.Play();
        }
    }

    /// <summary>
    /// Returns the first match in component order, or null when no animation has the id.
    /// </summary>
    public static UIAnimation GetUIAnimationById(this MonoBehaviour component, string id) {
        var animations = component.gameObject.GetComponents<UIAnimation>();
        foreach (var anim in animations) {
            if (anim.id == id) {
                return anim;
            }
        }
        return null;
    }
    
    /// <summary>
    /// Calls action for every animation with a matching id, and does nothing when none match.
    /// </summary>
    public static void GetAllUIAnimationsById(this MonoBehaviour component, string id, Action<UIAnimation> action) {
        var animations = component.gameObject.GetComponents<UIAnimation>();
        foreach (var anim in animations) {
            if (anim.id == id) {
                action(anim);
            }
        }
    }

    public static void StopAllUIAnimations(this MonoBehaviour component) {
        var animations = component.gameObject.GetComponents<UIAnimation>();
        foreach (var anim in animations) {
            anim.Stop();
        }
    }

    public static void PlayAllUIAnimationsInChildren(this MonoBehaviour component) {
        // Includes this object's own animations. GetComponentsInChildren skips inactive children
        // by default.
        var animations = component.gameObject.GetComponentsInChildren<UIAnimation>();
        foreach (var anim in animations) {
            anim.Play();
        }
    }

    public static void StopAllUIAnimationsInChildren(this MonoBehaviour component) {
        // Uses the same search as PlayAllUIAnimationsInChildren, so both reach the same set of
        // animations.
        var animations = component.gameObject.GetComponentsInChildren<UIAnimation>();
        foreach (var anim in animations) {
            anim.Stop();
        }
    }
}
