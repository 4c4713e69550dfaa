// Stand-in for the UnionAssets event dispatcher's event: the name it was dispatched under and the
// data it carries.
namespace UnionAssets.FLE
{
	public class CEvent
	{
		public CEvent(string name, object data)
		{
			this.name = name;
			this.data = data;
		}

		public string name { get; private set; }

		public object data { get; private set; }
	}
}
