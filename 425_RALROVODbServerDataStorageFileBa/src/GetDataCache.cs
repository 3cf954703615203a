/*
 * Pages through GetData results by keeping the full ordered result array of a request in memory
 * for fifteen seconds after each use. SetAndGetData cuts the first page from freshly read data and
 * stores the array only when more pages remain; later GetData calls with the same key cut further
 * pages from it. The record is dropped once its last page is served, and expired records are swept
 * lazily. The dictionary object is its own lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace RALROVO.Db.Server.DataStorage.FileBackend
{
    /// <summary>
    /// Caches freshly read GetData responses for a short time so further pages
    /// can be served without reading the permanent file every time.
    /// </summary>
    class GetDataCache
    {
        static readonly TimeSpan m_CacheTtl = TimeSpan.FromSeconds(15);
        /// <summary>
        /// A struct, so a record taken from the dictionary is a copy and any change must be written
        /// back.
        /// </summary>
        private struct CacheRecord
        {
            public DateTime ValidUntil;
            public StoredValue[] Values;
        }

        /// <summary>
        /// The dictionary is also the lock object; the suffix marks that it may only be touched
        /// while it is locked.
        /// </summary>
        Dictionary<string, CacheRecord> m_Records_ReqOwnLock;
        DateTime m_NextCleaning_ReqRecordsLock = DateTime.MinValue;

        public GetDataCache()
        {
            m_Records_ReqOwnLock = new Dictionary<string, CacheRecord>();
        }

        /// <summary>
        /// Gives null for anything that is not a GetData request with parameters, and both public
        /// methods then return false.
        /// </summary>
        private static string GetKey(WorkItem wi)
        {
            if (wi == null || wi.Operation != WorkOperation.GetData || wi.GetDataParams == null)
            {
                return null;
            }
            var v = wi.GetDataParams.Value;
            // The time range goes in as Ticks, so requests differing only below a second still get
            // separate keys.
            return string.Format("{0}|{1}|{2}", v.From.Ticks, v.To.Ticks, wi.Id); // Variables are not important inside of GetData
        }

        /// <summary>
        /// Returns false on a cache miss; on a hit the page is a lazy Skip/Take over the cached
        /// array.
        /// </summary>
        public bool GetData(WorkItem wi, out IEnumerable<StoredValue> result, out bool moreDataAvailable)
        {
            string key = GetKey(wi);
            moreDataAvailable = false;
            if (key != null)
            {
                lock (m_Records_ReqOwnLock) // Must be held while iterating.
                {
                    CleanIfNeeded_ReqRecordsLock();
                    CacheRecord cacheRec;
                    if (m_Records_ReqOwnLock.TryGetValue(key, out cacheRec) &&
                        cacheRec.Values != null)
                    {
                        GetDataParameters v = wi.GetDataParams.Value;

                        result = cacheRec.Values.Skip(v.ValueOffset).Take(v.ValueCount);
                        // Example: with 100 cached values, offset 40 and count 50 give 90 < 100,
                        // so more remains; offset 50 and count 50 give 100, so the record is
                        // removed.
                        moreDataAvailable = cacheRec.Values.Length > v.ValueOffset + v.ValueCount;
                        if (!moreDataAvailable)
                        {
                            m_Records_ReqOwnLock.Remove(key);
                        }
                        else
                        {
                            // Each served page extends the expiry, so a client paging steadily
                            // keeps its record alive.
                            cacheRec.ValidUntil = DateTime.UtcNow.Add(m_CacheTtl);
                            m_Records_ReqOwnLock[key] = cacheRec;
                        }
                        return true;
                    }
                }
            }
            result = null;
            return false;
        }

        /// <summary>
        /// Runs at most once per TTL period, since the next run time is moved forward after each
        /// sweep.
        /// </summary>
        void CleanIfNeeded_ReqRecordsLock()
        {
            // Only clean if timeout exceeded. In this case expired cache records get removed.
            DateTime n = DateTime.UtcNow;
            if (n >= m_NextCleaning_ReqRecordsLock)
            {
                // Expired keys are collected first because a Dictionary cannot be changed while it
                // is being enumerated.
                List<string> c = null;
                if (m_Records_ReqOwnLock.Count > 0)
                {
                    foreach (var cacheRecord in m_Records_ReqOwnLock)
                    {
                        if (cacheRecord.Value.ValidUntil < n)
                        {
                            if (c == null)
                            {
                                c = new List<string>();
                            }
                            c.Add(cacheRecord.Key);
                        }
                    }
                }
                if (c != null)
                {
                    for (int i = 0; i < c.Count; i++)
                    {
                        m_Records_ReqOwnLock.Remove(c[i]);
                    }
                }
                m_NextCleaning_ReqRecordsLock = DateTime.UtcNow.Add(m_CacheTtl);
            }
        }

        /// <summary>
        /// The array must be sorted by the caller because pages are cut by position; it is stored
        /// by reference, not copied.
        /// </summary>
        public bool SetAndGetData(WorkItem wi, StoredValue[] dataMustBeOrdered, out IEnumerable<StoredValue> result, out bool moreDataAvailable)
        {
            string key = GetKey(wi);
            moreDataAvailable = false;
            if (key != null)
            {
                GetDataParameters v = wi.GetDataParams.Value;
                moreDataAvailable = dataMustBeOrdered.Length > v.ValueOffset + v.ValueCount;
                result = dataMustBeOrdered.Skip(v.ValueOffset).Take(v.ValueCount);
                // A single page that already holds all values is not cached at all.
                if (moreDataAvailable)
                {
                    CacheRecord cacheRecord = new CacheRecord();
                    cacheRecord.ValidUntil = DateTime.UtcNow.Add(m_CacheTtl);
                    cacheRecord.Values = dataMustBeOrdered;
                    lock (m_Records_ReqOwnLock)
                    {
                        m_Records_ReqOwnLock[key] = cacheRecord;
                    }
                }
                return true;
            }
            result = null;
            return false;
        }
    }
}
