using UnityEngine;

using APP_EDITION = AppConst.APP_EDITION;

/// <summary>
/// Holds one scene object reference for other components to read.
/// </summary>
public class Context : MonoBehaviour
{
	public GameObject	Reference;
}
