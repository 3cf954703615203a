/*
 * Holds one AlarmServerSettingsValue on a data point and ties it to the alarm server at run time.
 * Reads and writes of the value go through the locked DPValueProperty overrides, and
 * AlarmServerSettingsValue is the only type they accept for get and set. On a server environment
 * with the Run flag, Start finds the AlarmServerInfrastructure kept in kernel volatile storage and
 * registers this property there. Stop unregisters it from the same infrastructure. Serialization
 * writes the base content first and then stores the value as a single child object named "v".
 */
using System;
using System.Windows;

using RALROVO.Core;
using RALROVO.Core.Persistence;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.JalmeDor.RT2Com.Shared;
using RALROVO.SCADA.Data.BasicDPProperties.AlarmServer;
using RALROVO.SCADA.Shared;
using RALROVO.SCADA.Shared.Data;
using RALROVO.SCADA.Shared.History;
using RALROVO.SCADA.Shared.Plugins;

namespace RALROVO.SCADA.Data.BasicDPProperties.ValueProperties {
	[SerializationGuid("1AAC615B-E517-4920-8CDD-0956BF9CF11C")]
	public class AlarmServerSettingsValueProperty : DPValueProperty {
		public const string PropertyName = "JalmeDorAlrSvr_V1";

		/// <summary>
		/// Static and shared by every instance; the SupportedGetTypes and SupportedSetTypes
		/// overrides below return these arrays.
		/// </summary>
		private static readonly Type[] m_SupportedGetTypes = new Type[] {typeof (AlarmServerSettingsValue)};
		private static readonly Type[] m_SupportedSetTypes = new Type[] {typeof (AlarmServerSettingsValue)};

		private AlarmServerSettingsValue m_Value;

		/// <summary>
		/// Stays null from construction until Start stores the services it is given;
		/// LocalRunServices exposes it inside the assembly.
		/// </summary>
		private Shared.Runtime.ILocalRunServices m_LocalRunServices;

		public AlarmServerSettingsValue Value {
			get { return m_Value; }
			// Private setter; only the three-argument constructor uses it, so other code changes
			// the value through the locked SetValue path.
			private set { m_Value = value; }
		}

		internal Shared.Runtime.ILocalRunServices LocalRunServices {
			get { return m_LocalRunServices; }
		}


		/// <summary>
		/// Uses the name "???" and an empty unit when only a data point is given.
		/// </summary>
		public AlarmServerSettingsValueProperty(DataPoint parentDataPoint) : this("???", parentDataPoint) { }

		public AlarmServerSettingsValueProperty(string name, DataPoint parentDataPoint) : base(name, string.Empty, parentDataPoint) {
			m_LocalRunServices = null;
		} 

		public AlarmServerSettingsValueProperty(string name, DataPoint parentDataPoint, AlarmServerSettingsValue alarmServerSettingsValue) : base(name, string.Empty, parentDataPoint) {
			m_LocalRunServices = null;

			this.Value = alarmServerSettingsValue;
		}


		#region DPProperty implementation
		public override bool IsServerProperty {
			get { return true; }
		}

		public override Type[] SupportedGetTypes {
			get { return m_SupportedGetTypes; }
		}

		public override Type[] SupportedSetTypes {
			get { return m_SupportedSetTypes; }
		}

		#endregion


		#region DPValueProperty implementation, guarded by DPData.LockForDPPropertyAccess

		protected override object GetTypedValue_AlreadyLockedBySyncLockForDPPropertyAccess(Type t) {
			base.CheckGetValue(t);

			// Only AlarmServerSettingsValue is handled here, and the stored value is returned as
			// it is, without Clone. Any other type that gets past CheckGetValue ends at the
			// exception below.
			if (t == typeof (AlarmServerSettingsValue)) {
				return this.m_Value;
			}

			throw new ApplicationException("Unexpected exception in GetTypedValue_AlreadyLockedBySyncLockForDPPropertyAccess.");
		}

		protected override void SetValue_AlreadyLockedBySyncLockForDPPropertyAccess(object value, ValuePropertyAttributes attributes, bool initOnly) {
			base.CheckSetValue(value);

			// The attribute update runs first and its result seeds valueChanged. When it returns
			// true, the change notification fires even if the new value equals the stored one.
			var valueChanged = m_ValueAttributes_UseSetAndIndicateChangeForSets.SetAndIndicateChange(attributes);

			var castValue = (AlarmServerSettingsValue) value;
			// Uses the type's != operator. Only a differing value replaces m_Value, and it is
			// stored as given, not cloned.
			if (m_Value != castValue) {
				valueChanged = true;

				m_Value = castValue;
			}

			// Raised at most once per call, whether the attributes, the value or both changed;
			// initOnly is passed on to the base notification.
			if (valueChanged) {
				this.LaunchDPPropertyChanged_MustBeCalledUnderSyncLockForDPPropertyAccess(initOnly);
			}
		}

		protected override object GetValue_AlreadyLockedBySyncLockForDPPropertyAccess() {
			return m_Value;
		}

		#endregion

		#region DP Property start/stop

		public override void Start(RunCommand runCommand, Shared.Plugins.IServerEnvironment serverEnvironment, Shared.Runtime.ILocalRunServices localRunServices) {
			// Stored before the client check, so the field is set even when Start then throws.
			this.m_LocalRunServices = localRunServices;

			if (serverEnvironment == null) {
				throw new ApplicationException("Cannot start project on a client.");
			}

			// The lookup and registration happen only when RunCommand.Run is among the set bits;
			// for other commands Start only stores the services.
			if ((runCommand & RunCommand.Run) == RunCommand.Run) {
				AlarmServerInfrastructure infrastructure = AlarmServerInfrastructure.GetAlarmServerInfrastructureFromKernelVolatileStorage(serverEnvironment);

				// A null infrastructure aborts Start with an exception rather than letting the
				// property run unregistered.
				if (infrastructure != null) {
					infrastructure.RegisterProperty(this, localRunServices);
				} else {
					throw new ApplicationException("AlarmServerSettings.Start() - infrastructure cannot be null");
				}
			}
		}

		public override void Stop(Shared.Plugins.IServerEnvironment serverEnvironment, Shared.Runtime.ILocalRunServices localRunServices) {
			if (serverEnvironment == null) {throw new ApplicationException("Cannot stop project on a client.");}

			// Unlike Start, Stop does not look at a run command. It always looks up the
			// infrastructure and unregisters, and it leaves m_LocalRunServices as it was.
			AlarmServerInfrastructure infrastructure = AlarmServerInfrastructure.GetAlarmServerInfrastructureFromKernelVolatileStorage(serverEnvironment);

			if (infrastructure != null) {
				infrastructure.UnregisterProperty(this, localRunServices);
			} else {
				throw new ApplicationException("AlarmServerSettings.Stop() - infrastructure cannot be null");
			}
		}

		#endregion


		#region IRalrovoSerializable sub-class codec implementation
		public override string DefaultName {
			get { return "alrServSettingsValueProp"; }
		}

		/// <summary>
		/// Base content is read before "v", the same order in which WriteContent writes them.
		/// </summary>
		protected override void ReadContent_AlreadyLockedBySyncLockForDPPropertyAccess(IReader reader) {
			base.ReadContent_AlreadyLockedBySyncLockForDPPropertyAccess(reader);

			m_Value = reader.ReadObject<AlarmServerSettingsValue>(BasicDPPropertiesPlugin.Namespaces.Props, "v");
		}

		protected override void WriteContent_AlreadyLockedBySyncLockForDPPropertyAccess(IWriter writer) {
			base.WriteContent_AlreadyLockedBySyncLockForDPPropertyAccess(writer);

			writer.WriteObject(BasicDPPropertiesPlugin.Namespaces.Props, "v", m_Value);
		}
		#endregion

		public override string ToString() {
			// Formats only the Id of the held settings, e.g. "Id: 5" for a value whose Id is 5.
			return string.Format("Id: {0}", this.m_Value.Id);
		}
	}
}
