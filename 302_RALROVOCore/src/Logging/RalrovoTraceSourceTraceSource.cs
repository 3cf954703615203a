/*
 * A RalrovoTraceSource that forwards each call to its own System.Diagnostics.TraceSource, either
 * supplied by the caller or created by name. It also exposes that source's switch, listeners and
 * transfer tracing, plus the correlation manager's logical operations. The base class's own field
 * stays null for this type, so all tracing goes through these overrides.
 */
namespace RALROVO.Core.Logging
{
    #region .net

    using System;
    using System.Diagnostics;

    #endregion

    [Obsolete("Docasne reseni v dobe, kdy je vykonna cast scady ve framework a datova ve standard, po kompletnim prechodu SCADA na NetCore SMAZAT")]
    public class RalrovoTraceSourceTraceSource : RalrovoTraceSource
    {
        /// <summary>
        /// Kept separately from the base class's private field, which this class cannot reach.
        /// </summary>
        private TraceSource m_TraceSource;

        /// <summary>
        /// The given source is used directly, so changes to it elsewhere show up here. It must not
        /// be null, because these overrides call it without a null check.
        /// </summary>
        public RalrovoTraceSourceTraceSource(TraceSource baseSource)
        {
            m_TraceSource = baseSource;
        }

        public RalrovoTraceSourceTraceSource(String name)
        {
            // ValidateName from the base also updates the shared maximum name length.
            m_TraceSource = new TraceSource(ValidateName(name));
        }

        public RalrovoTraceSourceTraceSource(String name, SourceLevels defaultLevels)
        {
            m_TraceSource = new TraceSource(ValidateName(name), defaultLevels);
        }

        public TraceSource GetBaseTraceSource()
        {
            return m_TraceSource;
        }

        /// <summary>
        /// Operations go to the process-wide Trace.CorrelationManager, not to this source, so each
        /// start must be paired with a stop.
        /// </summary>
        public virtual void StartLogicalOperation(Object id)
        {
            System.Diagnostics.Trace.CorrelationManager.StartLogicalOperation(id);
        }

        public virtual void StopLogicalOperation()
        {
            System.Diagnostics.Trace.CorrelationManager.StopLogicalOperation();
        }

        /// <summary>
        /// Setting the switch changes the wrapped source itself, so anyone holding the same
        /// TraceSource sees the new level.
        /// </summary>
        public SourceSwitch Switch
        {
            get { return m_TraceSource.Switch; }
            set { m_TraceSource.Switch = value; }
        }

        public TraceListenerCollection Listeners
        {
            get
            {
                return m_TraceSource.Listeners;
            }
        }

        public override void TraceEvent(TraceEventType eventType, Int32 id)
        {
            m_TraceSource.TraceEvent(eventType, id);
        }

        public override void TraceEvent(TraceEventType eventType, Int32 id, String message)
        {
            m_TraceSource.TraceEvent(eventType, id, message);
        }

        public override void TraceEvent(TraceEventType eventType, Int32 id, String format, params object[] args)
        {
            m_TraceSource.TraceEvent(eventType, id, format, args);
        }

        public override void TraceInformation(String message)
        {
            m_TraceSource.TraceInformation(message);
        }

        public override void TraceInformation(String format, params object[] args)
        {
            m_TraceSource.TraceInformation(format, args);
        }

        /// <summary>
        /// Records a transfer to another activity id. Only this subclass offers it.
        /// </summary>
        public virtual void TraceTransfer(Int32 id, String message, Guid relatedActivityId)
        {
            m_TraceSource.TraceTransfer(id, message, relatedActivityId);
        }
        
        public override void Flush()
        {
            m_TraceSource.Flush();
        }
    }
}
