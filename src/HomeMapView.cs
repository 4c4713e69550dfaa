/*
 * Holds the home map and its camera: it replays the map's appear animations on enable and on tier
 * switch, points the camera's anchor at a tier's Camera child, and turns the camera off while any
 * popup-priority window is open.
 */
using UnityEngine;

public class HomeMapView : MonoBehaviour
{
    public HomeMapCamera mapCamera;

    private void Awake()
    {

    }

    public void PlayAppearAnimation()
    {
        UIAnimationUtil.StopAllUIAnimations(this);
        UIAnimationUtil.PlayAllUIAnimations(this);
    }

    private void OnEnable()
    {
        PlayAppearAnimation();
        Main.Instance.Nui.windowManager.onWindowOpen += OnWindowOpen;
        Main.Instance.Nui.windowManager.onWindowClose += OnWindowClose;
    }

    private void OnDisable()
    {
        // Skips unsubscribing when Main no longer exists, so Main.Instance is not touched then.
        if (Main.Exists)
        {
            Main.Instance.Nui.windowManager.onWindowOpen -= OnWindowOpen;
            Main.Instance.Nui.windowManager.onWindowClose -= OnWindowClose;
        }
    }

    private void OnWindowOpen(NUIWindow win)
    {
        RefreshModality();
    }

    private void OnWindowClose(NUIWindow win)
    {
        RefreshModality();
    }

    private void RefreshModality()
    {
        // Disabling the camera also runs its OnDisable, which clears the NGUI generic handler, so
        // map drags stop until the last popup closes.
        mapCamera.enabled = Main.Instance.Nui.windowManager.GetActiveWindowsCount(w => w.GetDepthOrderPriority() == NUIWindow.DepthOrderPriority.Popup) == 0;
    }

    public void SwitchTier(int tier)
    {
        GameObject dummy = null;
        SwitchTier(tier, ref dummy);
    }

    public void SwitchTier(int tier, ref GameObject tierContainer)
    {
        // Tier 2 looks for a child named Tier2 and then its Camera child; the map camera then
        // glides there through its own damping.
        string tierContainerName = "Tier" + tier;
        tierContainer = Util.QuickFindChild(gameObject, tierContainerName);
        Transform cam = Util.QuickFindChild(tierContainer, "Camera").transform;
        mapCamera.SetAnchor(cam);

        PlayAppearAnimation();
    }
}
