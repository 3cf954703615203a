/*
 * Wraps the permanent files that feed a merge. Each item records the file's modification count
 * when it is wrapped. Reading a timeline locks each file in turn, fills the shared TimeLine from
 * it and then replays its tracked modifications using that recorded count.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.Contracts;
using System.IO;

namespace RALROVO.Db.Server.DataStorage.FileBackend
{
    public class SourceMergeItem
    {
        public PermanentFileItem PermanentFileItem;
        /// <summary>
        /// Null until code in this assembly assigns an open stream; FillData_withPfLocks passes it
        /// on as it is.
        /// </summary>
        internal Stream OpenedStream;
        /// <summary>
        /// Captured once at construction and handed to ModifyTimeLine on every read.
        /// </summary>
        public int InitialModificationCount;
        public SourceMergeItem(PermanentFileItem permanentFileItem)
        {
            PermanentFileItem = permanentFileItem;
            OpenedStream = null;
            InitialModificationCount = permanentFileItem.ModificationTracker.Count;
        }
    }

    public class SourceMergeDescription
    {
        private List<SourceMergeItem> m_SourcePermanentFiles;

        public List<SourceMergeItem> SourcePermanentFiles { get { return m_SourcePermanentFiles; } }

        public SourceMergeDescription(IEnumerable<PermanentFileItem> sourceFiles)
        {
            if( sourceFiles == null) { throw new ArgumentNullException("sourceFiles"); }

            m_SourcePermanentFiles = new List<SourceMergeItem>();
            foreach (PermanentFileItem pfi in sourceFiles)
            {
                m_SourcePermanentFiles.Add(new SourceMergeItem(pfi));
            }
        }

        /// <summary>
        /// Locks on the item itself, one file at a time, and asks each file for its timelines over
        /// the full time range using that item's current index.
        /// </summary>
        internal void FillTimeLineIds_withPfLocks(Dictionary<String, Boolean> allAvailableTimeLinesInSources)
        {
            foreach (SourceMergeItem sourcePf in m_SourcePermanentFiles)
            {
                lock (sourcePf.PermanentFileItem)
                {
                    sourcePf.PermanentFileItem.PermanentFile.FillExistingTimeLines(allAvailableTimeLinesInSources, DateTime.MinValue, DateTime.MaxValue, sourcePf.PermanentFileItem.Index);
                }
            }
        }

        internal TimeLine FillData_withPfLocks(String timeLineId, DateTime from, DateTime to)
        {
            TimeLine timeLine = new TimeLine(timeLineId);
            foreach (SourceMergeItem sourcePf in m_SourcePermanentFiles)
            {
                lock (sourcePf.PermanentFileItem)
                {
                    // The modifications are applied after this file's data is added, while the
                    // lock is still held; all sources add into the same TimeLine.
                    PermanentFile.FillData(timeLine, sourcePf.OpenedStream, sourcePf.PermanentFileItem, from, to, false);
                    sourcePf.PermanentFileItem.ModificationTracker.ModifyTimeLine(timeLine, sourcePf.InitialModificationCount);
                }
            }

            return timeLine;
        }
    }
}
