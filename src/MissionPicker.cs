/*
 * Holds a mission id set in the inspector, readable and writable from code.
 */
using UnityEngine;

public class MissionPicker : MonoBehaviourExt
{
    [SerializeField]
    private string mMissionId = string.Empty;

    public string MissionId { get { return mMissionId; } set { mMissionId = value; } }
}
