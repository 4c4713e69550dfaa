/// <summary>
/// One boss dialogue line; Process trims whitespace from both ends of its text.
/// </summary>
public class BossDialogData : BaseData
{
    public string boss;
    public int moment;
    public int num;
    public int speaker;
    public string text;

    public override void Process()
    {
        text = text.Trim();
    }
}
