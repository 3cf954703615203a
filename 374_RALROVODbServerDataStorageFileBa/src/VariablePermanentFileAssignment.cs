/*
 * Records which time intervals of which timelines a destination permanent file takes, plus the
 * per-merge state for that file: its merge status, an optional pre-index, the opened data file set
 * and a temporary timeline. AddTimeLine builds the intervals and AcceptsTimeLine and
 * AcceptsTimeStamp query them. The open, header-update and close methods manage the data file set
 * between them.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.Contracts;
using System.Linq;
using RALROVO.Db.Server.Infrastructure;
using RALROVO.Db.Server.Infrastructure.FileBackend;

namespace RALROVO.Db.Server.DataStorage.FileBackend
{
    public class VariablePermanentFileAssignment
    {
        public PermanentFileItem PermanentFileItem;

        internal PermanentFileState MergeStatus;
        /// <summary>
        /// Each timeline id maps to its intervals in the order they were added.
        /// </summary>
        private Dictionary<String, AssignmentConditions[]> m_TimeLineAssignment;   // m_TimeLineAssignment[timeLineId]
        private PreIndexData m_PreIndexData;

        /// <summary>
        /// Must remain internal, because its lifetime is strictly controlled.
        /// </summary>
        internal PreallocatedFileSet OpenedDataFile_MustRemainInternal;
        /// <summary>
        /// Must remain internal, because its lifetime is strictly controlled.
        /// </summary>
        internal TimeLine TemporaryTimeLine_MustRemainInternal;

        public VariablePermanentFileAssignment(PermanentFileItem permanentFileItem)
        {
            PermanentFileItem = permanentFileItem;
            MergeStatus = PermanentFileState.UnderConstruction;
            m_TimeLineAssignment = new Dictionary<string, AssignmentConditions[]>();

            OpenedDataFile_MustRemainInternal = null;
            TemporaryTimeLine_MustRemainInternal = null;
        }

        internal PreIndexData PreIndex
        {
            get { return m_PreIndexData; }
        }

        /// <summary>
        /// PreIndex is null until this runs and again after ClosePreIndex; each call replaces any
        /// earlier pre-index.
        /// </summary>
        internal void CreatePreIndex()
        {
            m_PreIndexData = new PreIndexData();
        }

        internal void ClosePreIndex()
        {
            m_PreIndexData = null;
        }

        public void AddTimeLine(string timeLineId, DateTime from, DateTime to)
        {
            if (String.IsNullOrEmpty(timeLineId)) { throw new ArgumentNullException("timeLineId"); }
            // Rejects empty or reversed intervals; overlap with intervals already added is not
            // checked.
            if (from >= to) { throw new ArgumentException("Invalid time interval specification."); }

            AssignmentConditions[] conds;
            if (!m_TimeLineAssignment.TryGetValue(timeLineId, out conds))
            {
                conds = new AssignmentConditions[0];
                m_TimeLineAssignment.Add(timeLineId, conds);
            }

            // The array is replaced with a copy one longer, so adding [1,5) then [5,9) for the
            // same id leaves two conditions in that order, each with Parent set to this
            // assignment.
            AssignmentConditions[] newArray = new AssignmentConditions[conds.Length + 1];
            Array.Copy(conds, newArray, conds.Length);
            newArray[newArray.Length - 1] = new AssignmentConditions(this, from, to);
            m_TimeLineAssignment[timeLineId] = newArray;
        }

        internal bool AcceptsTimeLine(string timeLineId, DateTime from, DateTime to, out AssignmentConditions targetConditions)
        {
            if (String.IsNullOrEmpty(timeLineId)) { throw new ArgumentNullException("timeLineId"); }

            AssignmentConditions[] conds;
            if (m_TimeLineAssignment.TryGetValue(timeLineId, out conds))
            {
                // The first added interval that overlaps the requested range by
                // TimeLine.IntervalOverlap is returned, even when a later one also overlaps it.
                foreach (AssignmentConditions ac in conds)
                {
                    if(TimeLine.IntervalOverlap(from, to, ac.From, ac.To))
                    {
                        targetConditions = ac;
                        return true;
                    }
                }
            }
            // Empty comes back with false, so callers must check the result before using Parent.
            targetConditions = AssignmentConditions.Empty;
            return false;
        }

        /// <summary>
        /// Uses the same inclusive From, exclusive To test as AssignmentConditions.Accepts; an
        /// unknown id gives false, while a null id throws from the dictionary lookup.
        /// </summary>
        internal bool AcceptsTimeStamp(string timeLineId, DateTime timestamp)
        {
            AssignmentConditions[] conds;
            if (m_TimeLineAssignment.TryGetValue(timeLineId, out conds))
            {
                for (int i = 0; i < conds.Length; i++)
                {
                    if (conds[i].From <= timestamp && conds[i].To > timestamp)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        internal void OpenDataFileStream(bool write)
        {
            // UpdateHeader and CloseDataFileStream work on the set stored here, so this must run
            // first.
            OpenedDataFile_MustRemainInternal = PermanentFileItem.PermanentFile.OpenDataFileStream(write);
        }

        internal void CloseDataFileStream()
        {
            if (OpenedDataFile_MustRemainInternal != null)
            {
                OpenedDataFile_MustRemainInternal.Close();
            }
        }

        /// <summary>
        /// Ends the file at current position, updates header (checksum, ...) and flushes it.
        /// </summary>
        internal void UpdateHeader()
        {
            PersistenceHelpers.UpdateHeader(OpenedDataFile_MustRemainInternal, OpenedDataFile_MustRemainInternal.Position, OpenedDataFile_MustRemainInternal.PreallocatedSpace);
            OpenedDataFile_MustRemainInternal.Flush(true);
            // The index's header fields are refreshed from the verified file only when an index
            // exists.
            if (PermanentFileItem.Index != null)
            {
                PermanentFileItem.Index.PermFileHeaderFields = PersistenceHelpers.VerifyChecksumAndReadAllHeaders(OpenedDataFile_MustRemainInternal);
            }
        }
    }
}
