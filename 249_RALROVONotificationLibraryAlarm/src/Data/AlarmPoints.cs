/*
 * Holds the alarm points of the evaluation context under the key "alarmPoints". It keeps a custom
 * list, edited through ChangeContextDataCustomInLock, and a list resolved from paths, replaced
 * through RefreshContextDataFromPathsInLock. These two lists are merged lazily into one list,
 * where a custom point takes precedence over a path point with the same id. Each change clears a
 * flag, so the next call to GetDataItemsAllTypedInUpgradableLock rebuilds the merged list under
 * the write lock. A fingerprint hash over the merged list is cached and is recomputed only when
 * empty or when AlarmPointsHashRecalculateNeeded is set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using RALROVO.Core.Extensions;
using RALROVO.Core.Persistence.Fingerprint;
using RALROVO.NotificationLibrary.Shared;
using RALROVO.NotificationLibrary.Shared.Condition;
using RALROVO.NotificationLibrary.Shared.Data;
using RALROVO.NotificationLibrary.Shared.Data.Persistence;

namespace RALROVO.NotificationLibrary.Alarm.Data
{
    public class AlarmPoints : IConditionEvalCtxData, IJsonType
    {
        public const string AlarmPointCtxDataKey = "alarmPoints";
        
        public List<AlarmPointPaths> AlarmPointPathsLst { get; set; }
        public List<AlarmPoint> AlarmPointCustomLst { get; set; }
        /// <summary>
        /// Set to true only by the constructor, and cleared by GetAlarmPointsHash. Data changes
        /// here do not set it, so callers must set it to get a fresh hash.
        /// </summary>
        public bool AlarmPointsHashRecalculateNeeded { get; set; }

        /// <summary>
        /// Merged cache; it is current only while m_AlarmPointAllLstCounted is true.
        /// </summary>
        private List<AlarmPoint> m_AlarmPointAllLst { get; }
        private List<AlarmPoint> m_AlarmPointFromPathLst { get;  }
        private string m_AlarmPointsHash;
        /// <summary>
        /// False after construction and after every change. Copy does not carry it over, so a copy
        /// rebuilds its merged list on first access.
        /// </summary>
        private bool m_AlarmPointAllLstCounted;

        public AlarmPoints()
        {
            AlarmPointPathsLst =  new List<AlarmPointPaths>();
            AlarmPointCustomLst = new List<AlarmPoint>();

            m_AlarmPointAllLst = new List<AlarmPoint>();
            m_AlarmPointFromPathLst = new List<AlarmPoint>();
            AlarmPointsHashRecalculateNeeded = true;
        }

        public IEnumerable<IConditionEvalCtxDataItemPaths> GetDataItemPathsInReadLock()
        {
            return AlarmPointPathsLst;
        }

        public IEnumerable<IConditionEvalCtxDataItem> GetDataItemsAllInUpgradableLock(ReaderWriterLockSlim upgradableLock)
        {
            return GetDataItemsAllTypedInUpgradableLock(upgradableLock);
        }

        /// <summary>
        /// Example: custom [A', C] and path [A, B], where A' has A's id, merge to [A', C, B].
        /// Custom points come first, followed by the path points whose ids are not in the custom
        /// list.
        /// </summary>
        public IEnumerable<AlarmPoint> GetDataItemsAllTypedInUpgradableLock(ReaderWriterLockSlim upgradableLock)
        {
            if (!m_AlarmPointAllLstCounted)
            {
                // The write lock is entered only if the caller does not already hold it, and in
                // that case it is released in finally. A caller holding the upgradable lock can
                // therefore call this with or without having upgraded.
                bool isWriteLockHeld = upgradableLock.IsWriteLockHeld;
                if (!isWriteLockHeld)
                {
                    upgradableLock.EnterWriteLock();
                }
                try
                {
                    m_AlarmPointAllLst.Clear();
                    m_AlarmPointAllLst.AddRange(AlarmPointCustomLst);

                    if (m_AlarmPointFromPathLst.Count > 0)
                    {
                        // The Where is lazy and runs inside the AddRange below, while the lock is
                        // still held. Each path point scans the whole custom list.
                        var notExistsInCustomLst = m_AlarmPointFromPathLst.Where(app => AlarmPointCustomLst.FirstOrDefault(apc => apc.GetId() == app.GetId()) == null);
                        m_AlarmPointAllLst.AddRange(notExistsInCustomLst);
                    }

                    m_AlarmPointAllLstCounted = true;
                }
                finally
                {
                    if (!isWriteLockHeld)
                    {
                        upgradableLock.ExitWriteLock();
                    }
                }
            }
            return m_AlarmPointAllLst;
        }

        public IEnumerable<IConditionEvalCtxDataItem> GetDataItemsCustomInReadLock()
        {
            return AlarmPointCustomLst;
        }

        public IEnumerable<IConditionEvalCtxDataItem> GetDataItemsFromPathInReadLock()
        {
            return m_AlarmPointFromPathLst;
        }

        public string GetKey()
        {
            return AlarmPointCtxDataKey;
        }
        
        public bool Validate(out string errorMessage)
        {
            return Validate(AlarmPointCustomLst, out errorMessage);
        }
        
        /// <summary>
        /// Items that are not AlarmPoint are dropped; if none remain, the method returns Ok and
        /// changes nothing. Failed checks return before anything is edited. AddNewData does not
        /// reject duplicate ids within the given data itself; Validate reports those.
        /// </summary>
        public Result ChangeContextDataCustomInLock(IEnumerable<IConditionEvalCtxDataItem> ctxData, ChangeContextDataType changeType)
        {
            var data = ctxData.OfType<AlarmPoint>().ToList();
            if (data != null && data.Count > 0)
            {
                var listAddRange = new List<AlarmPoint>();
                var listRemove = new List<AlarmPoint>();
                var firstPointId = string.Empty;

                switch (changeType)
                {
                    case ChangeContextDataType.AddNewData:
                    {
                        // Stops at the first existing point that matches any given id.
                        // firstPointId then holds that given point's id for the message.
                        if (AlarmPointCustomLst.Any(existingPoint => data.FirstOrDefault(givenPoint =>
                        {
                            firstPointId = givenPoint.GetId();
                            return givenPoint.GetId() == existingPoint.GetId();
                        }) != null))
                        {
                            return new Result(ResultCodeType.AlreadyExists, "PointId already exists in current set: " + firstPointId);
                        }
                        listAddRange.AddRange(data);
                        break;
                    }
                    case ChangeContextDataType.AddOrReaplaceData:
                    {
                        // Ids not yet present are added. Existing points with the same ids are
                        // removed and replaced by the given points.
                        listAddRange.AddRange(data);
                        listRemove.AddRange(AlarmPointCustomLst.Where(existingPoint => data.FirstOrDefault(givenPoint => givenPoint.GetId() == existingPoint.GetId()) != null));
                        break;
                    }
                    case ChangeContextDataType.RemoveData:
                    {
                        // Every given id must already exist. The first missing id is reported, and
                        // nothing is removed.
                        if (data.Any(givenPoint =>
                        {
                            firstPointId = givenPoint.GetId();
                            return AlarmPointCustomLst.FirstOrDefault(existingPoint => existingPoint.GetId() == givenPoint.GetId()) == null;
                        }))
                        {
                            return new Result(ResultCodeType.NotExists, "PointId does not exist in current set: " + firstPointId);
                        }
                        listRemove.AddRange(AlarmPointCustomLst.Where(existingPoint => data.FirstOrDefault(givenPoint => givenPoint.GetId() == existingPoint.GetId()) != null));
                        break;
                    }
                    case ChangeContextDataType.ReplaceData:
                    {
                        if (data.Any(givenPoint =>
                        {
                            firstPointId = givenPoint.GetId();
                            return AlarmPointCustomLst.FirstOrDefault(existingPoint => existingPoint.GetId() == givenPoint.GetId()) == null;
                        }))
                        {
                            return new Result(ResultCodeType.NotExists, "PointId does not exist in current set: " + firstPointId);
                        }
                        // Edit removes the existing points with the same ids and adds the given ones.
                        listRemove.AddRange(AlarmPointCustomLst.Where(existingPoint => data.FirstOrDefault(givenPoint => givenPoint.GetId() == existingPoint.GetId()) != null));
                        listAddRange.AddRange(data);
                        break;
                    }
                }
                // Removals are applied before additions, so replaced points end up at the end of
                // the list. A change type not handled above still resets the cache and returns Ok.
                foreach (var point in listRemove)
                {
                    AlarmPointCustomLst.Remove(point);
                }
                if (listAddRange.Count > 0)
                {
                    AlarmPointCustomLst.AddRange(listAddRange);
                }
                // Only the merged cache is reset here; the hash flag is left unchanged.
                ResetResultAlarmPointsAll();
            }
            return new Result(ResultCodeType.Ok);
        }

        /// <summary>
        /// Empty input leaves the previous path points in place. Otherwise the list is replaced,
        /// with one point kept per id.
        /// </summary>
        public Result RefreshContextDataFromPathsInLock(IEnumerable<IConditionEvalCtxDataItem> data)
        {
            var ctxData = data.OfType<AlarmPoint>().ToArray();
            if (ctxData != null && ctxData.Length > 0)
            {
                m_AlarmPointFromPathLst.Clear(); 
                m_AlarmPointFromPathLst.AddRange(ctxData.DistinctBy(item => item.GetId()));
                ResetResultAlarmPointsAll();
            }
            
            return new Result(ResultCodeType.Ok);
        }

        /// <summary>
        /// Each list is copied item by item through Copy. The new object starts with the cache flag
        /// false and a hash recalculation pending.
        /// </summary>
        public IConditionEvalCtxData Copy()
        {
            var copy = new AlarmPoints();
            if (AlarmPointPathsLst != null)
            {
                copy.AlarmPointPathsLst.AddRange(AlarmPointPathsLst.Select(data => data.Copy()));
            }
            if (AlarmPointCustomLst != null)
            {
                copy.AlarmPointCustomLst.AddRange(AlarmPointCustomLst.Select(data => data.Copy()));
            }
            if (m_AlarmPointAllLst != null)
            {
                copy.m_AlarmPointAllLst.AddRange(m_AlarmPointAllLst.Select(data => data.Copy()));
            }
            if (m_AlarmPointFromPathLst != null)
            {
                copy.m_AlarmPointFromPathLst.AddRange(m_AlarmPointFromPathLst.Select(data => data.Copy()));
            }

            return copy;
        }

        /// <summary>
        /// Reads the merged list as last built and does not rebuild it. A null predicate selects
        /// every unacknowledged point. The caller receives copies.
        /// </summary>
        public IEnumerable<IConditionEvalCtxDataItem> GetItemsCopyToAcknowledgeInReadLock(Predicate<IConditionEvalCtxDataItem> predicate)
        {
            var alarmPointsToAcknowledge = new List<IConditionEvalCtxDataItem>();
            if (m_AlarmPointAllLst != null)
            {
                foreach (var point in m_AlarmPointAllLst)
                {
                    if (!point.State.HasFlag(AlarmState.Acknowledged))
                    {
                        if (predicate == null || predicate(point))
                        {
                            alarmPointsToAcknowledge.Add(point.Copy());
                        }
                    }
                }
            }
            return alarmPointsToAcknowledge;
        }

        public string GetContextDataHash()
        {
            return GetAlarmPointsHash();
        }

        public string GetAlarmPointsHash()
        {
            // The hash is cached. The merged list is not rebuilt first, so the hash reflects that
            // list as last built.
            if (string.IsNullOrEmpty(m_AlarmPointsHash) || AlarmPointsHashRecalculateNeeded)
            {
                CalculateAlarmPointsHash();
                AlarmPointsHashRecalculateNeeded = false;
            }
            return m_AlarmPointsHash;
        }

        public AlarmPoints CopyTyped()
        {
            return (AlarmPoints) Copy();
        }

        /// <summary>
        /// The checks overwrite each other, so the message names the last failing check. For
        /// example, an empty PointId together with duplicate ids yields the duplicities message.
        /// Only the custom list is checked.
        /// </summary>
        private bool Validate(List<AlarmPoint> alarmPoints, out string errorMessage)
        {
            errorMessage = null;
            if (alarmPoints.Any(p => p.PointId == Guid.Empty))
            {
                errorMessage = "Some points has empty Guid";
            }
            if (alarmPoints.Any(p => p.ProjectId == Guid.Empty))
            {
                errorMessage = "Some points has empty projectId";
            }
            if (alarmPoints.Count != alarmPoints.Select(p => p.GetId()).Distinct().Count())
            {
                errorMessage = "In the list of points are duplicities";
            }

            return string.IsNullOrEmpty(errorMessage);
        } 

        private void ResetResultAlarmPointsAll()
        {
            m_AlarmPointAllLstCounted = false;
        }
      
        /// <summary>
        /// Each resolver item adds its name and then its value, or a null marker. Points are added
        /// in list order, so reordering the points changes the hash.
        /// </summary>
        private void CalculateAlarmPointsHash()
        {
            if (m_AlarmPointAllLst != null)
            {
                using (var fingerprintGenerator = new FingerprintGenerator())
                {
                    m_AlarmPointAllLst.ForEach(x =>
                    {
                        foreach (var item in x.GetResolverData().GetItems())
                        {
                            // Without it we would not be able to detect
                            // 1. missing item with value X for point1 and still detect point 2, which miss other item with the same value X
                            // 2. proper previous & current value
                            fingerprintGenerator.AddData(item.PropertyName);
                            if (item.PropertyValue == null)
                            {
                                fingerprintGenerator.AddNull();
                            }
                            else
                            {
                                fingerprintGenerator.AddData(item.PropertyValue.ToString());
                            }
                        }
                    });
                    // Finish must be called before ResultAsBase64Hash is read.
                    fingerprintGenerator.Finish();
                    m_AlarmPointsHash = fingerprintGenerator.ResultAsBase64Hash;
                }
            }
        }        
    }
}
