// Stand-in for the maker's runtime data protection internals (EncryptedData, SpecializedSerializer)
// behind the game's Encrypted<T>: the serialized value is kept in memory as it is and given back
// exactly as it was stored.
using System;
using System.IO;
using System.Text;
using Zenmetor.RuntimeDataProtection.Serialization;

namespace Zenmetor.RuntimeDataProtection.Internal
{
	public class EncryptedData
	{
		private byte[] _data = new byte[0];

		public int DataLength
		{
			get { return _data.Length; }
		}

		public void Set(byte[] buffer, int offset, int count)
		{
			_data = new byte[count];
			Array.Copy(buffer, offset, _data, 0, count);
		}

		public void Get(byte[] buffer, int offset, int count)
		{
			Array.Copy(_data, 0, buffer, offset, count);
		}

		public void Reset()
		{
			_data = new byte[0];
		}

		public EncryptedData Clone()
		{
			EncryptedData copy = new EncryptedData();
			copy._data = (byte[])_data.Clone();
			return copy;
		}
	}

	/// <summary>
	/// Writes the values Encrypted&lt;T&gt; holds (bool, int, long, float, double, string) in binary
	/// form.
	/// </summary>
	public class SpecializedSerializer : ISerializer
	{
		public void Serialize(Stream stream, object obj)
		{
			using (BinaryWriter writer = new BinaryWriter(stream, Encoding.UTF8, true))
			{
				switch (Type.GetTypeCode(obj.GetType()))
				{
				case TypeCode.Boolean: writer.Write((bool)obj); break;
				case TypeCode.Int32: writer.Write((int)obj); break;
				case TypeCode.Int64: writer.Write((long)obj); break;
				case TypeCode.Single: writer.Write((float)obj); break;
				case TypeCode.Double: writer.Write((double)obj); break;
				case TypeCode.String: writer.Write((string)obj); break;
				default: throw new NotSupportedException("Cannot serialize " + obj.GetType());
				}
			}
		}

		public object Deserialize(Stream stream, Type type)
		{
			using (BinaryReader reader = new BinaryReader(stream, Encoding.UTF8, true))
			{
				switch (Type.GetTypeCode(type))
				{
				case TypeCode.Boolean: return reader.ReadBoolean();
				case TypeCode.Int32: return reader.ReadInt32();
				case TypeCode.Int64: return reader.ReadInt64();
				case TypeCode.Single: return reader.ReadSingle();
				case TypeCode.Double: return reader.ReadDouble();
				case TypeCode.String: return reader.ReadString();
				default: throw new NotSupportedException("Cannot deserialize " + type);
				}
			}
		}
	}
}
