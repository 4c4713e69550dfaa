using UnityEngine;

/// <summary>
/// Marks a limb renderer or bone with the part it drops as.
/// </summary>
public class DismembermentObject : MonoBehaviour
{
	public DismembermentType mType = DismembermentType.None;
}
