/*
 * Message object that asks for the current images of variables given by GUID, used on both ends of
 * the link. The client writes it with Send, which splits a long GUID list into pages no larger
 * than the platform allows. Through action_after_send, Send also tells the transport whether to
 * call it again. The server rebuilds the object with Read or ReadNonBlock and answers with
 * GenerateResponse from its data storage. m_start_at_index carries the paging position from one
 * Send call to the next.
 */
using System;
using System.Collections.Generic;
using RALROVO.AlvoTix.DataAccess.Server;

namespace RALROVO.AlvoTix.DataAccess.Client
{
    using RALROVO.Core.Networking.Tcp.Server;
    using RALROVO.AlvoTix.DataAccess.RemoteAccess;
    using RALROVO.AlvoTixProxy.Engine;
    using RALROVO.EvaluationEngine.FBD.Platforms;
    using System.IO;
	using System.Threading.Tasks;

    public class DataRequest : IServerMessageObject
    {
        /// <summary>
        /// Index of the next GUID to send; it advances only while more pages remain.
        /// </summary>
        int m_start_at_index;
        Guid[] m_variable_guids;
        IAlvoTixDataStorage m_alvotix_data_storage;

        public DataRequest(IAlvoTixDataStorage data_storage)
            : this(data_storage, null)
        {
            m_start_at_index = 0;
        }

        public DataRequest(IAlvoTixDataStorage data_storage, Guid[] variable_guids)
        {
            m_alvotix_data_storage = data_storage;
            m_variable_guids = variable_guids;
            m_start_at_index = 0;
        }

        #region IServerMessageObject Members
        public RALROVO.AlvoTix.DataAccess.RemoteAccess.IMessageObject GenerateResponse()
        {
            // Without a storage, as when built with null on the client, the reply is an empty
            // list.
            if (m_alvotix_data_storage != null)
                return new DataResponse(m_alvotix_data_storage.GetVariablesByGUIDs(m_variable_guids));

            return new DataResponse(new VariableImageList());
        }

        public MessageType MessageType
        {
            get { return MessageType.Req_RequestData; }
        }

        public IMessageObject LastReceivedMessage
        {
            set { }
        }

        public void Read(BinaryReader reader)
        {
            // Wire layout read here: an Int32 count followed by that many 16-byte GUIDs.
            int count = reader.ReadInt32();
            List<Guid> guids = new List<Guid>();
            for (int i = 0; i < count; ++i)
                guids.Add(new Guid(reader.ReadBytes(16)));
            m_variable_guids = guids.ToArray();
        }
        #endregion
        #region IServerMessageObject Members

        /// <summary>
        /// Reads data from stream with non-blocking socket model.
        /// </summary>
        /// <param name="dataCommunicator">Serverside communicator</param>
        /// <param name="stream">Socket data stream.</param>
        public async Task ReadNonBlock(IDataCommunicator dataCommunicator, MemoryStreamWithDifferentReadAndWritePosition stream)
        {
            // Waits until all 4 count bytes have arrived, then decodes them in Intel
            // (little-endian) order.
            await JalmeDor.SCADA.Runtime.Shared.Helpers.EnsureByteCount(dataCommunicator, stream, 4);

            // get count of variables
            int length = RALROVO.Core.Platforms.GenericBitConverter.ReadInt32(RALROVO.Core.Platforms.Endianness.Intel, stream);
            List<Guid> guids = new List<Guid>();

            // get requested guids
            for (int i = 0; i < length; ++i)
            {
                // Each GUID waits for its full 16 bytes before it is decoded.
                await JalmeDor.SCADA.Runtime.Shared.Helpers.EnsureByteCount(dataCommunicator, stream, 16);
                guids.Add(new Guid(RALROVO.Core.Platforms.GenericBitConverter.ReadBytes(stream, 16)));
            }
            m_variable_guids = guids.ToArray();
        }
        #endregion
        #region IServerMessageObject Members

        public void Send(BinaryWriter writer, IPlatform platform, ref ActionAfterSend action_after_send)
        {
            // A null platform means no limit. Example: 250 GUIDs with MaxRequestDataLen 100 go out
            // as 100, 100, then 50. The first two calls set ReceiveResponseAndCallMeOnceMore and
            // move the start index to 100 and then 200; the third page fits and sets
            // ReceiveResponseAndReturn.
            int max_units = platform == null ? Int32.MaxValue : platform.Capabilities.MaxRequestDataLen;
            int unit_count = m_variable_guids.Length - m_start_at_index;

            if (max_units >= unit_count)
                action_after_send = ActionAfterSend.ReceiveResponseAndReturn;
            else
            {
                action_after_send = ActionAfterSend.ReceiveResponseAndCallMeOnceMore;
                unit_count = max_units;
            }

            // An Int32 1 is written before the GUID count of this page.
            writer.Write(1);
            writer.Write(unit_count);

            for (int i = m_start_at_index; i < m_start_at_index + unit_count; ++i)
            {
                // Guards the loop against running past the end of the GUID array.
                if (i < m_variable_guids.Length)
                    writer.Write(m_variable_guids[i].ToByteArray());
            }

            if (action_after_send == ActionAfterSend.ReceiveResponseAndCallMeOnceMore)
                m_start_at_index += unit_count;
        }
        #endregion

        #region ... internal helpers ...
        internal static bool IsVersionData(RemoteVersion remoteVersion)
        {
            return !(remoteVersion < new RemoteVersion(0, 6, 0, 0));
        }
        #endregion
    }
}
