/// <summary>
/// A part (a fuel tank, a gas bottle) that hands every blow on to the destructible it belongs to.
/// </summary>
public class DestructibleProxy : Destructible
{
	public Destructible target;

	public override bool IsDestroyed()
	{
		return target == null || target.IsDestroyed();
	}

	public override bool IsExplosive()
	{
		return target != null && target.IsExplosive();
	}

	public override void OnDamage(DamageInfo damageInfo)
	{
		if (target != null)
		{
			target.OnDamage(damageInfo);
		}
	}
}
