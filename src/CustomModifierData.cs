/// <summary>
/// One custom modifier, keyed by id inside its group.
/// </summary>
public class CustomModifierData : BaseData
{
}
