// Stand-in for the engine's TextAsset: the text and bytes of a plain file under Resources or in a
// bundle.
using System.Text;

namespace UnityEngine
{
	public class TextAsset : Object
	{
		private byte[] m_Bytes = new byte[0];

		public TextAsset()
		{
		}

		internal TextAsset(string name, byte[] bytes)
		{
			this.name = name;
			m_Bytes = bytes;
		}

		public string text
		{
			get
			{
				// A byte order mark is not part of the text.
				int skip = m_Bytes.Length >= 3 && m_Bytes[0] == 0xEF && m_Bytes[1] == 0xBB && m_Bytes[2] == 0xBF ? 3 : 0;
				return Encoding.UTF8.GetString(m_Bytes, skip, m_Bytes.Length - skip);
			}
		}

		public byte[] bytes
		{
			get { return m_Bytes; }
		}

		public override string ToString()
		{
			return text;
		}
	}
}
