/// <summary>
/// What a post effect's Tick asks of the pipeline: carry on, or be built again before the next
/// frame.
/// </summary>
public enum PipelineResetStatus
{
	DontReset,
	Reset
}
