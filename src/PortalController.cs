/*
 * On activation, opens or closes the referenced occlusion portal according to the chosen action.
 * The portal field must be assigned, since OpenClose writes to it directly.
 */
using UnityEngine;

public class PortalController : MonoBehaviour
{
    public OcclusionPortal portal;
    public Action action;

    public enum Action 
    { 
        Open,
        Close
    }

    private void Awake()
    {
    }

    private void OnActivate()
    {
        OpenClose();
    }

    private void OpenClose()
    {
        switch(action)
        {
            case Action.Open:
                portal.open = true;
                break;

            case Action.Close:
                portal.open = false;
                break;
        }
    }
}
