/*
 * Keeps an in-memory registry of schema records keyed by name and token, each record holding its
 * versions by version key. All access to the registry goes through one lock object, and lookups by
 * numeric id scan every record. Versions can be added only to a record already registered, and
 * SetRealDef updates a record found by id in place.
 */
using RALROVO.StructuredStorage.Shared;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RALROVO.StructuredStorage.Engine
{
	/// <summary>
	/// The Tuple base gives value equality and hashing on (name, token), so a newly built key finds
	/// a stored record; the constructor takes token first but stores name as Item1.
	/// </summary>
	public class SchemaIdentityKey : Tuple<String, Guid>
	{
		public String Name { get { return this.Item1; } }
		public Guid Token { get { return this.Item2; } }

		public SchemaIdentityKey(Guid token, String name) : base(name, token)
		{ }
	}

	public class SchemaRecord
	{
		public ulong Id;
		public String Name;
		public Guid Token;
		public String RealName;
		public SSSchemaDef RealSchemaDef;
		public readonly Dictionary<SchemaVersionKey, SchemaVersionRecord> SchemaVersions;

		public SchemaRecord()
		{
			SchemaVersions = new Dictionary<SchemaVersionKey, SchemaVersionRecord>(new SchemaVersionKeyEqualityComparer());
		}

		public uint GetMaxMainVersion()
		{
			// Highest MainVersion among the versions, or 0 when there are none.
			return SchemaVersions.Count > 0 ? SchemaVersions.Max(o => o.Key.MainVersion) : (uint)0;
		}
	}

	public class Schemas
	{
		ILogger m_Logger;
		ILoggerFactory m_LoggerFactory;
		Object m_Lock;
		Dictionary<SchemaIdentityKey, SchemaRecord> m_Schemas;

		public Schemas(ILoggerFactory loggerFactory)
		{
			m_LoggerFactory = loggerFactory;
			m_Logger = loggerFactory?.CreateLogger<Schemas>();
			m_Lock = new Object();
			m_Schemas = new Dictionary<SchemaIdentityKey, SchemaRecord>();
		}

		public void Add(SchemaRecord schemaRecord)
		{
			if (schemaRecord == null)
			{
				throw new StructuredStorageServerException("Argument schemaRecord cannot be null.");
			}
			else if (schemaRecord.SchemaVersions == null)
			{
				throw new StructuredStorageServerException("SchemaVersions cannot be null.");
			}
			lock (m_Lock)
			{
				// Dictionary.Add throws if a record with the same name and token is already
				// registered.
				m_Schemas.Add(new SchemaIdentityKey(schemaRecord.Token, schemaRecord.Name), schemaRecord);
			}
		}

		public SchemaRecord Get(ulong schemaId)
		{
			lock (m_Lock)
			{
				// Linear search by Id; the first match wins, and null is returned if there is
				// none.
				return m_Schemas.Values.FirstOrDefault(o => o.Id == schemaId);
			}
		}

		public SchemaRecord Get(SchemaIdentityKey schemaIdentityKey)
		{
			if (schemaIdentityKey == null)
			{
				throw new ArgumentNullException("SchemaIdentityKey cannot be null.");
			}
			lock (m_Lock)
			{
				SchemaRecord schemaRecord;
				m_Schemas.TryGetValue(schemaIdentityKey, out schemaRecord);
				return schemaRecord;
			}
		}

		public void SetRealDef(ulong schemaId, SSSchemaDef realSchemaDef)
		{
			lock (m_Lock)
			{
				// An unknown id is ignored without error.
				var record = m_Schemas.Values.FirstOrDefault(o => o.Id == schemaId);
				if (record != null)
				{
					record.RealSchemaDef = realSchemaDef;
				}
			}
		}

		/// <summary>
		/// Returns null when either the schema or the version key is missing.
		/// </summary>
		public SchemaVersionRecord? FindVersion(SchemaIdentityKey schemaIdentityKey, SchemaVersionKey versionKey)
		{
			if (schemaIdentityKey == null)
			{
				throw new ArgumentNullException("SchemaIdentityKey cannot be null.");
			}
			lock (m_Lock)
			{
				SchemaRecord schemaRecord;
				if (m_Schemas.TryGetValue(schemaIdentityKey, out schemaRecord))
				{
					SchemaVersionRecord schemaVersion;
					if (schemaRecord.SchemaVersions.TryGetValue(versionKey, out schemaVersion))
					{
						return schemaVersion;
					}
				}
			}
			return null;
		}

		public void AddVersion(SchemaIdentityKey schemaIdentityKey, SchemaVersionRecord schemaVersionRecord)
		{
			if (schemaIdentityKey == null)
			{
				throw new ArgumentNullException("SchemaIdentityKey cannot be null.");
			}
			lock (m_Lock)
			{
				SchemaRecord schemaRecord;
				// If the schema is not registered, the version is dropped without error.
				if (m_Schemas.TryGetValue(schemaIdentityKey, out schemaRecord))
				{
					if (schemaRecord.SchemaVersions.ContainsKey(schemaVersionRecord.VersionKey))
					{
						m_Logger?.LogWarning($"The same version '{{0}}' was already added for schema {{1}}/{{2:D}}.", schemaVersionRecord.VersionKey, schemaIdentityKey.Name, schemaIdentityKey.Token);
					}
					schemaRecord.SchemaVersions.Add(schemaVersionRecord.VersionKey, schemaVersionRecord);
				}
			}
		}
	}
}
