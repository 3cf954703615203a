using System;
using System.Buffers;
using System.Text;

namespace RALROVO.Core.JPath.Utility
{
    /// <summary>
    /// Span wrappers over the pointer-based Encoding overloads. Each one pins its spans only for
    /// the duration of a single call.
    /// </summary>
    public static class EncodingExtensions
    {
        /// <summary>
        /// Converts characters to a byte buffer in an Encoding provided.
        /// </summary>
        /// <param name="encoding">Encoding to use (and encode with).</param>
        /// <param name="chars">Characters to convert to Bytes.</param>
        /// <param name="byteBuffer">Byte buffer to store data in. If the buffer is not large enough it will be resized.</param>
        /// <param name="arrayPool">Pool to fetch a new byte[] from (and return a byte[] to) if the Byte Buffer is insufficient. Uses a static common array pool if null.</param>
        /// <returns>Returns a Span containing the buffer pointed to by the returned ByteBuffer. Use this as the Span to write data from.</returns>
        public static unsafe Span<byte> ConvertToBytes(this Encoding encoding, Span<char> chars, ref byte[] byteBuffer, ArrayPool<byte> arrayPool = null)
        {
            if (chars.Length == 0)
                return Span<byte>.Empty;

            // Pools are thread safe for rent actions so this is okay
            // We don't want to have to retrieve an Array Pool dynamically for every string encode and decode.
            // We don't want to allocate 19872147392321471074 buffers everytime we encode strings.
            arrayPool = arrayPool ?? ArrayPool<byte>.Shared;

            // Encode message into static binary buffer
            fixed (char* chr = &chars.GetPinnableReference())
            {
                // The exact byte count is worked out first, so the returned span never includes
                // trailing bytes from a rented buffer that is larger than needed.
                int bufferSize = encoding.GetByteCount(chr, chars.Length);

                // An existing buffer is reused when it is large enough. Otherwise it goes back to
                // the pool and a larger one is rented, which changes the caller's reference.
                if (byteBuffer == null || byteBuffer.Length < bufferSize)
                {
                    if (byteBuffer != null)
                        arrayPool.Return(byteBuffer, false);

                    // Rent may return a larger array than asked for. Only the first bufferSize
                    // bytes are meaningful, and the returned span marks that bound.
                    byteBuffer = arrayPool.Rent(bufferSize);
                }

                fixed (byte* bin = byteBuffer)
                {
                    encoding.GetBytes(chr, chars.Length, bin, bufferSize);
                    // The span aliases the pooled array. It stays valid only until the next call
                    // that returns or replaces byteBuffer.
                    return new Span<byte>(byteBuffer, 0, bufferSize);
                }
            }
        }

        /// <summary>
        /// Gets the Bytes from a ReadOnlySpan. Wrapper around GetPinnableReference() plus array pointer arithmetic.
        /// </summary>
        /// <param name="encoding">Encoding to interpret the characters with (such as ANSI or Unicode).</param>
        /// <param name="data">Data to interpret.</param>
        /// <param name="buffer">Buffer to write result to.</param>
        /// <returns>Returns the number of bytes written.</returns>
        public static unsafe int GetBytes(this Encoding encoding, ReadOnlySpan<char> data, Span<byte> buffer)
        {
            // An empty span is returned before pinning, so an empty input never needs pinning at
            // all.
            if (data.Length == 0)
                return 0;

            fixed (char* c = &data.GetPinnableReference())
            fixed (byte* b = &buffer.GetPinnableReference())
            {
                // If buffer is too small for the encoded data, the Encoding throws instead of
                // truncating.
                return encoding.GetBytes(
                    chars: c,
                    charCount: data.Length,
                    bytes: b,
                    byteCount: buffer.Length);
            }
        }

        /// <summary>
        /// Gets the Bytes from a ReadOnlySpan. Wrapper around GetPinnableReference() plus array pointer arithmetic.
        /// </summary>
        /// <param name="encoding">Encoding to interpret the characters with (such as ANSI or Unicode).</param>
        /// <param name="data">Data to interpret.</param>
        /// <returns>Returns a byte[] of the written bytes.</returns>
        public static byte[] GetBytes(this Encoding encoding, ReadOnlySpan<char> data)
        {
            // The array is sized exactly to the encoded length, so it has no spare capacity. Empty
            // input gives an empty array.
            var buffer = new byte[encoding.GetByteCount(data)];
            encoding.GetBytes(data, buffer);
            return buffer;
        }

        /// <summary>
        /// Gets a string from a ReadOnlySpan. Wrapper around GetPinnableReference() plus array pointer arithmetic.
        /// </summary>
        /// <param name="encoding">Encoding to interpret the bytes with (such as ANSI or Unicode).</param>
        /// <param name="data">Data to interpret.</param>
        /// <returns>Returns the string result.</returns>
        public static unsafe string GetString(this Encoding encoding, ReadOnlySpan<byte> data)
        {
            // Empty input returns string.Empty without pinning the span.
            if (data.Length == 0)
                return string.Empty;

            fixed (byte* b = &data.GetPinnableReference())
            {
                return encoding.GetString(b, data.Length);
            }
        }

        /// <summary>
        /// Gets a the Chars from a ReadOnlySpan. Wrapper around GetPinnableReference() plus array pointer arithmetic.
        /// </summary>
        /// <param name="encoding">Encoding to interpret the bytes with (such as ANSI or Unicode).</param>
        /// <param name="data">Data to interpret.</param>
        /// <param name="charBuffer">Buffer to store the written data in.</param>
        /// <returns>Returns the number of chars written.</returns>
        public static unsafe int GetChars(this Encoding encoding, ReadOnlySpan<byte> data, Span<char> charBuffer)
        {
            if (data.Length == 0)
                return 0;

            fixed (byte* b = &data.GetPinnableReference())
            fixed (char* c = &charBuffer.GetPinnableReference())
            {
                // Throws if charBuffer cannot hold every decoded char. It returns the number of
                // chars actually written.
                return encoding.GetChars(b, data.Length, c, charBuffer.Length);
            }
        }

        /// <summary>
        /// Gets the number of bytes from the specified <paramref name="data"/>. Wrapper around GetPinnableReference() plus array pointer arithmetic.
        /// </summary>
        /// <param name="encoding">Encoding to interpret the characters with (such as ANSI or Unicode).</param>
        /// <param name="data">Data to interpret.</param>
        /// <returns>Returns the number of bytes that would be written to a buffer.</returns>
        public static unsafe int GetByteCount(this Encoding encoding, ReadOnlySpan<char> data)
        {
            // Empty input counts as zero bytes without calling the Encoding.
            if (data.IsEmpty)
                return 0;

            fixed (char* c = &data.GetPinnableReference())
            {
                return encoding.GetByteCount(c, data.Length);
            }
        }

        /// <summary>
        /// Gets the number of chars from the specified <paramref name="data"/>. Wrapper around GetPinnableReference() plus array pointer arithmetic.
        /// </summary>
        /// <param name="encoding">Encoding to interpret the characters with (such as ANSI or Unicode).</param>
        /// <param name="data">Data to interpret.</param>
        /// <returns>Returns the number of bytes that would be written to a buffer.</returns>
        public static unsafe int GetCharCount(this Encoding encoding, ReadOnlySpan<byte> data)
        {
            // Empty input counts as zero chars without calling the Encoding.
            if (data.IsEmpty)
                return 0;

            fixed (byte* c = &data.GetPinnableReference())
            {
                return encoding.GetCharCount(c, data.Length);
            }
        }
    }
}
