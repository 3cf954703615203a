/*
 * Stores port-traffic records from drivers in a bounded queue and later writes them as frames into
 * a buffer supplied by the caller. AddData copies each span into an array rented from the shared
 * ArrayPool, because a span cannot be kept after the call returns. Once the queue reaches the
 * configured maximum, AddData drops the oldest records. FillDataFomPortMonitor takes records from
 * the head in order and packs as many frames as fit. It returns each rented array to the pool
 * after that record is written. Every queue access locks the queue itself, so producers and the
 * reader can run at the same time.
 */
using System;
using System.Collections.Generic;

using RALROVO.Core.Platforms;
using RALROVO.SharkPLC.NetDriver.Shared;

using Microsoft.Extensions.Logging;

namespace RALROVO.SharkPLC.NetDriver.Engine
{
  internal class PortMonitor
  {
    private readonly ILogger m_Logger;
    /// <summary>
    /// Set to 1000 when no port-monitor configuration is given.
    /// </summary>
    private readonly int m_MaxPortMonitorQueueLength;
    private readonly Queue<PortMonitorItem> m_PortMonitorQueue_ReqOwnLock;

    public PortMonitor(ILogger logger, PortMonitorConfiguration pmConfig)
    {
      m_Logger = logger;
      m_MaxPortMonitorQueueLength = pmConfig?.MaxQueueLength ?? 1000;
      m_PortMonitorQueue_ReqOwnLock = new Queue<PortMonitorItem>();
    }

    internal void AddData(PortMonitorDefinitionItem portMonitorItem, ReadOnlySpan<byte> data)
    {
      // Rent can return an array longer than requested. The record therefore keeps the whole array
      // for returning it to the pool, plus Data cut to the real length.
      var arrayElement = System.Buffers.ArrayPool<byte>.Shared.Rent(data.Length);
      try
      {
        data.CopyTo(arrayElement);
        lock (m_PortMonitorQueue_ReqOwnLock)
        {
          // With a maximum of 1000 and 1000 queued records, one oldest record is removed. After
          // the enqueue the count never goes above the maximum.
          while (m_PortMonitorQueue_ReqOwnLock.Count >= m_MaxPortMonitorQueueLength)
          {
            m_PortMonitorQueue_ReqOwnLock.Dequeue();
          }
          PortMonitorItem pmItem = new PortMonitorItem { Definition = portMonitorItem, Data_ArrayPoolElement = arrayElement, Data = new Memory<byte>(arrayElement, 0, data.Length) };
          m_PortMonitorQueue_ReqOwnLock.Enqueue(pmItem);
        }
      }
      catch
      {
        // The exception is not rethrown, so a record that could not be copied or queued is simply
        // lost.
        System.Buffers.ArrayPool<byte>.Shared.Return(arrayElement);
      }
    }

    /// <summary>
    /// Each frame has a 4-byte channel id, an 8-byte timestamp in ticks, a 2-byte tag and a 4-byte
    /// payload length, written with the HiLo helpers, followed by the payload. That header is the
    /// 18-byte FrameMinSize.
    /// </summary>
    internal int FillDataFomPortMonitor(Span<byte> buffer)
    {
      const int FrameMinSize = 18;
      const int HiLoLength = 4;

      int result = 0;
      bool isFirst = true;
      Span<byte> sizeBuffer = stackalloc byte[HiLoLength];

      while (true)
      {
        PortMonitorItem item;
        lock (m_PortMonitorQueue_ReqOwnLock)
        {
          if (m_PortMonitorQueue_ReqOwnLock.Count == 0)
            break;
          item = m_PortMonitorQueue_ReqOwnLock.Peek();
        }

        PortMonitorTag tag = item.Definition.Tag;
        bool saveLen = false;

        int length = item.Data.Length;
        ReadOnlySpan<byte> itemData;
        // Example: with a 100-byte buffer, a 50-byte record fits because 50 <= 82. It uses 68
        // bytes and leaves 32. A following 20-byte record does not fit, because 20 > 14.
        if (length <= buffer.Length - FrameMinSize)
        {
          itemData = item.Data.Span;
        }
        else if (isFirst)
        {
          itemData = new ReadOnlySpan<byte>();
          FastBitConverter.WriteHiLoUInt32(sizeBuffer, (uint)length);
          length = HiLoLength;

          // Received and sent data get a truncated tag. Any other tag keeps its value.
          switch (tag)
          {
            case PortMonitorTag.CommunicatedDataReceived: tag = PortMonitorTag.PortReceivedDataTruncated; break;
            case PortMonitorTag.CommunicatedDataSent: tag = PortMonitorTag.PortSentDataTruncated; break;
          }

          saveLen = true;
        }
        else
        {
          // The record stays at the head of the queue for the next call, and only whole frames are
          // returned.
          return result;
        }
        isFirst = false;

        FastBitConverter.WriteHiLoUInt32(buffer[..4], item.Definition.ChannelId);
        FastBitConverter.WriteHiLoInt64(buffer[4..12], item.Definition.Timestamp.Ticks);
        FastBitConverter.WriteHiLoUInt16(buffer[12..14], (ushort)tag);
        FastBitConverter.WriteHiLoUInt32(buffer[14..18], (uint)length);
        if (saveLen)
        {
          sizeBuffer.CopyTo(buffer[18..(18 + length)]);
        }
        else
        {
          itemData.CopyTo(buffer[18..(18 + length)]);
        }
        // Moves the buffer forward so the next frame starts right after this one.
        buffer = buffer[(18 + length)..];
        result += FrameMinSize + length;

        // A record is removed only after its frame has been written, which is why it was only
        // peeked above.
        lock (m_PortMonitorQueue_ReqOwnLock)
        {
          item = m_PortMonitorQueue_ReqOwnLock.Dequeue();
          System.Buffers.ArrayPool<byte>.Shared.Return(item.Data_ArrayPoolElement);
        }
      }
      return result;
    }

  }
}
