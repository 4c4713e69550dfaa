// Stand-in for the maker's storage manager (Zenmetor.StorageManager): reads and writes the game's
// XML files under the engine's persistent data folder with XmlSerializer.
using System;
using System.IO;
using System.Xml.Serialization;
using UnityEngine;

namespace Zenmetor
{
	public static class StorageManager
	{
		/// <summary>
		/// Thrown when a file is there but does not hold what was asked for.
		/// </summary>
		public class StorageManagerException : Exception
		{
			public StorageManagerException(string message, Exception innerException)
				: base(message, innerException)
			{
			}
		}

		public static string PersistentDataPath
		{
			get { return Application.persistentDataPath; }
		}

		public static string TemporaryCachePath
		{
			get { return Application.temporaryCachePath; }
		}

		public static byte[] ReadFromLocation(string path)
		{
			return File.ReadAllBytes(path);
		}

		public static T ReadXmlFromLocation<T>(string path)
		{
			return (T)ReadXml(path, typeof(T));
		}

		/// <summary>
		/// Reads fileName from the persistent data folder as it stands.
		/// </summary>
		public static object ReadXmlWithoutChecking(string fileName, Type type)
		{
			return ReadXml(Path.Combine(PersistentDataPath, fileName), type);
		}

		public static void WriteXml(string fileName, object data)
		{
			using (FileStream stream = File.Create(Path.Combine(PersistentDataPath, fileName)))
			{
				new XmlSerializer(data.GetType()).Serialize(stream, data);
			}
		}

		private static object ReadXml(string path, Type type)
		{
			using (FileStream stream = File.OpenRead(path))
			{
				try
				{
					return new XmlSerializer(type).Deserialize(stream);
				}
				catch (InvalidOperationException e)
				{
					throw new StorageManagerException("Cannot read " + path + " as " + type.Name, e);
				}
			}
		}
	}
}
