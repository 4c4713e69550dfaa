/*
 * Contracts for pluggable data readers and writers, chosen by content type or file extension, plus
 * hooks for types that read and write their own JSON.
 */
using System;
using System.IO;
using System.Text;

namespace JsonFx.Json
{
	public interface IDataReader
	{
		string ContentType { get; }

		object Deserialize(TextReader input, Type data);
	}

	public interface IDataReaderProvider
	{
		IDataReader Find(string contentTypeHeader);
	}

	public interface IDataWriter
	{
		Encoding ContentEncoding { get; }
		string ContentType { get; }
		string FileExtension { get; }

		void Serialize(TextWriter output, object data);
	}

	public interface IDataWriterProvider
	{
		IDataWriter DefaultDataWriter { get; }

		IDataWriter Find(string extension);
		/// <summary>
		/// This overload picks a writer from Accept and Content-Type header strings, and the other
		/// one from a file extension.
		/// </summary>
		IDataWriter Find(string acceptHeader, string contentTypeHeader);
	}

	public interface IJsonSerializable
	{
		void ReadJson(JsonReader reader);
		void WriteJson(JsonWriter writer);
	}

	/// <summary>
	/// Typed callback that writes one value of type T through a JsonWriter.
	/// </summary>
	public delegate void WriteDelegate<T>(JsonWriter writer, T value);
}
