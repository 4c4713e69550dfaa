/// <summary>
/// Data record holding a chance value and two text ids, both empty by default.
/// </summary>
public class BreakthroughChancesText : BaseData
{
    public float chance;
    public string textId = string.Empty;
    public string stateTextId = string.Empty;
}
