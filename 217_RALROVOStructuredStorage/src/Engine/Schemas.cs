/*
 * Holds the in-memory catalog of schemas and their versions, plus a registry of open database
 * transactions. SchemaRecord pairs a schema row with its loaded versions. Schemas indexes those
 * records by name and token under one lock. Transactions<T> issues hex id strings and stores each
 * database transaction under its parsed numeric id. Its CleanUp rolls back entries that have sat
 * idle past a timeout or that belong to a cancelled lock. Ids from GenerateNextIdStr are uppercase
 * hex, which is the form PushTransaction and the lookups parse back into the dictionary key.
 */
using RALROVO.StructuredStorage.Shared;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RALROVO.StructuredStorage.Engine
{
	#region internal class SchemaIdentityKey : Tuple<string,Guid>

	/// <summary>
	/// Tuple supplies structural Equals and GetHashCode, so two separately built keys with the same
	/// name and token find the same dictionary entry; the name compares with ordinary
	/// case-sensitive string equality.
	/// </summary>
	internal class SchemaIdentityKey : Tuple<string, Guid>
	{
		public string Name => Item1;
		public Guid Token => Item2;

		/// <summary>
		/// The constructor takes the token first but stores the name as Item1, so the argument
		/// order differs from the Item order.
		/// </summary>
		public SchemaIdentityKey(Guid token, string name) : base(name, token) { }

	}

	#endregion

	#region internal class SchemaRecord

	/// <summary>
	/// Represents schema record in a database and loaded in a memory. Realised by class SchemaRecord.
	/// </summary>
	internal class SchemaRecord
	{
		/// <summary>
		/// Database id
		/// </summary>
		public ulong Id;
		public string Name;
		public Guid Token;
		/// <summary>
		/// The name actually used in the database, which can carry a numeric suffix when the plain
		/// name was already taken (see FindFreeRealNameForSchemaAsync).
		/// </summary>
		public string RealName;
		/// <summary>
		/// Real definition as in the database, if null then definition was not read yet.
		/// Usually read only one time after open database.
		/// </summary>
		public SSSchemaDef RealSchemaDef;
		/// <summary>
		/// Versions loaded from database,
		/// </summary>
		public readonly Dictionary<SchemaVersionKey, SchemaVersionRecord> SchemaVersions;

		public SchemaRecord()
		{
			// Lookups and duplicate checks on versions go through SchemaVersionKeyEqualityComparer
			// rather than the key type's own equality.
			SchemaVersions = new Dictionary<SchemaVersionKey, SchemaVersionRecord>(new SchemaVersionKeyEqualityComparer());
		}

		public uint GetMaxMainVersion()
		{
			// Enumerable.Max throws on an empty sequence, hence the count guard. For example,
			// versions with main versions 1, 1 and 3 give 3, and no versions give 0.
			if(SchemaVersions.Count > 0) return SchemaVersions.Max(o=> o.Key.MainVersion);
			return 0;
		}
	}

	#endregion
	#region internal class Schemas

	/// <summary>
	/// Schemas Collection Container.
	/// Not persistent, just in memory and thread safe. Filled from the database with LoadSchemasAsync().
	/// . if schema or version added, then call adequate funciton in this class to update it in memory. 
	/// </summary>
	internal class Schemas
	{
		private ILogger m_Logger;
		private ILoggerFactory m_LoggerFactory;

		/// <summary>
		/// Thread safe.
		/// </summary>
		private readonly object m_Lock;
		/// <summary>
		/// Key = Schema Name + Schema Token
		/// </summary>
		private readonly Dictionary<SchemaIdentityKey, SchemaRecord> m_Schemas;

		public Schemas(ILoggerFactory loggerFactory)
		{
			m_LoggerFactory = loggerFactory;
			// With a null factory the logger stays null, and every log call here uses ?. so
			// logging is simply skipped.
			m_Logger = loggerFactory?.CreateLogger<Schemas>();

			m_Lock = new object();

			m_Schemas = new Dictionary<SchemaIdentityKey, SchemaRecord>();
		}

		#region Operations

		internal void Add(SchemaRecord schemaRecord)
		{
			if (schemaRecord == null) throw new StructuredStorageServerException("Argument schemaRecord cannot be null.");
			if (schemaRecord.SchemaVersions == null) throw new StructuredStorageServerException("SchemaVersions cannot be null.");

			lock (m_Lock)
			{
				// Dictionary.Add throws ArgumentException if a record with the same name and token
				// is already present.
				m_Schemas.Add(new SchemaIdentityKey(schemaRecord.Token, schemaRecord.Name), schemaRecord);
			}
		}

		/// <summary>
		/// Returns schema record with specified database id if it exists, otherwise returns null
		/// </summary>
		/// <param name="schemaId"></param>
		/// <returns></returns>
		internal SchemaRecord Get(ulong schemaId)
		{
			lock (m_Lock)
			{
				// The dictionary is keyed by name and token, not by id, so this scans every record
				// and returns the first with a matching Id, or null.
				return m_Schemas.Values.FirstOrDefault(o => o.Id == schemaId);
			}
		}

		internal SchemaRecord Get(SchemaIdentityKey schemaIdentityKey)
		{
			if (schemaIdentityKey == null) throw new ArgumentNullException("SchemaIdentityKey cannot be null.");
			lock (m_Lock)
			{
				// A missing key leaves schemaRecord at its default, so the caller gets null rather
				// than an exception.
				m_Schemas.TryGetValue(schemaIdentityKey, out var schemaRecord);
				return schemaRecord;
			}
		}

		internal void SetRealDef(ulong schemaId, SSSchemaDef realSchemaDef)
		{
			lock (m_Lock)
			{
				// An unknown id leaves everything unchanged and reports nothing.
				var schemaRecord = m_Schemas.Values.FirstOrDefault(o => o.Id == schemaId);
				if (schemaRecord != null)
				{
					schemaRecord.RealSchemaDef = realSchemaDef;
				}
			}
		}

		internal SchemaVersionRecord? FindVersion(SchemaIdentityKey schemaIdentityKey, SchemaVersionKey versionKey)
		{
			if(schemaIdentityKey == null) throw new ArgumentNullException("SchemaIdentityKey cannot be null.");
			lock (m_Lock)
			{
				// Returns null both when the schema is unknown and when the schema exists but
				// lacks that version.
				if (m_Schemas.TryGetValue(schemaIdentityKey, out var schemaRecord))
				{
					if (schemaRecord.SchemaVersions.TryGetValue(versionKey, out var schemaVersionRecord))
					{
						return schemaVersionRecord;
					}
				}
			}
			return null;
		}

		internal void AddVersion(SchemaIdentityKey schemaIdentityKey, SchemaVersionRecord schemaVersionRecord)
		{
			if(schemaIdentityKey == null) throw new ArgumentNullException("SchemaIdentityKey cannot be null.");
			lock (m_Lock)
			{
				// When the schema key is unknown, the version is dropped without notice.
				if (m_Schemas.TryGetValue(schemaIdentityKey, out var schemaRecord))
				{
					if(schemaRecord.SchemaVersions.ContainsKey(schemaVersionRecord.VersionKey))
					{
						m_Logger?.LogWarning("The same version '{0}' was already added for schema {1}/{2:D}.", schemaVersionRecord.VersionKey, schemaIdentityKey.Name, schemaIdentityKey.Token);
					}
					schemaRecord.SchemaVersions.Add(schemaVersionRecord.VersionKey, schemaVersionRecord);
				}
			}
		}


		#endregion

	}

	#endregion

	#region internal class TransactionsRecord<T> where T : IDbTransaction

	/// <summary>
	/// LockId ties the transaction to the lock it was opened for, which CleanUp uses to drop all
	/// transactions of a cancelled lock. LastActivityAt drives the inactivity expiry.
	/// </summary>
	internal class TransactionsRecord<T> where T : System.Data.IDbTransaction
	{
		public string LockId;
		public T Transaction;
		public DateTime CreatedAt;
		public DateTime LastActivityAt;
	}

	#endregion
	#region internal class Transactions<T> where T : IDbTransaction

	/// <summary>
	/// Collection of transactions. Helper class for AccessBase.
	/// </summary>
	/// <typeparam name="T"></typeparam>
	internal class Transactions<T> where T : System.Data.IDbTransaction
	{
		#region Fields

		private ILogger m_Logger;
		private ILoggerFactory m_LoggerFactory;

		/// <summary>
		/// Thread safe.
		/// </summary>
		private readonly object m_Lock;
		/// <summary>
		/// Key = TransactionId as long
		/// </summary>
		private readonly Dictionary<long, TransactionsRecord<T>> m_Transactions;
		/// <summary>
		/// A running counter that each GenerateNextId call advances by a random step.
		/// </summary>
		private long m_LastId;
		private Random m_Rnd_ReqLock;
		internal TimeSpan m_InactivityTimeout;

		#endregion
		#region Constructor

		public Transactions(ILoggerFactory loggerFactory, TimeSpan? transactionInactivityTimeout)
		{
			m_LoggerFactory = loggerFactory;
			m_Logger = loggerFactory?.CreateLogger<Transactions<T>>();

			m_LastId = 0;
			m_Lock = new object();
			m_Transactions = new Dictionary<long, TransactionsRecord<T>>();
			// Seeded from Environment.TickCount offset by a fixed constant.
			m_Rnd_ReqLock = new Random(Environment.TickCount + 765234987);

			// A null timeout falls back to 10 seconds.
			m_InactivityTimeout = transactionInactivityTimeout ?? TimeSpan.FromSeconds(10);
			m_Logger?.LogInformation("TransactionInactivityTimeout={0}", m_InactivityTimeout);
		}

		#endregion

		#region Operations

		#region private

		public string GenerateNextIdStr()
		{
			return ConvertId(GenerateNextId());
		}

		private long GenerateNextId()
		{
			// Random is not thread-safe, so this lock serializes both the generator and the
			// m_LastId update.
			lock (m_Rnd_ReqLock)
			{
				// Next's upper bound is exclusive, so each step is between 1000000 and 9999999.
				// For example, starting from 0 with a step of 2500000, the id becomes 2500000,
				// which GenerateNextIdStr renders as "2625A0".
				m_LastId += m_Rnd_ReqLock.Next(1000000, 10000000);
				// If the sum comes out as 0, a fresh random value replaces it, so the returned id
				// is never 0, the value ConvertId(string) gives for an unparsable string.
				m_LastId = m_LastId != 0 ? m_LastId : m_Rnd_ReqLock.Next(1000000, 10000000);
				return m_LastId;
			}
		}

		private string ConvertId(long id)
		{
			// Uppercase hex with no prefix, the format the string overload parses back.
			return id.ToString("X");
		}

		private long ConvertId(string idStr)
		{
			// Any string that is not plain hex maps to 0, so every malformed id shares the key 0.
			return long.TryParse(idStr, System.Globalization.NumberStyles.HexNumber, null, out var id) ? id : 0;
		}
		#endregion

		internal void PushTransaction(string existingLockId, string newTransactionId, T dbTransaction)
		{
			if (dbTransaction == null) throw new StructuredStorageServerException("DbTransaction for lock cannot be null.");

			var now = DateTime.UtcNow;
			// Parsing happens outside the lock; only the dictionary access needs protection.
			var newTransactionIdAsLong = ConvertId(newTransactionId);

			lock (m_Lock)
			{
				// Both timestamps start at the same instant, so the inactivity clock counts from
				// registration. Add throws if the id is already registered.
				m_Transactions.Add(newTransactionIdAsLong, new TransactionsRecord<T> { Transaction = dbTransaction, CreatedAt = now, LastActivityAt = now, LockId = existingLockId });
			}
		}

		private TransactionsRecord<T> ReadTransaction(string transactionId, bool remove, bool throwIfNotExists)
		{
			var transactionIdAsLong = ConvertId(transactionId);
			lock (m_Lock)
			{
				// Lookup and removal happen under one lock, so when two callers pop the same id
				// only one receives the record.
				if (m_Transactions.TryGetValue(transactionIdAsLong, out var transactionRecord))
				{
					if (remove)
					{
						m_Transactions.Remove(transactionIdAsLong);
					}
					return transactionRecord;
				}
				if (throwIfNotExists)
				{
					throw new StructuredStorageServerException(StructuredStorageResultCode.LockTransactionIdNotFound, $"Transaction '{transactionId}' not found (or was cancelled and rollbacked).");
				}
				return null;
			}
		}

		internal TransactionsRecord<T> PopTransaction(string transactionId, bool throwIfNotExists)
		{
			return ReadTransaction(transactionId, true, throwIfNotExists);
		}

		internal TransactionsRecord<T> GetTransaction(string transactionId, bool throwIfNotExists)
		{
			return ReadTransaction(transactionId, false, throwIfNotExists);
		}

		/// <summary>
		/// An unknown id is ignored; a known one gets its idle time restarted from now.
		/// </summary>
		public void ResetInactiveTimeout(string transactionId)
		{
			var transactionIdAsLong = ConvertId(transactionId);
			lock (m_Lock)
			{
				if (m_Transactions.TryGetValue(transactionIdAsLong, out var transactionRecord))
				{
					transactionRecord.LastActivityAt = DateTime.UtcNow;
				}
			}
		}

		/// <summary>
		/// Routine clean up any expired transactions.
		/// </summary>
		internal void CleanUp(string optionalCancelledLockId = null)
		{
			var now = DateTime.UtcNow;
			List<Tuple<long, TransactionsRecord<T>>> expired = null;

			lock (m_Lock)
			{
				// Removing entries while enumerating a Dictionary throws, so expired keys are
				// gathered first and removed in a second loop.
				foreach (var keyValue in m_Transactions)
				{
					// An entry expires when its idle time exceeds the timeout, or when its LockId
					// equals the cancelled lock id regardless of age. For example, with a 10 s
					// timeout, an entry last touched 12 s ago is taken.
					if (now - keyValue.Value.LastActivityAt > m_InactivityTimeout || (optionalCancelledLockId!=null && optionalCancelledLockId == keyValue.Value.LockId))
					{
						if (expired == null) expired = new List<Tuple<long, TransactionsRecord<T>>>();
						expired.Add(Tuple.Create(keyValue.Key, keyValue.Value));
					}
				}
				if (expired != null)
				{
					foreach (var expiredItem in expired)
					{
						m_Transactions.Remove(expiredItem.Item1);
					}
				}
			}

			// Rollbacks run after the lock is released, so a slow rollback does not block other
			// callers. The entries are already removed, so no one can pop them meanwhile.
			if (expired != null)
			{
				foreach (var expiredItem in expired)
				{
					// Each rollback has its own try, so one failure is logged and the remaining
					// transactions are still rolled back.
					try
					{
						expiredItem.Item2.Transaction.Rollback();
						m_Logger?.LogWarning("Transaction[{0}] exceeded inactivity timeout and was rollbacked.", ConvertId(expiredItem.Item1));
					}
					catch (Exception ex)
					{
						m_Logger?.LogError(ex, "Transaction[{0}] exceeded inactivity timeout and rollback failed.", ConvertId(expiredItem.Item1));
					}
				}
			}
		}
		#endregion

	}

	#endregion
}
