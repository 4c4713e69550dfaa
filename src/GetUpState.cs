public enum GetUpState
{
    /// <summary>
    /// None is -1, so the first real state is 0.
    /// </summary>
    None = -1, 
    FromBelly = 0,   
    FromBack = 1,    
    Finished = 2,    // getting up is done
    Cannot = 3       // cannot get up due to limb trauma, etc
}
