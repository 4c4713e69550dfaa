/// <summary>
/// Collectable settings: the type names what the collectable is (a squadmate, recruit or scrap
/// metal), and the texts are localisation keys.
/// </summary>
public class CollectableData : BaseData
{
	public string type;
	public string title;
	public string details;
	public string requementNotMetText;
}
