/*
 * Holds the syslog forwarding settings. Forwarding starts disabled, and by default records go to
 * the loopback address on port 1514.
 */
using RALROVO.Core.Networking;

namespace RALROVO.Core.Logging
{
	public class LoggerSettingsSyslog
	{
		public bool Disabled { get; set; } = true;
		public string AppHostname { get; set; } = "-";
		public string AppName { get; set; } = "-";
		public string Host { get; set; } = "127.0.0.1";
		public int Port { get; set; } = 1514;
		/// <summary>
		/// The provider multiplies this by 8 and adds the mapped severity to form the syslog
		/// priority value.
		/// </summary>
		public int Facility { get; set; } = 1;

		public string DebugFilePath { get; set; } = string.Empty;
		/// <summary>
		/// Any non-empty path turns on the provider's internal debug file.
		/// </summary>
		public bool DebugLoggingEnabled => !string.IsNullOrEmpty(DebugFilePath);

		public int MessageQueueLimit { get; set; } = 10000;
	}
}
