/*
 * Identifies one database variable by an array of key/value pairs, which is persisted as a list
 * named "keys". The driver fills a runtime lookup table from Keys, and KeyMatch uses that table to
 * match response records.
 */
using System;
using System.Collections.Generic;

using RALROVO.Core.Persistence;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.Db.Server.Shared;

namespace RALROVO.JalmeDor.RT2Com.Drivers.BasicPack.CymerexDb
{
	[SerializationGuid("C9D73D3D-76DE-46AC-BAAF-E83FF4AF0153")]
	public struct CymerexDbElementAddr : IRalrovoSerializable
	{
		public KeyValuePair[] Keys;

		/// <summary>
		/// Not persisted. It stays null until the driver's InitRuntime fills it, and KeyMatch
		/// treats null as no match.
		/// </summary>
		internal Dictionary<string, string> m_KeyValueAccelTable;

		#region IRalrovoSerializable Members

		public string DefaultName
		{
			get { return "mdbAddr"; }
		}

		public Guid TypeId
		{
			get { return SerializationGuidAttribute.GetTypeGuid(this.GetType()); }
		}

		/// <summary>
		/// If the "keys" list is missing, Keys becomes null. If it is present, it is copied into a
		/// new array.
		/// </summary>
		public void ReadFrom(IReader reader)
		{
			IList<KeyValuePair> keyValuePairs = reader.ReadListOfObjects<KeyValuePair>("http://dev.vendor.example/rt2com", "keys");
			if (keyValuePairs != null)
			{
				Keys = new KeyValuePair[keyValuePairs.Count];
				for (int i = 0; i < keyValuePairs.Count; i++)
				{
					Keys[i] = keyValuePairs[i];
				}
			}
			else
			{
				Keys = null;
			}
		}

		public void WriteTo(IWriter writer)
		{
			if (Keys != null)
			{
				writer.WriteListOfObjects("http://dev.vendor.example/rt2com", "keys", Keys);
			}
		}
		#endregion
	}
}
