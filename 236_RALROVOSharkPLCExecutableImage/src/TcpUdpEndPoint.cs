/*
 * Abstract base for TCP/UDP endpoints, holding the channel id, ports, driver section and OEM
 * mapping that concrete endpoints serialize. Its Write and Read do nothing, so subclasses define
 * the whole layout while still calling them first. Assigning a driver section or a mapping
 * reparents it to this endpoint.
 */
using System.IO;

namespace RALROVO.SharkPLC.ExecutableImage
{
    public abstract class TcpUdpEndPoint : ImagePartBase
    {
        #region Declarations

        protected uint m_ChannelId;
        DriverSection m_DriverSection;
        protected ushort m_Port;
        protected ushort m_LocalPort;
        /// <summary>
        /// This is never null after construction, because the constructor creates one and the
        /// setter rejects null.
        /// </summary>
        OemParametersMapping m_ParametersMapping;

        #endregion

        #region Properties

        public uint ChannelId 
        { 
            get
            {
                return m_ChannelId;
            }
        }

        public ClientDriverSectionBase ClientDriverSection
        {
            get
            {
                // Returns null when the stored driver section is not a client driver section.
                return m_DriverSection as ClientDriverSectionBase;
            }
            set
            {
                // Both driver setters share one backing field, so assigning through either one
                // replaces what the other returns.
                m_DriverSection = value;
                if (m_DriverSection != null)
                {
                    m_DriverSection.SetParent(this);
                }
            }
        }

        public DriverSection DriverSection
        {
            get
            {
                return m_DriverSection;
            }
            set
            {
                m_DriverSection = value;
                if (m_DriverSection != null)
                {
                    m_DriverSection.SetParent(this);
                }
            }
        }

        public ushort LocalPort {
            get {
                return m_LocalPort;
            }
            set {
                m_LocalPort = value;
            }
        }

        public OemParametersMapping ParametersMapping {
            get {
                return m_ParametersMapping;
            }
            set {
                if (value != null) {
                    m_ParametersMapping = value;
                    m_ParametersMapping.SetParent(this);
                }
                else {
                    throw new System.ArgumentException("ParametersMapping cannot be null");
                }
            }
        }

        public ushort Port { 
            get {
                return m_Port; 
            }
            set {
                m_Port = value;
            }
        }

        #endregion

        #region Constructors

        protected TcpUdpEndPoint(ChannelSection parent, uint channelId) : base(parent)
        {
            m_ChannelId = channelId;
            m_ParametersMapping = new OemParametersMapping(this);
        }

        #endregion

        #region Methods

        /// <summary>
        /// These numbers are written as the type byte on the image, so renumbering them breaks
        /// existing images.
        /// </summary>
        public enum EndPointType : int
        {
            IPv4 = 0,
            IPv6 = 1,
            DNS = 2
        }
        /// <summary>
        /// Concrete endpoints return their EndPointType value, which the channel section writes
        /// just before their data.
        /// </summary>
        public abstract byte GetEndpointType();

        public virtual void Write(BinaryWriter bw, UidMapper uidMapper, ulong channelSectionVersion)
        {
        }

        public virtual void Read(BinaryReader br, ulong channelSectionVersion)
        {
        }

        #endregion
    }
}
