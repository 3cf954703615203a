/*
 * Wraps a single, possibly null string as a response message. Send writes the type tag, a presence
 * flag and, when present, the string. Read and ReadNonBlock start after the tag and restore null
 * when the flag is false, so null and the empty string stay distinct.
 */
using System;
using System.IO;
using RALROVO.AlvoTix.DataAccess.RemoteAccess;

namespace RALROVO.AlvoTix.DataAccess.Server
{
	#region String result

	[Serializable]
	public class StringResult : RemoteAccess.IMessageObject
	{
		private string m_value;

		public string Value { get { return m_value; } set { m_value = value; } }

		public StringResult(string val)
		{
			m_value = val;
		}

		public StringResult()
			: this(null)
		{
		}

		#region IMessageObject Members

		public RemoteAccess.MessageType MessageType { get { return RemoteAccess.MessageType.Res_String; } }
		public RemoteAccess.IMessageObject LastReceivedMessage { set { } }

		/// <summary>
		/// Reads a bool and the string if the bool is true, as Send writes them.
		/// </summary>
		public void Read(BinaryReader reader)
		{
			if (reader.ReadBoolean())
				m_value = reader.ReadString();
			else m_value = null;
		}

        public async System.Threading.Tasks.Task ReadNonBlock(Core.Networking.Tcp.Server.IDataCommunicator dataCommunicator, AlvoTixProxy.Engine.MemoryStreamWithDifferentReadAndWritePosition stream)
        {
            // Only the flag byte is ensured here; the string's own length and bytes are left to
            // ReadStringFromStream.
            await JalmeDor.SCADA.Runtime.Shared.Helpers.EnsureByteCount(dataCommunicator, stream, 1);
            if (Core.Platforms.GenericBitConverter.ReadBool(Core.Platforms.Endianness.LittleEndian, stream))
                m_value = await JalmeDor.SCADA.Runtime.Shared.Helpers.ReadStringFromStream(dataCommunicator, stream);
            else m_value = null;
        }

        public void Send(System.IO.BinaryWriter writer, EvaluationEngine.FBD.Platforms.IPlatform platform, ref RemoteAccess.ActionAfterSend action_after_send)
		{
            writer.Write((int)RemoteAccess.MessageType.Res_String);
			// The flag is needed because BinaryWriter.Write(string) cannot write null.
			if (m_value != null)
			{
				writer.Write(true);
				writer.Write(m_value);
			}
			else writer.Write(false);
		}

		#endregion
	}

	#endregion
}
