using System;
using System.Diagnostics;

namespace RALROVO.AlvoTix.WebServer.WinService
{
	/// <summary>
	/// The web panel service's log: entries go to the event log under the service's name and to
	/// the console (what mono-service shows); a log that cannot be written is passed over.
	/// </summary>
	internal static class EventLogAccess
	{
		public static void WriteEntry(string message, EventLogEntryType type)
		{
			Console.WriteLine("{0}: {1}", type, message);
			try { EventLog.WriteEntry("AlvoTixWebPanel", message, type); }
			catch (Exception) { }
		}
	}
}
