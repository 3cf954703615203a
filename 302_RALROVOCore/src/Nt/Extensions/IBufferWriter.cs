namespace RALROVO.Core.Nt.Extensions;

using System;
using System.Buffers;

public static class IBufferWriter
{
    /// <summary>
    /// Advance the <see cref="IBufferWriter{T}"/> by one element.
    /// </summary>
    /// <typeparam name="T">Type of element in <see cref="IBufferWriter{T}"/></typeparam>
    /// <param name="buffer"><see cref="IBufferWriter{T}"/> to advance.</param>
    /// <param name="value">Value to write to the buffer.</param>
    /// <returns>One.</returns>
    public static int WriteAndAdvance<T>(this IBufferWriter<T> buffer, T value)
    {
        // GetSpan with no size hint still returns at least one element, so index zero is always
        // writable; the element counts only once Advance is called.
        buffer.GetSpan()[0] = value;
        buffer.Advance(1);
        return 1;
    }

    /// <summary>
    /// Copy a <see cref="Span{T}"/> to an <see cref="IBufferWriter{T}"/>.
    /// </summary>
    /// <typeparam name="T">Type of element in <paramref name="span"/> and <paramref name="buffer"/>.</typeparam>
    /// <param name="span">Span to copy.</param>
    /// <param name="buffer">Buffer to receive values from <paramref name="span"/>.</param>
    public static int CopyTo<T>(this Span<T> span, IBufferWriter<T> buffer)
    {
        // Requesting span.Length guarantees room for the whole copy; an empty span copies nothing
        // and advances by zero.
        span.CopyTo(buffer.GetSpan(span.Length));
        
        var written = span.Length;
       
        // Advance must follow the copy, or the written elements stay uncommitted.
        buffer.Advance(written);

        return written;
    }
}
