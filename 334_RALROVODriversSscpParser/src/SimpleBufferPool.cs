/*
 * Recycles byte arrays by exact length: each length gets its own stack of spare arrays. Rent pops
 * a spare array of the requested length, or allocates a new one when none is held. Return pushes
 * the array onto the stack for its own length. Also declares a dictionary of interface statistics
 * keyed by property id.
 */
using System;
using System.Collections.Generic;

namespace RALROVO.Drivers.SscpParser
{
    public class SimpleBufferPool : IBufferPool
    {
        private readonly Dictionary<int, Stack<byte[]>> m_Buffers;
        public SimpleBufferPool()
        {
            m_Buffers = new Dictionary<int, Stack<byte[]>>();
        }

        /// <summary>
        /// Creates an empty stack the first time a length is seen, so Rent and Return can share it.
        /// </summary>
        private Stack<byte[]> EnsureBufferStack(int size)
        {
            if (!m_Buffers.TryGetValue(size, out var result))
            {
                result = new Stack<byte[]>();
                m_Buffers[size] = result;
            }
            return result;
        }
        public byte[] Rent(int size)
        {
            var spareBuffers = EnsureBufferStack(size);
            if(spareBuffers.Count > 0)
            {
                // A reused array still holds its previous user's bytes; only newly allocated
                // arrays start zeroed.
                return m_Buffers[size].Pop();
            }
            return new byte[size];
        }
        public void Return(byte[] array)
        {
            const int startingPoolSize = 100000;
            var spareBuffers = EnsureBufferStack(array.Length);
            // Once 100000 arrays of one length are held, further returned arrays of that length
            // are dropped and left to the garbage collector.
            if(spareBuffers.Count < startingPoolSize)
            {
                spareBuffers.Push(array);
            }
        }
    }
    public class NetworkInterfaceStatistics : Dictionary<NetworkInterfacePropertyId, object>
    {
        public NetworkInterfaceStatistics()
        {
        }
    }
    public interface IBufferPool
    {
        byte[] Rent(int size);
        void Return(byte[] array);
    }
    public enum NetworkInterfacePropertyId
    {
        None,
        All,
        IpAddress,
        Netmask,
        Link,
        Speed,
        Rssi,
        Gsm_Sim,
        Gsm_Mode,
        Gps_Status,
        Gps_SatelliteCount
    }
}
