/// <summary>
/// One row of the colour table, keyed by id.
/// </summary>
public class ColorData : BaseData
{
}
