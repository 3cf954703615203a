/*
 * Serializable address of a read element: an array of key/value pairs that the driver sends as the
 * element's key set and matches returned records against. Only Keys is read and written; the
 * lookup table is not serialized and is filled by the driver at start-up.
 */
using System;
using System.Collections.Generic;
using RALROVO.Core;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.Db.Server.Shared;

namespace RALROVO.JalmeDor.RT2Com.Drivers.BasicPack.CymerexDb
{
	[SerializationGuid("C9D73D3D-76DE-46AC-BAAF-E83FF4AF0153")]
	public struct CymerexDbElementAddr : IRalrovoSerializable
	{
		public KeyValuePair[] Keys;

		/// <summary>
		/// Built from Keys by the driver's InitRuntime and null until then; being inside a struct,
		/// it persists only when the updated copy is assigned back to the element.
		/// </summary>
		internal Dictionary<string, string> m_KeyValueAccelTable;

		public string DefaultName
		{
			get
			{
				return "mdbAddr";
			}
		}

		public Guid TypeId
		{
			get
			{
				return SerializationGuidAttribute.GetTypeGuid(GetType());
			}
		}

		public void ReadFrom(IReader reader)
		{
			IList<KeyValuePair> list = reader.ReadListOfObjects<KeyValuePair>("http://dev.jalmedor.eu/rt2com", "keys", new object[0]);
			// A null list from the reader leaves Keys null, and WriteTo then writes nothing, so a
			// null address stays null across a round trip.
			if (list != null)
			{
				Keys = new KeyValuePair[list.Count];
				for (int i = 0; i < list.Count; i++)
				{
					Keys[i] = list[i];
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
				writer.WriteListOfObjects("http://dev.jalmedor.eu/rt2com", "keys", Keys);
			}
		}
	}
}
