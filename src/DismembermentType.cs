/// <summary>
/// Body-part loss kinds from None at -1; Count is 8, the number of values from Drop_Head to
/// Drop_Ragdoll.
/// </summary>
public enum DismembermentType
{
    None = -1,
    Drop_Head = 0,
    Drop_Left_Arm,
    Drop_Right_Arm,
    Drop_Left_Leg,
    Drop_Right_Leg,
    Drop_Upper_Body,
    Drop_All,
    Drop_Ragdoll,
    Count
}
