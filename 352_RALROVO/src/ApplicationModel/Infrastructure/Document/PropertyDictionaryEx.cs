using System;
using System.CodeDom.Compiler;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Threading;
using RALROVO.Core.Collections;
using RALROVO.Core.Nt.Collections;

namespace RALROVO.ApplicationModel.Infrastructure.Document
{
	/// <summary>
	/// Represents a thread safe, writeable <see cref="PropertyRecord"/> collection.
	/// </summary>
	public class PropertyDictionaryEx : 
		IDictionary<PropertyKey, object>
	{
		/// <summary>
		/// Represents a node.
		/// </summary>
		private class Node
		{
			/// <summary>
			/// a node.
			/// </summary>
			internal volatile Node m_Next;

			/// <summary>
			/// key.
			/// </summary>
			internal readonly PropertyKey Key;

			/// <summary>
			/// value.
			/// </summary>
			internal readonly PropertyRecord Value;

			/// <summary>
			/// Constructs a new node.
			/// </summary>
			/// <param name="key">The key.</param>
			/// <param name="value">The value.</param>
			/// <param name="next">The next.</param>
			internal Node(PropertyKey key, PropertyRecord value, Node next)
			{
				m_Next = next;
				Key = key;
				Value = value;
			}
		}

		/// <summary>
		/// Represents a tables.
		/// </summary>
		private class Tables
		{
			/// <summary>
			/// Each bucket heads a singly linked chain; new nodes are pushed at the head so
			/// lock-free readers always see a complete chain.
			/// </summary>
			internal readonly Node[] m_Buckets;
			/// <summary>
			/// Locks are striped: bucket b is guarded by lock b &amp; m_LocksMask, so the lock
			/// count must stay a power of two.
			/// </summary>
			internal readonly object[] m_Locks;
			internal volatile int[] m_CountPerLock;

			/// <summary>
			/// Precomputed for HashHelpers.FastMod and tied to this bucket array length; a new
			/// Tables instance is needed whenever the bucket count changes.
			/// </summary>
			private ulong m_FastModBucketsMultiplier; // Only used on 64-bit
			private int m_LocksMask;

			internal Tables(Node[] buckets, object[] locks, int[] countPerLock)
			{
				m_Buckets = buckets;
				m_Locks = locks;
				m_CountPerLock = countPerLock;
				if (IntPtr.Size == 8) // Only use on 64-bit
				{
					m_FastModBucketsMultiplier = HashHelpers.GetFastModMultiplier((uint)m_Buckets.Length);
				}
				// Works as a mask only because the lock count is a power of two, e.g. 4 locks give
				// mask 3.
				m_LocksMask = locks.Length - 1;
			}

			/// <summary>
			/// Gets the bucket and lock.
			/// </summary>
			/// <param name="hash">The hash.</param>
			/// <param name="bucketNo">The bucket no.</param>
			/// <param name="lockNo">The lock no.</param>
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			internal void GetBucketAndLockNo(int hash, out int bucketNo, out int lockNo)
			{
				/* We use modulo operations (when IntPtr is 32-bit) or FastMod (when IntPtr is 64-bit) to avoid a 32-bit into a 64-bit division on every item read.
				   FastMod is faster than modulo on 64-bit. */
				if (IntPtr.Size == 8) // Only use on 64-bit
				{
					bucketNo = (int)HashHelpers.FastMod((uint)hash, (uint)m_Buckets.Length, m_FastModBucketsMultiplier);
				}
				else
				{
					// Clearing the sign bit keeps the remainder non-negative for negative hash
					// codes.
					bucketNo = (hash & 0x7fffffff) % m_Buckets.Length;
				}
				// The lock is chosen from the bucket, not the hash, so every node in one bucket
				// shares one lock.
				lockNo = bucketNo & m_LocksMask;
			}

			/// <summary>
			/// Gets the bucket and lock.
			/// </summary>
			/// <param name="hash">The hash.</param>
			/// <param name="bucketNo">The bucket no.</param>
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			internal void GetBucket(int hash, out int bucketNo)
			{
				/* We use modulo operations (when IntPtr is 32-bit) or FastMod (when IntPtr is 64-bit) to avoid a 32-bit into a 64-bit division on every item read.
				   FastMod is faster than modulo on 64-bit. */
				if (IntPtr.Size == 8) // Only use on 64-bit
				{
					bucketNo = (int)HashHelpers.FastMod((uint)hash, (uint)m_Buckets.Length, m_FastModBucketsMultiplier);
				}
				else
				{
					bucketNo = (hash & 0x7fffffff) % m_Buckets.Length;
				}
			}
		}

		private const int MAX_LOCK_NUMBER = 1024;

		/// <summary>
		/// Replaced as a whole during growth; readers copy it once into a local so one lookup never
		/// mixes old and new arrays.
		/// </summary>
		private volatile Tables m_Tables; // Internal tables of the dictionary
		private readonly bool m_GrowLockArray; // whether to dynamically increase the size of the striped lock
		/// <summary>
		/// Once any stripe's count exceeds this, GetCreate calls CleanupGrow. Example: 1327 buckets
		/// over 4 locks give 331.
		/// </summary>
		private int m_PerLockBudget; // The maximum number of elements per lock before a resize operation is triggered

		#region Public Properties

		/// <summary>
		///   Gets the number of key/value pairs contained in the <see cref="PropertyDictionaryEx"/>.
		/// </summary>
		public int Count
		{
			get
			{
				// Counts only the locks actually entered, so the finally block releases exactly
				// those.
				var acquiredLocks = 0;
				try
				{
					AcquireAllLocks(ref acquiredLocks);
					return GetCountInternal();
				}
				finally
				{
					ReleaseLocks(0, acquiredLocks);
				}
			}
		}
		#endregion

		#region Constructors

		/// <summary>
		///   Initializes a new instance of the
		///   <see cref="PropertyDictionaryEx"/> class that is empty, has the
		///   default concurrency level, has the default initial capacity, and uses the default
		///   comparer for the key type.
		/// </summary>
		public PropertyDictionaryEx()
			: this(4, 1327, true)
		{
		}

		/// <summary>
		/// Initializes a new instance of the
		///   <see cref="PropertyDictionaryEx"/> class that is empty, has the
		///   specified concurrency level and capacity, and uses the default comparer
		///   for the key type.
		/// </summary>
		/// <param name="concurrencyLevel">The estimated number of threads that will access the <see cref="Dictionary{TKey, TValue}"/> concurrently.</param>
		/// <param name="capacity">The initial number of elements that the <see cref="Dictionary{TKey, TValue}"/> can contain.</param>
		/// <param name="growLockArray">Indicates whether to dynamically increase the size of the striped lock.</param>
		public PropertyDictionaryEx(int concurrencyLevel, int capacity, bool growLockArray)
		{
			// Rounds to a power of two capped at MAX_LOCK_NUMBER, e.g. 3 becomes 4 and 5 becomes
			// 8.
			concurrencyLevel = CalculateLocksSize(concurrencyLevel, false);
			if (capacity < concurrencyLevel)
			{
				// Guarantees at least one bucket per lock, so the per-lock budget below is at
				// least 1.
				capacity = concurrencyLevel;
			}

			var locks = new object[concurrencyLevel];
			for (var i = 0; i < locks.Length; i++)
			{
				locks[i] = new object();
			}

			var countPerLock = new int[locks.Length];
			var buckets = new Node[capacity];

			m_Tables = new Tables(buckets, locks, countPerLock);

			m_GrowLockArray = growLockArray;
			m_PerLockBudget = buckets.Length / locks.Length;
		}

		#endregion

		#region Look Up

		/// <summary>
		/// Try to get the value.
		/// </summary>
		/// <param name="key">The key.</param>
		/// <param name="record">The record.</param>
		/// <returns>
		/// False if value with the key not found.
		/// </returns>
		public bool TryGetValue(TupleKey key, out PropertyRecord record)
		{
			// The hash is computed once and reused for bucket choice and for node comparison.
			var hashcode = key.GetHashCode();
			return TryGetValue(key, hashcode, out record);
		}

		/// <summary>
		/// Try to get the value.
		/// </summary>
		/// <param name="key">The key.</param>
		/// <param name="hash">The precalculated hash.</param>
		/// <param name="record">The record.</param>
		/// <returns>
		/// False if value with the key not found.
		/// </returns>
		private bool TryGetValue(TupleKey key, int hash, out PropertyRecord record)
		{
			// Lock-free read against a single snapshot; during a resize it may search the old
			// tables and miss a key that was just added.
			var tables = m_Tables;
			tables.GetBucket(hash, out var bucket);
			for (var n = tables.m_Buckets[bucket]; n != null; n = n.m_Next)
			{
				// Comparing cached hash codes first skips the more expensive Equals on most chain
				// nodes.
				if (n.Key.GetHashCode() == hash && key.Equals(n.Key))
				{
					record = n.Value;
					return true;
				}
			}

			record = null;
			return false;
		}

		/// <summary>
		/// Contains the <see cref="PropertyDictionaryEx"/> the specified key?
		/// </summary>
		/// <param name="key">The key</param>
		/// <returns>
		/// True if contains, false otherwise.
		/// </returns>
		public bool ContainsKey(TupleKey key)
		{
			return TryGetValue(key, out _);
		}

		/// <summary>
		/// Gets the create, does the operation under lock.
		/// </summary>
		/// <param name="key">The key.</param>
		/// <param name="hash">The hash.</param>
		/// <param name="isNew">if set to <c>true</c> [is new].</param>
		/// <returns>Property value.</returns>
		private PropertyRecord GetCreate(PropertyKey key, int hash, out bool isNew)
		{
			isNew = false;
			Node newNode;

			var tables = m_Tables;

			// Lock number comes from the tables read before locking, so it must be checked again
			// once the lock is held.
			tables.GetBucketAndLockNo(hash, out var bucket, out var lockNo);
			var resizeDesired = false;
			var lockTaken = false;
			try
			{
				// work is done under lock!
				Monitor.Enter(tables.m_Locks[lockNo], ref lockTaken);

				// We can have the situation, when tables are under resizing when this
				// thread have a reference the old table and the thread that does resize changes
				// the pointer to new table
				// Check it
				if (!ReferenceEquals(tables, m_Tables))
				{
					var oldTables = tables;
					tables = m_Tables;
					tables.GetBucketAndLockNo(hash, out bucket, out var newLockNo);

					if (newLockNo != lockNo)
					{
						if (lockTaken)
						{
							Monitor.Exit(oldTables.m_Locks[lockNo]);
							lockTaken = false;
						}

						lockNo = newLockNo;
						Monitor.Enter(tables.m_Locks[lockNo], ref lockTaken);
					}
				}

				// How much things we check
				var availableNodeCnt = 0;
				Node availableNode = null;

				// ok, iterate in the collection. Trick! There are dead weak references in the
				// collection.
				// 1. If Equals - we try to return value
				// 2. If GC collect the weak reference - we remove element from the list
				// 3. Also while we walks the list if we are near to new resize cycle - try to 
				// resize elements

				var n = tables.m_Buckets[bucket];
				// One pass both finds the key and unlinks dead-key nodes that share its hash;
				// availableNode trails as the last node kept.
				while (n != null)
				{
					var remove = true;

					if (n.Key.GetHashCode() == hash)
					{
						// if we have hash collision
						if (key.Equals(n.Key))
						{
							// ok, return value that we really want!
							return n.Value;
						}

						// Only nodes whose hash matches are pruned here; dead nodes with other
						// hashes stay until ClearCollected or CleanupGrow.
						if (!n.Key.IsAlive)
						{
							// Unreferenced key
							var next = n.m_Next;
							if (availableNode != null)
							{
								availableNode.m_Next = next;
							}
							else
							{
								Volatile.Write(ref tables.m_Buckets[bucket], next);
							}

							tables.m_CountPerLock[lockNo]--;
							remove = false;
							n = next;
						}
					}
					else
					{
						// Nodes with a different hash count twice, so long chains of unrelated
						// keys reach the cleanup threshold sooner.
						availableNodeCnt++;
					}

					availableNodeCnt++;

					if (remove)
					{
						availableNode = n;
						n = n.m_Next;
					}
				}

				// We did big skip in the list. Cleanup desired
				if (availableNodeCnt > 100)
				{
					resizeDesired = true;
				}

				// If we are here - no such element yet
				// create it!
				isNew = true;
				// The new node links to the current head, then is published with a volatile write
				// so readers never see a half-built node.
				newNode = new Node(key, new PropertyRecord(key), tables.m_Buckets[bucket]);

				Volatile.Write(ref tables.m_Buckets[bucket], newNode);
				tables.m_CountPerLock[lockNo]++;

				// Cleanup operation desired
				if (tables.m_CountPerLock[lockNo] > m_PerLockBudget)
				{
					resizeDesired = true;
				}
			}
			finally
			{
				// Release lock
				if (lockTaken)
				{
					Monitor.Exit(tables.m_Locks[lockNo]);
				}
			}

			// Called after the stripe lock is released, because CleanupGrow takes lock 0 and then
			// every stripe.
			if (resizeDesired)
			{
				CleanupGrow(tables);
			}

			return newNode.Value;
		}

		/// <summary>
		/// Gets the create record.
		/// </summary>
		/// <param name="key">The key.</param>
		/// <param name="keyFactory">The record factory.</param>
		/// <returns>
		/// Property value.
		/// </returns>
		public PropertyRecord GetCreateRecord(TupleKey key, Func<TupleKey, PropertyKey> keyFactory)
		{
			var hash = key.GetHashCode();
			// A lock-free lookup first; the factory and the locked path run only on a miss.
			if (!TryGetValue(key, hash, out var rval))
			{
				var propertyKey = keyFactory(key);

				rval = GetCreate(propertyKey, hash, out var isNew);

				// The weak target is set only on the key actually stored, not on a key that lost
				// the race to another thread.
				if (isNew)
				{
					propertyKey.SetWeakTarget();
				}
			}

			return rval;
		}
		#endregion

		#region GetSnapshot

		/// <summary>
		/// Clears the collected.
		/// </summary>
		/// <returns>Cleared elements count.</returns>
		public int ClearCollected()
		{
			var clearedCount = 0;

			var acqLocks = 0;
			try
			{
				// Lock 0 keeps cleanup passes and resizes apart; the other stripes are then taken
				// one bucket at a time.
				AcquireLocks(0, 1, ref acqLocks);
				for (var bucketNo = 0; bucketNo < m_Tables.m_Buckets.Length; bucketNo++)
				{
					// Must match the bucket-to-lock rule in GetBucketAndLockNo.
					var lockNo = bucketNo & (m_Tables.m_Locks.Length - 1);

					lock (m_Tables.m_Locks[lockNo])
					{
						Node next = null;
						Node availableNote = null;

						// empty bucket
						for (var current = m_Tables.m_Buckets[bucketNo]; current != null; current = next)
						{
							next = current.m_Next;

							if (!current.Key.IsAlive)
							{
								clearedCount++;

								m_Tables.m_CountPerLock[lockNo]--;
								if (availableNote == null)
								{
									Volatile.Write(ref m_Tables.m_Buckets[bucketNo], next);
								}
								else
								{
									availableNote.m_Next = next;
								}
							}
							else
							{
								availableNote = current;
							}
						}
					}
				}
			}
			finally
			{
				ReleaseLocks(0, acqLocks);
			}

			return clearedCount;
		}

		/// <summary>
		///   Snapshot all existing
		/// </summary>
		/// <returns></returns>
		public PropertyRecord[] SnapshotRecords()
		{
			var results = new List<PropertyRecord>();

			// We have to iterate on all locks
			var acqLocks = 0;
			try
			{
				AcquireLocks(0, 1, ref acqLocks);
				for (var bucketNo = 0; bucketNo < m_Tables.m_Buckets.Length; bucketNo++)
				{
					var lockNo = bucketNo & (m_Tables.m_Locks.Length - 1);

					lock (m_Tables.m_Locks[lockNo])
					{
						Node next = null;
						Node availableNote = null;

						// empty bucket
						for (var current = m_Tables.m_Buckets[bucketNo]; current != null; current = next)
						{
							next = current.m_Next;

							// Dead keys are unlinked during the snapshot too, so the returned
							// array holds only live-key records.
							if (!current.Key.IsAlive)
							{
								m_Tables.m_CountPerLock[lockNo]--;

								if (availableNote == null)
								{
									Volatile.Write(ref m_Tables.m_Buckets[bucketNo], next);
								}
								else
								{
									availableNote.m_Next = next;
								}
							}
							else
							{
								availableNote = current;

								results.Add(current.Value);
							}
						}
					}
				}
			}
			finally
			{
				ReleaseLocks(0, acqLocks);
			}

			return results.ToArray();
		}

		#endregion

		#region Helpers

		/// <summary>
		/// Gets the count internal.
		/// </summary>
		/// <returns></returns>
		private int GetCountInternal()
		{
			var tables = m_Tables;
			var count = 0;

			for (var i = 0; i < tables.m_CountPerLock.Length; i++)
			{
				count += tables.m_CountPerLock[i];
			}

			return count;
		}

		/// <summary>
		/// Clean up.
		/// </summary>
		private void CleanupGrow(Tables blabla)
		{
			var acqLocks = 0;
			try
			{
				AcquireLocks(0, 1, ref acqLocks);

				var itemCount = 0L;
				var overBudget = false;

				// Get aggregate counter
				var lockProcessed = new bool[m_Tables.m_Locks.Length];

				for (var bucketNo = 0; bucketNo < m_Tables.m_Buckets.Length; bucketNo++)
				{
					var lockNo = bucketNo & (m_Tables.m_Locks.Length - 1);

					lock (m_Tables.m_Locks[lockNo])
					{
						// empty bucket
						Node next = null;
						Node availableNote = null;

						// walk through the list and remove all dead key values and collect
						// some statistics.
						// Stats:
						// 1. Whether a lock exceeds its budget
						// 2. Total count
						for (var current = m_Tables.m_Buckets[bucketNo]; current != null; current = next)
						{
							next = current.m_Next;

							if (!current.Key.IsAlive)
							{
								m_Tables.m_CountPerLock[lockNo]--;
								if (availableNote == null)
								{
									Volatile.Write(ref m_Tables.m_Buckets[bucketNo], next);
								}
								else
								{
									availableNote.m_Next = next;
								}
							}
							else
							{
								availableNote = current;
							}
						}


						// lockProcessed is never set to true, so stripe counts are added once for
						// every bucket they own.
						if (lockProcessed[lockNo] == false)
						{
							overBudget = overBudget || m_Tables.m_CountPerLock[lockNo] > m_PerLockBudget;
							itemCount += m_Tables.m_CountPerLock[lockNo];
						}
					}
				}

				// No lock exceeds its budget after the clean up
				if (overBudget == false)
				{
					return;
				}

				// Check maybe clean up opearation will not give us almost anything
				// count of items
				if (itemCount < m_Tables.m_Buckets.Length / 4)
				{
					// Double the piece of memory that we will use on one lock
					m_PerLockBudget = 2 * m_PerLockBudget;
					if (m_PerLockBudget < 0)
					{
						m_PerLockBudget = int.MaxValue;
					}

					return;
				}

				var newCapacity = ArrayUtils.GetNextDictionaryArraySize(m_Tables.m_Buckets.Length);
				// 2146435071 == Array.MaxArrayLength
				if (newCapacity >= 2146435071)
				{
					// We cannot increase the size, we can at least increase m_MaxCountPerLock
					// to indicate we can not resize
					m_PerLockBudget = int.MaxValue;
				}

				// find out all locks!
				AcquireLocks(1, m_Tables.m_Locks.Length, ref acqLocks);

				// Under big lock now!
				var newLocks = m_Tables.m_Locks;
				// Existing lock objects are kept so the new stripes can be released through the
				// same array.
				if (m_GrowLockArray && m_Tables.m_Locks.Length < MAX_LOCK_NUMBER)
				{
					newLocks = new object[CalculateLocksSize(m_Tables.m_Locks.Length, true)];
					Array.Copy(m_Tables.m_Locks, newLocks, m_Tables.m_Locks.Length);

					for (var i = m_Tables.m_Locks.Length; i < newLocks.Length; i++)
					{
						newLocks[i] = new object();
					}
				}

				var newBuckets = new Node[newCapacity];
				var newCountPerLock = new int[newLocks.Length];
				var newTables = new Tables(
					newBuckets,
					newLocks,
					newCountPerLock);

				for (var i = 0; i < m_Tables.m_Buckets.Length; i++)
				{
					Node next;
					for (var current = m_Tables.m_Buckets[i]; current != null; current = next)
					{
						next = current.m_Next;
						var hashcode = current.Key.GetHashCode();
						newTables.GetBucketAndLockNo(hashcode, out var bucketNo, out var lockNo);

						// Clean up the local node reference, but take really all values
						// small memory optimization
						if (next != null)
						{
							// The last node of a chain is reused as is; the others are copied so
							// the old chains stay whole for readers still walking them.
							current = new Node(current.Key, current.Value, null);
						}

						current.m_Next = newBuckets[bucketNo];
						newBuckets[bucketNo] = current;

						newCountPerLock[lockNo]++;
					}
				}

				// Recomputed from the new sizes; Math.Max keeps the budget at least 1.
				m_PerLockBudget = Math.Max(1, newBuckets.Length / newLocks.Length);
				// Published last, after the new tables are fully built.
				m_Tables = newTables;
			}

			// Release locks
			finally
			{
				ReleaseLocks(0, acqLocks);
			}
		}

		/// <summary>
		/// Calculates the locks size.
		/// </summary>
		/// <param name="length">The length.</param>
		/// <param name="greater">if set to <c>true</c> [greater].</param>
		/// <returns>Calculated value.</returns>
		private int CalculateLocksSize(int length, bool greater = true)
		{
			// Rounds up to the next power of two; with greater it doubles first, e.g. 4 becomes 8.
			// 0 gives 0.
			var size = length * (greater ? 2 : 1) - 1;
			size |= size >> 1;
			size |= size >> 2;
			size |= size >> 4;
			size |= size >> 8;
			size |= size >> 16;
			size++;

			if (size > MAX_LOCK_NUMBER)
			{
				// Set some maximum count of the locks
				return MAX_LOCK_NUMBER;
			}

			return size;
		}
		#endregion

		#region Locking

		/// <summary>
		/// Acquires all locks remember value in the passed parameter.
		/// </summary>
		/// <param name="locksAcquired">The locks acquired.</param>
		private void AcquireAllLocks(ref int locksAcquired)
		{
			AcquireLocks(0, 1, ref locksAcquired);
			// Lock 0 first, then the rest in order, so all-lock holders never deadlock with each
			// other.
			AcquireLocks(1, m_Tables.m_Locks.Length, ref locksAcquired);
		}

		/// <summary>
		/// Acquires the locks.
		/// </summary>
		/// <param name="fromInclusive">From inclusive.</param>
		/// <param name="toExclusive">To exclusive.</param>
		/// <param name="locksAcquired">The locks acquired.</param>
		private void AcquireLocks(int fromInclusive, int toExclusive, ref int locksAcquired)
		{
			var locks = m_Tables.m_Locks;

			for (var i = fromInclusive; i < toExclusive; i++)
			{
				var lockTaken = false;
				try
				{
					Monitor.Enter(locks[i], ref lockTaken);
				}
				finally
				{
					if (lockTaken)
					{
						locksAcquired++;
					}
				}
			}
		}

		/// <summary>
		/// Releases the locks.
		/// </summary>
		/// <param name="fromInclusive">From inclusive.</param>
		/// <param name="toExclusive">To exclusive.</param>
		private void ReleaseLocks(int fromInclusive, int toExclusive)
		{
			for (var i = fromInclusive; i < toExclusive; i++)
			{
				// Uses the current m_Tables locks; the new array begins with the old objects, so
				// the first locksAcquired entries are the ones held.
				Monitor.Exit(m_Tables.m_Locks[i]);
			}
		}
		#endregion

		#region PropertyKey based IDictionary
		object IDictionary<PropertyKey, object>.this[PropertyKey key]
		{
			get
			{
				if (!((IDictionary<PropertyKey, object>)this).TryGetValue(key, out var value))
				{
					ThrowKeyNotFound();
				}

				return value;
			}
			set
			{
				// The set value goes to the record from CreateRecord; that record is not inserted
				// into this dictionary.
				var record = !TryGetValue(key, out var r) 
					? PropertyKey.CreateRecord(key.Target, key.Property) 
					: r;

				Volatile.Write(ref record.Value, value);
			}
		}

		bool IDictionary<PropertyKey, object>.ContainsKey(PropertyKey key)
		{
			if (!TryGetValue(key, out var record))
			{
				return false;
			}

			// A record holding UnsetValue counts as absent, which is how Remove marks a key as
			// gone.
			if (Volatile.Read(ref record.Value) == PropertyDefinitionBase.UnsetValue)
			{
				return false;
			}

			return true;
		}

		void IDictionary<PropertyKey, object>.Add(PropertyKey key, object value)
		{
			if (!TryGetValue(key, out var record))
			{
				record = PropertyKey.CreateRecord(key.Target, key.Property);
			}

			Volatile.Write(ref record.Value, value);
		}

		bool IDictionary<PropertyKey, object>.Remove(PropertyKey key)
		{
			if (!TryGetValue(key, out var record))
			{
				return false;
			}

			// The node stays in place; only its value is reset to UnsetValue.
			Volatile.Write(ref record.Value, PropertyDefinitionBase.UnsetValue);
			return true;
		}

		bool IDictionary<PropertyKey, object>.TryGetValue(PropertyKey key, out object value)
		{
			if (TryGetValue(key, out var record))
			{
				value = Volatile.Read(ref record.Value);
			}
			else
			{
				value = PropertyDefinitionBase.UnsetValue;
			}

			return ReferenceEquals(value, PropertyDefinitionBase.UnsetValue) == false;
		}

		ICollection<PropertyKey> IDictionary<PropertyKey, object>.Keys => throw new NotSupportedException();

		ICollection<object> IDictionary<PropertyKey, object>.Values => throw new NotSupportedException();

		int ICollection<KeyValuePair<PropertyKey, object>>.Count => throw new NotSupportedException();

		bool ICollection<KeyValuePair<PropertyKey, object>>.IsReadOnly => throw new NotSupportedException();

		void ICollection<KeyValuePair<PropertyKey, object>>.Add(KeyValuePair<PropertyKey, object> item)
		{
			throw new NotSupportedException();
		}

		void ICollection<KeyValuePair<PropertyKey, object>>.Clear()
		{
			throw new NotSupportedException();
		}

		bool ICollection<KeyValuePair<PropertyKey, object>>.Contains(KeyValuePair<PropertyKey, object> item)
		{
			throw new NotSupportedException();
		}

		void ICollection<KeyValuePair<PropertyKey, object>>.CopyTo(KeyValuePair<PropertyKey, object>[] array, int arrayIndex)
		{
			throw new NotSupportedException();
		}

		bool ICollection<KeyValuePair<PropertyKey, object>>.Remove(KeyValuePair<PropertyKey, object> item)
		{
			throw new NotSupportedException();
		}

		IEnumerator<KeyValuePair<PropertyKey, object>> IEnumerable<KeyValuePair<PropertyKey, object>>.GetEnumerator()
		{
			throw new NotSupportedException();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			throw new NotSupportedException();
		}
		#endregion

		/// <summary>Throws an exception for a key not found condition.</summary>
		private static void ThrowKeyNotFound()
		{
			throw new KeyNotFoundException();
		}
	}
}
