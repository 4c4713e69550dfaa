/// <summary>
/// Reports itself free even while occupied, so it can be reused at any time.
/// </summary>
public class SpawnHostage : Locator
{
	public override bool IsFreeToOccupy()
	{
		return true;
	}
}
