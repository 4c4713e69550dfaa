/// <summary>
/// A cover for the big walkers; TurnInPlace makes them turn on the spot before they leave it.
/// </summary>
public class HeavyEnemyCover : EnemyCover
{
	public bool m_turnInPlace;

	public bool TurnInPlace
	{
		get
		{
			return m_turnInPlace;
		}
	}
}
