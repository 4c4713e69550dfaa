/*
 * Exposes a stage number set in the inspector, read-only from code.
 */
using UnityEngine;

public class StageId : MonoBehaviourExt
{
    [SerializeField]
    private int m_stage = 0;
         
    public int Stage { get { return m_stage; } }
}
