/// <summary>
/// Cover settings for one cover name at one mission tier. A negative value, the default for a blank
/// cell, keeps the value set on the cover's component.
/// </summary>
public class CoverTierData : BaseData
{
	public string coverName;
	public int tier;
	public float maxHitPoints = -1f;
	public float explosionDamageCenter = -1f;
	public float explosionDamageBorders = -1f;
	public float explosionRadius = -1f;
	public float explosionImpulse = -1f;
}
