/*
 * Converts integer log facility codes to display names and back. Codes 3 to 9 are unused, and
 * ToString returns "Generic" for 0 and for any code it does not list. FromString is not a strict
 * inverse: any text it does not recognise becomes Generic (0).
 */
using System;

namespace RALROVO.AlvoTix.Engine.Shared
{
	public class EventLogFacility
	{
		public const int			Generic								=0;
		public const int			Runtime								=1;
		public const int			UpdaterEngine						=2;
		public const int			AlvotixProxy						=10;
		public const int			PortMonitor							=11;
		public const int			TorsaRix							=12;

		/// <summary>
		/// For example, 2 gives "UpdaterEngine", and 5 gives "Generic".
		/// </summary>
		public static string ToString(int facility)
		{
			switch(facility)
			{
				case Runtime:			return "Runtime";
				case UpdaterEngine:		return "UpdaterEngine";
				case AlvotixProxy:		return "AlvoTixProxy";
				case PortMonitor:		return "PortMonitor";
				case TorsaRix:			return "TorsaRix";
				default:				return "Generic";
			}
		}

		/// <summary>
		/// Matching ignores case, but the text for TorsaRix is "torsarix", so ToString output
		/// "TorsaRix" maps back to Generic.
		/// </summary>
		public static int FromString(string facility)
		{
			// Lowercasing makes the match ignore case, so "AlvoTixProxy" becomes "alvotixproxy"
			// and yields 10. A null argument throws here.
			facility = facility.ToLower();
			switch(facility)
			{
				case "runtime":			return EventLogFacility.Runtime;
				case "updaterengine":	return EventLogFacility.UpdaterEngine;
				case "alvotixproxy":	return EventLogFacility.AlvotixProxy;
				case "portmonitor":		return EventLogFacility.PortMonitor;
				case "torsarix":		return EventLogFacility.TorsaRix;
				default:				return EventLogFacility.Generic;
			}
		}
	}
}
