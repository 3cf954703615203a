using System;
using System.Collections.Generic;
using System.Linq;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Platforms;
using RALROVO.Drivers.SscpClient;
using RALROVO.Drivers.SscpParser;
using RALROVO.SharkPLC.IDE.Definitions.CompilationModel;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.ImageParser;

namespace RALROVO.SharkPLC.IDE.Definitions.CommunicationModel
{
    /// <summary>
    /// Written from its callers (the variable retrieval and the debug channel): the debug engine's
    /// reader of variable values. Connect logs in to the controller as its connection settings say and tells how
    /// the project there stands to the controller's compiled image; ReadData reads whole variable sections
    /// (grouped by the task that reads them) and decodes each value with the section's type, as the controller
    /// keeps them (little endian, the order the variable upload writes).
    /// </summary>
    internal class DataAccess
    {
        private SharkClient<byte> m_Client;
        private byte m_SlaveAddress;

        /// <summary>
        /// A reader of the image's variables (the chunks read are its sections, each carrying its type).
        /// </summary>
        public DataAccess(Image image)
        {
        }

        /// <summary>
        /// The client logged in, or null with the error when the settings or the connection fail.
        /// </summary>
        public SharkClient<byte> Connect(Item controller, out RemoteProjectStatus status, out ErrorCodes error)
        {
            status = RemoteProjectStatus.Empty;
            error = ErrorCodes.NoError;
            try
            {
                m_Client = ConnectionParametersGroup.CreateClientAndLogin(controller, out m_SlaveAddress);
                var executable = CompilationProperties.SharkExecutableImageProperty.Get(controller)?.ExecutableImage;
                status = m_Client.GetRemoteProjectStatus(m_SlaveAddress,
                    executable != null ? executable.ImageGuid : Guid.Empty, executable != null ? executable.ImageUniqueId : 0);
            }
            catch (SscpErrorException e)
            {
                error = e.ErrorCode;
            }
            return m_Client;
        }

        /// <summary>
        /// Attaches a client already logged in (the debug channel's).
        /// </summary>
        public void Attach(SharkClient<byte> client, byte slaveAddress)
        {
            m_Client = client;
            m_SlaveAddress = slaveAddress;
        }

        /// <summary>
        /// The value of each chunk read; a device error surfaces as SscpErrorException.
        /// </summary>
        public Dictionary<ReadChunk, Value> ReadData(ReadChunk[] chunks)
        {
            return ReadData(chunks, out _);
        }

        public Dictionary<ReadChunk, Value> ReadData(ReadChunk[] chunks, out DateTime timestamp)
        {
            var result = new Dictionary<ReadChunk, Value>();
            timestamp = DateTime.UtcNow;
            foreach (var task in chunks.GroupBy(x => x.ThreadId))
            {
                var read = task.ToArray();
                var raw = m_Client.ReadVariables(m_SlaveAddress, ValueTransferFlags.GetAllValues, (byte)task.Key,
                    read.Select(x => new VariableDefinition(x.Section.UID, 0, (uint)x.Section.Type.Size)).ToArray(), out timestamp);
                for (int i = 0; i < read.Length && i < raw.Count; i++)
                {
                    read[i].Section.Type.ParseData(Endianness.Little, raw[i].Data, 0, out var value);
                    result[read[i]] = value;
                }
            }
            return result;
        }

        public void Disconnect()
        {
            m_Client?.Disconnect();
        }
    }
}
