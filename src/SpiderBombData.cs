/// <summary>
/// Extends character data with a sound name field for the bomb's explosion.
/// </summary>
public class SpiderBombData : CharacterData
{
    public string explosionSound;
}
