// The state of the ragdolled anim character
public enum RagdollState
{
    /// <summary>
    /// Count is the number of states, 3.
    /// </summary>
    animated = 0,   // animating
    ragdolled,      // ragdolling
    blendToAnim,    // moving from ragdolled state to animation
    Count
}
