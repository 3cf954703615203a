/*
 * Provides big-endian (high byte first) read and write helpers over spans, built on
 * BinaryPrimitives. It also adds Memory-based ReadAsync and WriteAsync overloads for Stream, which
 * take the array behind the memory and call the array-based stream methods. Writers return false
 * and write nothing when the span is too short. Readers report a short span through ok and then
 * return 0.
 */
using System;
using System.Buffers.Binary;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading.Tasks;

namespace RALROVO.SharkPLC.NetDriver.Shared
{
    /// <summary>
    /// The high-byte-first reads and writes the values call on a span (false when the span is too
    /// short), and the stream reads and writes on memory that FrameReader calls, which .NET
    /// Framework's Stream lacks.
    /// </summary>
    internal static class SpanHiLoExtensions
    {
        /// <summary>
        /// For example, 0x1234 is written as 0x12 followed by 0x34. A span of one byte returns
        /// false and is left untouched.
        /// </summary>
        public static bool WriteHiLoUInt16(this Span<byte> data, ushort value) => BinaryPrimitives.TryWriteUInt16BigEndian(data, value);
        public static bool WriteHiLoUInt32(this Span<byte> data, uint value) => BinaryPrimitives.TryWriteUInt32BigEndian(data, value);
        public static bool WriteHiLoUInt64(this Span<byte> data, ulong value) => BinaryPrimitives.TryWriteUInt64BigEndian(data, value);
        /// <summary>
        /// The float's bits go into a four-byte array and are read back as an Int32 in host order.
        /// Since GetBytes and ToInt32 use the same order, the bit pattern arrives unchanged and is
        /// then written big-endian.
        /// </summary>
        public static bool WriteHiLoFloat32(this Span<byte> data, float value) => BinaryPrimitives.TryWriteInt32BigEndian(data, BitConverter.ToInt32(BitConverter.GetBytes(value), 0));
        /// <summary>
        /// The double's bits are taken directly as an Int64, so NaN payloads and the sign of zero
        /// are kept.
        /// </summary>
        public static bool WriteHiLoFloat64(this Span<byte> data, double value) => BinaryPrimitives.TryWriteInt64BigEndian(data, BitConverter.DoubleToInt64Bits(value));

        /// <summary>
        /// Only the first two bytes are read, and a longer span is fine. With ok false, v is 0.
        /// </summary>
        public static ushort ReadHiLoUInt16(this ReadOnlySpan<byte> data, out bool ok) { ok = BinaryPrimitives.TryReadUInt16BigEndian(data, out var v); return v; }
        public static uint ReadHiLoUInt32(this ReadOnlySpan<byte> data, out bool ok) { ok = BinaryPrimitives.TryReadUInt32BigEndian(data, out var v); return v; }
        public static ulong ReadHiLoUInt64(this ReadOnlySpan<byte> data, out bool ok) { ok = BinaryPrimitives.TryReadUInt64BigEndian(data, out var v); return v; }
        /// <summary>
        /// This mirrors WriteHiLoFloat32: the big-endian Int32 goes back to bytes and then to a
        /// float, both in host order. On a short span v is 0, which gives 0f.
        /// </summary>
        public static float ReadHiLoFloat32(this ReadOnlySpan<byte> data, out bool ok) { ok = BinaryPrimitives.TryReadInt32BigEndian(data, out var v); return BitConverter.ToSingle(BitConverter.GetBytes(v), 0); }
        public static double ReadHiLoFloat64(this ReadOnlySpan<byte> data, out bool ok) { ok = BinaryPrimitives.TryReadInt64BigEndian(data, out var v); return BitConverter.Int64BitsToDouble(v); }

        public static ValueTask<int> ReadAsync(this Stream stream, Memory<byte> buffer)
        {
            // The buffer must be backed by an array, because the result of TryGetArray is not
            // checked. The segment covers exactly the memory's slice, so a sliced Memory keeps its
            // offset and length.
            MemoryMarshal.TryGetArray<byte>(buffer, out var segment);
            // The Task from the array-based overload is wrapped so that callers written against
            // the ValueTask signature compile unchanged.
            return new ValueTask<int>(stream.ReadAsync(segment.Array, segment.Offset, segment.Count));
        }

        public static ValueTask<int> ReadAsync(this Stream stream, Memory<byte> buffer, System.Threading.CancellationToken token)
        {
            // The token goes to the array-based ReadAsync, so how cancellation is honoured depends
            // on the concrete stream.
            MemoryMarshal.TryGetArray<byte>(buffer, out var segment);
            return new ValueTask<int>(stream.ReadAsync(segment.Array, segment.Offset, segment.Count, token));
        }

        public static ValueTask WriteAsync(this Stream stream, ReadOnlyMemory<byte> buffer)
        {
            // This has the same array-backed requirement as ReadAsync. ReadOnlyMemory uses the
            // generic TryGetArray without a type argument.
            MemoryMarshal.TryGetArray(buffer, out var segment);
            return new ValueTask(stream.WriteAsync(segment.Array, segment.Offset, segment.Count));
        }
    }
}
