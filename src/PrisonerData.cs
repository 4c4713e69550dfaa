/*
 * Extends enemy data with a prisoner variant; Count equals the four variants before it.
 */
using UnityEngine;

public class PrisonerData : EnemyData
{
    public enum eType
    {
        prisoner_01,
        prisoner_02,
        prisoner_03,
        prisoner_04,

        Count,
    }

    public PrisonerData.eType       PrisonerType;
}
