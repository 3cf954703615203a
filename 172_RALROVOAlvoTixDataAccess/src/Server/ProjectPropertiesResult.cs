/*
 * Carries a ProjectProperties record as a response message. Send writes the type tag followed by
 * GUID, save time, directory separator, name and location, and Read rebuilds a fresh record from
 * those fields in the same order. Only the blocking read is supported.
 */
using System;

namespace RALROVO.AlvoTix.DataAccess.Server
{
	#region ProjectPropertiesResult

	[Serializable]
	public class ProjectPropertiesResult : RemoteAccess.IMessageObject
	{
		private ProjectProperties m_value;

		public ProjectProperties Value { get { return m_value; } set { m_value = value; } }

		public ProjectPropertiesResult(ProjectProperties val)
		{
			m_value = val;
		}

		public ProjectPropertiesResult() : this(new ProjectProperties())
		{
		}

		#region IMessageObject Members

		public RemoteAccess.MessageType MessageType { get { return RemoteAccess.MessageType.Res_ProjectProperties; } }
		public RemoteAccess.IMessageObject LastReceivedMessage { set { } }

		public void Read(System.IO.BinaryReader reader)
		{
			m_value = new ProjectProperties();
			m_value.GUID = new Guid(reader.ReadBytes(16));
            // The save time travels as its Ticks count, so the DateTime built here has unspecified
            // Kind.
            m_value.SaveTime = new DateTime(reader.ReadInt64());
            m_value.DirectorySeparator = reader.ReadChar();
            m_value.Name = reader.ReadString();
            m_value.Location = reader.ReadString();
		}

        public void Send(System.IO.BinaryWriter writer, EvaluationEngine.FBD.Platforms.IPlatform platform, ref RemoteAccess.ActionAfterSend action_after_send)
		{
            writer.Write((int)RemoteAccess.MessageType.Res_ProjectProperties);
			writer.Write(m_value.GUID.ToByteArray());
			writer.Write(m_value.SaveTime.Ticks);
            writer.Write(m_value.DirectorySeparator);

            // BinaryWriter.Write(string) rejects null, so a null name or location goes out as ""
            // and reads back as an empty string, not null.
            if (m_value.Name == null) writer.Write("");
            else writer.Write(m_value.Name);

            if (m_value.Location == null) writer.Write("");
            else writer.Write(m_value.Location);
        }

        public System.Threading.Tasks.Task ReadNonBlock(Core.Networking.Tcp.Server.IDataCommunicator dataCommunicator, AlvoTixProxy.Engine.MemoryStreamWithDifferentReadAndWritePosition stream)
        {
            // The asynchronous read path always throws NotSupportedException.
            throw new NotSupportedException();
        }

        #endregion
    }

    #endregion
}
