/*
 * Mission-end filters for success, failure or both, with Invalid after them.
 */
using UnityEngine;

public enum MissionEndOptions
{
    Success = 0,
    Failure,
    Both,
    Invalid
}
