/*
 * Holds the timing settings for the Refusol USS driver, each a TimeSpan that starts at a fixed
 * default and can be changed through its property. Reading and writing go through the legacy XML
 * helper, which is handed this object's own load and save methods as callbacks.
 */
using System;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.RefusolUSS
{
	public class RefusolUSSDriverParameters : IDriverParameters
	{
		public string DefaultName => "refusolUSSDriverParameters";
		public void ReadFrom(RALROVO.Core.Persistence.Serialization.IReader reader) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.ReadFrom(reader, LoadFromXML);
		/// <summary>
		/// Taken from the runtime type, so a derived class reports its own GUID rather than this
		/// one.
		/// </summary>
		public System.Guid TypeId => GetType().GUID;
		public void WriteTo(RALROVO.Core.Persistence.Serialization.IWriter writer) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.WriteTo(writer, SaveToXML);
		/// <summary>
		/// The constructor copies these into the fields, so a new instance starts at a 100 ms
		/// response timeout, a 5 ms request delay and a 500 ms delay before a write.
		/// </summary>
		public static readonly TimeSpan DefaultResponseTimeoutDuration = TimeSpan.FromMilliseconds(100.0);
		public static readonly TimeSpan DefaultResponseRequestDelay = TimeSpan.FromMilliseconds(5.0);
		public static readonly TimeSpan DefaultDelayBeforeWrite = TimeSpan.FromMilliseconds(500.0);

		private TimeSpan mResponseTimeout;
		private TimeSpan mResponseRequestDelay;
		private TimeSpan mDelayBeforeWrite;

		public TimeSpan ResponseTimeout
		{
			get { return mResponseTimeout; }
			set { mResponseTimeout = value; }
		}

		public TimeSpan ResponseRequestDelay
		{
			get { return mResponseRequestDelay; }
			set { mResponseRequestDelay = value; }
		}

		public TimeSpan DelayBeforeWrite
		{
			get { return mDelayBeforeWrite; }
			set { mDelayBeforeWrite = value; }
		}

		public RefusolUSSDriverParameters()
		{
			mResponseTimeout = DefaultResponseTimeoutDuration;
			mResponseRequestDelay = DefaultResponseRequestDelay;
			mDelayBeforeWrite = DefaultDelayBeforeWrite;
		}
	}
}
