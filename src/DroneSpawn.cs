/// <summary>
/// A spawn point in the air, held by one drone at a time (see Hive.FreeDroneSpawn).
/// </summary>
public class DroneSpawn : Spawn
{
}
