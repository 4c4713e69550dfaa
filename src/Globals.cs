/*
 * Shared static state: an orthographic height constant of 512 that also initialises
 * sOrthoGraphicSize, input and debug flags, and camera and input-event enums.
 */
using UnityEngine;

public static class Globals
{
	public static readonly float kOrthoHeight	= 512.0f;
	
	public static EInputEventType sEventType;
	public static bool sIsDebugMode;
	public static bool sDrawGizmos	= true;

	public enum ECamera
	{		
		main = 0,
		debug,
		frontend,
		modelview,		
	};
	
	public enum EInputEventType
    {
        eEvent_None = 0,
        eEvent_Gui  = 1,
        eEvent_Game = 2
    };
    
	public static int sOrthoGraphicSize = (int)kOrthoHeight;
}
