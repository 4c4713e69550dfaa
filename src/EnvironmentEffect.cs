/// <summary>
/// A tagged scenery effect that mission scripts set off.
/// </summary>
public class EnvironmentEffect : Locator
{
	public override bool IsFreeToOccupy()
	{
		return true;
	}
}
