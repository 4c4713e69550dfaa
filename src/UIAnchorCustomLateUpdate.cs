/*
 * Calls Update again from LateUpdate every frame, in edit mode too.
 */
using UnityEngine;

[ExecuteInEditMode]
public class UIAnchorCustomLateUpdate : UIAnchorCustom
{
	void LateUpdate()
	{
		Update();
	}
}
