/*
 * Turns stream contents into byte arrays and copies one stream into another. Each method calls
 * Read repeatedly until it returns 0. Methods that don't know the total length use 16 KB buffers.
 */
using System;
using System.IO;

namespace RALROVO.Core.Extensions;

public static class Streams
{
    const int BufferLen = 16384;
    public static byte[] ConvertToByteArray(this Stream stream, int position)
    {
        // Needs a seekable stream; a position past Length gives a negative size, and the
        // allocation throws.
        stream.Position = position;
        byte[] content = new byte[stream.Length - position];
        // A single Read may return fewer bytes than requested, so read until the array is full or the stream ends.
        int total = 0, read;
        while (total < content.Length && (read = stream.Read(content, total, content.Length - total)) > 0)
        {
            total += read;
        }
        if (total < content.Length)
        {
            // Handles a stream that ends early: with Length 100 and position 40, if only 50 bytes
            // arrive, a 50-byte array is returned.
            Array.Resize(ref content, total);
        }
        return content;
    }

    public static byte[] ConvertToByteArray(this Stream stream)
    {
        // Reads from the current position to the end without using Length, so non-seekable streams
        // work too.
        byte[] buffer = new byte[BufferLen];
        using MemoryStream ms = new MemoryStream();
        int len;
        do
        {
            len = stream.Read(buffer, 0, BufferLen);
            ms.Write(buffer, 0, len);
        }
        while (len > 0);
        return ms.ToArray();
    }

    public static void CopyStream(this Stream stream, Stream destination)
    {
        CopyStream(stream, destination, null);
    }

    /// <param name="setPosition">Sets the position to 0.</param>
    public static void CopyStream(this Stream stream, Stream destination, int? setPosition)
    {
        byte[] buffer = new byte[BufferLen];
        // Any non-null value rewinds to 0; the number itself is not read.
        if (setPosition != null)
        {
            stream.Position = 0;
        }

        int len;
        do
        {
            len = stream.Read(buffer, 0, BufferLen);
            destination.Write(buffer, 0, len);
        }
        while (len > 0);
    }
}
