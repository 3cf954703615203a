/*
 * Defines two plain data holders. One bundles a controller item, a probing method, a byte range of
 * slave addresses, a caller-supplied result list and a cancellation token for a PLC detection run.
 * The other pairs an IP address with a network interface.
 */
using System.Collections.Generic;
using System.Net;
using System.Net.NetworkInformation;
using System.IO.Ports;
using System.Threading;

using RALROVO.Drivers.SscpClient;
using RALROVO.Drivers.SscpParser;

namespace RALROVO.SharkPLC.IDE.Definitions.Tasks
{
    #region DetectTask

    public class DetectTaskParameters
    {
        #region Public properties

        public RALROVO.ApplicationModel.Infrastructure.Document.Item Controller { get; set; }

        public PlcProbingMethod ProbingMethod { get; set; }

        /// <summary>
        /// As a byte this is 0 to 255; together with SlaveAddressEnd it marks the address range,
        /// stored exactly as passed.
        /// </summary>
        public byte SlaveAddressStart { get; set; }

        public byte SlaveAddressEnd { get; set; }

        // Cancellation token
        public System.Threading.CancellationToken CancellationToken { get; set; }

        /// <summary>
        /// The caller's list is stored as a reference, not copied, so the caller sees whatever is
        /// added to it; only the constructor assigns it.
        /// </summary>
        public System.Collections.Generic.IList<PlcBasicInfo> ResultsBuffer { get; private set; }

        #endregion

        public DetectTaskParameters(RALROVO.ApplicationModel.Infrastructure.Document.Item controller,
            PlcProbingMethod probingMethod,
            byte slaveAddressStart, byte slaveAddressEnd,
            System.Collections.Generic.IList<PlcBasicInfo> resultsBuffer, System.Threading.CancellationToken cancellationToken)
        {
            this.Controller = controller;
            this.ProbingMethod = probingMethod;
            this.SlaveAddressStart = slaveAddressStart;
            this.SlaveAddressEnd = slaveAddressEnd;
            this.ResultsBuffer = resultsBuffer;
            this.CancellationToken = cancellationToken;
        }
    }
    #endregion

    #region NetWideDetectTaskParameters
    internal class ActiveNetworkInterface
    {
        #region Public properties

        /// <summary>
        /// Only code in this assembly can reassign the address or interface after construction.
        /// </summary>
        public System.Net.IPAddress IpAddress { get; internal set; }

        public System.Net.NetworkInformation.NetworkInterface Interface { get; internal set; }
        #endregion

        public ActiveNetworkInterface(System.Net.IPAddress ipAddress, NetworkInterface iface)
        {
            this.IpAddress = ipAddress;
            Interface = iface;
        }
    }
    #endregion
}
