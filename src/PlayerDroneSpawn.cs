/// <summary>
/// Where the player's own drones appear and the rocket strike starts from.
/// </summary>
public class PlayerDroneSpawn : DroneSpawn
{
}
