/// <summary>
/// A flight lane of the aerial hunter-killer from one pen to another; CanShoot lets it fire on the
/// way.
/// </summary>
public class HKAerialPath : HdPath
{
	public HKAerialPen StartPen;

	public HKAerialPen EndPen;

	public bool CanShoot;
}
