using System;
using System.Linq;
using System.Threading;

using RALROVO.Core.Persistence.Serialization;

using RALROVO.SCADA.Shared;
using RALROVO.SCADA.Shared.Data;
using RALROVO.SCADA.Shared.History;
using RALROVO.SCADA.Shared.Runtime;
using RALROVO.SCADA.Shared.Plugins;

using RALROVO.JalmeDor.RT2Com.Shared;

namespace RALROVO.SCADA.Data.CommunicationDPPropertiesRT2
{
	/// <summary>
	/// RT2 communique based communication DP property generic base class.
	/// </summary>
	public abstract class Rt2CommunicationValueProperty: 
		DPValueProperty, 
		IConversionContext 
	{
		#region Enums
		/// <summary>
		/// UTC passes device times through with only their kind changed; Local converts between
		/// project local time and UTC.
		/// </summary>
		public enum DateTimeKindTreatment { UTC, Local }
		/// <summary>
		/// Write cycle: WriteRequest when a value is queued, WaitingForRead after the device
		/// confirms the write, and Nothing after the next valid read or a non-changing set.
		/// </summary>
		private enum WriteRequestPhase { Nothing, WriteRequest, WaitingForRead };
		#endregion Enums

		#region Constructors
		public Rt2CommunicationValueProperty(string name, string unit, DataPoint parentDataPoint)
			: this(name, unit, parentDataPoint, DateTimeKindTreatment.UTC)
		{
		}
		public Rt2CommunicationValueProperty(string name, string unit, DataPoint parentDataPoint, DateTimeKindTreatment dateTimeTreatment)
			: base(name, unit, parentDataPoint) 
		{
			m_DateTimeTreatment = dateTimeTreatment;
		}
		#endregion Constructors

		#region Fields
		/// <summary> Indicates a write operation request from the outside of the DP property. </summary>
		private int m_WriteRequestPhase_ReqPropertyLock = (int)WriteRequestPhase.Nothing;

		/// <summary> Read element that may be used for updatin the property. </summary>
		private ReadElement m_ReadElement;
		/// <summary> Write element that may be used for updatin the property. </summary>
		private WriteElement m_WriteElement;

		/// <summary> Datetime treatment (general state). </summary>
		private DateTimeKindTreatment m_DateTimeTreatment;

		/// <summary> Specifies delay of repoting COMM errors. </summary>
		private CommErrorDelay m_CommErrorDelay;

		/// <summary> Holds time of last read after write operation. </summary>
		private DateTime m_LastReadAfterWrite_ReqPropertyLock = DateTime.MinValue;
		#endregion Fields

		#region Public properties
		/// <summary>
		/// Read element that may be used for updatin the property.
		/// </summary>
		public ReadElement ReadElement { get { return m_ReadElement; } set { m_ReadElement = value; } }
		/// <summary>
		/// Write element that may be used for updatin the property.
		/// </summary>
		public WriteElement WriteElement { get { return m_WriteElement; } set { m_WriteElement = value; } }

		/// <summary>
		/// Datetime treatment (general state).
		/// </summary>
		public DateTimeKindTreatment DateTimeTreatment { get { return m_DateTimeTreatment; } set { m_DateTimeTreatment = value; } }

		/// <summary> Specifies delay of repoting COMM errors. </summary>
		public CommErrorDelay CommErrorDelay { get { return m_CommErrorDelay; } set { m_CommErrorDelay = value; } }

		/// <summary> Indicates whether the property is a server property. </summary>
		public override bool IsServerProperty { get { return false; } }
		#endregion Public properties

		#region Private methods
		/// <summary>
		/// Null values are not written to history at all.
		/// </summary>
		protected override Action<RALROVO.Core.Persistence.Serialization.IWriter, object> GetHistoryValueWriter() {
			return (writer, value) => {
				if(value != null) {
					writer.WriteValueAsElement<object>(PropertiesLibrary.CommunicationPropertiesXmlNamespace, "v", value);
				}
			};
		}

		/// <summary>
		/// Creates custom instance of the pending action manager (may return null).
		/// </summary>
		/// <param name="rereadLimit">Gets the approximate actual propert time stamp (notion for specific properties, but always UTC time).</param>
		/// <returns>New instance of the pending action manager (to be specified only if pending action shall be used; null otherwise).</returns>
		public override IPendingActionManager CreatePendingActionManager(DateTime rereadLimit) {
			// The reread manager polls the time of the last read after a write, read under the
			// data point lock when there is one, and waits from rereadLimit up to one minute past
			// it.
			return new PropertyRereadPendingActionManager(
				() => {
					if (m_ParentDataPoint != null) {
						lock (m_ParentDataPoint.SyncLockForDPPropertyAccess_ForInternalUseOfProperties) {
							return m_LastReadAfterWrite_ReqPropertyLock;
						}
					}
					else {
						return m_LastReadAfterWrite_ReqPropertyLock;
					}
				}, 
				RereadPendingActionStates.WaitingForSuccessfullRead,
				rereadLimit, 
				rereadLimit.AddMinutes(1));
		}

		#region For Write code
		/// <summary>
		/// Assigns new value to the DataPoint property and computes status of the property change.
		/// </summary>
		/// <param name="newValue">New value which will be assigned into the property (or compared to the value in the property).</param>
		/// <param name="setBackingField">Indicating whether the item value shall be really assigned.</param>
		/// <returns>true whether the property has been changed.</returns>
		/// <remarks>SyncLockForDPPropertyAccess shall be issued by the caller of this method.</remarks>
		protected abstract bool SetValuesAndIndicateChange_AlreadyLockedBySyncLockForDPPropertyAccess(Object newValue, bool setBackingField);

		/// <summary> Overriden method for settint of general value. </summary>
		/// <param name="value">New value to be set. </param>
		/// <param name="attributes">value Property attributes.</param>
		/// <param name="initOnly">Indicates whether the set is - from the point of view of the DP property - one-time only set (e.g. by initializing the property). In this case, the property CANNOT show difference of 'WaitForResponse'.</param>
		protected override void SetValue_AlreadyLockedBySyncLockForDPPropertyAccess(object value, ValuePropertyAttributes attributes, bool initOnly) {
			CheckSetValue(value);

			// Value is being set...
			bool retValue = m_ValueAttributes_UseSetAndIndicateChangeForSets.SetAndIndicateChange(attributes);
			// When initOnly is false, the backing field is only compared here and not assigned;
			// the value shown changes only once the device is read back.
			bool valChanged = SetValuesAndIndicateChange_AlreadyLockedBySyncLockForDPPropertyAccess(value, initOnly);
			// A non-short-circuit AND is used, so the change check above always runs.
			if (!initOnly & valChanged) {
				retValue = true;
				m_WriteRequestPhase_ReqPropertyLock = (int)WriteRequestPhase.WriteRequest;

				// Must be 'Kindised' once again - to ensure when is succesfully kidinized, the value is true.
				if (value is DateTime) {
					switch (m_DateTimeTreatment) {
						case DateTimeKindTreatment.UTC: value = DateTime.SpecifyKind((DateTime)value, DateTimeKind.Utc); break;
						case DateTimeKindTreatment.Local: value = GetLocalTimeFromUtc((DateTime)value); break;
					}
				}

				// Throws if no write element is configured and the value changes.
				m_WriteElement.QueueWriteElement(this, value);
			}
			else {
				m_WriteRequestPhase_ReqPropertyLock = (int)WriteRequestPhase.Nothing;
				// A set that does not change the value ends any pending write cycle at once, as
				// though the read-back had already happened.
				m_LastReadAfterWrite_ReqPropertyLock = DateTime.UtcNow;
			}

			if (retValue) {
				LaunchDPPropertyChanged_MustBeCalledUnderSyncLockForDPPropertyAccess(initOnly);
			}
		}
		#endregion For Write code

		#region For Read code
		/// <summary>	Read element update callback. </summary>
		/// <param name="readElement">Read element that has been updated.</param>
		/// <param name="commError">Indicates a communication error.</param>
		protected void UpdateCallback(ReadElement readElement, bool commError) {

			// The read is always taken as the first supported get type.
			GetValueItem getValue = readElement.GetValue_ShouldBeCalledFromUpdateCallback(this, SupportedGetTypes[0]);

			// Compute ComError.
			if (!commError) commError = getValue.ComError;

			// CommErrorDelay may hide a comm error until the configured delay has passed, so short
			// dropouts do not report NotConnected.
			if (m_CommErrorDelay != null) {
				commError = m_CommErrorDelay.GetCommError(DateTime.UtcNow, commError);
			}
			// Compute quality.
			ValuePropertyQuality quality;
			if (commError) {
				quality = ValuePropertyQuality.NotConnected;
			}
			else {
				quality = getValue.ValidValue ? ValuePropertyQuality.Good : ValuePropertyQuality.UncertainPropertyInvalid;
			}

			// Assign the values.
			if (m_ParentDataPoint != null) {
				lock (m_ParentDataPoint.SyncLockForDPPropertyAccess_ForInternalUseOfProperties) {
					bool retValue = false;
					// An invalid read keeps the old value and timestamp and updates only the
					// quality.
					if (getValue.ValidValue) {
						retValue = m_ValueAttributes_UseSetAndIndicateChangeForSets.SetAndIndicateChange(new ValuePropertyAttributes(getValue.Timestamp, quality));
						
						// The first valid read after a confirmed write closes the write cycle and
						// records its time for the reread manager.
						if (m_WriteRequestPhase_ReqPropertyLock == (int)WriteRequestPhase.WaitingForRead) {
							m_WriteRequestPhase_ReqPropertyLock = (int)WriteRequestPhase.Nothing;
							m_LastReadAfterWrite_ReqPropertyLock = DateTime.UtcNow;
						}

						// Consider translating into UTC...
						object val = getValue.Value;
						if (val is DateTime) {
							switch (m_DateTimeTreatment) {
								case DateTimeKindTreatment.UTC: val = DateTime.SpecifyKind((DateTime)val, DateTimeKind.Utc); break;
								// The kind is cleared first so the project conversion treats the
								// device time as local wall time.
								case DateTimeKindTreatment.Local: val = GetUtcTimeFromLocal(DateTime.SpecifyKind((DateTime)val, DateTimeKind.Unspecified)); break;
							}
						}
						retValue |= SetValuesAndIndicateChange_AlreadyLockedBySyncLockForDPPropertyAccess(val, true);
					}
					else {
						retValue = m_ValueAttributes_UseSetAndIndicateChangeForSets.SetAndIndicateChange(new ValuePropertyAttributes(m_ValueAttributes_UseSetAndIndicateChangeForSets.TimeStamp, quality));
					}

					if (retValue) {
						LaunchDPPropertyChanged_MustBeCalledUnderSyncLockForDPPropertyAccess(false);
					}
				}
			}
		}
		/// <summary>
		/// Signals a request for priority throughput (may only provide useful behavior while in real-time).
		/// </summary>
		public override void PriorityRefreshSignalled()
		{
			if (m_ReadElement != null)
			{
				m_ReadElement.PriorityRefreshSignalled();
			}
		}
		#endregion For Read code
		#endregion Private methods

		#region Overrriden members
		#region DPProperty general
		/// <summary>
		/// Reads the DP property content.
		/// </summary>
		/// <param name="reader">Reader used for reading content of the DP property.</param>
		/// <remarks>SyncLockForDPPropertyAccess shall be issued by the caller of this method.</remarks>
		protected override void ReadContent_AlreadyLockedBySyncLockForDPPropertyAccess(IReader reader) {
			base.ReadContent_AlreadyLockedBySyncLockForDPPropertyAccess(reader);

			m_ReadElement = reader.ReadAbstractObject(PropertiesLibrary.CommunicationPropertiesXmlNamespace, "r") as ReadElement;
			m_WriteElement = reader.ReadAbstractObject(PropertiesLibrary.CommunicationPropertiesXmlNamespace, "w") as WriteElement;
			// A missing attribute defaults to UTC.
			m_DateTimeTreatment = reader.ReadValueAsAttribute<DateTimeKindTreatment>(PropertiesLibrary.CommunicationPropertiesXmlNamespace, "dateTimeKind", DateTimeKindTreatment.UTC);

			TimeSpan commErrorDelay = reader.ReadValueAsAttribute(PropertiesLibrary.CommunicationPropertiesXmlNamespace, "commErrDelay", TimeSpan.Zero);
			// A zero or negative delay means no delay object, so comm errors are reported at once.
			if (commErrorDelay > TimeSpan.Zero) {
				m_CommErrorDelay = new CommErrorDelay(commErrorDelay);
			}
			else {
				m_CommErrorDelay = null;
			}
		}

		/// <summary>
		/// Writes the DP property content (attributes are allowed to be written too, but only content system shall be used for serialization).
		/// </summary>
		/// <param name="writer">Writer used for writing content of the DP property.</param>
		/// <remarks>SyncLockForDPPropertyAccess shall be issued by the caller of this method.</remarks>
		protected override void WriteContent_AlreadyLockedBySyncLockForDPPropertyAccess(IWriter writer) {
			base.WriteContent_AlreadyLockedBySyncLockForDPPropertyAccess(writer);

			SerializationParameters sp = writer.SerializationParameters;
			// With SerOnlyValues set, configuration is left out and only the base content and
			// value are written.
			if (sp == null || !sp.GetData<bool>("SerOnlyValues", false)) {
				writer.WriteValueAsAttribute(PropertiesLibrary.CommunicationPropertiesXmlNamespace, "dateTimeKind", m_DateTimeTreatment);
				if (m_ReadElement != null) { writer.WriteAbstractObject(PropertiesLibrary.CommunicationPropertiesXmlNamespace, "r", m_ReadElement); }
				if (m_WriteElement != null) { writer.WriteAbstractObject(PropertiesLibrary.CommunicationPropertiesXmlNamespace, "w", m_WriteElement); }

				if (m_CommErrorDelay != null) {
					if (m_CommErrorDelay.Delay > TimeSpan.Zero) {
						writer.WriteValueAsAttribute(PropertiesLibrary.CommunicationPropertiesXmlNamespace, "commErrDelay", m_CommErrorDelay.Delay, TimeSpan.Zero);
					}
				}
			}
		}
		
		/// <summary>
		/// Overriden from the base class 'DPProperty'.
		/// </summary>
		/// <param name="runCommand">Reason of start.</param>
		/// <param name="serverEnvironment">Allows for communication with other system parts, etc.</param>
		/// <param name="localRunServices">Allows for interaction with local run services (such as messaging).</param>
		public override void Start(RunCommand runCommand, IServerEnvironment serverEnvironment, ILocalRunServices localRunServices) {

			if (serverEnvironment != null) {

				// All this should be run only in the real-time phase...
				if ((runCommand & RunCommand.RunRealTime) == RunCommand.RunRealTime) {

					// Read element preparation 
					if (m_ReadElement != null) {
						m_ReadElement.SetUpdateCallback(this.UpdateCallback);
					}

					// Write element preparation
					if (m_WriteElement != null) {
						m_WriteElement.SetupOnWrittenToDeviceCallback(m_WriteElement_OnWrittenToDevice);
					}
				}
			}
			else {
				throw new ApplicationException("Cannot start project on a client.");
			}
		}

		/// <summary>
		/// This callback function is called immediatelly after the device has been written to. Do not perform any heavy work here!!
		/// </summary>
		private void m_WriteElement_OnWrittenToDevice() {
			// Moves the state to WaitingForRead only from WriteRequest, so a read that already
			// reset the state is not undone. It runs without the data point lock, hence the atomic
			// swap.
			Interlocked.CompareExchange(ref m_WriteRequestPhase_ReqPropertyLock, (int)WriteRequestPhase.WaitingForRead, (int)WriteRequestPhase.WriteRequest);
		}

		/// <summary>
		/// Overriden from the base class 'DPProperty'.
		/// </summary>
		/// <param name="serverEnvironment">Allows for communication with other system parts (e.g. history in case of history stop), etc.</param>
		/// <param name="localRunServices">Allows for interaction with local run services (such as messaging).</param>
		public override void Stop(IServerEnvironment serverEnvironment, ILocalRunServices localRunServices) {
			
			if (serverEnvironment != null) {

				// Read element release
				if (m_ReadElement != null) {
					// Unbinding callbacks prevents updates from reaching a stopped property.
					m_ReadElement.SetUpdateCallback(null);
				}

				// Write element release
				if (m_WriteElement != null) {
					m_WriteElement.SetupOnWrittenToDeviceCallback(null);
				}
			}
			else {
				throw new ApplicationException("Cannot start project on a client.");
			}
		}

		public virtual DateTime GetLocalTimeFromUtc(DateTime utc) {
			if (this.m_ParentDataPoint != null && m_ParentDataPoint.ParentProject != null) {
				return m_ParentDataPoint.ParentProject.GetProjectLocalTimeFromUtcTime(utc);
			}
			else {
				// Without a project, no conversion is done and the value is only relabelled as
				// UTC; GetUtcTimeFromLocal below does the same.
				return DateTime.SpecifyKind(utc, DateTimeKind.Utc);
			}
		}
		public virtual DateTime GetUtcTimeFromLocal(DateTime local) {
			if (this.m_ParentDataPoint != null && m_ParentDataPoint.ParentProject != null) {
				return m_ParentDataPoint.ParentProject.GetUtcTimeFromProjectLocalTime(local);
			}
			else {
				return DateTime.SpecifyKind(local, DateTimeKind.Utc);
			}
		}
		#endregion DPProperty general
		#endregion Overrriden members
	}
}
