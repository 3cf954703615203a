/*
 * Holds open database transactions under hex string ids, generated the same way as key lock ids,
 * and rolls back those left idle too long. PushTransaction registers a transaction with the lock
 * id it belongs to, GetTransaction reads it and PopTransaction removes it. ResetInactiveTimeout
 * postpones expiry. CleanUp removes expired entries, or those of a cancelled lock, under m_Lock
 * and then rolls them back outside it.
 */
using RALROVO.Core;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Data;

namespace RALROVO.StructuredStorage.Engine
{
	public class TransactionsRecord<T> where T : IDbTransaction
	{
		public String LockId;
		public T Transaction;
		public DateTime CreatedAt;
		public DateTime LastActivityAt;
	}

	public class Transactions<T> where T : IDbTransaction
	{
		ILogger m_Logger;
		ILoggerFactory m_LoggerFactory;
		Object m_Lock;
		Dictionary<long, TransactionsRecord<T>> m_Transactions;

		long m_LastId;
		Random m_Rnd_ReqLock;
		/// <summary>
		/// Idle limit that CleanUp compares with LastActivityAt; it is 10 seconds unless the
		/// constructor is given a value.
		/// </summary>
		public TimeSpan m_InactivityTimeout;

		public Transactions(ILoggerFactory loggerFactory, TimeSpan? transactionInactivityTimeout)
		{
			m_LoggerFactory = loggerFactory;
			m_Logger = loggerFactory?.CreateLogger<Transactions<T>>();
			m_LastId = 0;
			m_Lock = new Object();
			m_Transactions = new Dictionary<long, TransactionsRecord<T>>();
			m_Rnd_ReqLock = new Random(Environment.TickCount + 765234987);
			TimeSpan defaultInactivityTimeout = TimeSpan.FromSeconds(10);
			m_InactivityTimeout = transactionInactivityTimeout.HasValue ? transactionInactivityTimeout.Value : defaultInactivityTimeout;
			m_Logger?.LogInformation("TransactionInactivityTimeout={0}", m_InactivityTimeout);
		}

		public String GenerateNextIdStr()
		{
			return ConvertId(GenerateNextId());
		}

		private long GenerateNextId()
		{
			lock (m_Rnd_ReqLock)
			{
				// Same scheme as in KeyLocks: the previous id plus a random step of 1,000,000 to
				// 9,999,999, with 0 replaced.
				m_LastId += m_Rnd_ReqLock.Next(1000000, 10000000);
				m_LastId = m_LastId != 0 ? m_LastId : m_Rnd_ReqLock.Next(1000000, 10000000);
				return m_LastId;
			}
		}

		private String ConvertId(long id)
		{
			return id.ToString("X");
		}

		private long ConvertId(String idStr)
		{
			long result;
			// Null or non-hex text becomes 0.
			if (Int64.TryParse(idStr, System.Globalization.NumberStyles.HexNumber, null, out result))
			{
				return result;
			}
			return 0;
		}

		public void PushTransaction(String existingLockId, String newTransactionId, T dbTransaction)
		{
			if (dbTransaction == null)
			{
				throw new StructuredStorageServerException("DbTransaction for lock cannot be null.");
			}

			var utcNow = DateTime.UtcNow;
			// The caller supplies the id; Dictionary.Add throws if that id is already registered.
			var trId = ConvertId(newTransactionId);
			lock (m_Lock)
			{
				m_Transactions.Add(trId, new TransactionsRecord<T>()
				{
					Transaction = dbTransaction,
					CreatedAt = utcNow,
					LastActivityAt = utcNow,
					LockId = existingLockId,
				});
			}
		}

		/// <summary>
		/// Shared by Pop and Get: returns the record and optionally removes it, or returns null or
		/// throws TransactionIdNotFound when it is absent.
		/// </summary>
		private TransactionsRecord<T> ReadTransaction(String transactionId, bool remove, bool throwIfNotExists)
		{
			var trId = ConvertId(transactionId);
			lock (m_Lock)
			{
				TransactionsRecord<T> item;
				if (m_Transactions.TryGetValue(trId, out item))
				{
					if (remove)
					{
						m_Transactions.Remove(trId);
					}
					return item;
				}
				if (throwIfNotExists)
				{
					throw new StructuredStorageServerException(StructuredStorage.Shared.StructuredStorageResultCode.TransactionIdNotFound, $"Transaction '{transactionId}' not found (or was cancelled and rollbacked).");
				}
				return null;
			}
		}

		public TransactionsRecord<T> PopTransaction(String transactionId, bool throwIfNotExists)
		{
			return ReadTransaction(transactionId, true, throwIfNotExists);
		}

		public TransactionsRecord<T> GetTransaction(String transactionId, bool throwIfNotExists)
		{
			return ReadTransaction(transactionId, false, throwIfNotExists);
		}

		public void ResetInactiveTimeout(String transactionId)
		{
			var trId = ConvertId(transactionId);
			lock (m_Lock)
			{
				TransactionsRecord<T> item;
				if (m_Transactions.TryGetValue(trId, out item))
				{
					item.LastActivityAt = DateTime.UtcNow;
				}
			}
		}

		/// <summary>
		/// Selects transactions idle longer than m_InactivityTimeout, plus every one whose LockId
		/// equals optionalCancelledLockId regardless of age.
		/// </summary>
		public void CleanUp(String optionalCancelledLockId = null)
		{
			var utcNow = DateTime.UtcNow;
			List<Tuple<long, TransactionsRecord<T>>> items = null;
			lock (m_Lock)
			{
				foreach (var item in m_Transactions)
				{
					if ((utcNow - item.Value.LastActivityAt) > this.m_InactivityTimeout
						|| (optionalCancelledLockId != null && optionalCancelledLockId == item.Value.LockId))
					{
						items = items ?? new List<Tuple<long, TransactionsRecord<T>>>();
						items.Add(Tuple.Create(item.Key, item.Value));
					}
				}
				if (items != null)
				{
					foreach (var item in items)
					{
						// Removing the entries under the lock first means no other call can get or
						// pop a transaction that is about to be rolled back.
						m_Transactions.Remove(item.Item1);
					}
				}
			}
			if (items != null)
			{
				foreach (var item in items)
				{
					// Rollback runs outside m_Lock so database work does not block other callers;
					// a failing rollback is logged and the remaining ones still run.
					try
					{
						item.Item2.Transaction.Rollback();
						m_Logger?.LogWarning("Transaction[{0}] exceeded inactivity timeout and was rollbacked.", ConvertId(item.Item1));
					}
					catch (Exception exc)
					{
						m_Logger?.LogError(exc, "Transaction[{0}] exceeded inactivity timeout and rollback failed.", ConvertId(item.Item1));
						continue;
					}
				}
			}
		}
	}
}
