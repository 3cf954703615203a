namespace RALROVO.Core.Logging
{
    #region .net

    using System;

    #endregion

    public abstract class RalrovoTraceSource
    {
        /// <summary>
        /// Highest name length passed through ValidateName by any source in the process; it only
        /// grows.
        /// </summary>
        private static volatile Int32 m_MaxTraceSourceNameLength;

        public static Int32 MaxTraceSourceNameLength
        {
            get { return m_MaxTraceSourceNameLength; }
        }

        internal String ValidateName(String name)
        {
            // Null or blank names become empty so the length check and the TraceSource constructor
            // get a non-null string.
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

        public static void TraceEvent(RalrovoTraceSource source, System.Diagnostics.TraceEventType eventType, Int32 id, String format, params object[] args)
        {
            if (source != null)
            {
                source.TraceEvent(eventType, id, format, args);
            }
        }

        public abstract void TraceEvent(System.Diagnostics.TraceEventType eventType, Int32 id);
        public abstract void TraceEvent(System.Diagnostics.TraceEventType eventType, Int32 id, String message);
        public abstract void TraceEvent(System.Diagnostics.TraceEventType eventType, Int32 id, String format, params object[] args);

        public abstract void TraceInformation(String message);
        public abstract void TraceInformation(String format, params object[] args);

        public abstract void Flush();
    }
}
