/*
 * Fills a buffer range from a stream, repeating reads because a single Stream.Read may return
 * fewer bytes than asked for.
 */
using System.IO;

// ReSharper disable once CheckNamespace
namespace RALROVO.Db.Server.Shared
{
    /// <summary>
    /// Helper class for reading from streams.
    /// </summary>
    public class StreamReadHelper
    {
        /// <summary>
        /// Reads from a stream until the requested count of bytes is read or the stream ends.
        /// </summary>
        /// <param name="stream">Stream to read from.</param>
        /// <param name="buffer">Target buffer.</param>
        /// <param name="offset">Offset in the buffer.</param>
        /// <param name="count">Count of bytes requested.</param>
        /// <returns>Count of bytes actually read.</returns>
        public static int ReadFromStream(Stream stream, byte[] buffer, int offset, int count)
        {
            int totalRead = 0;
            int bytesRead = 0;
            // A count of zero or less returns 0 without reading.
            while (totalRead < count)
            {
                bytesRead = stream.Read(buffer, offset + totalRead, count - totalRead);
                // Zero bytes signals the end of the stream, so the result is below count only when
                // the stream runs out. For example, 10 bytes requested with 6 left returns 6.
                if (bytesRead == 0)
                {
                    break;
                }

                totalRead += bytesRead;
            }

            return totalRead;
        }
    }
}
