using System;

namespace RALROVO.JalmeDor.SCADA.Runtime.Channels.UDPChannel
{
    /// <summary>
    /// Ring buffer. mHead is the read index and mTail the write index; mHead equal to mTail means
    /// empty, so the buffer grows when incoming data would reach mHead.
    /// </summary>
    class UdpReceiveBuffer
    {
        private int mBufferLength;
        int mHead;
        int mTail;
        int mAvailableDataCount;

        byte[] mBuffer;

        public UdpReceiveBuffer(int bufferLength)
        {
            mBufferLength = bufferLength;

            mAvailableDataCount = 0;
            mHead = mTail = 0;

            mBuffer = new byte[mBufferLength];
        }

        public int Length
        {
            get
            {
                // Adding mBufferLength keeps the value non-negative; for example, with a size of
                // 1024, head 1000 and tail 10, this gives 34.
                return (mTail - mHead + mBufferLength) % mBufferLength;
            }
        }

        /// <summary>
        /// Добавляет данные в буфер
        /// </summary>
        public void AddData(byte[] data, int offset, int length)
        {
            if (length >= mBufferLength - Length)
            {
                byte[] grown = new byte[Math.Max(mBufferLength * 2, Length + length + 1)];
                int count = GetData(grown, 0, Length);
                mBuffer = grown;
                mBufferLength = grown.Length;
                mHead = 0;
                mTail = count;
            }
            int l = Math.Min(mBufferLength - mTail, length);
            Array.Copy(data, offset, mBuffer, mTail, l);
            // The wrap uses the full length. Data longer than the space left to the end is split,
            // with the remainder written from index 0. The buffer was grown above if needed.
            mTail = (mTail + length) % mBufferLength;
            if (length - l > 0)
            {
                Array.Copy(data, offset + l, mBuffer, 0, mTail);
            }
        }

        /// <summary>
        /// Получает данные из буфера
        /// </summary>
        public int GetData(byte[] data, int offset, int length)
        {
            // At most two copies are made when the data wraps, first to the end of the array and
            // then from 0 up to mTail.
            if (mTail > mHead)
            {
                int l = Math.Min(mTail - mHead, length);
                Array.Copy(mBuffer, mHead, data, offset, l);
                mHead += l;
                return l;
            }
            else if (mTail < mHead)
            {
                int l = Math.Min(mBufferLength - mHead, length);
                Array.Copy(mBuffer, mHead, data, offset, l);
                mHead = (mHead + l) % mBufferLength;
                length -= l;

                int ret = l;
                if (length > 0)
                {
                    int l2 = Math.Min(mTail - mHead, length);
                    Array.Copy(mBuffer, mHead, data, offset + l, l2);
                    mHead += l2;
                    ret += l2;
                }
                return ret;
            }

            return 0;
        }

        internal void Clear()
        {
            mHead = mTail = 0;
        }
    }
}
