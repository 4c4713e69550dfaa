/// <summary>
/// Adds nothing to DroneSpawn; only its type sets it apart.
/// </summary>
public class EnemyDroneSpawn : DroneSpawn
{
}
