/*
 * Tracks the start and stop lifecycle of each node in a tree of diagnostic nodes and renders the
 * tree as indented text for the trace log or as nested XML for a diagnostic page. SetStatus turns
 * exceptions into messages. It then promotes the status using the errors and warnings collected
 * during the current cycle, times Starting and Stopping phases, and marks every ancestor stale so
 * that their next read reconsolidates lazily. Reading Status also enforces IDiagCancelation
 * deadlines on the node and its ancestors by throwing OperationCanceledException. Derived classes
 * plug in through virtual hooks for consolidation, children, detail text and expected status, and
 * one static lock guards all nodes.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Xml;
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SCADA.Shared.Diagnostics
{
    [DebuggerDisplay("{ToString()}")]
    [SerializationGuid("44396F80-AE88-43E0-B8D3-1B6C6C65C140")]
    public partial class DiagBase : IRalrovoSerializable
    {
        public const string DiagXmlNamespace = "http://diag.example/scada/diag";
        /// <summary>
        /// Identifier shown in brackets after the type name by GetDiagId; any object, and may be
        /// null.
        /// </summary>
        public readonly object Id;
        /// <summary>
        /// Null for a root node. Invalidation, stop notifications and cancellation deadlines are
        /// all walked upward through this chain, and the constructor derives Level from it.
        /// </summary>
        public readonly DiagBase Parent;
        /// <summary>
        /// Cached, consolidated status returned by Status, Error and Message. SetStatus replaces
        /// it, and PrepareToStop and the stopwatch methods also edit its Message, Error, Timestamp
        /// and Duration in place.
        /// </summary>
        private DiagStatusInfo m_LastStatus;
        /// <summary>
        /// Cleared when a descendant reports a status change; the next read then re-runs
        /// consolidation on the cached status before returning it.
        /// </summary>
        private bool m_LastStatusIsValid;
        /// <summary>
        /// Set of (group, itemId) pairs reported as started during the current start cycle; created
        /// lazily and reset to null when the node enters Starting.
        /// </summary>
        protected HashSet<Tuple<string, string>> m_StartedSubItems;
        /// <summary>
        /// Error and warning texts collected during the current cycle; consolidation uses them to
        /// turn Started or Stopped into a failed or warning status. Both are reset on entering
        /// Starting and in PrepareToStop.
        /// </summary>
        protected List<string> m_Errors;
        protected List<string> m_Warnings;
        /// <summary>
        /// Summaries of the last start and stop attempts that did not end cleanly, with the message
        /// type they are shown under; written by SaveUnluckyInfo and reported as PrevStart and
        /// PrevStop.
        /// </summary>
        private DiagMessageType m_UnluckyStartType;
        private DiagMessageType m_UnluckyStopType;
        private string m_UnluckyStartInfo;
        private string m_UnluckyStopInfo;
        /// <summary>
        /// Depth in the tree, 0 for a root; drives indentation of three spaces per level.
        /// </summary>
        private int m_Level;
        /// <summary>
        /// Enables timing of Starting and Stopping phases through the timestamp and duration kept
        /// on the cached status.
        /// </summary>
        private bool m_Stopwatch;
        /// <summary>
        /// Set by descendants through NotifyChildrenNeedStop while PrepareToStop visits the
        /// children, so the node can report that something below it will stop.
        /// </summary>
        private bool m_SomeChildrenNeedStop;

        /// <summary>
        /// One static lock shared by every node of every tree, so a walk over a tree sees a
        /// consistent state. Monitor locks are reentrant, which lets locked members such as
        /// CanBeginStarting call other locked members like Status.
        /// </summary>
        public static readonly object Lock = new object();
        /// <summary>
        /// Static, so the cancellation throttle is shared by all nodes: within one interval only
        /// the first Status read of any node checks deadlines.
        /// </summary>
        private static DateTime m_LastCancelationCheckTimeStamp = DateTime.UtcNow;
        /// <summary>
        /// Throttle interval for cancellation checks, in milliseconds.
        /// </summary>
        private static int m_CancelationCheckInterval = 2000;

        public DiagStatus Status
        {
            get
            {
                lock (Lock)
                {
                    // A stale status is reconsolidated first, then deadlines are checked; the
                    // check may throw OperationCanceledException, so reading Status during a
                    // timed-out Starting or Stopping phase fails instead of returning.
                    CheckStatus();
                    CheckCancelation();

                    return m_LastStatus.Status;
                }
            }
        }

        public Exception Error
        {
            get
            {
                lock (Lock)
                {
                    // Unlike Status, Error and Message only reconsolidate and never run the
                    // cancellation check.
                    CheckStatus();

                    return m_LastStatus.Error;
                }
            }
        }

        public string Message
        {
            get
            {
                lock (Lock)
                {
                    CheckStatus();
                    return m_LastStatus.Message;
                }
            }
        }

        public int Level
        {
            get { return m_Level; }
        }


        /// <summary>
        /// Same name as the XML element written by AddNodeToResponse.
        /// </summary>
        public string DefaultName => "d";
        public Guid TypeId => SerializationGuidAttribute.GetTypeGuid(GetType());

        public DiagBase(DiagBase parent, object id, bool enableStopwatch = false)
        {
            Id = id;
            Parent = parent;
            // A child sits one level below its parent, so a grandchild of a root gets Level 2.
            m_Level = parent == null ? 0 : parent.m_Level + 1;
            m_LastStatus = DiagStatusInfo.None;
            // A new node starts valid with the None status, so the first read does not
            // reconsolidate.
            m_LastStatusIsValid = true;
            m_Stopwatch = enableStopwatch;
        }

        /// <summary>
        /// Example: a node of class DiagFoo with Id 3 yields "DiagFoo[3]", and with a null Id just
        /// "DiagFoo".
        /// </summary>
        public virtual string GetDiagId()
        {
            string idStr = null;
            try
            {
                // Any exception from the Id's ToString is swallowed so that building an identifier
                // never fails; the bracketed part is then left out.
                idStr = this.Id == null ? null : this.Id.ToString();
            }
            catch
            {
            }
            return this.GetType().Name + (idStr == null ? "" : string.Format("[{0}]", idStr));
        }

        /// <summary>
        /// Public entry point for changing status. Exceptions are normalized first, then the
        /// previous attempt is summarized, and then the private overload consolidates and stores
        /// the result. Returns the node for chaining.
        /// </summary>
        public DiagBase SetStatus(DiagStatus status, Exception error = null, string message = null)
        {
            lock (Lock)
            {
                // A DiagException is never stored as the Error. A Cancel meaning is rethrown to
                // abort the caller, and a Skip meaning downgrades failure or warning statuses to
                // None. In every other case its text is merged into the message.
                if (error is DiagException)
                {
                    DiagExceptionMeaning meaning = ((error as DiagException).Meaning);

                    if (meaning == DiagExceptionMeaning.Cancel)
                    {
                        throw error;
                    }
                    else if (meaning == DiagExceptionMeaning.Skip)
                    {
                        // Skip example: SetStatus(StartFailed, skipException) records None
                        // carrying the skip message instead of a failure.
                        if (status == DiagStatus.StartFailed || status == DiagStatus.StartedWithWarnings)
                        {
                            status = DiagStatus.None;
                        }

                        if (status == DiagStatus.StopFailed)
                        {
                            status = DiagStatus.None;
                        }
                    }

                    // Example: exception text "No data" with message "retry" becomes "No data;
                    // retry"; with a blank message it is just "No data".
                    message = string.IsNullOrWhiteSpace(message) ? error.Message : error.Message + "; " + message;
                    error = null;
                }
                else if (error != null)
                {
                    // Other exceptions are kept as the error, but a Cancel DiagException anywhere
                    // in the inner chain is rethrown itself, so wrapping does not hide a
                    // cancellation.
                    for (Exception ex = error.InnerException; ex != null; ex = ex.InnerException)
                    {
                        if (ex is DiagException && (ex as DiagException).Meaning == DiagExceptionMeaning.Cancel)
                        {
                            throw ex;
                        }
                    }
                }

                // Must run before the new status is stored, because it reads the previous status
                // to summarize how the last attempt ended.
                SaveUnluckyInfo(status);
                SetStatus(new DiagStatusInfo(status, error, message));
                return this;
            }
        }

        /// <summary>
        /// Summarizes the finished phase when the opposite phase begins. Entering Stopping clears
        /// the stop summary and, if the start ended in Starting, StartedWithWarnings or
        /// StartFailed, records it as start info; entering Starting does the same for the last
        /// stop. A clean Started or Stopped leaves the matching info null, since it was cleared
        /// when that phase began.
        /// </summary>
        private void SaveUnluckyInfo(DiagStatus status)
        {
            if (m_LastStatus == null)
                return;

            if (status == DiagStatus.Stopping)
            {
                m_UnluckyStopInfo = null;

                if (m_LastStatus.Status == DiagStatus.Starting || m_LastStatus.Status == DiagStatus.StartedWithWarnings || m_LastStatus.Status == DiagStatus.StartFailed)
                {
                    // A node still in Starting records a fixed text, any other a status line with
                    // error, message, duration and detail. Only StartFailed is typed Error; the
                    // rest are Warning.
                    m_UnluckyStartInfo = (m_LastStatus.Status == DiagStatus.Starting ? "stucked in starting" : ToUnluckyString());
                    m_UnluckyStartType = (m_LastStatus.Status == DiagStatus.StartFailed ? DiagMessageType.Error : DiagMessageType.Warning);
                }
            }
            else if (status == DiagStatus.Starting)
            {
                m_UnluckyStartInfo = null;

                // Mirrors the start branch: an unfinished Stopping or a StopFailed becomes the
                // PrevStop summary.
                if (m_LastStatus.Status == DiagStatus.Stopping || m_LastStatus.Status == DiagStatus.StopFailed)
                {
                    m_UnluckyStopInfo = (m_LastStatus.Status == DiagStatus.Stopping ? "stucked in stopping" : ToUnluckyString());
                    m_UnluckyStopType = (m_LastStatus.Status == DiagStatus.StopFailed ? DiagMessageType.Error : DiagMessageType.Warning);
                }
            }
        }

        /// <summary>
        /// Stores a status after consolidation and handles stopwatch timing and upward
        /// invalidation. Nothing is stored or invalidated when the status, before or after
        /// consolidation, equals the cached one.
        /// </summary>
        private void SetStatus(DiagStatusInfo status)
        {
            if (string.IsNullOrWhiteSpace(status.Message)) status.Message = null; // replace white spaces by null

            // Computed before anything changes, so even a repeated Starting or Stopping that
            // leaves the status unchanged restarts the stopwatch timestamp below.
            bool needRestart = m_Stopwatch &&
                status != null &&
                (status.Status == DiagStatus.Starting || status.Status == DiagStatus.Stopping);

            if (status != null && !status.Equals(m_LastStatus)) // если статус изменен
                {
                // Consolidation may promote the requested status; for example, Started becomes
                // StartedWithWarnings if warnings were collected.
                DiagStatusInfo consolidatedStatus = ConsolidateStatusCore(status);
                if (consolidatedStatus != null && !consolidatedStatus.Equals(m_LastStatus)) // если после консолидации он изменился, то сетим новый статус
                {
                    if (m_Stopwatch)
                    {
                        TimeSpan? duration = null;

                        // подсчитываем затраченное время, если закончили Start или Stop
                        if ((m_LastStatus.Status == DiagStatus.Starting || m_LastStatus.Status == DiagStatus.Stopping) &&
                            (consolidatedStatus.Status == DiagStatus.Stopped || consolidatedStatus.Status == DiagStatus.Started ||
                            consolidatedStatus.Status == DiagStatus.StartFailed || consolidatedStatus.Status == DiagStatus.StartedWithWarnings ||
                            consolidatedStatus.Status == DiagStatus.StopFailed))
                        {
                            // Stops the running segment on the old cached status, which is still
                            // m_LastStatus here, and carries its accumulated duration over to the
                            // new one. Example: Starting at 0 s and SetStatus(Started) at 3 s give
                            // the Started status a Duration of 3 s.
                            Stopwatch_Stop();

                            duration = Stopwatch_GetDuration();
                            if (duration.HasValue)
                            {
                                consolidatedStatus.Duration = duration;
                            }
                        }
                    }

                    m_LastStatus = consolidatedStatus;

                    // Uses the requested status, not the consolidated one. Leaving the Starting or
                    // Stopping phase drops any cancellation deadline, so a later check cannot fire
                    // on a finished phase.
                    if (status.Status != DiagStatus.Starting && status.Status != DiagStatus.Stopping && this is IDiagCancelation)
                    {
                        (this as IDiagCancelation).CancelAfter = null;
                    }

                    // Marks every ancestor stale; the node itself stays valid because its new
                    // status is already consolidated.
                    InvalidateStatus(this);
                }
            }

            // Runs after the new status is stored, so the timestamp lands on the new Starting or
            // Stopping status.
            if (needRestart)
            {
                Stopwatch_Start();
            }
        }

        /// <summary>
        /// Called with the node whose status changed and passed upward with the caller as the
        /// child, so each ancestor up to the root is marked stale. Overrides can react to a child
        /// change; the upward call is what reaches the root.
        /// </summary>
        protected virtual void InvalidateStatus(DiagBase child)
        {
            if (child != this)
            {
                m_LastStatusIsValid = false;
            }

            if (Parent != null)
            {
                Parent.InvalidateStatus(this);
            }
        }


        /// <summary>
        /// Lazy half of invalidation: re-runs consolidation on the cached status, which lets
        /// ConsolidateStatus overrides recompute it from children, and falls back to None if an
        /// override returned null.
        /// </summary>
        private void CheckStatus()
        {
            if (!m_LastStatusIsValid)
            {
                m_LastStatus = ConsolidateStatusCore(m_LastStatus);
                m_LastStatusIsValid = true;
            }

            if (m_LastStatus == null)
            {
                m_LastStatus = DiagStatusInfo.None;
            }
        }

        /// <summary>
        /// Starting may begin from None, Stopped or StopFailed; every other status, including the
        /// in-progress ones, returns false. Reading Status can throw on an expired deadline.
        /// </summary>
        public virtual bool CanBeginStarting()
        {
            lock (Lock)
            {
                DiagStatus status = this.Status;
                return status == DiagStatus.None || status == DiagStatus.Stopped || status == DiagStatus.StopFailed;
            }
        }

        public virtual bool IsStarting()
        {
            lock (Lock)
            {
                return this.Status == DiagStatus.Starting;
            }
        }

        public virtual bool IsStopping()
        {
            return this.Status == DiagStatus.Stopping;
        }

        public bool IsFailed()
        {
            lock (Lock)
            {
                DiagStatus s = this.Status;
                return s == DiagStatus.StartFailed || s == DiagStatus.StopFailed;
            }
        }

        /// <summary>
        /// Counts the in-progress Starting and Stopping as problems, alongside failures and
        /// StartedWithWarnings; ProblemsOnly XML output uses it to decide which nodes are shown.
        /// </summary>
        public bool IsFailedOrWarn()
        {
            lock (Lock)
            {
                DiagStatus s = this.Status;
                return s == DiagStatus.StartFailed || s == DiagStatus.StopFailed ||
                    s == DiagStatus.StartedWithWarnings || s == DiagStatus.Starting || s == DiagStatus.Stopping;
            }
        }

        /// <summary>
        /// Runs the overridable hook, then applies rules from the collected lists. Entering
        /// Starting from any other status opens a new cycle and drops the lists and started
        /// sub-items; reconsolidating while already Starting keeps them, because it compares
        /// against itself. Errors turn Started or StartedWithWarnings into StartFailed, and
        /// warnings turn Started into StartedWithWarnings. Either list turns Stopped into
        /// StopFailed, the warning case with message "warning". Promoted statuses carry no error or
        /// message of their own.
        /// </summary>
        private DiagStatusInfo ConsolidateStatusCore(DiagStatusInfo statusInfo)
        {
            statusInfo = ConsolidateStatus(statusInfo);

            if (statusInfo.Status == DiagStatus.Starting && (m_LastStatus == null || m_LastStatus.Status != DiagStatus.Starting))
            {
                m_Errors = null;
                m_Warnings = null;
                m_StartedSubItems = null;
            }

            if ((statusInfo.Status == DiagStatus.Started || statusInfo.Status == DiagStatus.StartedWithWarnings) && m_Errors != null && m_Errors.Count > 0)
            {
                statusInfo = new DiagStatusInfo(DiagStatus.StartFailed, null, null);
            }
            else if (statusInfo.Status == DiagStatus.Started && m_Warnings != null && m_Warnings.Count > 0)
            {
                statusInfo = new DiagStatusInfo(DiagStatus.StartedWithWarnings, null, null);
            }
            else if (statusInfo.Status == DiagStatus.Stopped && m_Errors != null && m_Errors.Count > 0)
            {
                statusInfo = new DiagStatusInfo(DiagStatus.StopFailed, null, null);
            }
            else if (statusInfo.Status == DiagStatus.Stopped && m_Warnings != null && m_Warnings.Count > 0)
            {
                statusInfo = new DiagStatusInfo(DiagStatus.StopFailed, null, "warning");
            }

            return statusInfo;
        }

        /// <summary>
        /// Hook for derived classes; the default returns the status unchanged.
        /// </summary>
        protected virtual DiagStatusInfo ConsolidateStatus(DiagStatusInfo statusInfo)
        {
            return statusInfo;
        }


        public override string ToString()
        {
            lock (Lock)
            {
                // One line for this node only, with no children and no level limit.
                return this.ToString(false, false, (int?)null, 0);
            }
        }

        /// <summary>
        /// Builds the same text as Log, without the header and without writing to the trace.
        /// </summary>
        public string ToString(bool recursive, bool errorsOnly, int? maxLevel = null, int? maxLevelFromDatapoints = 0)
        {
            lock (Lock)
            {
                StringBuilder sb = new StringBuilder();
                AddToStringBuilder(sb, recursive, errorsOnly, maxLevel, maxLevelFromDatapoints);
                return sb.ToString();
            }
        }

        /// <summary>
        /// One-line summary used for PrevStart and PrevStop: the status, then error, message and
        /// duration if present, then the detail text.
        /// </summary>
        private string ToUnluckyString()
        {
            StringBuilder sb = new StringBuilder(m_LastStatus.Status.ToString());

            if (m_LastStatus.Error != null)
                sb.AppendFormat(" (Error: {0})", m_LastStatus.Error_OneLine);

            if (m_LastStatus.Message != null)
                sb.AppendFormat(" (Message: {0})", m_LastStatus.Message);

            TimeSpan? time = Stopwatch_GetDuration();
            if (time.HasValue)
                sb.AppendFormat(" (Duration: {0})", time.Value);

            // A separator space is added before the detail and removed again if the detail wrote
            // nothing, so no trailing space remains.
            sb.Append(" ");
            int cur = sb.Length;
            AddDetailToStringBuilder(sb);
            if (sb.Length == cur)
                sb.Remove(sb.Length - 1, 1);

            return sb.ToString();
        }

        /// <summary>
        /// Переопределив этот метод можно отобразить в виде дерева все объекты, которые создаются (подчиненные, создаваемые в методе Start)
        /// </summary>
        protected virtual void AddChildrenToStringBuilder(StringBuilder sb, DiagSerializationParams serializationParams)
        {
        }

        /// <summary>
        /// Выводит строковое представление данной диаг-node в Инженер.Лог (напр. ScadaServerActions.SystemStarted).
        /// </summary>
        /// <param name="recursive">рекурсивно включать строковые представления дочерних элементов</param>
        /// <param name="errorsOnly">выводить только ошибки</param>
        public void Log(string title, bool recursive, bool errorsOnly, int? maxLevel = null, int? maxLevelFromDatapoints = 0)
        {
            // Writes a header line "DIAG (title)" followed by the node, or by the tree when
            // recursive, as a single trace event.
            lock (Lock)
            {
                StringBuilder sb = new StringBuilder();
                sb.Append("DIAG (");
                sb.Append(title);
                sb.Append(")\r\n");
                AddToStringBuilder(sb, recursive, errorsOnly, maxLevel, maxLevelFromDatapoints);

                // The trace level comes from this node's own status, not from its children.
                ScadaServerTraceSource.Engine.TraceEvent(StatusToEventType(), 0, sb.ToString() );
            }
        }

        /// <summary>
        /// Переопределив этот метод можно при построении строкового представления (методы ToString, Log) выводить дополнительную информацию об ошибках или событиях
        /// </summary>
        protected virtual void AddDetailToStringBuilder(StringBuilder sb)
        {
            sb.Append(GetUnluckyDetail());
        }

        /// <summary>
        /// Packs the flags into one parameter object, which is then shared and adjusted in place
        /// during the whole walk of the tree.
        /// </summary>
        internal void AddToStringBuilder(StringBuilder sb, bool recursive, bool problemsOnly, int? maxLevel, int? maxLevelFromDatapoints)
        {
            lock (Lock)
            {
                DiagSerializationParams serParams = new DiagSerializationParams()
                {
                    Recursive = recursive,
                    ProblemsOnly = problemsOnly,
                    SkipSelf = false,
                    MaxLevel = maxLevel,
                    MaxLevelFromDatapoints = maxLevelFromDatapoints,
                };

                AddToStringBuilder(sb, serParams);
            }
        }

        internal virtual void AddToStringBuilder(StringBuilder sb, DiagSerializationParams serializationParams)
        {
            lock (Lock)
            {
                // A node that declares an expected status writes it into the shared parameters.
                // There it stays for the nodes rendered after it, such as its children, until
                // another node declares its own.
                DiagExpectedStatus expectedStatus = this.GetExpectedStatus();
                if (expectedStatus != DiagExpectedStatus.None)
                    serializationParams.ExpectedStatus = expectedStatus;

                AddToStringBuilderInternal(sb, serializationParams);
            }
        }

        /// <summary>
        /// Renders one node and, when recursive, its children. The node line has the form "Id -
        /// Status (Message: ...) (Error: ...) detail (Duration: ...)", with trailing spaces and
        /// dots trimmed from message and error. SkipSelf omits the line but still descends.
        /// </summary>
        protected void AddToStringBuilderInternal(StringBuilder sb, DiagSerializationParams serializationParams)
        {
            if (!serializationParams.SkipSelf)
            {
                CheckStatus();
                // Indents three spaces per level only in recursive output, so Level 2 gets six
                // spaces.
                if (serializationParams.Recursive && m_Level > 0)
                {
                    sb.Append(' ', 3 * m_Level);
                }
                sb.AppendFormat("{0} - {1}", GetDiagId(), m_LastStatus.Status);

                if (m_LastStatus.Message != null)
                    sb.AppendFormat(" (Message: {0})", m_LastStatus.Message.TrimEnd(' ', '.'));

                if (m_LastStatus.Error != null)
                    sb.AppendFormat(" (Error: {0})", m_LastStatus.Error_OneLine.TrimEnd(' ', '.'));

                // Same separator handling as in ToUnluckyString.
                sb.Append(" ");
                int cur = sb.Length;
                AddDetailToStringBuilder(sb);
                if (sb.Length == cur)
                    sb.Remove(sb.Length - 1, 1);

                // A running stopwatch reports TimeSpan.MaxValue, which is printed as "unfinished".
                if (m_LastStatus.Duration.HasValue)
                    sb.AppendFormat(" (Duration: {0})", m_LastStatus.Duration.Value == TimeSpan.MaxValue ? "unfinished" : m_LastStatus.Duration.Value.ToString());

                // Summaries of the previous attempt appear only against the expected status of
                // this part of the tree: PrevStart when the node should be started, PrevStop when
                // it should be stopped.
                if (serializationParams.CanLogThisLevel(1))
                {
                    if (serializationParams.ExpectedStatus == DiagExpectedStatus.Started && m_UnluckyStartInfo != null)
                    {
                        sb.AppendLine();
                        sb.Append(' ', 3 * (Level + 1));
                        sb.AppendFormat("PrevStart: {0}", m_UnluckyStartInfo);
                    }

                    if (serializationParams.ExpectedStatus == DiagExpectedStatus.Stopped && m_UnluckyStopInfo != null)
                    {
                        sb.AppendLine();
                        sb.Append(' ', 3 * (Level + 1));
                        sb.AppendFormat("PrevStop: {0}", m_UnluckyStopInfo);
                    }

                    // At level 2 the full numbered lists are printed; otherwise only their counts,
                    // such as " (Errors: 2, Warnings: 0)".
                    if (serializationParams.CanLogThisLevel(2))
                    {
                        AddStringListToStringBuilder(sb, "Errors:", m_Errors);
                        AddStringListToStringBuilder(sb, "Warnings:", m_Warnings);
                    }
                    else if ((m_Errors != null && m_Errors.Count > 0) || (m_Warnings != null && m_Warnings.Count > 0))
                    {
                        sb.AppendFormat(" (Errors: {0}, Warnings: {1})", m_Errors == null ? 0 : m_Errors.Count, m_Warnings == null ? 0 : m_Warnings.Count);
                    }
                }
            }

            // The limits are lowered for the children and restored in the finally block, so
            // siblings and the rest of the walk see the same values even if a child throws.
            if (serializationParams.Recursive)
            {
                if (!serializationParams.SkipSelf)
                    sb.Append("\r\n");

                try
                {
                    if (serializationParams.MaxLevel.HasValue)
                    {
                        serializationParams.MaxLevel -= 1;
                    }

                    // At a DiagDatapoints node, DatapointsCurrentLevel marks that the separate
                    // datapoints limit is in force; from there on, MaxLevelFromDatapoints is
                    // lowered by one per level. Example: with MaxLevelFromDatapoints 0, the
                    // datapoints node passes -1 to its children and they pass -2 to theirs.
                    if (this is DiagDatapoints && serializationParams.MaxLevelFromDatapoints.HasValue)
                    {
                        serializationParams.DatapointsCurrentLevel = serializationParams.MaxLevelFromDatapoints;
                    }

                    if (serializationParams.DatapointsCurrentLevel.HasValue)
                    {
                        serializationParams.MaxLevelFromDatapoints -= 1;
                    }

                    // Children are rendered by the overridable hook only when CanLogThisLevel(0)
                    // allows it under the current limits.
                    if (serializationParams.CanLogThisLevel(0))
                    {
                        AddChildrenToStringBuilder(sb, serializationParams);
                    }
                }
                finally
                {
                    if (serializationParams.MaxLevel.HasValue)
                    {
                        serializationParams.MaxLevel += 1;
                    }

                    // The datapoints limit is raised back before the marker is cleared; in the
                    // reverse order the datapoints node would skip restoring its own decrement.
                    if (serializationParams.DatapointsCurrentLevel.HasValue)
                    {
                        serializationParams.MaxLevelFromDatapoints += 1;
                    }

                    if (this is DiagDatapoints && serializationParams.MaxLevelFromDatapoints.HasValue)
                    {
                        serializationParams.DatapointsCurrentLevel = null;
                    }
                }
            }
        }

        /// <summary>
        /// Example: at Level 1 the caption is indented six spaces and the entries "1. text", "2.
        /// text" nine spaces, each on its own line. A null or empty list adds nothing.
        /// </summary>
        private void AddStringListToStringBuilder(StringBuilder sb, string caption, List<string> list)
        {
            if (list != null && list.Count > 0)
            {
                sb.AppendLine();
                sb.Append(' ', 3 * (Level + 1));
                sb.Append(caption);
                for (int j = 0; j < list.Count; j++)
                {
                    sb.AppendLine();
                    sb.Append(' ', 3 * (Level + 2));
                    sb.AppendFormat("{0}. {1}", j + 1, list[j]);
                }
            }
        }


        /// <summary>
        /// Maps this node's status to a trace level: Information for the normal and in-progress
        /// states, Warning for StartedWithWarnings, Error for both failures. Any status outside the
        /// switch stays Verbose, and reading Status can throw on an expired deadline.
        /// </summary>
        protected TraceEventType StatusToEventType()
        {
            TraceEventType eventType = TraceEventType.Verbose;

            switch (this.Status)
            {
                case DiagStatus.None:
                case DiagStatus.Starting:
                case DiagStatus.Started:
                case DiagStatus.Stopping:
                case DiagStatus.Stopped:
                    eventType = TraceEventType.Information;
                    break;
                case DiagStatus.StartedWithWarnings:
                    eventType = TraceEventType.Warning;
                    break;
                case DiagStatus.StartFailed:
                case DiagStatus.StopFailed:
                    eventType = TraceEventType.Error;
                    break;
            }
            return eventType;
        }

        /// <summary>
        /// Подготавливает к остановке. Если onlyFailedNodes == true, то готовит только к остановке узлы, которые не смогли стартовать.
        /// Рекурсивно вызывает метод у подчиненных узлов.
        /// </summary>
        /// <returns>Возвращает true, если текущий узел или любой из его подчиненных узлов подготовился к остановке.
        /// Если onlyFailedNodes == false, возвращает всегда true.</returns>
        public bool PrepareToStop(bool onlyFailedNodes = false)
        {
            lock (Lock)
            {
                // Only nodes that were started or are starting take part; others report false. A
                // None node also has its leftover message and error cleared in place.
                if (m_LastStatus.Status != DiagStatus.Started && m_LastStatus.Status != DiagStatus.StartedWithWarnings && 
                    m_LastStatus.Status != DiagStatus.StartFailed && m_LastStatus.Status != DiagStatus.Starting)
                {
                    if (m_LastStatus.Status == DiagStatus.None)
                    {
                        m_LastStatus.Message = null;
                        m_LastStatus.Error = null;
                    }
                    return false;
                }

                // With onlyFailedNodes, only a StartFailed node stops itself.
                bool needStop = !onlyFailedNodes || m_LastStatus.Status == DiagStatus.StartFailed;

                // Reset before the children are visited, since they set it through
                // NotifyChildrenNeedStop.
                m_SomeChildrenNeedStop = false;
                // Once this node stops, its whole subtree is prepared without the failed-only
                // filter; otherwise only failed descendants are stopped. Example: a StartFailed
                // node under a Started parent passes false to its own children.
                PrepareChildrenToStop(onlyFailedNodes && !needStop);

                if (needStop)
                {
                    // Children are prepared first, and only then is this node moved to Stopping,
                    // which also saves its start summary.
                    SetStatus(DiagStatus.Stopping);
                    // Collected start errors and warnings are dropped after the transition, so
                    // they cannot turn the coming Stopped into StopFailed.
                    m_Errors = null;
                    m_Warnings = null;

                    // notify parent
                    if (Parent != null)
                    {
                        // Flags every ancestor, not only the parent, so each ancestor's
                        // PrepareToStop returns true.
                        Parent.NotifyChildrenNeedStop();
                    }
                }

                return needStop || m_SomeChildrenNeedStop;
            }
        }

        /// <summary>
        /// Walks to the root, setting the flag on every ancestor.
        /// </summary>
        private void NotifyChildrenNeedStop()
        {
            m_SomeChildrenNeedStop = true;
            if (Parent != null)
            {
                Parent.NotifyChildrenNeedStop();
            }
        }

        /// <summary>
        /// Hook for derived classes to run PrepareToStop on their children with the given flag.
        /// </summary>
        protected virtual void PrepareChildrenToStop(bool onlyFailedNodes)
        {
        }

        /// <summary>
        /// Enforces IDiagCancelation deadlines on this node and all its ancestors, at most once per
        /// interval across all nodes.
        /// </summary>
        protected void CheckCancelation()
        {
            if (m_LastCancelationCheckTimeStamp.AddMilliseconds(m_CancelationCheckInterval) > DateTime.UtcNow)
                return;

            // Updating the timestamp before the walk also keeps the nested Status reads below,
            // made through IsStarting, IsStopping and the message text, from re-entering the
            // check.
            m_LastCancelationCheckTimeStamp = DateTime.UtcNow; //just to consider the time of operation

            // Example: a child reading Status can throw because its grandparent's deadline passed
            // while the grandparent is still Starting.
            for (DiagBase diag = this; diag != null; diag = diag.Parent)
            {
                if (diag is IDiagCancelation)
                {
                    var time = (diag as IDiagCancelation).CancelAfter;
                    if (time.HasValue && DateTime.UtcNow > time.Value)
                    {
                        // Only an expired deadline during Starting or Stopping counts. It is
                        // cleared before throwing, so each deadline raises at most one exception.
                        if (diag.IsStarting() || diag.IsStopping())
                        {
                            (diag as IDiagCancelation).CancelAfter = null;

                            throw new OperationCanceledException(string.Format("DiagSource exceeded was timeout. Status: {0}. Source: {1}",
                                diag.Status, diag));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Records a started sub-item for the current cycle. Tuple compares by value, so adding the
        /// same pair twice keeps one entry, and Remove and Contains work with freshly built pairs.
        /// </summary>
        public void SubItem_Started(string group, string itemId)
        {
            lock (Lock)
            {
                if (m_StartedSubItems == null)
                {
                    m_StartedSubItems = new HashSet<Tuple<string, string>>();
                }
                m_StartedSubItems.Add(new Tuple<string, string>(group, itemId));
            }
        }

        public void SubItem_Stopped(string group, string itemId)
        {
            lock (Lock)
            {
                if (m_StartedSubItems != null)
                {
                    m_StartedSubItems.Remove(new Tuple<string, string>(group, itemId));
                }
            }
        }

        public bool SubItem_WasStarted(string group, string itemId)
        {
            lock (Lock)
            {
                return m_StartedSubItems != null && m_StartedSubItems.Contains(new Tuple<string, string>(group, itemId));
            }
        }

        /// <summary>
        /// Appends to a list created on demand; while the list is non-empty, consolidating Started
        /// or Stopped yields StartFailed or StopFailed.
        /// </summary>
        public void AddError(string error)
        {
            if (m_Errors == null)
            {
                m_Errors = new List<string>();
            }
            m_Errors.Add(error);
        }

        /// <summary>
        /// Warnings turn Started into StartedWithWarnings and Stopped into StopFailed on
        /// consolidation.
        /// </summary>
        public void AddWarning(string warning)
        {
            if (m_Warnings == null)
            {
                m_Warnings = new List<string>();
            }
            m_Warnings.Add(warning);
        }

        /// <summary>
        /// Formats "group/itemId - message", leaving out empty parts. For example, group "io", item
        /// "7" and message "timeout" give "io/7 - timeout", and a null group gives "7 - timeout".
        /// </summary>
        public void SubItem_AddError(string group, string itemId, Exception error)
        {
            lock (Lock)
            {
                // A DiagSkippingException is recorded as a warning; any other error, including a
                // null one, is recorded as an error.
                bool isWarning = error is DiagSkippingException;

                StringBuilder sb = new StringBuilder();
                if (!string.IsNullOrEmpty(group))
                {
                    sb.Append(group);
                }
                if (!string.IsNullOrEmpty(itemId))
                {
                    if (sb.Length > 0 ) sb.Append("/");
                    sb.Append(itemId);
                }
                if (error != null)
                {
                    if (sb.Length > 0) sb.Append(" - ");
                    sb.Append(error.Message);
                }

                if (isWarning)
                {
                    AddWarning(sb.ToString());
                }
                else
                {
                    AddError(sb.ToString());
                }
            }
        }

        #region Для построения ответа диагностической страницы
        /// <summary>
        /// Writes an XML document with a diagResp root holding this node's tree. The finally blocks
        /// close open elements and flush even if rendering throws. The writer is not disposed, so
        /// the stream stays open for the caller.
        /// </summary>
        public void ToResponse( Stream resultStream, DiagSerializationParams serializationParams )
        {
            XmlTextWriter xml = new XmlTextWriter( resultStream, Encoding.UTF8 );
            xml.WriteStartDocument();
            try
            {
                xml.WriteStartElement( "diagResp" );
                try
                {
                    lock (Lock)
                    {
                        this.AddBaseToResponse(xml, serializationParams);
                    }
                }
                finally
                {
                    xml.WriteEndElement();
                }
            }
            finally
            {
                xml.WriteEndDocument();
                xml.Flush();
            }
        }

        /// <summary>
        /// Hook for a node to declare the state it should be in. The declaration drives OK/Error
        /// classification and PrevStart/PrevStop output for the node and for the nodes rendered
        /// after it.
        /// </summary>
        protected virtual DiagExpectedStatus GetExpectedStatus()
        {
            return DiagExpectedStatus.None;
        }

        /// <summary>
        /// Writes one "d" element for this node with attributes id, t (message type), s (status), m
        /// (detail) and d (duration). It is followed by nested elements for PrevStart or PrevStop,
        /// errors, warnings and started sub-items, and then by the child nodes.
        /// </summary>
        public virtual void AddBaseToResponse(XmlTextWriter xml, DiagSerializationParams serializationParams)
        {
            string idAttrName = "id";
            string msgTypeAttrName = "t";
            string statusAttrName = "s";
            string detailAttrName = "m";
            string durationAttrName = "d";

            lock (Lock)
            {
                // With ProblemsOnly, a node that is not failed, warning or in progress is skipped
                // together with its entire subtree.
                if (serializationParams.ProblemsOnly && !this.IsFailedOrWarn())
                {
                    return;
                }

                AddNodeToResponse(xml, () =>
                {
                    DiagExpectedStatus expectedStatus = this.GetExpectedStatus();
                    if (expectedStatus != DiagExpectedStatus.None)
                        serializationParams.ExpectedStatus = expectedStatus;

                    xml.WriteAttributeString(idAttrName, this.GetDiagId());

                    // Without an expected status, every node is typed Warning. Against Started,
                    // Started is OK; None, Stopped and StartedWithWarnings stay Warning, and the
                    // rest are Error. Against Stopped, Stopped is OK; None and Stopping stay
                    // Warning, and the rest are Error.
                    DiagMessageType msgType = DiagMessageType.Warning;
                    DiagStatus status = m_LastStatus.Status;

                    switch (serializationParams.ExpectedStatus)
                    {
                        case DiagExpectedStatus.Started:
                            if (status == DiagStatus.Started)
                                msgType = DiagMessageType.OK;
                            else if (status == DiagStatus.Starting || status == DiagStatus.Stopping ||
                                status == DiagStatus.StartFailed || status == DiagStatus.StopFailed)
                                msgType = DiagMessageType.Error;
                            break;
                        case DiagExpectedStatus.Stopped:
                            if (status == DiagStatus.Stopped)
                                msgType = DiagMessageType.OK;
                            else if (status == DiagStatus.Starting || status == DiagStatus.Started || status == DiagStatus.StartedWithWarnings ||
                                status == DiagStatus.StartFailed || status == DiagStatus.StopFailed)
                                msgType = DiagMessageType.Error;
                            break;
                    }

                    xml.WriteAttributeString(msgTypeAttrName, msgType.ToString());
                    xml.WriteAttributeString(statusAttrName, status.ToString());

                    this.AddCustomAttributesToResponse(xml, serializationParams);

                    // Example: message "Init." and error "Bad port" give "Init. Bad port. " plus
                    // any detail, which Trim turns into "Init. Bad port." when the detail is
                    // empty.
                    StringBuilder sb = new StringBuilder();

                    if (m_LastStatus.Message != null)
                        sb.Append(m_LastStatus.Message.TrimEnd(' ', '.'));

                    if (m_LastStatus.Error != null)
                    {
                        if (sb.Length > 0)
                            sb.Append(". ");
                        sb.Append(m_LastStatus.Error_OneLine.TrimEnd(' ', '.')); // убираем пробелы и точки в конце, т.к. потом в клиенте добавляем ". "
                        sb.Append(". ");
                    }

                    this.AddDetailToStringBuilder(sb);

                    // The m attribute is left out when there is no text.
                    if (sb.Length > 0)
                        xml.WriteAttributeString(detailAttrName, sb.ToString().Trim());

                    if (m_LastStatus.Duration.HasValue)
                    {
                        xml.WriteAttributeString(
                            durationAttrName, 
                            m_LastStatus.Duration.Value == TimeSpan.MaxValue ? "unfinished" : m_LastStatus.Duration.Value.ToString()
                            );
                    }

                    // Same gating as the text form: summaries need level 1, and individual list
                    // entries need level 2.
                    if (serializationParams.CanLogThisLevel(1))
                    {
                        if (serializationParams.ExpectedStatus == DiagExpectedStatus.Started && m_UnluckyStartInfo != null)
                        {
                            AddNodeToResponse(xml, () =>
                            {
                                xml.WriteAttributeString( idAttrName, "PrevStart" );
                                xml.WriteAttributeString( msgTypeAttrName, m_UnluckyStartType.ToString() );
                                xml.WriteAttributeString( detailAttrName, m_UnluckyStartInfo );
                            });
                        }

                        if (serializationParams.ExpectedStatus == DiagExpectedStatus.Stopped && m_UnluckyStopInfo != null)
                        {
                            AddNodeToResponse(xml, () =>
                            {
                                xml.WriteAttributeString(idAttrName, "PrevStop");
                                xml.WriteAttributeString(msgTypeAttrName, m_UnluckyStopType.ToString());
                                xml.WriteAttributeString(detailAttrName, m_UnluckyStopInfo);
                            });
                        }

                        if (m_Errors != null && m_Errors.Count > 0)
                        {
                            AddNodeToResponse(xml, () =>
                            {
                                xml.WriteAttributeString(idAttrName, "Errors");
                                xml.WriteAttributeString(msgTypeAttrName, DiagMessageType.Error.ToString());
                                xml.WriteAttributeString(detailAttrName, string.Format("Errors: {0}", m_Errors.Count));

                                if (serializationParams.CanLogThisLevel(2))
                                {
                                    // The lambda runs synchronously inside AddNodeToResponse, so
                                    // it reads i before the loop advances; entries are numbered
                                    // from 1.
                                    for (int i = 0; i < m_Errors.Count; i++)
                                    {
                                        AddNodeToResponse(xml, () =>
                                        {
                                            xml.WriteAttributeString(idAttrName, (i + 1).ToString());
                                            xml.WriteAttributeString(msgTypeAttrName, DiagMessageType.Error.ToString());
                                            xml.WriteAttributeString(detailAttrName, m_Errors[i]);
                                        });
                                    }
                                }
                            });
                        }

                        if (m_Warnings != null && m_Warnings.Count > 0)
                        {
                            AddNodeToResponse(xml, () =>
                            {
                                xml.WriteAttributeString(idAttrName, "Warnings");
                                xml.WriteAttributeString(msgTypeAttrName, DiagMessageType.Warning.ToString());
                                xml.WriteAttributeString(detailAttrName, string.Format("Warnings: {0}", m_Warnings.Count));

                                if (serializationParams.CanLogThisLevel(2))
                                {
                                    for (int i = 0; i < m_Warnings.Count; i++)
                                    {
                                        AddNodeToResponse(xml, () =>
                                        {
                                            xml.WriteAttributeString(idAttrName, (i + 1).ToString());
                                            xml.WriteAttributeString(msgTypeAttrName, DiagMessageType.Warning.ToString());
                                            xml.WriteAttributeString(detailAttrName, m_Warnings[i]);
                                        });
                                    }
                                }
                            });
                        }

                        // Started sub-items are listed only in full output, never with
                        // ProblemsOnly, and appear in HashSet order.
                        if (!serializationParams.ProblemsOnly && m_StartedSubItems != null && m_StartedSubItems.Count > 0)
                        {
                            AddNodeToResponse(xml, () =>
                            {
                                xml.WriteAttributeString(idAttrName, "Started");
                                xml.WriteAttributeString(msgTypeAttrName, DiagMessageType.OK.ToString());
                                xml.WriteAttributeString(detailAttrName, string.Format("Started: {0}", m_StartedSubItems.Count));

                                if (serializationParams.CanLogThisLevel(2))
                                {
                                    foreach (Tuple<string, string> x in m_StartedSubItems)
                                    {
                                        AddNodeToResponse(xml, () =>
                                        {
                                            xml.WriteAttributeString(idAttrName, string.Format("{0}/{1}", x.Item1, x.Item2));
                                            xml.WriteAttributeString(msgTypeAttrName, DiagMessageType.OK.ToString());
                                        });
                                    }
                                }
                            });
                        }
                    }

                    // Same limit handling as the text form, including the restore order in the
                    // finally block.
                    try
                    {
                        if (serializationParams.MaxLevel.HasValue)
                        {
                            serializationParams.MaxLevel -= 1;
                        }

                        if (this is DiagDatapoints && serializationParams.MaxLevelFromDatapoints.HasValue)
                        {
                            serializationParams.DatapointsCurrentLevel = serializationParams.MaxLevelFromDatapoints;
                        }

                        if (serializationParams.DatapointsCurrentLevel.HasValue)
                        {
                            serializationParams.MaxLevelFromDatapoints -= 1;
                        }

                        if (serializationParams.CanLogThisLevel(0))
                        {
                            AddChildrenToResponse(xml, serializationParams);
                        }
                    }
                    finally
                    {
                        if (serializationParams.MaxLevel.HasValue)
                        {
                            serializationParams.MaxLevel += 1;
                        }

                        if (serializationParams.DatapointsCurrentLevel.HasValue)
                        {
                            serializationParams.MaxLevelFromDatapoints += 1;
                        }

                        if (this is DiagDatapoints && serializationParams.MaxLevelFromDatapoints.HasValue)
                        {
                            serializationParams.DatapointsCurrentLevel = null;
                        }
                    }
                });
            }
        }

        protected virtual void AddCustomAttributesToResponse(XmlTextWriter xml, DiagSerializationParams serializationParams)
        {
        }

        /// <summary>
        /// Wraps whatever the body writes in a "d" element; the finally block keeps start and end
        /// tags paired if the body throws.
        /// </summary>
        protected void AddNodeToResponse(XmlTextWriter xml, Action body)
        {
            xml.WriteStartElement( "d" );
            try
            {
                body.Invoke();
            }
            finally
            {
                xml.WriteEndElement();
            }
        }

        /// <summary>
        /// Hook for derived classes to write their children inside the open element.
        /// </summary>
        protected virtual void AddChildrenToResponse(XmlTextWriter xml, DiagSerializationParams serializationParams)
        {
        }
        #endregion

        #region Секундомер
        /// <summary>
        /// Begins a timing segment by stamping the cached status. A new stamp replaces an earlier
        /// one, so time since the earlier stamp is not counted. Does nothing unless timing was
        /// enabled in the constructor.
        /// </summary>
        public void Stopwatch_Start()
        {
            lock (Lock)
            {
                if (m_Stopwatch)
                {
                    m_LastStatus.Timestamp = DateTime.UtcNow;
                }
            }
        }

        /// <summary>
        /// Adds the time since the stamp to Duration, starting from zero, and clears the stamp.
        /// Example: a stamp at t and a stop at t plus 2 s add 2 s.
        /// </summary>
        public void Stopwatch_Stop()
        {
            lock (Lock)
            {
                if (m_Stopwatch && m_LastStatus.Timestamp.HasValue)
                {
                    if (!m_LastStatus.Duration.HasValue)
                    {
                        m_LastStatus.Duration = TimeSpan.Zero;
                    }

                    m_LastStatus.Duration += DateTime.UtcNow - m_LastStatus.Timestamp.Value;
                    m_LastStatus.Timestamp = null;
                }
            }
        }

        /// <summary>
        /// Null while nothing has been accumulated, including during a first segment that is still
        /// running. Returns TimeSpan.MaxValue when a duration exists and a further segment is
        /// running, which the renderers show as "unfinished"; otherwise returns the accumulated
        /// duration.
        /// </summary>
        public TimeSpan? Stopwatch_GetDuration()
        {
            lock (Lock)
            {
                if (m_LastStatus.Duration.HasValue)
                {
                    if (m_LastStatus.Timestamp.HasValue)
                    {
                        return TimeSpan.MaxValue; // секундомер запущен
                    }
                    return m_LastStatus.Duration;
                }
                return null;
            }
        }
        #endregion
    }
}
