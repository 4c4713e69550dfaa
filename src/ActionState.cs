/// <summary>
/// Lifecycle states of an action, numbered upward from Created at 1.
/// </summary>
public enum ActionState
{
    Created = 1,
    Started,
    Finished,
    Terminated
}
