using System;
using System.Collections.Generic;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.SharkPLC.IDE.Definitions.Modbus;

namespace RALROVO.SharkPLC.IDE.Definitions.ControllerStateModel
{
    /// <summary>
    /// Base for per-channel state kept while a port monitor parses Modbus traffic.
    /// </summary>
    internal abstract class ModbusParserContext : IPortMonitorParserContext
    {
        /// <summary>Gets or sets the <see cref="ChannelNode"/> item owning this context</summary>
        public Item Channel { get; set; }

        /// <summary>Gets the <see cref="SolutionModel.Protocol"/> associated with the underlying <see cref="Channel"/></summary>
        public SolutionModel.Protocol LinkProtocol => SolutionModel.ChannelProperties.LinkProtocol.Get(Channel);

        /// <summary>Gets or sets the last read register tag</summary>
        /// <remarks>This will help name importants register ranges</remarks>
        public int LastReadTag { get; set; }
    }

    /// <summary>Context holding parser specific information</summary>
    internal class ModbusSerialParserContext : ModbusParserContext
    {
        /// <summary>Gets last encountered full request</summary>
        public (DateTime Timestamp, ModbusSerialRequest Request) LastEncounteredRequest { get; set; }

        /// <summary>Gets the dictionary of pending request frames</summary>
        /// <remarks>This helps us to identify special data structures on the fly</remarks>
        public Dictionary<KnowPMTags, List<byte[]>> IncompleteFrames { get; } = new Dictionary<KnowPMTags, List<byte[]>>();

        /// <summary>
        /// The channel is fixed at construction so LinkProtocol can be read from it.
        /// </summary>
        public ModbusSerialParserContext(Item channel) => Channel = channel;
    }

    /// <summary>Context holding parser specific information</summary>
    internal class ModbusTcpParserContext : ModbusParserContext
    {
        /// <summary>Gets the list of pending request frames</summary>
        /// <remarks>Supports fragmentation</remarks>
        public ModbusRequestQueue PendingRequests { get; } = new ModbusRequestQueue(32);

        public ModbusTcpParserContext(Item channel) => Channel = channel;

        /// <summary>
        /// Holds TCP requests until a response with the same transaction identifier arrives.
        /// </summary>
        public class ModbusRequestQueue
        {
            List<(DateTime timestamp, ModbusTcpRequest request)> m_PendingRequests;
            int m_MaximumCapacity;

            public ModbusRequestQueue(int maximumCapacity)
            {
                m_MaximumCapacity = maximumCapacity;
                m_PendingRequests = new List<(DateTime timestamp, ModbusTcpRequest request)>(m_MaximumCapacity);
            }


            /// <summary>
            /// Returns -1 when the queue is empty; on equal timestamps the earliest added entry
            /// wins.
            /// </summary>
            int GetOldestIndex()
            {
                int iOldest = -1;
                DateTime tOldest = DateTime.MaxValue;

                for (int iRequest = 0; iRequest < m_PendingRequests.Count; iRequest++)
                {
                    (DateTime timestamp, ModbusTcpRequest request) req = m_PendingRequests[iRequest];

                    if (req.timestamp < tOldest)
                    {
                        iOldest = iRequest;
                        tOldest = req.timestamp;
                    }
                }

                return iOldest;
            }

            /// <summary>
            /// Eviction happens only once Count exceeds the capacity, so the list can reach
            /// capacity plus one entries.
            /// </summary>
            public void AddRequest(DateTime timestamp, ModbusTcpRequest request)
            {
                // limit the number of queued up pending requests
                if (m_PendingRequests.Count > m_MaximumCapacity)
                {
                    int iOldest = GetOldestIndex();

                    if (iOldest > -1)
                        m_PendingRequests.RemoveAt(iOldest);
                }

                m_PendingRequests.Add((timestamp, request));
            }

            /// <summary>
            /// Only the first request with the identifier is removed; a repeated identifier waits
            /// for a later response.
            /// </summary>
            public (DateTime timestamp, ModbusTcpRequest request) RemoveRequest(ushort transactionIdentifier)
            {
                for (int i = 0; i < m_PendingRequests.Count; i++)
                {
                    if (m_PendingRequests[i].request.Header.TransactionIdentifier == transactionIdentifier)
                    {
                        var match = m_PendingRequests[i];
                        m_PendingRequests.RemoveAt(i);
                        return match;
                    }
                }

                // A null request in the result means no match was found.
                return (DateTime.MinValue, null);
            }

            public bool TryMatchRequest(ModbusTcpResponse response, out (DateTime timestamp, ModbusTcpRequest request) match)
            {
                match = (DateTime.MinValue, null);

                var requestMatch = RemoveRequest(response.Header.TransactionIdentifier);
                if (requestMatch.request != null)
                {
                    match = requestMatch;
                    return true;
                }

                return false;
            }
        }
    }

    
}
