/*
 * Only holds an inspector-assigned GameObject array; it has no logic.
 */
using UnityEngine;

public class WavesList : MonoBehaviour
{
    public GameObject[] waves;
}
