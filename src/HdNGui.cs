/*
 * Singleton that finds the scene's UICamera in Init and, on first access to FadeInOut, adds an
 * HdFadeInOut component to that camera's GameObject. Init must run before FadeInOut or Camera is
 * used.
 */
using UnityEngine;
using System;

public class HdNGui : Singleton<HdNGui> 
{
	UICamera mCamera;
	HdFadeInOut mFadeInOut;

	public HdNGui()
	{		
	}
	
	~HdNGui()
	{
	}
	
	public void Init(float screenWidth, float screenHeight)
	{			
		mCamera = FindObjectOfType(typeof(UICamera)) as UICamera ;
	}

	public HdFadeInOut FadeInOut
	{
		get
		{
			if (mFadeInOut == null)
			{
				mFadeInOut = mCamera.gameObject.AddComponent<HdFadeInOut>();
			}
			return mFadeInOut;
		}
	}
	
	public UICamera UICamera
	{
		get { return mCamera; }
	}
	
	public Camera Camera
	{
		get 
		{
				return mCamera.camera;
		}
	}
	
	private static void AddMessage(string message)
	{
		DebugLog.Print(DebugLog.Type.Message, "GUI: " + message);
	}
}
