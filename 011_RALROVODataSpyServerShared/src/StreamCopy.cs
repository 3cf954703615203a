/*
 * Helpers for relaying stream traffic and for logging it. DoCopy pumps bytes from one stream to
 * another until the server-running check fails or the reading side ends. PrintPacket renders bytes
 * as hex for log output.
 */
using System;
using System.Text;
using System.Threading.Tasks;
using System.IO;
using Microsoft.Extensions.Logging;
using System.Net.Sockets;
using System.Globalization;

namespace RALROVO.DataSpy.Server.Shared
{
    public static class StreamCopy
    {
        public static async Task DoCopy(string logId, Stream readStream, Stream writeStream, byte[] buffer, int offset, int maxLen, ILogger logger, Func<bool> serverRunning)
        {
            // The running check is evaluated only between reads, so a read that is already pending
            // is not interrupted by it.
            while (serverRunning())
            {
                int len = await readStream.ReadAsync(buffer, offset, maxLen);

                // A zero-length read means the remote side closed. It is raised as ConnectionReset
                // so callers handle it like any other lost connection.
                if (len == 0)
                {
                    logger?.LogTrace("Connection lost " + logId);
                    throw new SocketException((int)SocketError.ConnectionReset);
                }

                // Writes exactly the bytes just read, reusing the same buffer region on every
                // pass.
                await writeStream.WriteAsync(buffer, offset, len);
            }
        }

        public static string PrintPacket(ReadOnlySpan<byte> buffer)
        {
            StringBuilder sb = new StringBuilder("Data:");
            foreach (byte b in buffer)
            {
                // Each byte becomes a space and two uppercase hex digits: bytes 0A FF give "Data:
                // 0A FF", and an empty span gives "Data:".
                sb.AppendFormat(CultureInfo.InvariantCulture, " {0:X2}", b);
            }
            return sb.ToString();
        }
    }

}
