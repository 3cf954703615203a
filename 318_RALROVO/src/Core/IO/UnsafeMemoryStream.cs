/*
 * An in-memory read/write stream backed by a single byte array that grows on demand:
 * EnsureCapacity swaps in a larger array and copies the old contents across. Length and Position
 * are ints kept apart from the array's size, so the array usually holds spare bytes past Length.
 * Write grows the array and extends Length, Read stops at Length, and GetBuffer exposes the live
 * array.
 */
using System;
using System.IO;

namespace RALROVO.Core.IO {
    public class UnsafeMemoryStream : Stream {
        /// <summary>
        /// Its size is the Capacity; growth replaces it, so a reference taken from GetBuffer stops
        /// tracking the stream afterwards.
        /// </summary>
        private byte[] m_Buffer;
        private int m_Position;
        /// <summary>
        /// End of valid data; bytes between here and the array's end are spare room.
        /// </summary>
        private int m_Length;

        /// <summary>
        /// Starts with room for 256 bytes.
        /// </summary>
        public UnsafeMemoryStream() : this(256) {
        }

        public UnsafeMemoryStream(int initialCapacity) {
            // Zero is accepted: the first write then grows the array straight to 256 bytes.
            if (initialCapacity < 0) throw new ArgumentOutOfRangeException("initialCapacity");
            m_Position = m_Length = 0;
            m_Buffer = new byte[initialCapacity];
        }

        /// <summary>
        /// Grows only when the array is too short, to the largest of the request, 256 and double
        /// the old size: old size 300 with request 310 gives 600; old size 0 with request 5 gives
        /// 256.
        /// </summary>
        private void EnsureCapacity(int capacity) {
            if (capacity < 0) throw new ArgumentOutOfRangeException("capacity");
            if (m_Buffer.Length < capacity) {
                int newCapacity = m_Buffer.Length;
                if (capacity < 256)
                    capacity = 256;
                // We are ok with this overflowing since the next statement will deal
                // with the cases where _capacity*2 overflows.
                if (capacity < 2 * newCapacity)
                    capacity = 2 * newCapacity;

                byte[] newBuffer = new byte[capacity];
                // Copies the whole old array, including spare bytes past Length.
                Buffer.BlockCopy(m_Buffer, 0, newBuffer, 0, m_Buffer.Length);
                m_Buffer = newBuffer;
            }
        }

        public override bool CanRead {
            get { return true; }
        }

        public override bool CanSeek {
            get { return true; }
        }

        public override bool CanWrite {
            get { return true; }
        }
        public override void Flush() {
            // Nothing to do.
        }


        public override long Length {
            get { return m_Length; }
        }

        public override long Position {
            get { return m_Position; }
            // Sets the field directly without the negative check Seek makes; a position past
            // Length is kept, where Read returns 0 and Write extends Length from it.
            set { m_Position = (int)value; }
        }


        public long Capacity {
            get { return m_Buffer.Length; }
            // Setting a smaller value does nothing, since EnsureCapacity only grows; a negative
            // value throws.
            set { EnsureCapacity((int)value); }
        }

        public override long Seek(long offset, SeekOrigin origin) {
            long seekPos;

            switch (origin) {
            case SeekOrigin.Begin:
                seekPos = offset;
                break;

            case SeekOrigin.End:
                seekPos = m_Length + offset;
                break;

            case SeekOrigin.Current:
                seekPos = m_Position + offset;
                break;

            default:
                throw new ArgumentException("Invalid origin.");
            }

            // Only negative targets fail; seeking past Length succeeds.
            if (seekPos < 0)
                throw new System.IO.IOException("Seek before begin");
            m_Position = (int)seekPos;
            return m_Position;
        }

        public override void SetLength(long value) {
            int valInt = (int)value;
            // Growing first keeps positions up to the new Length inside the array; shrinking
            // leaves the array size unchanged.
            EnsureCapacity(valInt);
            m_Length = valInt;
            if (m_Position > value)
                m_Position = valInt;
        }

        /// <summary>
        /// Returns the live array, not a copy; only its first Length bytes are stream data.
        /// </summary>
        public byte[] GetBuffer() {
            return m_Buffer;
        }

        public override int Read(byte[] buffer, int offset, int count) {
            // Negative when Position is past Length, which the check below turns into a 0-byte
            // read.
            int remaining = m_Length - m_Position;

            count = (count < remaining) ? count : remaining;
            if (count <= 0)
                return 0;

            if (count <= 8) {
                // Copies from the last byte down to the first.
                var i = count;
                // Buffer.BlockCopy has fairly high fix overhead, so we can do better for small counts.
                while (--i >= 0) {
                    buffer[offset + i] = m_Buffer[m_Position + i];
                }
            } else {
                Buffer.BlockCopy(m_Buffer, m_Position, buffer, offset, count);
            }
            m_Position += count;
            return count;
        }

        public override void Write(byte[] buffer, int offset, int count) {
            // Grows the array before copying so m_Position + count fits.
            EnsureCapacity(m_Position + count);

            if (count <= 8) {
                var i = count;
                // Buffer.BlockCopy has fairly high fix overhead, so we can do better for small counts.
                while (--i >= 0)
                    m_Buffer[m_Position + i] = buffer[offset + i];

            } else {
                Buffer.BlockCopy(buffer, offset, m_Buffer, m_Position, count);
            }

            m_Position += count;

            // Length only grows here; overwriting inside existing data leaves it unchanged.
            if (m_Length < m_Position) {
                m_Length = m_Position;
            }
        }
    }
}
