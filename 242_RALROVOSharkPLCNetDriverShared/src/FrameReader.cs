/*
 * Reads exactly one frame from a stream into the caller's buffer. The frame is a 6-byte header
 * followed by a payload: the header's first two bytes are the function code and the next four are
 * the payload length, both high byte first. ReadFrame first fills the header, then reads until the
 * whole frame has arrived. WriteFrame sends the frame's bytes unchanged.
 */
using System;
using System.IO;
using System.Net.Sockets;
using System.Threading.Tasks;
using RALROVO.SharkPLC.NetDriver.Shared;

namespace RALROVO.SharkPLC.NetDriver.Shared
{
    public static class FrameReader
    {
        public static async ValueTask<CommunicationFrame> ReadFrame(this Stream stream, Memory<byte> buffer)
        {
            int readLength = 0;
            int frameLength = 0;
            Function? function = null;
            while (true)
            {
                // Each read asks only for the bytes still missing from the header (6) or, once the
                // length is known, from the frame, so bytes of the next frame are never consumed.
                // A buffer shorter than 6 bytes makes this Slice throw.
                var l = await stream.ReadAsync(buffer.Slice(readLength, (function.HasValue ? frameLength : 6) - readLength));
                if (l == 0)
                {
                    // A zero-length read means the peer closed the stream before the frame was
                    // complete.
                    throw new SocketException(10057); // Socket is not connected
                }

                readLength += l;
                if (!function.HasValue && readLength >= 6)
                {
                    function = (Function)((buffer.Span[0] << 8) + buffer.Span[1]);
                    // Example: header 00 10 00 00 00 04 gives function 0x0010 (GetStatus) and
                    // frameLength 6 + 4 = 10. A length whose top bit is set turns the int
                    // negative, and the check below rejects it.
                    frameLength = 6 + (buffer.Span[2] << 24) + (buffer.Span[3] << 16) + (buffer.Span[4] << 8) + buffer.Span[5];
                    if (frameLength < 6 || frameLength > buffer.Length)
                    {
                        throw new ArgumentException("Invalid frame.");
                    }
                }

                if (function.HasValue)
                {
                    if (readLength == frameLength)
                    {
                        break;
                    }

                    if (readLength > frameLength)
                    {
                        throw new ArgumentException("Invalid frame.");
                    }
                }
            }

            // The returned frame covers the same memory as buffer, so reusing the buffer for
            // another read overwrites it.
            return new CommunicationFrame(buffer.Slice(0, frameLength));
        }

        public static ValueTask WriteFrame(this Stream stream, in CommunicationFrame frame)
        {
            return stream.WriteAsync(frame.FrameData);
        }
    }
}
