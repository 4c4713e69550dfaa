/*
 * Holds two mission settings as inspector fields; OnActivate does nothing.
 */
using UnityEngine;

public class MissionConfig: MonoBehaviour
{
    public bool spawnStatics = true;

    public int maxUnits = -1;

    private void OnActivate()
    {
    }
}
