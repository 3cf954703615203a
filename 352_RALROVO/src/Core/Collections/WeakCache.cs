/*
 * Two weak-reference caches that differ only in key type and in the divisor for their size cap;
 * both build keys from a given hash and a weak reference from KeyManager.
 */
using RALROVO.ApplicationModel.Infrastructure.Document;

namespace RALROVO.Core.Collections
{

	public class WeakRefCache<T> : WeakCacheBase<T, WeakReferenceRefKey<T>> where T : class
	{
		protected override int SizeBeforeLoh
		{
			// 85000 / 16 = 5312 (integer division), keeping size below the 85000-byte large object
			// heap threshold.
			get { return 85000 / (sizeof(int) * 4); }
		}

		public WeakRefCache(int capacity = 3) : base(capacity) { }

		protected override WeakReferenceRefKey<T> CreateKey(T value, int hash)
		{
			return new WeakReferenceRefKey<T>(hash, KeyManager.GetCreateWeakRef(value));
		}
	}

	public class WeakCache<T> : WeakCacheBase<T, WeakReferenceKey<T>> where T : class
	{
		protected override int SizeBeforeLoh
		{
			// 85000 / 24 = 3541, a lower cap than WeakRefCache's.
			get { return 85000 / (sizeof(int) * 6); }
		}

		public WeakCache(int capacity = 3) : base(capacity) { }

		protected override WeakReferenceKey<T> CreateKey(T value, int hash)
		{
			return new WeakReferenceKey<T>(hash, KeyManager.GetCreateWeakRef(value));
		}

	}
}
