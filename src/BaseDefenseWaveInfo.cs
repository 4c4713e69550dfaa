/// <summary>
/// Data record type that adds no fields or behavior to BaseData.
/// </summary>
public class BaseDefenseWaveInfo : BaseData
{
}
