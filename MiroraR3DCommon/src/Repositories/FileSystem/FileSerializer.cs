/*
 * Keeps a process-wide table from a model type to its IFileSerializer and sends file writes, reads
 * and exports for that type through it. A serializer must be registered for T first, because the
 * lookups index the table directly and throw KeyNotFoundException when the type is missing.
 */
namespace Mirora.R3D.Common.Repositories.FileSystem
{
	using System;
	using System.Collections.Generic;
	using System.IO;
	using System.Xml.Serialization;

	public static class FileSerializer
	{
		static Dictionary<Type, IFileSerializer> serializers = new Dictionary<Type, IFileSerializer>();


		public static void RegisterSerializer<T>(IFileSerializer serializer)
		{
			// A second registration for the same type is ignored, so the first serializer stays in
			// use.
			if (serializers.ContainsKey(typeof(T))) return;
			serializers.Add(typeof(T), serializer);
		}

		public static bool Get<T>(out IFileSerializer serializer)
		{
			return serializers.TryGetValue(typeof(T), out serializer);
		}

		public static void Serialize<T>(string filename, T model)
		{
			// FileMode.Create truncates an existing file before writing.
			using (FileStream fs = File.Open(filename, FileMode.Create, FileAccess.Write, FileShare.Read))
				SerializeDataToStream(fs, model);
		}

        private static void SerializeDataToStream<T>(Stream stream, T model)
		{
			IFileSerializer serializer = serializers[typeof(T)];
			using (StreamWriter writer = new StreamWriter(stream))
			{
				serializer.Serialize(model, writer);
				writer.Flush();
			}
		}

		public static T Deserialize<T>(string filename)
		{
			using (FileStream fs = File.Open(filename, FileMode.Open, FileAccess.Read, FileShare.Read))
				return DeserializeDataFromStream<T>(fs);
		}

		public static T DeserializeDataFromStream<T>(Stream stream)
		{
			IFileSerializer serializer = serializers[typeof(T)];
			// Disposing the reader also closes the caller's stream, so it cannot be reused
			// afterwards.
			using (StreamReader reader = new StreamReader(stream))
			{
				return (T) serializer.Deserialize(reader);
			}
		}

		public static FileSystemRepositoryResult Export<T>(T instance, RepositoryInfo info, string destinationFolder = "")
		{
			var serializer = serializers[typeof(T)];
			return serializer.Export(instance, info, destinationFolder);
		}

    }
}
