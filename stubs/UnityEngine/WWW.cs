// Stand-in for the engine's WWW.
namespace UnityEngine
{
	public sealed class WWW
	{
		public bool isDone
		{
			get { return true; }
		}
	}
}
