/// <summary>
/// The locator a tagged character carries, so that mission scripts find it by tag.
/// </summary>
public class CharacterLocator : Locator
{
	public override bool IsFreeToOccupy()
	{
		return false;
	}
}
