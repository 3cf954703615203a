/*
 * Exception raised when serialized data carries a version the reading type does not accept. It
 * records both the version the type requires and the version read from the data, alongside the
 * usual message and inner exception.
 */
using System;
using System.Runtime.Serialization;


namespace RALROVO.Core.Persistence.Serialization
{
    [Serializable]
    public class BadVersionException : RalrovoSerializationException
    {
        private Version m_ReadVersion;
        private Version m_NeededVersion;

        public Version ReadVersion
        {
            get { return m_ReadVersion; }
            private set { m_ReadVersion = value; }
        }

        public Version NeededVersion
        {
            get { return m_NeededVersion; }
            private set { m_NeededVersion = value; }
        }

        /// <summary>
        /// The constructors take the needed version first and the read version second, the reverse
        /// of the property order above.
        /// </summary>
        public BadVersionException(Version nversion, Version rversion) : base()
        {
            NeededVersion = nversion;
            ReadVersion = rversion;
        }

        public BadVersionException(Version nversion, Version rversion, string message) : base(message)
        {
            NeededVersion = nversion;
            ReadVersion = rversion;
        }

        public BadVersionException(Version nversion, Version rversion, string message, Exception inner) : base(message, inner)
        {
            NeededVersion = nversion;
            ReadVersion = rversion;
        }

        /// <summary>
        /// Only the base exception state comes back through this constructor, so ReadVersion and
        /// NeededVersion stay null afterwards.
        /// </summary>
        protected BadVersionException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
