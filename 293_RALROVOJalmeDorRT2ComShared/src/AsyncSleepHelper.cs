/*
 * Provides four shared AsyncSleep time bases of 10, 20, 50 and 500 ms, each created once when the
 * class is first used and reused by every caller.
 */
using RALROVO.Core.License;
using RALROVO.Core.Multithreading;
using System;

namespace RALROVO.JalmeDor.RT2Com.Shared {
	public static class AsyncSleepHelper {
		private static AutoLicenceCheck m_LicenceCheck = new AutoLicenceCheck();
		public static readonly AsyncSleep TimeBase10ms = new AsyncSleep(TimeSpan.FromMilliseconds(10));
		public static readonly AsyncSleep TimeBase20ms = new AsyncSleep(TimeSpan.FromMilliseconds(20));
		public static readonly AsyncSleep TimeBase50ms = new AsyncSleep(TimeSpan.FromMilliseconds(50));
		public static readonly AsyncSleep TimeBase500ms = new AsyncSleep(TimeSpan.FromMilliseconds(500));
	}
}
