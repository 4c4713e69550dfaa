/// <summary>
/// Popping off displacement direction
/// </summary>
public enum DropSide
{
    /// <summary>
    /// None is 0, the default value, and Count (5) includes None.
    /// </summary>
    None = 0,
    Left,
    Right,
    Forward,
    Backward,
    Count
}
