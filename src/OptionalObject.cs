/*
 * On Awake, reads the scene quality flags for this object's kind. If the kind is allowed, only
 * this marker component is destroyed and the object stays; otherwise the whole GameObject is
 * destroyed.
 */
using System;
using UnityEngine;

public class OptionalObject : MonoBehaviour
{
	public enum Type
	{
		EYECANDY,
		DECAL
	}
	
	public Type ObjectType;
	
	private void Awake()
	{
		// Defaults to keeping the object for any kind not listed in the switch.
		bool enableObj = true;
		switch (ObjectType)
		{
			case Type.EYECANDY:
				enableObj = Main.Instance.QualitySetter.EyeCandyOnScene;
				break;
			case Type.DECAL:
				enableObj = Main.Instance.QualitySetter.DecalsOnScene;
				break;
		}
		
		if (enableObj == true)
		{
			Destroy(this);
		}
		else
		{
			Destroy(gameObject);
		}
	}
}
