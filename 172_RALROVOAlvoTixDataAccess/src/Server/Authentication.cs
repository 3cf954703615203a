/*
 * Defines a four-part version number with lexicographic ordering, and the login result message
 * that carries the outcome and the server version. LoginResult can be filled from a BinaryReader
 * or asynchronously from a buffered stream. Send writes the message type followed by the same
 * fields, little-endian in both directions. Version checks elsewhere, such as the unit test in
 * VariableDescription.Read, rely on the operators defined here.
 */
using System;
using System.Security.Cryptography;

namespace RALROVO.AlvoTix.DataAccess.Server
{
    /// <summary>
    /// Parts are compared most significant first; only &lt; and &gt; are defined, so neither holds
    /// for two equal versions.
    /// </summary>
    public struct RemoteVersion
    {
        public int Version1;
        public int Version2;
        public int Version3;
        public int Version4;

        public RemoteVersion(int v1, int v2, int v3, int v4)
        {
            Version1 = v1;
            Version2 = v2;
            Version3 = v3;
            Version4 = v4;
        }

        public static RemoteVersion DontCareRemoteVersion
        {
            get { return new RemoteVersion(0, 0, 0, 0); }
        }

        public override string ToString()
        {
            return String.Format("{0}.{1}.{2}.{3}", Version1, Version2, Version3, Version4);
        }

        public static bool operator <(RemoteVersion x, RemoteVersion y)
        {
            if (x.Version1 < y.Version1)
                return true;
            else if (x.Version1 == y.Version1)
            {
                if (x.Version2 < y.Version2)
                    return true;
                else if (x.Version2 == y.Version2)
                {
                    if (x.Version3 < y.Version3)
                        return true;
                    else if (x.Version3 == y.Version3)
                    {
                        if (x.Version4 < y.Version4)
                            return true;
                    }
                }
            }
            return false;
        }

        public static bool operator >(RemoteVersion x, RemoteVersion y)
        {
            if (x.Version1 > y.Version1)
                return true;
            else if (x.Version1 == y.Version1)
            {
                if (x.Version2 > y.Version2)
                    return true;
                else if (x.Version2 == y.Version2)
                {
                    if (x.Version3 > y.Version3)
                        return true;
                    else if (x.Version3 == y.Version3)
                    {
                        if (x.Version4 > y.Version4)
                            return true;
                    }
                }
            }
            return false;
        }
    }

	#region Login result

	[Serializable]
	public class LoginResult : RemoteAccess.IMessageObject
	{
		private bool m_success;
		public RemoteVersion m_version;

		public bool Success { get { return m_success; } set { m_success = value; } }

        public RemoteVersion Version { get { return m_version; } }

		public LoginResult(bool success, RemoteVersion version)
		{
			m_success = success;
			m_version = version;
		}

		#region IMessageObject Members

        /// <summary>
        /// Send writes this value first, but Read and ReadNonBlock begin with the success flag, so
        /// the caller must consume the type before calling them.
        /// </summary>
        public RemoteAccess.MessageType MessageType { get { return RemoteAccess.MessageType.Res_Login; } }
		/// <summary>
		/// The setter ignores its value; the result does not depend on an earlier message.
		/// </summary>
		public RemoteAccess.IMessageObject LastReceivedMessage { set { } }

        public void Read(System.IO.BinaryReader reader)
        {
            m_success = reader.ReadBoolean();
            m_version.Version1 = reader.ReadInt32();
            m_version.Version2 = reader.ReadInt32();
            m_version.Version3 = reader.ReadInt32();
            m_version.Version4 = reader.ReadInt32();
        }

        public async System.Threading.Tasks.Task ReadNonBlock(Core.Networking.Tcp.Server.IDataCommunicator dataCommunicator, AlvoTixProxy.Engine.MemoryStreamWithDifferentReadAndWritePosition stream)
        {
            await JalmeDor.SCADA.Runtime.Shared.Helpers.EnsureByteCount(dataCommunicator, stream, 17); // boolean + four 32bit version numbers
            // Little-endian matches BinaryWriter, which always writes little-endian, so both read
            // paths accept what Send produces.
            m_success = Core.Platforms.GenericBitConverter.ReadBool(Core.Platforms.Endianness.LittleEndian, stream);
            m_version.Version1 = Core.Platforms.GenericBitConverter.ReadInt32(Core.Platforms.Endianness.LittleEndian, stream);
            m_version.Version2 = Core.Platforms.GenericBitConverter.ReadInt32(Core.Platforms.Endianness.LittleEndian, stream);
            m_version.Version3 = Core.Platforms.GenericBitConverter.ReadInt32(Core.Platforms.Endianness.LittleEndian, stream);
            m_version.Version4 = Core.Platforms.GenericBitConverter.ReadInt32(Core.Platforms.Endianness.LittleEndian, stream);
        }

        /// <summary>
        /// platform and action_after_send are not used here.
        /// </summary>
        public void Send(System.IO.BinaryWriter writer, EvaluationEngine.FBD.Platforms.IPlatform platform, ref RemoteAccess.ActionAfterSend action_after_send)
        {
            writer.Write((int)RemoteAccess.MessageType.Res_Login);
            writer.Write(m_success);
            writer.Write(m_version.Version1);
            writer.Write(m_version.Version2);
            writer.Write(m_version.Version3);
            writer.Write(m_version.Version4);
        }
        #endregion
    }

    #endregion
}
