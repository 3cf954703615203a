/*
 * Sends and receives a list of run start error messages as a count followed by one string per
 * error. Send writes the message type tag, the count and each Error text. Read starts after the
 * tag and rebuilds the array. The asynchronous read path is not supported.
 */
using System;
using System.Collections.Generic;

namespace RALROVO.AlvoTix.DataAccess.Server
{
    #region RunStartErrorRequest

    [Serializable]
    public class RunStartErrorResult : RemoteAccess.IMessageObject
    {
        private RunStartError[] m_start_errors;

        public RunStartError[] Errors { get { return m_start_errors; } }

        public RunStartErrorResult(RunStartError[] start_errors)
        {
            m_start_errors = start_errors;
        }

        public RunStartErrorResult() : this(null)
        {
        }

        #region IMessageObject Members

        public RemoteAccess.MessageType MessageType { get { return RemoteAccess.MessageType.Res_RunStartErrors; } }
        public RemoteAccess.IMessageObject LastReceivedMessage { set { } }

        public void Read(System.IO.BinaryReader reader)
        {
            int cnt = reader.ReadInt32();
            // A negative count is rejected with InvalidDataException rather than treated as an
            // empty list.
            if (cnt < 0)
                throw new System.IO.InvalidDataException("Invalid run start error count");
            List<RunStartError> errors = new List<RunStartError>();
            for (int i = 0; i < cnt; i++)
            {
                RunStartError item = new RunStartError();
                item.Error = reader.ReadString();
                errors.Add(item);
            }
            // Read always leaves an array, which is empty when the count is 0.
            m_start_errors = errors.ToArray();
        }

        public System.Threading.Tasks.Task ReadNonBlock(Core.Networking.Tcp.Server.IDataCommunicator dataCommunicator, AlvoTixProxy.Engine.MemoryStreamWithDifferentReadAndWritePosition stream)
        {
            throw new NotSupportedException();
        }

        public void Send(System.IO.BinaryWriter writer, EvaluationEngine.FBD.Platforms.IPlatform platform, ref RemoteAccess.ActionAfterSend action_after_send)
        {
            writer.Write((int)RemoteAccess.MessageType.Res_RunStartErrors);

            // A null array goes out as count 0, so the receiver gets an empty array rather than
            // null.
            if (m_start_errors == null)
                writer.Write((Int32)0);
            else writer.Write((Int32)m_start_errors.Length);

            if (m_start_errors != null)
            {
                for (int i = 0; i < m_start_errors.Length; i++)
                {
                    writer.Write(m_start_errors[i].Error);
                }
            }

        }

        #endregion
    }

    #endregion
}
