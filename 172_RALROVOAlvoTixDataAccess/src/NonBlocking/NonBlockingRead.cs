using System;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using RALROVO.AlvoTixProxy.Engine;
using RALROVO.Core.Networking.Tcp.Server;

namespace RALROVO.AlvoTixProxy.Engine
{
    /// <summary>
    /// Buffer of a non-blocking connection: received bytes are appended at the write position while
    /// the parser reads from its own read position.
    /// </summary>
    public class MemoryStreamWithDifferentReadAndWritePosition : MemoryStream
    {
        public long ReadPosition { get; set; }
        public long WritePosition { get; set; }

        /// <summary>Bytes received but not yet read.</summary>
        public long AvailableBytes { get { return WritePosition - ReadPosition; } }

        public override int Read(byte[] buffer, int offset, int count)
        {
            Position = ReadPosition;
            int n = base.Read(buffer, offset, count);
            ReadPosition = Position;
            return n;
        }

        public override int ReadByte()
        {
            Position = ReadPosition;
            int b = base.ReadByte();
            ReadPosition = Position;
            return b;
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            Position = WritePosition;
            base.Write(buffer, offset, count);
            WritePosition = Position;
        }

        public override void WriteByte(byte value)
        {
            Position = WritePosition;
            base.WriteByte(value);
            WritePosition = Position;
        }
    }
}

namespace RALROVO.JalmeDor.SCADA.Runtime.Shared
{
    /// <summary>
    /// Reading helpers of the non-blocking (proxy) connections.
    /// </summary>
    public static class Helpers
    {
        public static readonly TimeSpan ReadTimeout = TimeSpan.FromSeconds(120);

        /// <summary>Waits until at least count unread bytes are in the stream.</summary>
        public static async Task EnsureByteCount(IDataCommunicator dataCommunicator, MemoryStreamWithDifferentReadAndWritePosition stream, int count)
        {
            long missing = count - stream.AvailableBytes;
            if (missing > 0)
                await dataCommunicator.ReadExactCount(stream, (int)missing, ReadTimeout);
        }

        /// <summary>Reads a string as BinaryWriter writes it: 7-bit encoded length, then UTF-8 bytes.</summary>
        public static async Task<string> ReadStringFromStream(IDataCommunicator dataCommunicator, MemoryStreamWithDifferentReadAndWritePosition stream)
        {
            int length = 0;
            int shift = 0;
            int b;
            do
            {
                await EnsureByteCount(dataCommunicator, stream, 1);
                b = stream.ReadByte();
                length |= (b & 0x7F) << shift;
                shift += 7;
            } while ((b & 0x80) != 0);
            await EnsureByteCount(dataCommunicator, stream, length);
            byte[] bytes = new byte[length];
            stream.Read(bytes, 0, length);
            return Encoding.UTF8.GetString(bytes);
        }
    }
}
