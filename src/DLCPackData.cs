/// <summary>
/// One downloadable content pack, keyed by id.
/// </summary>
public class DLCPackData : BaseData
{
}
