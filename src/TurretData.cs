/// <summary>
/// Adds nothing to EnemyData, so a turret carries exactly the enemy fields.
/// </summary>
public class TurretData : EnemyData
{
}
