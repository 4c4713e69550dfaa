using UnityEngine;

/// <summary>
/// Enemy covers draw in red. m_canDoMelee is public so each cover can set it, and code reads it
/// through CanDoMelee.
/// </summary>
public class EnemyCover : Cover
{
	public bool m_canDoMelee = true;

	public bool CanDoMelee
	{
		get
		{
			return m_canDoMelee;
		}
	}

	protected override Color GetColor()
	{
		return Color.red;
	}
}
