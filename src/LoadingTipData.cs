/// <summary>
/// Loading tip entry with an index, a text id and its text parameters.
/// </summary>
public class LoadingTipData : BaseData
{
    public int tipIndex;
    public string tipTextId;
    public string tipTextParams;

    public LoadingTipData()
    {
    }
}
