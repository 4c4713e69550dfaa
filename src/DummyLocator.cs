/// <summary>
/// A tagged place in the level that mission scripts refer to; nothing stands on it.
/// </summary>
public class DummyLocator : Locator
{
	public override bool IsFreeToOccupy()
	{
		return true;
	}
}
