/*
 * An in-memory stream that keeps its bytes in a list of equal-size arrays instead of one
 * contiguous buffer, so growing adds segments without copying existing data. A stream position
 * maps to a segment index and an offset by division and remainder. EnsureLength allocates segments
 * up to a requested size; Position, Seek, SetLength and Write all reach it, and segments are never
 * removed. Read and Write copy piecewise, at most to the end of the current segment per step.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace RALROVO.Core.IO {
    /// <summary>
    /// A memory stream which never uses a continuous buffer of memory. (As opposed to the MemoryStream class.)
    /// </summary>
    public class NonFragmentingMemoryStream : Stream {
        /// <summary>
        /// Allocating one segment up front keeps the list non-empty while Length and Position start
        /// at zero. A segmentSize of zero makes the division in EnsureLength throw
        /// DivideByZeroException, so construction itself fails.
        /// </summary>
        public NonFragmentingMemoryStream(int segmentSize) {
            m_SegmentSize = segmentSize;
            m_Segments = new List<byte[]>();

            EnsureLength(1);
            m_Position = 0;
            m_Length = 0;
        }

        public override bool CanRead
        {
            get { return true; }
        }

        public override bool CanSeek
        {
            get { return true; }
        }

        public override bool CanWrite
        {
            get { return true; }
        }

        public override void Flush()
        {
            // Nothing to do.
        }

        /// <summary>
        /// Fixed for the stream's lifetime; every segment array has exactly this many bytes.
        /// </summary>
        private int m_SegmentSize;
        /// <summary>
        /// Logical end of data, tracked apart from the allocated space, which is the segment count
        /// times m_SegmentSize.
        /// </summary>
        private long m_Length;

        private void EnsureLength(long newMaxLength)
        {
            if (newMaxLength < 0)
            {
                throw new ArgumentOutOfRangeException("newMaxLength");
            }

            // Rounds up to whole segments: with size 4096, a length of 8193 gives 1 + 8192 / 4096
            // = 3 segments, and a length of 0 gives 1 + 0 = 1 because -1 / 4096 truncates to 0.
            // The loop below only adds and never shrinks the list.
            int newNumSegments = 1 + (int)((newMaxLength - 1) / m_SegmentSize);

            int numExistingSegments = m_Segments.Count;
            for (int i = numExistingSegments; i < newNumSegments; i++)
            {
                m_Segments.Add(new byte[m_SegmentSize]);
            }
        }

        public override long Length
        {
            get { return m_Length; }
        }

        private long m_Position;
        public override long Position
        {
            get { return m_Position; }
            set
            {
                // Allocates segments to cover the new position, so positions past Length are
                // allowed and later writes there find storage; a negative value throws from
                // EnsureLength before the field changes.
                EnsureLength(value); 
                m_Position = value;
            }
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            switch (origin)
            {
                case SeekOrigin.Begin:
                    Position = offset;
                    return Position;
                case SeekOrigin.Current:
                    Position = Position + offset;
                    return Position;
                case SeekOrigin.End:
                    Position = Length + offset;
                    return Position;
                default:
                    throw new ArgumentException("Unknown origin.");
            }
        }

        public override void SetLength(long value)
        {
            EnsureLength(value);
            m_Length = value;
            // Shrinking lowers only m_Length; segments stay allocated, and the position is pulled
            // back so it never exceeds the new end.
            if (m_Position > m_Length)
            {
                m_Position = m_Length;
            }
        }

        /// <summary>
        /// Segments in stream order; segment i holds the bytes from i * m_SegmentSize up to the
        /// start of the next one.
        /// </summary>
        List<byte[]> m_Segments;

        public override int Read(byte[] buffer, int offset, int count)
        {
            int result = 0;

            // Caps the request at the bytes left before Length; a position at or past Length makes
            // this zero or negative, so the loop is skipped and 0 is returned.
            count = (int)Math.Min(count, Length - Position);
            while (count > 0)
            {
                int currentSegment;
                int positionInSegment;
                GetCurrentSegmentAndPosition(out currentSegment, out positionInSegment);

                // Copies only up to the segment's end: size 4, position 6 and count 5 copy 2 bytes
                // from segment 1, then 3 from segment 2 starting at offset 0.
                int numBytesToCopyFromThisSegment = Math.Min(count, m_SegmentSize - positionInSegment);
                Array.Copy(m_Segments[currentSegment], positionInSegment, buffer, offset, numBytesToCopyFromThisSegment);
                m_Position += numBytesToCopyFromThisSegment;
                offset += numBytesToCopyFromThisSegment;
                count -= numBytesToCopyFromThisSegment;
                result += numBytesToCopyFromThisSegment;
            }

            return result;
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            // Allocating for the whole write first means every segment the loop touches already
            // exists.
            EnsureLength(m_Position + count);
            while (count > 0)
            {
                int currentSegment;
                int positionInSegment;
                GetCurrentSegmentAndPosition(out currentSegment, out positionInSegment);

                int numBytesToCopyToThisSegment = Math.Min(count, m_SegmentSize - positionInSegment);
                Array.Copy(buffer, offset, m_Segments[currentSegment], positionInSegment, numBytesToCopyToThisSegment);
                m_Position += numBytesToCopyToThisSegment;
                offset += numBytesToCopyToThisSegment;
                count -= numBytesToCopyToThisSegment;

                // Length only grows during a write; overwriting earlier bytes leaves it unchanged.
                if (m_Position > m_Length)
                {
                    m_Length = m_Position;
                }
            }
        }

        private void GetCurrentSegmentAndPosition(out int currentSegment, out int positionInSegment)
        {
            // Position 10 with segment size 4 maps to segment 2, offset 2.
            currentSegment = (int)(m_Position / m_SegmentSize);
            positionInSegment = (int)(m_Position % m_SegmentSize);
        }
    }
}
