/*
 * Carries per-request diagnostic context (an id, the client IP address and the request path) plus
 * a settable concurrent-request count, and renders them as one log line. Copies keep every field
 * but extend the id with a suffix.
 */
namespace RALROVO.Domain2.Shared.DebugDiagnostic
{
	public class DebugDiagnostic
	{
		public string DebugDiagnosticId { get; private set; }
		public string ClientRemoteIpAddr { get; private set; }
		public string ClientRequestPath { get; private set; }
		public int ConcurrentRequests { get; set; }
		
		
		public DebugDiagnostic(string debugDiagnosticId, string clientRemoteIpAddr, string clientRequestPath)
		{
			DebugDiagnosticId = debugDiagnosticId;
			ClientRemoteIpAddr = clientRemoteIpAddr;
			ClientRequestPath = clientRequestPath;
			// Stays -1 until a caller assigns a count; ToString then prints -1.
			ConcurrentRequests = -1;
		}

		public DebugDiagnostic CreateCopyAndExtendDebugDiagnosticId(string debugDiagnosticIdExtension)
		{
			// MemberwiseClone copies every field, so only the id differs: "r7" extended with "db"
			// becomes "r7_db", and the original keeps "r7".
			DebugDiagnostic clone = (DebugDiagnostic) MemberwiseClone();
			clone.DebugDiagnosticId = clone.DebugDiagnosticId + "_" + debugDiagnosticIdExtension;
			return clone;
		}
		
		public override string ToString()
		{
			return string.Format("Id={0}, IP={1}, Path={2}, ConcurrentRequests={3}", DebugDiagnosticId, ClientRemoteIpAddr, ClientRequestPath, ConcurrentRequests);
		}
	}
}
