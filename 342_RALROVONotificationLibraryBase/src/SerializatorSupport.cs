/*
 * Caches one DataContractJsonSerializer per type and hands it to a caller's action only while a
 * shared lock is held, and converts between strings and rewound memory streams for JSON input and
 * output.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Json;
using System.Security.Cryptography;


namespace RALROVO.NotificationLibrary.Base
{
	internal static class SerializatorSupport
	{
		private static Dictionary<Type, DataContractJsonSerializer> m_Serializers = new Dictionary<Type, DataContractJsonSerializer>();
		private static object m_SerializersLock = new object();
		/// <summary>
		/// Caller must hold m_SerializersLock, because the dictionary has no locking of its own.
		/// </summary>
		private static DataContractJsonSerializer GetSerializer_NeedToLock(Type type)
		{
			if (!m_Serializers.ContainsKey(type))
				m_Serializers.Add(type, new DataContractJsonSerializer(type));

			return m_Serializers[type];
		}
		public static void SerializeDeserialize(Type type, Action<DataContractJsonSerializer> actionInLock)
		{
			lock (m_SerializersLock)
			{
				var serializer = GetSerializer_NeedToLock(type);
				// The action runs inside the lock, so slow work here blocks serialization of every
				// type.
				actionInLock(serializer);
			}
		}

		public static Stream GetStreamFromString(string s)
		{
			var memStream = new MemoryStream();
			var sw = new StreamWriter(memStream);
			sw.Write(s);
			sw.Flush();
			// Rewinds for reading; the writer stays undisposed, because disposing it would close
			// the stream.
			memStream.Position = 0;
			return memStream;
		}

		public static string GetStringFromStream(Stream s)
		{
			s.Position = 0;
			string result;
			// Disposing the reader also closes the caller's stream.
			using (var streamReader = new StreamReader(s))
			{
				result = streamReader.ReadToEnd();
			}
			return result;
		}
	}
}
