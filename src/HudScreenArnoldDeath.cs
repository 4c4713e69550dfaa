/*
 * Opens the Arnold death HUD screen by its window name; the screen reports itself as not cached
 * and does no setup of its own.
 */
using UnityEngine;

public class HudScreenArnoldDeath : NUIScreen
{
    public static HudScreenArnoldDeath Open ()
    {
        return NUIWindow.Open<HudScreenArnoldDeath> ("ArnoldDeathScreen");
    }
    
    // Use this for initialization
    void Awake ()
    {
    }
    
    void Start ()
    {
    }
    public override bool IsCached ()
    {
        return false;
    }
    public void Init()
    {
    }
}
