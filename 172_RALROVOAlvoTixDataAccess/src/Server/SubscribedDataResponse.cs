/*
 * Sends and receives the values of subscribed variables as a VariableImageList. Every read and
 * write is passed to that list with the flag false. Send puts the message type tag in front, which
 * the read paths expect the caller to have consumed already.
 */
using System;
using System.IO;
using RALROVO.AlvoTix.DataAccess.RemoteAccess;

namespace RALROVO.AlvoTix.DataAccess.Server
{
    public class SubscribedDataResponse : RemoteAccess.IMessageObject
    {
        private RemoteAccess.VariableImageList m_variable_image_list;

        /// <summary>
        /// Gives Read and ReadNonBlock an empty list to fill, since they read into the existing
        /// list instead of replacing the field.
        /// </summary>
        public SubscribedDataResponse()
        {
            m_variable_image_list = new RemoteAccess.VariableImageList();
        }

        public SubscribedDataResponse(RemoteAccess.VariableImageList variable_image_list)
        {
            m_variable_image_list = variable_image_list;
        }

        public RemoteAccess.VariableImageList TransferredVariables { get { return m_variable_image_list; } }

        #region IMessageObject Members

        public RemoteAccess.MessageType MessageType { get { return RemoteAccess.MessageType.Res_SubscribedData; } }
        public RemoteAccess.IMessageObject LastReceivedMessage { set { } }

        public void Read(BinaryReader reader)
        {
            m_variable_image_list.Read(reader, false);
        }

        public async System.Threading.Tasks.Task ReadNonBlock(Core.Networking.Tcp.Server.IDataCommunicator dataCommunicator, AlvoTixProxy.Engine.MemoryStreamWithDifferentReadAndWritePosition stream)
        {
            await m_variable_image_list.ReadNonBlock(dataCommunicator, stream, false); 
        }

        public void Send(BinaryWriter writer, EvaluationEngine.FBD.Platforms.IPlatform platform, ref RemoteAccess.ActionAfterSend action_after_send)
        {
            writer.Write((int)RemoteAccess.MessageType.Res_SubscribedData);
            m_variable_image_list.Send(writer, false);
        }

        #endregion
    }
}
