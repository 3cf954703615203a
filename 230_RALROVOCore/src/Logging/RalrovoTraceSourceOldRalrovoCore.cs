/*
 * Wraps a System.Diagnostics TraceSource and forwards tracing, switch, listener and flush calls to
 * it unchanged, while recording in a static field the longest source name passed to the
 * name-taking constructors. The wrapped source is fixed at construction, the virtual members let a
 * subclass intercept tracing, and the Obsolete attribute makes every use draw a compiler warning.
 */
using System;
using System.Diagnostics;

namespace RALROVO.Core.Logging
{
    [Obsolete("Docasne reseni v dobe, kdy je vykonna cast scady ve framework a datova ve standard, po kompletnim prechodu SCADA na NetCore SMAZAT")]
    public class RalrovoTraceSourceOldRalrovoCore
    {
        private TraceSource m_TraceSource;

        /// <summary>
        /// Shared by all instances and updated only through ValidateName, so wrapping an existing
        /// TraceSource does not count its name.
        /// </summary>
        private static volatile int m_MaxTraceSourceNameLength = 0;
        internal static int MaxTraceSourceNameLength
		{
            get { return m_MaxTraceSourceNameLength; }
        }

        // helper konstruktory s ruznymi zpusoby inicializace
        public RalrovoTraceSourceOldRalrovoCore(TraceSource baseSource)
        {
            m_TraceSource = baseSource;
        }
        public RalrovoTraceSourceOldRalrovoCore(string name)
        {
            m_TraceSource = new TraceSource(ValidateName(name));
        }
        public RalrovoTraceSourceOldRalrovoCore(string name, SourceLevels defaultLevels)
        {
            m_TraceSource = new TraceSource(ValidateName(name), defaultLevels);
        }

        public TraceSource GetBaseTraceSource()
        {
            return m_TraceSource;
        }

        /// <summary>
        /// Validuje spravnost nazvu zdroje. Pokud je jmeno null nebo prazdne, je mu prirazen empty string.
        /// Zaroven eviduje nejvetsi delku nazvu zdroje.
        /// </summary>
        private string ValidateName(string name)
        {
            // Blank input, e.g. null or "   ", becomes the empty string, which has length 0 and so
            // never raises the maximum.
            if (String.IsNullOrWhiteSpace(name)) { name = String.Empty; }

            // A 12-character name after a maximum of 8 sets it to 12; shorter names leave it
            // unchanged.
            if(name.Length > m_MaxTraceSourceNameLength)
            {
                m_MaxTraceSourceNameLength = name.Length;
            }

            return name;
        }

        /// <summary>
        /// Because of Conditional, call sites compiled without the TRACE symbol drop the call and
        /// the evaluation of its arguments; a null source is ignored.
        /// </summary>
        [Conditional("TRACE")]
        public static void TraceEvent(RalrovoTraceSourceOldRalrovoCore source, TraceEventType eventType, int id, string format, params object[] args)
        {
            if (source != null) { source.TraceEvent(eventType, id, format, args); }
        }

        public SourceSwitch Switch
        {
            get { return m_TraceSource.Switch; }
            set { m_TraceSource.Switch = value; }
        }

        public TraceListenerCollection Listeners
        {
            get { return m_TraceSource.Listeners; }
        }
 
        public virtual void StartLogicalOperation(object id)
        {
            // Uses the static Trace.CorrelationManager shared by all sources, not this source
            // alone; each Stop pairs with an earlier Start.
            Trace.CorrelationManager.StartLogicalOperation(id);
        }
        public virtual void StopLogicalOperation()
        {
            Trace.CorrelationManager.StopLogicalOperation();
        }
        public virtual void TraceEvent(TraceEventType eventType, int id)
        {
            m_TraceSource.TraceEvent(eventType, id);
        }
        public virtual void TraceEvent(TraceEventType eventType, int id, string message)
        {
            m_TraceSource.TraceEvent(eventType, id, message);
        }
        public virtual void TraceEvent(TraceEventType eventType, int id, string format, params object[] args)
        {
            m_TraceSource.TraceEvent(eventType, id, format, args);
        }
        public virtual void TraceInformation(string message)
        {
            m_TraceSource.TraceInformation(message);
        }
        public virtual void TraceInformation(string format, params object[] args)
        {
            m_TraceSource.TraceInformation(format, args);
        }
        public virtual void TraceTransfer(int id, string message, Guid relatedActivityId)
        {
            m_TraceSource.TraceTransfer(id, message, relatedActivityId);
        }


        public void Flush()
        {
            // Flushes the listeners attached to the wrapped source.
            m_TraceSource.Flush();
        }
    }
}
