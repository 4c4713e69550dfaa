/*
 * Internal JSON-mapping helpers: Condition names where a writer currently sits, and the exporter
 * and importer delegates convert between objects and JSON.
 */
using System;
using System.Reflection;

namespace LitJson
{
	internal enum Condition
	{
		InArray = 0,
		InObject,
		NotAProperty,
		Property,
		Value,
	}

	internal delegate void ExporterFunc(object obj, JsonWriter writer);
	public delegate void ExporterFunc<T>(T obj, JsonWriter writer);

	internal delegate object ImporterFunc(object input);
	public delegate TValue ImporterFunc<TJson, TValue>(TJson input);

	/// <summary>
	/// Describes one mapped member: its reflection info, whether it is a field, and its type.
	/// </summary>
	internal struct PropertyMetadata
	{
		public MemberInfo Info;
		public bool IsField;
		public Type Type;
	}

	public delegate IJsonWrapper WrapperFactory();
}
