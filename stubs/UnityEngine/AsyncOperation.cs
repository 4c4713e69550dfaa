// Stand-in for the engine's AsyncOperation: done when the work it stands for is done (level loads
// finish at the end of the frame; asset loads here finish at once).
namespace UnityEngine
{
	public class AsyncOperation : YieldInstruction
	{
		internal bool m_Done;

		public bool isDone
		{
			get { return m_Done; }
		}

		public float progress
		{
			get { return m_Done ? 1f : 0.9f; }
		}

		public int priority { get; set; }

		public bool allowSceneActivation { get; set; } = true;
	}
}
