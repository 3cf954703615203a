/*
 * Carries a request's diagnostic identity: an id, client IP and request path fixed at
 * construction, plus a settable concurrent-request count. The copy method keeps IP, path and count
 * but appends a suffix to the id, and ToString renders all four values for logging.
 */
using System;

namespace RALROVO.Domain2.Shared.DebugDiagnostic
{
    public class DebugDiagnostic
    {
        public string DebugDiagnosticId { get; private set;  }
        public string ClientRemoteIpAddr { get; private set; }
        public string ClientRequestPath { get; private set;  }

        public int ConcurrentRequests { get; set; }

        public DebugDiagnostic(string debugDiagnosticId, string clientRemoteIpAddr, string clientRequestPath)
        {
            DebugDiagnosticId = debugDiagnosticId;
            ClientRemoteIpAddr = clientRemoteIpAddr;
            ClientRequestPath = clientRequestPath;
            // Stays -1 until a caller sets a count.
            ConcurrentRequests = -1;
        }

        public DebugDiagnostic CreateCopyAndExtendDebugDiagnosticId(String debugDiagnosticIdExtension)
        {
            // MemberwiseClone makes a separate object, so the original's id is left unchanged;
            // e.g. id "A" with extension "B" gives a copy with id "A_B".
            DebugDiagnostic newInstance = (DebugDiagnostic)this.MemberwiseClone();
            newInstance.DebugDiagnosticId = newInstance.DebugDiagnosticId + "_" + debugDiagnosticIdExtension;
            return newInstance;
        }

        public override string ToString()
        {
            return String.Format("Id={0}, IP={1}, Path={2}, ConcurrentRequests={3}", DebugDiagnosticId, ClientRemoteIpAddr, ClientRequestPath, ConcurrentRequests);
        }
    }
}
