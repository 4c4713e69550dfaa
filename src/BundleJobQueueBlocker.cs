// handy job to stop any other jobs getting run until it finishes
public class BundleJobQueueBlocker : BundleJob
{
	public BundleJobQueueBlocker() : 
	base( null, null, null, false, BundleJob.AssetType.Misc )
	{
		AddMessage( string.Format( "Created queue blocker job") );
		SetBlocking();
	}

	public override void Start( BundleManager manager )
	{
		base.Start( manager );
	}

	public override void Update()
	{
		base.Update();
		SetFinished();
	}
}
