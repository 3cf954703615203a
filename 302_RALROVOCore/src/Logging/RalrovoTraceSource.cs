/*
 * Wraps System.Diagnostics.TraceSource behind virtual trace methods so that subclasses can send
 * the same calls elsewhere. The name constructors create an owned TraceSource that the calls go
 * to. With the protected constructor the field stays null, and the base methods do nothing unless
 * overridden. Every name passed through ValidateName also updates a process-wide maximum name
 * length.
 */
namespace RALROVO.Core.Logging
{
    #region .net

    using System;

    #endregion

    public class RalrovoTraceSource
    {
        /// <summary>
        /// Set only by the name constructor; the subclasses bring their own target.
        /// </summary>
        private readonly System.Diagnostics.TraceSource m_TraceSource;

        protected RalrovoTraceSource()
        {
        }

        public RalrovoTraceSource(String name)
        {
            m_TraceSource = new System.Diagnostics.TraceSource(ValidateName(name));
        }

        public RalrovoTraceSource(String name, System.Diagnostics.SourceLevels defaultLevel)
        {
            m_TraceSource = new System.Diagnostics.TraceSource(ValidateName(name), defaultLevel);
        }

        /// <summary>
        /// Static, so it is shared by all instances. It only ever grows.
        /// </summary>
        private static volatile Int32 m_MaxTraceSourceNameLength;

        public static Int32 MaxTraceSourceNameLength
        {
            get { return m_MaxTraceSourceNameLength; }
        }

        /// <summary>
        /// Null or whitespace names become the empty string before the length comparison, so they
        /// never raise the maximum.
        /// </summary>
        internal String ValidateName(String name)
        {
            if (String.IsNullOrWhiteSpace(name))
            {
                name = String.Empty;
            }

            if (name.Length > m_MaxTraceSourceNameLength)
            {
                m_MaxTraceSourceNameLength = name.Length;
            }

            return name;
        }

        /// <summary>
        /// Lets callers trace through a possibly null source without writing their own null check.
        /// </summary>
        public static void TraceEvent(RalrovoTraceSource source, System.Diagnostics.TraceEventType eventType, Int32 id, String format, params object[] args)
        {
            if (source != null)
            {
                source.TraceEvent(eventType, id, format, args);
            }
        }

        /// <summary>
        /// The null-conditional calls make each method a no-op when no TraceSource was created.
        /// </summary>
        public virtual void TraceEvent(System.Diagnostics.TraceEventType eventType, Int32 id) => m_TraceSource?.TraceEvent(eventType, id);
        public virtual void TraceEvent(System.Diagnostics.TraceEventType eventType, Int32 id, String message) => m_TraceSource?.TraceEvent(eventType, id, message);
        public virtual void TraceEvent(System.Diagnostics.TraceEventType eventType, Int32 id, String format, params object[] args) => m_TraceSource?.TraceEvent(eventType, id, format, args);

        public virtual void TraceInformation(String message) => m_TraceSource?.TraceInformation(message);
        public virtual void TraceInformation(String format, params object[] args) => m_TraceSource?.TraceInformation(format, args);

        public virtual void Flush() => m_TraceSource?.Flush();
    }
}
