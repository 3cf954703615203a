/*
 * Holds the driver-wide M-Bus settings: an update period and its unit, the number of attempts
 * before an error state, and a fast-read flag. All persistence goes through
 * LegacyXmlSerialization, with a new MBusDriverImplementation made on each load or save. ReadFrom
 * and WriteTo pass through LoadFromXML and SaveToXML.
 */
using System;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.MBus
{
	public class MBusDriverParameters : IDriverParameters
	{
		public void LoadFromXML(System.Xml.XmlReader reader) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.LoadParameters(new MBusDriverImplementation(), this, reader);
		public void SaveToXML(System.Xml.XmlWriter writer) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.SaveParameters(new MBusDriverImplementation(), this, writer);
		public string DefaultName => "mBusDriverParameters";
		public void ReadFrom(RALROVO.Core.Persistence.Serialization.IReader reader) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.ReadFrom(reader, LoadFromXML);
		/// <summary>
		/// Taken from the runtime type, so a subclass reports its own GUID.
		/// </summary>
		public System.Guid TypeId => GetType().GUID;
		public void WriteTo(RALROVO.Core.Persistence.Serialization.IWriter writer) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.WriteTo(writer, SaveToXML);
		public enum UpdatePeriodUnitEnum
		{
			Seconds,
			Minutes,
			Hours,
			Days,
			Weeks
		}
		public static readonly int DefaultAttempsCountBeforeErrorState = 3;
		public static readonly TimeSpan DefaultUpdatePeriod = TimeSpan.FromMinutes(0d);
		private TimeSpan mUpdatePeriod;
		private UpdatePeriodUnitEnum mUpdatePeriodUnit;
		private int mAttempsCountBeforeErrorState;
		private bool mFastRead;
		public TimeSpan UpdatePeriod
		{
			get { return mUpdatePeriod; }
			set { mUpdatePeriod = value; }
		}
		public UpdatePeriodUnitEnum UpdatePeriodUnit
		{
			get { return mUpdatePeriodUnit; }
			set { mUpdatePeriodUnit = value; }
		}
		public int AttempsCountBeforeErrorState
		{
			get { return mAttempsCountBeforeErrorState; }
			set { mAttempsCountBeforeErrorState = value; }
		}
		public bool FastRead
		{
			get { return mFastRead; }
			set { mFastRead = value; }
		}
		/// <summary>
		/// Applies the zero default period and 3 attempts. UpdatePeriodUnit is not set here, so it
		/// stays at its first member, Seconds.
		/// </summary>
		public MBusDriverParameters()
		{
			mUpdatePeriod = DefaultUpdatePeriod;
			mAttempsCountBeforeErrorState = DefaultAttempsCountBeforeErrorState;
			mFastRead = false;
		}
	}
}
