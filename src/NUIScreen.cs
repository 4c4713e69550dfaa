using UnityEngine;

/// <summary>
/// Base class for all screens in the game - e.g. LobbyScreen, BattleScreen
/// </summary>
public abstract class NUIScreen : NUIWindow
{
    public override DepthOrderPriority GetDepthOrderPriority()
    {
        // Screens sort below regular windows, popups and overlays.
        return DepthOrderPriority.Screen;
    }
}
