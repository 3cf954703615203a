/*
 * Defines the open-parameter record for a DataSpy update channel and a channel class that holds
 * one such record and persists it in two formats. LoadFromXML and SaveToXML use child elements of
 * a ChannelParams block. ReadFrom and WriteTo use attributes through the persistence IReader and
 * IWriter interfaces, in the namespace held by AlvoTixXmlNamespace. Both load paths build a new
 * TcpClientOpenParameters from host, port, SSL flag, development host and development port. Both
 * save paths omit those five values when TcpParams is null.
 */
using System;
using System.Xml;
using System.Runtime.CompilerServices;

using RALROVO.JalmeDor.SCADA.Runtime.Shared;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Channels;
using RALROVO.Core.Ntp;

using System.Xml.Serialization;
using RALROVO.Core.Persistence;
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.JalmeDor.SCADA.Runtime.Channels.ClientUpdateChannels
{
    /// <summary>
    /// Plain field record passed around as IUpdateChannelOpenParameters; the channel class below
    /// fills it from XML or attributes and writes it back.
    /// </summary>
    [XmlType("dataSpyChannelOpenParameters", Namespace = "http://dev.jalmedor.net/drivers/dataspy")]
    public class DataSpyUpdateChannelParameters : IUpdateChannelOpenParameters
    {
        /// <summary>
        /// Holds the same namespace string that the XmlType attribute above uses.
        /// </summary>
        public const string DataSpyXmlSerializationNamespace = "http://dev.jalmedor.net/drivers/dataspy";

        public String ChannelId;
        public String UserName;
        public String Password;
        /// <summary>
        /// Starts null; SaveToXML and WriteTo test for null and then write only ChannelId, UserName
        /// and Password.
        /// </summary>
        public TcpClientOpenParameters TcpParams = null;
    }

    [SerializationGuid("C3DF6A97-F40E-4D4E-9197-17C4086B0D0C")]
    public partial class DataSpyUpdateChannel : IDataUpdateChannel, IRalrovoSerializable
    {
        /// <summary>
        /// Namespace passed with every attribute that ReadFrom and WriteTo handle.
        /// </summary>
        public static readonly string AlvoTixXmlNamespace = "http://dev.jalmedor.eu/plc-drivers/splc";

        private DataSpyUpdateChannelParameters m_Parameters = null;

        /// <summary>
        /// Same GUID as the SerializationGuid attribute; both ChannelGuid and TypeId return it.
        /// </summary>
        public readonly static Guid ChannelGUID = new Guid("C3DF6A97-F40E-4D4E-9197-17C4086B0D0C");

        /// <summary>
        /// Creates an empty record so that SaveToXML, ReadFrom and WriteTo can dereference
        /// m_Parameters without a null check; ReadFrom fills this instance in place.
        /// </summary>
        public DataSpyUpdateChannel()
        {
            m_Parameters = new DataSpyUpdateChannelParameters();
        }

        public IUpdateChannelOpenParameters OpenParameters
        {
            get
            {
                return m_Parameters;
            }
            set
            {
                // The `as` cast stores null when the value is null or is not a
                // DataSpyUpdateChannelParameters.
                m_Parameters = value as DataSpyUpdateChannelParameters;
            }
        }

        public string Description
        {
            get
            {
                return "DataSpy Update Channel";
            }
        }

        public Guid ChannelGuid
        {
            get
            {
                return ChannelGUID;
            }
        }

        public event ConnectDelegate OnConnect;
        public event DisconnectDelegate OnDisconnect;
        public event ErrorDelegate OnError;
        public event DataTransmittedDelegate OnDataTransmitted;

        /// <summary>
        /// Collects values into locals and builds the record only at the end. Elements that are
        /// missing or empty (for example &lt;Host/&gt;) keep the defaults: empty strings, port 0
        /// and SSL false. Unknown element names are ignored. A malformed number such as "abc" makes
        /// XmlConvert throw, and that exception leaves m_Parameters unchanged.
        /// </summary>
        public void LoadFromXML(XmlReader channel_params_reader)
        {
            String Host = string.Empty;
            int Port = 0;
            bool Ssl = false;
            String DevelopmentHost = string.Empty;
            Int32 DevelopmentPort = 0;

            String ChannelId = string.Empty;
            String UserName = string.Empty;
            String Password = string.Empty;

            while (Auxiliary.ReadAndMoveToContent(channel_params_reader))
            {
                if (channel_params_reader.NodeType == XmlNodeType.Element && !channel_params_reader.IsEmptyElement)
                {
                    switch (channel_params_reader.LocalName)
                    {
                        case "Host":
                            Host = channel_params_reader.ReadString();
                            break;
                        case "Port":
                            Port = System.Xml.XmlConvert.ToInt32(channel_params_reader.ReadString());
                            break;
                        case "Ssl":
                            Ssl = System.Xml.XmlConvert.ToBoolean(channel_params_reader.ReadString());
                            break;                        
                        case "DevelopmentHost":
                            DevelopmentHost = channel_params_reader.ReadString();
                            break;                        
                        case "DevelopmentPort":
                            DevelopmentPort = System.Xml.XmlConvert.ToInt32(channel_params_reader.ReadString());
                            break;
                        case "ChannelId":
                            ChannelId = channel_params_reader.ReadString();
                            break;
                        case "UserName":
                            UserName = channel_params_reader.ReadString();
                            break;
                        case "Password":
                            Password = channel_params_reader.ReadString();
                            break;
                    }
                }

                // Stops at the end of the ChannelParams element so the caller's reader is not
                // advanced past this block.
                if (channel_params_reader.LocalName == "ChannelParams" && channel_params_reader.NodeType == XmlNodeType.EndElement)
                    break;
            }

            // Replaces the whole record rather than updating it, so any earlier value that the XML
            // lacks is reset to its default.
            m_Parameters = new DataSpyUpdateChannelParameters();
            m_Parameters.ChannelId = ChannelId;
            m_Parameters.UserName = UserName;
            m_Parameters.Password = Password;
            m_Parameters.TcpParams = new TcpClientOpenParameters(Host, Port, DevelopmentHost, DevelopmentPort, Ssl);
        }

        /// <summary>
        /// Writes the same element names that LoadFromXML recognises, and writes only the child
        /// elements with no wrapper around them.
        /// </summary>
        public void SaveToXML(XmlWriter writer)
        {
            if (m_Parameters.TcpParams != null)
            {
                writer.WriteElementString("Host", m_Parameters.TcpParams.Host);
                // XmlConvert gives culture-invariant text (for example "502" and "true"), which
                // XmlConvert.ToInt32 and ToBoolean in LoadFromXML read back.
                writer.WriteElementString("Port", System.Xml.XmlConvert.ToString(m_Parameters.TcpParams.Port));
                writer.WriteElementString("Ssl", System.Xml.XmlConvert.ToString(m_Parameters.TcpParams.Ssl));
                writer.WriteElementString("DevelopmentHost", m_Parameters.TcpParams.DevelopmentHost);
                writer.WriteElementString("DevelopmentPort", System.Xml.XmlConvert.ToString(m_Parameters.TcpParams.DevelopmentPort));
            }
            writer.WriteElementString("ChannelId", m_Parameters.ChannelId);
            writer.WriteElementString("UserName", m_Parameters.UserName);
            writer.WriteElementString("Password", m_Parameters.Password);
        }

        #region IRalrovoSerializable Members
        public string DefaultName
        {
            get { return "dataSpyUpdateChannel"; }
        }

        public Guid TypeId
        {
            get { return DataSpyUpdateChannel.ChannelGUID; }
        }

        /// <summary>
        /// Unlike LoadFromXML, this updates the existing record in place. Absent attributes fall
        /// back to "localhost", 12345, false, or empty strings.
        /// </summary>
        public void ReadFrom(IReader reader)
        {
            String Host = string.Empty;
            int Port = 0;
            bool Ssl = false;
            String DevelopmentHost = string.Empty;
            Int32 DevelopmentPort = 0;

            Host = reader.ReadValueAsAttribute<String>(DataSpyUpdateChannel.AlvoTixXmlNamespace, "host", "localhost");
            // Only the port read is guarded: any exception from it falls back to 12345, while a
            // failure on another attribute propagates.
            try
            {
                Port = reader.ReadValueAsAttribute<int>(DataSpyUpdateChannel.AlvoTixXmlNamespace, "port", 12345);
            }
            catch
            {
                Port = 12345;
            }
            Ssl = reader.ReadValueAsAttribute<bool>(DataSpyUpdateChannel.AlvoTixXmlNamespace, "ssl", false);

            DevelopmentHost = reader.ReadValueAsAttribute<String>(DataSpyUpdateChannel.AlvoTixXmlNamespace, "developmentHost", "localhost");
            DevelopmentPort = reader.ReadValueAsAttribute<Int32>(DataSpyUpdateChannel.AlvoTixXmlNamespace, "developmentPort", 12345);

            // TcpParams is always rebuilt here, so after ReadFrom it is never null, even when the
            // source held no connection attributes.
            m_Parameters.TcpParams = new TcpClientOpenParameters(Host, Port, DevelopmentHost, DevelopmentPort, Ssl);
            m_Parameters.ChannelId = reader.ReadValueAsAttribute<String>(DataSpyUpdateChannel.AlvoTixXmlNamespace, "channelId", string.Empty);
            m_Parameters.UserName = reader.ReadValueAsAttribute<String>(DataSpyUpdateChannel.AlvoTixXmlNamespace, "userName", string.Empty);
            m_Parameters.Password = reader.ReadValueAsAttribute<String>(DataSpyUpdateChannel.AlvoTixXmlNamespace, "password", string.Empty);
        }

        /// <summary>
        /// Uses the attribute names that ReadFrom reads. When TcpParams is null, reading the output
        /// back yields "localhost" and port 12345 through ReadFrom's defaults.
        /// </summary>
        public void WriteTo(IWriter writer)
        {
            if (m_Parameters.TcpParams != null)
            {
                writer.WriteValueAsAttribute(DataSpyUpdateChannel.AlvoTixXmlNamespace, "host", m_Parameters.TcpParams.Host);
                writer.WriteValueAsAttribute(DataSpyUpdateChannel.AlvoTixXmlNamespace, "port", m_Parameters.TcpParams.Port);
                writer.WriteValueAsAttribute(DataSpyUpdateChannel.AlvoTixXmlNamespace, "ssl", m_Parameters.TcpParams.Ssl);
                writer.WriteValueAsAttribute(DataSpyUpdateChannel.AlvoTixXmlNamespace, "developmentHost", m_Parameters.TcpParams.DevelopmentHost);
                writer.WriteValueAsAttribute(DataSpyUpdateChannel.AlvoTixXmlNamespace, "developmentPort", m_Parameters.TcpParams.DevelopmentPort);
            }
            writer.WriteValueAsAttribute(DataSpyUpdateChannel.AlvoTixXmlNamespace, "channelId", m_Parameters.ChannelId);
            writer.WriteValueAsAttribute(DataSpyUpdateChannel.AlvoTixXmlNamespace, "userName", m_Parameters.UserName);
            writer.WriteValueAsAttribute(DataSpyUpdateChannel.AlvoTixXmlNamespace, "password", m_Parameters.Password);
        }

        #endregion
    }
}
