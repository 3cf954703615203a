using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.JalmeDor.RT2Com.Shared
{
    /// <summary>
    /// This base class implements the data point sink handling code
    /// </summary>
    public abstract class CommElementBase : IRalrovoSerializable
    {
        /// <summary>
        /// For all of us
        /// </summary>
        public CommElementBase()
            : base()
        {
            // Null means no sinks. Every loop below treats null as zero length.
            m_DataPointSinks = null;
        }

        /// <summary>
        /// Awesome read from!
        /// </summary>
        /// <param name="reader"></param>
        public abstract void ReadFrom(IReader reader);

        /// <summary>
        /// Awesome write to!
        /// </summary>
        /// <param name="writer"></param>
        public abstract void WriteTo(IWriter writer);

        /// <summary>
        /// The default serialization name
        /// </summary>
        public abstract string DefaultName
        {
            get;
        }

        /// <summary>
        /// The data point sinks
        /// </summary>
        private IDataPointSink[] m_DataPointSinks;

        /// <summary>
        /// Adds a data point sink to the currently bound ones
        /// </summary>
        /// <param name="sink"></param>
        public void AddDataPointSink(IDataPointSink sink)
        {
            if (sink == null)
            {
                throw new System.ArgumentNullException("sink");
            }
            if (m_DataPointSinks == null)
            {
                m_DataPointSinks = new IDataPointSink[] { sink };
            }
            else
            {
                // Each add copies the array one size larger. Duplicates are not checked, so a sink
                // added twice gets two callbacks.
                System.Array.Resize<IDataPointSink>(ref m_DataPointSinks, m_DataPointSinks.Length + 1);
                m_DataPointSinks[m_DataPointSinks.Length - 1] = sink;
            }
        }

        /// <summary>
        /// Clears data point sinks
        /// </summary>
        public void ClearDataPointSinks()
        {
            m_DataPointSinks = null;
        }

        /// <summary>
        /// Launches callback foreach bound sink implementing IDataPointSink
        /// </summary>
        /// <param name="re"></param>
        /// <param name="we"></param>
        /// <param name="commError"></param>
        private void LaunchCallback(ReadElement re, WriteElement we, bool commError)
        {
            // Sinks are called in the order they were added.
            for (int i = 0; i < (m_DataPointSinks == null ? 0 : m_DataPointSinks.Length); i++)
            {
                IDataPointSink dataPointSink = m_DataPointSinks[i];
                if (re != null)
                {
                    dataPointSink.Update(re, commError);
                }
                if (we != null)
                {
                    // WrittenToDevice receives no element, only the notification.
                    dataPointSink.WrittenToDevice();
                }
            }
        }

        /// <summary>
        /// Launch all update sinks!
        /// </summary>
        /// <param name="commError">Whether there was a comm error reading from the element</param>
        public void LaunchUpdateCallback(bool commError)
        {
            // When this is not a ReadElement, re is null and no sink gets Update.
            LaunchCallback(this as ReadElement, null, commError);
        }

        /// <summary>
        /// Launch all WrittenToDevice sinks!
        /// </summary>
        public void LaunchOnWrittenToDevice()
        {
            LaunchCallback(null, this as WriteElement, false);
        }

        /// <summary>
        /// True if any sink allows communication. With no sinks it returns false.
        /// </summary>
        internal bool CommunicationAllowed()
        {
            for (int i = 0; i < (m_DataPointSinks == null ? 0 : m_DataPointSinks.Length); i++)
            {
                if (m_DataPointSinks[i].CommunicationAllowed())
                    return true;
            }
            return false;
        }

        public System.Guid TypeId
        {
            get
            {
                return SerializationGuidAttribute.GetTypeGuid(GetType());
            }
        }
    }
}
