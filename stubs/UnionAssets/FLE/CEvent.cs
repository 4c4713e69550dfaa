// Stand-in for the UnionAssets event dispatcher's event. The game only names it in a handler
// delegate and never dispatches one, so it carries nothing.
namespace UnionAssets.FLE
{
	public class CEvent
	{
	}
}
