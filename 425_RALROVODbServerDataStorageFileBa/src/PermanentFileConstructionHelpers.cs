/*
 * Keeps the bookkeeping for merging permanent files. On the destination side, each
 * VariablePermanentFileAssignment records which time intervals of which timelines go to one
 * destination file. It also holds the data stream, temporary timeline and pre-index used while
 * that file is written. DestinationMergeDescription asks each destination whether it takes a
 * timeline range and always appends a catch-all condition that points at the first destination. On
 * the source side, SourceMergeDescription wraps each source file with the modification count taken
 * at wrap time, then gathers timeline ids and data while locking each source item in turn.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using RALROVO.Db.Server.Infrastructure.FileBackend;

namespace RALROVO.Db.Server.DataStorage.FileBackend
{
    /// <summary>
    /// Отвечает за корректную обработку состояния "создания" и полного удаления файла на диске
    /// </summary>
    internal struct AssignmentConditions
    {
        /// <summary>
        /// Parent is the destination that receives values matched by this interval; only Empty
        /// carries a null Parent, and AcceptsTimeLine returns Empty only together with false.
        /// </summary>
        public AssignmentConditions(VariablePermanentFileAssignment parent, DateTime from, DateTime to)
        {
            From = from;
            To = to;
            Parent = parent;
        }

        public DateTime From;
        public DateTime To;
        internal VariablePermanentFileAssignment Parent;

        /// <summary>
        /// From and To are both MinValue, so Accepts is false for every timestamp, because From
        /// &lt;= t and To &gt; t cannot both hold.
        /// </summary>
        public static readonly AssignmentConditions Empty =
            new AssignmentConditions(null, DateTime.MinValue, DateTime.MinValue);

        /// <summary>
        /// Half-open interval [From, To): with From 10:00 and To 11:00, 10:00 and 10:59:59 are
        /// accepted but 11:00 is not.
        /// </summary>
        internal bool Accepts(DateTime timestamp)
        {
            return From <= timestamp && To > timestamp;
        }
    }

    /// <summary>
    /// One destination permanent file in a merge: the intervals it takes per timeline, its merge
    /// state, and the stream, temporary timeline and pre-index used while it is written.
    /// </summary>
    public class VariablePermanentFileAssignment
    {
        public PermanentFileItem PermanentFileItem;
        internal PermanentFileState MergeStatus;
        /// <summary>
        /// Keyed by timeline id; each array lists intervals in the order AddTimeLine added them,
        /// and a new array replaces the old one on every addition.
        /// </summary>
        private Dictionary<string, AssignmentConditions[]> m_TimeLineAssignment;
        private PreIndexData m_PreIndexData;

        /// <summary>
        /// Set by OpenDataFileStream; UpdateHeader dereferences it, so the stream must be opened
        /// before the header is written.
        /// </summary>
        internal PreallocatedFileSet OpenedDataFile_MustRemainInternal; // открытый поток
        /// <summary>
        /// Created lazily by DestinationMergeDescription.EnsureTemporaryTimeLine, under the id of
        /// the timeline being processed when this destination first matched.
        /// </summary>
        internal TimeLine TemporaryTimeLine_MustRemainInternal;

        public VariablePermanentFileAssignment(PermanentFileItem permanentFileItem)
        {
            PermanentFileItem = permanentFileItem;
            // Every new assignment starts as UnderConstruction.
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
        /// PreIndex stays null until this runs, and ClosePreIndex sets it back to null.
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
            if (string.IsNullOrEmpty(timeLineId))
            {
                throw new ArgumentNullException("timeLineId");
            }

            // Equal endpoints are rejected too, so every stored interval is non-empty; from = to =
            // 10:00 throws.
            if (@from >= to)
            {
                throw new ArgumentException("Invalid time interval specification.");
            }

            AssignmentConditions[] cnds;
            if (!m_TimeLineAssignment.TryGetValue(timeLineId, out cnds))
            {
                // An empty array is registered first, so the indexer assignment below works the
                // same for new and existing timelines.
                cnds = new AssignmentConditions[0];
                m_TimeLineAssignment.Add(timeLineId, cnds);
            }

            // Copy and grow by one: a timeline with 2 intervals ends with 3, the new one last.
            // Overlapping or duplicate intervals are kept as they are, not merged.
            AssignmentConditions[] resCnds = new AssignmentConditions[cnds.Length + 1];
            Array.Copy(cnds, resCnds, cnds.Length);
            resCnds[resCnds.Length - 1] = new AssignmentConditions(this, @from, to);
            m_TimeLineAssignment[timeLineId] = resCnds;
        }

        /// <summary>
        /// Returns the first stored interval, in the order added, that overlaps [from, to)
        /// according to TimeLine.IntervalOverlap; an unknown timeline or no overlap gives Empty and
        /// false.
        /// </summary>
        internal bool AcceptsTimeLine(string timeLineId, DateTime from, DateTime to, out AssignmentConditions targetConditions)
        {
            if (string.IsNullOrEmpty(timeLineId))
            {
                throw new ArgumentNullException("timeLineId");
            }

            AssignmentConditions[] cnds;
            if (m_TimeLineAssignment.TryGetValue(timeLineId, out cnds))
            {
                foreach (AssignmentConditions cnd in cnds)
                {
                    if (TimeLine.IntervalOverlap(@from, to, cnd.From, cnd.To))
                    {
                        targetConditions = cnd;
                        return true;
                    }
                }
            }

            targetConditions = AssignmentConditions.Empty;
            return false;
        }

        /// <summary>
        /// Applies the same half-open test as AssignmentConditions.Accepts to every interval of the
        /// timeline and returns true on the first match.
        /// </summary>
        internal bool AcceptsTimeStamp(string timeLineId, DateTime timestamp)
        {
            AssignmentConditions[] cnds;
            if (m_TimeLineAssignment.TryGetValue(timeLineId, out cnds))
            {
                for (int i = 0; i < cnds.Length; i++)
                {
                    if (cnds[i].From <= timestamp && cnds[i].To > timestamp)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        [SuppressMessage("Microsoft.Reliability", "CA2000:Dispose objects before losing scope", Justification = "In order to inject file stream into PermanentFileItem for further usage must assign that.")]
        internal void OpenDataFileStream(bool write)
        {
            // The returned file set stays open in the field for later writes and for UpdateHeader
            // until CloseDataFileStream closes it.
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
        /// Записывает хедер.
        /// </summary>
        internal void UpdateHeader()
        {
            // Stamps the header with the current Position as the end of written data and with the
            // preallocated space, then flushes to disk before the checksum is read back. If an
            // index exists, its copy of the header fields is refreshed.
            PersistenceHelpers.UpdateHeader(OpenedDataFile_MustRemainInternal, OpenedDataFile_MustRemainInternal.Position, OpenedDataFile_MustRemainInternal.PreallocatedSpace);
            OpenedDataFile_MustRemainInternal.Flush(true);
            if (PermanentFileItem.Index != null)
            {
                PermanentFileItem.Index.PermFileHeaderFields = PersistenceHelpers.VerifyChecksumAndReadAllHeaders(OpenedDataFile_MustRemainInternal);
            }
        }
    }

    /// <summary>
    /// Описывает входные условия для слива одного перменентного файла
    /// </summary>
    public class DestinationMergeDescription
    {
        /// <summary>
        /// Назначения сливов
        /// </summary>
        private List<VariablePermanentFileAssignment> m_DestinationAssignments;

        /// <summary>
        /// Returns the internal list itself, so changes made by callers affect later calls to
        /// GetAssignmentConditions.
        /// </summary>
        public List<VariablePermanentFileAssignment> DestinationAssignments { get { return m_DestinationAssignments; } }

        public DestinationMergeDescription(IEnumerable<VariablePermanentFileAssignment> destinationAssignments)
        {
            if (destinationAssignments == null)
            {
                throw new ArgumentNullException("destinationAssignments");
            }

            // The input is copied in order; the first entry serves as the fallback destination in
            // GetAssignmentConditions.
            m_DestinationAssignments = new List<VariablePermanentFileAssignment>(destinationAssignments);
        }

        /// <summary>
        /// Builds the list in destination order, with at most one condition per destination (its
        /// first overlapping interval), and ends it with a MinValue to MaxValue condition for
        /// destination 0. Example: A holds "x" from 00:00 to 12:00, and B holds nothing for "x"; a
        /// query for "x" from 06:00 to 08:00 returns A's 00:00–12:00 condition, then A's catch-all.
        /// The result is never empty, and an empty destination list throws because the fallback
        /// needs element 0.
        /// </summary>
        internal List<AssignmentConditions> GetAssignmentConditions(string timeLineId, DateTime from, DateTime to)
        {
            if (m_DestinationAssignments.Count < 1)
            {
                throw new ArgumentException("No permanent file assignments.");
            }

            List<AssignmentConditions> res = new List<AssignmentConditions>();
            foreach (VariablePermanentFileAssignment dest in m_DestinationAssignments)
            {
                AssignmentConditions cnd;
                if (dest.AcceptsTimeLine(timeLineId, from, to, out cnd))
                {
                    // The struct is passed by ref, but only its Parent reference is touched, so
                    // the new timeline lands on the shared destination object.
                    EnsureTemporaryTimeLine(ref cnd, timeLineId);
                    res.Add(cnd);
                }
            }

            // всегда добавляем подразумеваемое назначение типа "равномерное распределение" - на тот случай, если назначения для конкретных таймлайнов и диапазонов больше не подходят
            AssignmentConditions final = new AssignmentConditions(m_DestinationAssignments[0], DateTime.MinValue, DateTime.MaxValue);
            EnsureTemporaryTimeLine(ref final, timeLineId);
            res.Add(final);
            return res;
        }

        /// <summary>
        /// Creates a timeline only when none exists; an existing temporary timeline is kept,
        /// whatever its id.
        /// </summary>
        private static void EnsureTemporaryTimeLine(ref AssignmentConditions conds, string timeLineId)
        {
            if (conds.Parent.TemporaryTimeLine_MustRemainInternal == null)
            {
                conds.Parent.TemporaryTimeLine_MustRemainInternal = new TimeLine(timeLineId);
            }
        }
    }

    public class SourceMergeItem
    {
        public PermanentFileItem PermanentFileItem;
        /// <summary>
        /// Null at construction; FillData_withPfLocks passes it to PermanentFile.FillData as it is.
        /// </summary>
        internal Stream OpenedStream;
        /// <summary>
        /// Snapshot of the tracker count at wrap time; FillData_withPfLocks passes it to
        /// ModifyTimeLine together with the gathered data.
        /// </summary>
        public int InitialModificationCount;

        public SourceMergeItem(PermanentFileItem permanentFileItem)
        {
            PermanentFileItem = permanentFileItem;
            OpenedStream = null;
            InitialModificationCount = permanentFileItem.ModificationTracker.Count;
        }
    }

    /// <summary>
    /// Описывает входные условия для слива из одного или нескольких постоянных файлов
    /// </summary>
    public class SourceMergeDescription
    {
        private List<SourceMergeItem> m_SourcePermanentFiles;

        public List<SourceMergeItem> SourcePermanentFiles { get { return m_SourcePermanentFiles; } }

        /// <summary>
        /// Wraps each file in input order, so every source's modification count is taken here, at
        /// description time.
        /// </summary>
        public SourceMergeDescription(IEnumerable<PermanentFileItem> sourceFiles)
        {
            if (sourceFiles == null)
            {
                throw new ArgumentNullException("sourceFiles");
            }

            m_SourcePermanentFiles = new List<SourceMergeItem>();

            foreach (PermanentFileItem file in sourceFiles)
            {
                m_SourcePermanentFiles.Add(new SourceMergeItem(file));
            }
        }

        /// <summary>
        /// Собирает имена таймлайнов.
        /// Необходимо иметь лок на все входящие файлы.
        /// </summary>
        /// <param name="allAvailableTimeLinesInSources"></param>
        internal void FillTimeLineIds_withPfLocks(Dictionary<string, bool> allAvailableTimeLinesInSources)
        {
            // Each source is locked separately, one after another. All ids found across the full
            // DateTime range go into the caller's shared dictionary.
            foreach (SourceMergeItem item in m_SourcePermanentFiles)
            {
                lock (item.PermanentFileItem)
                {
                    item.PermanentFileItem.PermanentFile.FillExistingTimeLines(allAvailableTimeLinesInSources, DateTime.MinValue, DateTime.MaxValue, item.PermanentFileItem.Index);
                }
            }
        }

        /// <summary>
        /// Собирает данные для таймлайна.
        /// Необходимо иметь лок на все входящие файлы.
        /// </summary>
        /// <param name="timeLineId"></param>
        /// <param name="from"></param>
        /// <param name="to"></param>
        internal TimeLine FillData_withPfLocks(string timeLineId, DateTime from, DateTime to)
        {
            // One timeline gathers the data of every source in list order. After each source's
            // data is added, that source's tracker adjusts the timeline, using the count taken
            // when the source was wrapped.
            TimeLine resLine = new TimeLine(timeLineId);
            foreach (SourceMergeItem item in m_SourcePermanentFiles)
            {
                lock (item.PermanentFileItem)
                {
                    PermanentFile.FillData(resLine, item.OpenedStream, item.PermanentFileItem, from, to, false);
                    item.PermanentFileItem.ModificationTracker.ModifyTimeLine(resLine, item.InitialModificationCount);
                }
            }

            return resLine;
        }
    }
}
