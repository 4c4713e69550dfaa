/*
 * Base for the pages shown in PausePopup, which passes each page its size through Init.
 */
using UnityEngine;

public abstract class PausePopupContainer : NUIElement
{
    public abstract void Init(PausePopup parentWindow, float width, float height);
}
