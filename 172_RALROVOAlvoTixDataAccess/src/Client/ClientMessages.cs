/*
 * Message objects for the runtime protocol. Each names its MessageType and, depending on its side,
 * writes its body to a BinaryWriter, reads it from a BinaryReader, or builds the reply from the
 * runtime configuration or data storage. DataResponse joins a split reply by taking the images of
 * the previous part before reading its own. StatisticsDeviceAccess sits on the client side and
 * turns a statistics request sent through the socket client into a value, giving an empty result
 * when no suitable reply comes.
 */
using System;
using System.IO;
using RALROVO.AlvoTix.DataAccess.RemoteAccess;
using RALROVO.AlvoTix.DataAccess.Server;
using RALROVO.EvaluationEngine.FBD.Platforms;

namespace RALROVO.AlvoTix.DataAccess.Client
{
    /// <summary>
    /// Reply to DataRequest: the versioned image list. When the request was split, the images of the
    /// earlier replies come first.
    /// </summary>
    public class DataResponse : MessageObjectBase
    {
        private VariableImageList m_variable_image_list;
        /// <summary>
        /// Previous part of a split reply; set only through LastReceivedMessage.
        /// </summary>
        private DataResponse m_last_received;

        public DataResponse(VariableImageList variable_image_list) { m_variable_image_list = variable_image_list; }
        public DataResponse() : this(new VariableImageList()) { }

        public VariableImageList TransferredVariables { get { return m_variable_image_list; } }
        public override MessageType MessageType { get { return MessageType.Res_Data; } }
        /// <summary>
        /// Anything that is not a DataResponse, including null, clears the link, so the next Read
        /// starts a fresh list.
        /// </summary>
        public override IMessageObject LastReceivedMessage { set { m_last_received = value as DataResponse; } }

        public override void Read(BinaryReader reader)
        {
            // A new list each time, so reading twice does not double the images. Earlier images
            // are added before the new ones, e.g. 100 from the last part plus 40 read now gives
            // 140 in order.
            m_variable_image_list = new VariableImageList();
            if (m_last_received != null)
                for (int i = 0; i < m_last_received.TransferredVariables.Count; i++)
                    m_variable_image_list.AddVariable(m_last_received.TransferredVariables[i]);
            // Only the list is read here; the type code that Send writes ahead of it is not read
            // by this method.
            m_variable_image_list.Read(reader, true);
        }

        public override void Send(BinaryWriter writer, IPlatform platform, ref ActionAfterSend action_after_send)
        {
            writer.Write((int)MessageType.Res_Data);
            m_variable_image_list.Send(writer, true);
        }
    }

    /// <summary>Name and password in plain text (runtimes that have only this login).</summary>
    public class SimplifiedLoginRequest : MessageObjectBase
    {
        private string m_name;
        private string m_password;
        public SimplifiedLoginRequest(IAlvoTixDeviceConfiguration configuration, string name, string password)
        {
            m_name = name;
            m_password = password;
        }
        public override MessageType MessageType { get { return MessageType.Req_Simplified_Login; } }
        public override void Send(BinaryWriter writer, IPlatform platform, ref ActionAfterSend action_after_send)
        {
            // Type code, then name and password as length-prefixed strings; null becomes an empty
            // string, so both fields are always present.
            writer.Write((int)MessageType.Req_Simplified_Login);
            writer.Write(m_name ?? "");
            writer.Write(m_password ?? "");
        }
    }

    /// <summary>No body. The runtime stops (saving its data) and answers its run mode as Int32Result.</summary>
    public class ProgramStopRequest : MessageObjectBase
    {
        private IAlvoTixDeviceConfiguration m_configuration;
        public ProgramStopRequest(IAlvoTixDeviceConfiguration configuration) { m_configuration = configuration; }
        public override MessageType MessageType { get { return MessageType.Req_ProgramStop; } }
        public override IMessageObject GenerateResponse()
        {
            // Stop runs first so the returned run mode is the one after stopping.
            m_configuration.Stop(null, true);
            return new Int32Result((int)m_configuration.RunMode);
        }
    }

    /// <summary>No body. Answered by ProjectPropertiesResult.</summary>
    public class ProjectPropertiesRequest : MessageObjectBase
    {
        private IAlvoTixDeviceConfiguration m_configuration;
        public ProjectPropertiesRequest(IAlvoTixDeviceConfiguration configuration) { m_configuration = configuration; }
        public override MessageType MessageType { get { return MessageType.Req_GetProjectProperties; } }
        public override IMessageObject GenerateResponse() { return new ProjectPropertiesResult(m_configuration.Properties); }
    }

    /// <summary>Layout: Int32 count, the names. Answered by ListDataResponse.</summary>
    public class GetDescriptionsByVariableNamesRequest : MessageObjectBase
    {
        private IAlvoTixDataStorage m_data_storage;
        private string[] m_names;
        /// <summary>
        /// Receiving side: Read fills the names and the reply comes from the data storage.
        /// </summary>
        public GetDescriptionsByVariableNamesRequest(IAlvoTixDataStorage data_storage) { m_data_storage = data_storage; }
        /// <summary>
        /// Sending side: Send writes the names given here.
        /// </summary>
        public GetDescriptionsByVariableNamesRequest(RemoteVersion remote_version, IAlvoTixDataStorage data_storage, string[] variable_names) : this(data_storage)
        {
            m_names = variable_names;
        }
        public override MessageType MessageType { get { return MessageType.Req_GetDescriptionsByNames; } }
        public override void Read(BinaryReader reader)
        {
            // Count first, then that many strings, matching the layout Send writes.
            m_names = new string[reader.ReadInt32()];
            for (int i = 0; i < m_names.Length; i++)
                m_names[i] = reader.ReadString();
        }
        public override void Send(BinaryWriter writer, IPlatform platform, ref ActionAfterSend action_after_send)
        {
            writer.Write((int)MessageType.Req_GetDescriptionsByNames);
            writer.Write(m_names.Length);
            foreach (string name in m_names)
                writer.Write(name ?? "");
        }
        public override IMessageObject GenerateResponse()
        {
            // The reply lists the descriptions the storage finds for the names read.
            return new ListDataResponse(m_data_storage.GetDescriptionsByName(m_names));
        }
    }

    /// <summary>
    /// Statistics implementation using sockets (remote access).
    /// </summary>
    public class StatisticsDeviceAccess : IAlvoTixStatistics
    {
        private SocketClient m_socket_client;
        public StatisticsDeviceAccess(SocketClient socket_client) { m_socket_client = socket_client; }

        public BasicDeviceStatistics BasicStatistics
        {
            get
            {
                // A null reply, or one of another type, gives fresh default statistics instead of
                // an error.
                BasicDeviceStatisticsResult res = m_socket_client.SendObject(new GetBasicDeviceStatisticsRequest(null), false) as BasicDeviceStatisticsResult;
                if (res != null)
                    return res.Value;
                return new BasicDeviceStatistics();
            }
        }
    }
}
