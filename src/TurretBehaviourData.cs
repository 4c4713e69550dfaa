/// <summary>
/// Holds one turret behaviour's timing and health-reduction settings as plain public fields.
/// </summary>
public class TurretBehaviourData : BaseData
{
    public string type;
    public float shootTime;
    public float coolDownTime;
    public float increaseInCoolDownTime;
    public float healthReduction;
}
