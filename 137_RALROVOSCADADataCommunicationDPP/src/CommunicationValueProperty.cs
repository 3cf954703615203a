/*
 * Base for data-point properties whose value is mirrored by a driver-side CommunicationVariable. A
 * SCADA-side write is checked, converted when it is a DateTime, and posted to the variable as a
 * request with setBackingField false, so storing the value is left to the next driver reading.
 * Readings arrive through the variable's OnValueSet event and are applied under the parent data
 * point's lock. A phase field follows a write until a reading confirms it, and that reading's time
 * feeds the pending-action manager. Start and Stop register the property with the kernel
 * infrastructure, and persistence adds the channel, date-time treatment and communication
 * parameters.
 */
using System;


using RALROVO.SCADA.Shared.Data;
using RALROVO.SCADA.Shared.Runtime;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using RALROVO.SCADA.Shared.Plugins;

using RALROVO.JalmeDor.RT2Com.Shared;
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SCADA.Data.CommunicationDPProperties
{
    public abstract class CommunicationValueProperty : DPValueProperty, IConversionContext
    {
        #region Private Fields

        /// <summary>
        /// Zero seconds, so a write's expiration equals its own timestamp and any later driver
        /// reading is already past the window. Example: a write at time T and a reading at T plus
        /// 20 ms give now &gt;= expiration, so the reading is accepted.
        /// </summary>
        static readonly TimeSpan m_VariableWriteAttemptTimeout = TimeSpan.FromSeconds(0); // the time after which the write request expires

        /// <summary>
        /// MinValue lets the first driver reading pass the expiration check.
        /// </summary>
        DateTime m_WriteAttemptExpiration = DateTime.MinValue; //defaults to 'expired'

        CommunicationVariable m_CommunicationVariable;

        string m_AssignedChannelName; //describes to which plugin the communication attribute is connected - if not present => not connected

        /// <summary>
        /// Holds a WriteRequestPhase as Int32 so that Interlocked.CompareExchange can change it;
        /// elsewhere it is read and set under the parent data point's lock.
        /// </summary>
        int m_WriteRequestPhase_ReqPropertyLock;
        /// <summary>
        /// Time of the latest reading that followed a write, or of a write that changed nothing;
        /// the pending-action manager receives it.
        /// </summary>
        DateTime m_LastReadAfterWrite_ReqPropertyLock = DateTime.MinValue;

        DateTimeKindTreatment m_DateTimeTreatment;

        #endregion

        #region Protected Methods

        /// <summary>
        /// Implementations report whether newValue differs from the stored value, and store it only
        /// when setBackingField is true.
        /// </summary>
        protected abstract bool SetValuesAndIndicateChange_AlreadyLockedBySyncLockForDPPropertyAccess(object newValue, bool setBackingField);

        /// <summary>
        /// Driver readings use this so that a value that already matches gets through before the
        /// write window ends.
        /// </summary>
        protected abstract bool ValuesEqual_AlreadyLockedBySyncLockForDPPropertyAccess(object value);

        #endregion

        #region Public Properties

        #region RALROVO.SCADA.Data.DataPointProperty Members

        public string AssignedChannelName { get { return m_AssignedChannelName; } set { m_AssignedChannelName = value; } }
        public CommunicationVariable CommVariable { get { return m_CommunicationVariable; } }

        public DateTimeKindTreatment DateTimeTreatment { get { return m_DateTimeTreatment; } set { m_DateTimeTreatment = value; } }

        #endregion

        #endregion

        #region Construction

        public CommunicationValueProperty(CommunicationVariable communicationVariable, string unit, DataPoint parentDataPoint) :
            this(communicationVariable, unit, parentDataPoint, CommunicationValueProperty.DateTimeKindTreatment.UTC)
        { }

        /// <summary>
        /// Subscribes to the variable's OnValueSet, so each value set on that variable reaches this
        /// property; the property name comes from the variable.
        /// </summary>
        public CommunicationValueProperty(CommunicationVariable communicationVariable, string unit, DataPoint parentDataPoint, DateTimeKindTreatment dateTimeTreatment) :
            base(communicationVariable.Name, unit, parentDataPoint)
        {
            m_CommunicationVariable = communicationVariable;
            m_CommunicationVariable.OnValueSet += new ValueSetDelegate(m_CommunicationVariable_OnValueSet);

            m_DateTimeTreatment = dateTimeTreatment;
        }

        public override bool IsServerProperty { get { return false; } } 
        public override bool IsDefinitionProperty { get { return false; } }
        public enum DateTimeKindTreatment { UTC, Local };

        #endregion


        /// <summary>
        /// Maps driver quality flags to property quality. Good becomes Good, and Bad and
        /// NotInitialized both become Bad; with none of them the result stays Unknown. Example:
        /// Good plus NotInitialized gives Good plus Bad. The driver timestamp is kept.
        /// </summary>
        internal static ValuePropertyAttributes GetAtrributesFromDriverAttributes(RuntimeValueAttributes attrs)
        {
            ValuePropertyQuality vpq = ValuePropertyQuality.Unknown;
            RALROVO.JalmeDor.SCADA.Runtime.Shared.Data.ValueQuality vq = attrs.Quality;

            if ((vq & RALROVO.JalmeDor.SCADA.Runtime.Shared.Data.ValueQuality.Good) == RALROVO.JalmeDor.SCADA.Runtime.Shared.Data.ValueQuality.Good)
                vpq = vpq | ValuePropertyQuality.Good;

            if ((vq & RALROVO.JalmeDor.SCADA.Runtime.Shared.Data.ValueQuality.Bad) == RALROVO.JalmeDor.SCADA.Runtime.Shared.Data.ValueQuality.Bad)
                vpq = vpq | ValuePropertyQuality.Bad;

            if ((vq & RALROVO.JalmeDor.SCADA.Runtime.Shared.Data.ValueQuality.NotInitialized) == RALROVO.JalmeDor.SCADA.Runtime.Shared.Data.ValueQuality.NotInitialized)
                vpq = vpq | ValuePropertyQuality.Bad;

            return new ValuePropertyAttributes(attrs.Time, vpq);
        }

        /// <summary>
        /// Request-side sets are ignored. Under UTC treatment a DateTime reading is only stamped as
        /// UTC; under Local it is taken as project-local time and converted to UTC. The result is
        /// applied while the parent data point's lock is held.
        /// </summary>
        private void m_CommunicationVariable_OnValueSet(CommunicationVariable comm_variable, ValueSelection value_type)
        {
            //only readings are interesting
            if (value_type == ValueSelection.Value)
            {
                RuntimeValueAttributes runtimeValueAttributes;
                object val = m_CommunicationVariable.GetValue(ValueSelection.Value, out runtimeValueAttributes, ValueTransformation.NondestructiveConversion);

                //if the data type is DateTime and the CommVariable is of type DateTimeCommunicationVariable fix the DateTimeKind
                if (val is DateTime && m_CommunicationVariable is DateTimeCommunicationVariable)
                {
                    //and transform the Value
                    switch (m_DateTimeTreatment)
                    {
                        case DateTimeKindTreatment.UTC:
                            val = DateTime.SpecifyKind((DateTime)val, DateTimeKind.Utc);
                            break;
                        case DateTimeKindTreatment.Local:
                            val = this.GetUtcTimeFromLocal(DateTime.SpecifyKind((DateTime)val, DateTimeKind.Unspecified));
                            break;
                    }
                }
                
                lock (this.m_ParentDataPoint.SyncLockForDPPropertyAccess_ForInternalUseOfProperties)
                {
                    SetValueFromDriver_AlreadyLockedBySyncLockForDPPropertyAccess(val, CommunicationValueProperty.GetAtrributesFromDriverAttributes(runtimeValueAttributes));
                }
            }
        }

        /// <summary>
        /// Atomically moves the phase from WriteRequest to WaitingForRead. In any other phase it
        /// does nothing, so only a write that is still pending can be confirmed.
        /// </summary>
        internal void SetWaitForReadStateIfNeeded()
        {
            System.Threading.Interlocked.CompareExchange(ref m_WriteRequestPhase_ReqPropertyLock, (Int32)WriteRequestPhase.WaitingForRead, (Int32)WriteRequestPhase.WriteRequest);
        }

        /// <summary>
        /// The first reading after WaitingForRead resets the phase and records its time. The
        /// reading is applied only if the write window has passed or it already equals the stored
        /// value; otherwise it is dropped so that it does not overwrite the written value.
        /// Attribute and value changes are combined, and the change event fires once if either one
        /// changed.
        /// </summary>
        private void SetValueFromDriver_AlreadyLockedBySyncLockForDPPropertyAccess(object value, ValuePropertyAttributes attributes)
        {
            DateTime now = DateTime.UtcNow;

            if (m_WriteRequestPhase_ReqPropertyLock == (Int32)WriteRequestPhase.WaitingForRead)
            {
                m_WriteRequestPhase_ReqPropertyLock = (Int32)WriteRequestPhase.Nothing;
                m_LastReadAfterWrite_ReqPropertyLock = now;
            }

            // if the request time has expired we shouldn't assume the slave state is current
            if ( (now >= m_WriteAttemptExpiration) ||
                 (this.ValuesEqual_AlreadyLockedBySyncLockForDPPropertyAccess(value)))
            {
                // Clearing the expiration lets every later reading through until the next write.
                m_WriteAttemptExpiration = DateTime.MinValue;
                bool changed = m_ValueAttributes_UseSetAndIndicateChangeForSets.SetAndIndicateChange(attributes);
                changed |= SetValuesAndIndicateChange_AlreadyLockedBySyncLockForDPPropertyAccess(value, true);

                if (changed)
                    this.LaunchDPPropertyChanged_MustBeCalledUnderSyncLockForDPPropertyAccess(false);
            }
            // otherwise do nothing and accept temporarily the written values
        }

        /// <summary>
        /// Does not call the base setter. The value change is computed with setBackingField equal
        /// to initOnly, so an initialising set stores the value directly, while a normal write only
        /// detects the change. Example: a normal write of a new value opens the window, sets
        /// WriteRequest and posts the value to the variable as a Request. An unchanged write, or
        /// any initOnly set, takes the else branch.
        /// </summary>
        protected override void SetValue_AlreadyLockedBySyncLockForDPPropertyAccess(object value, ValuePropertyAttributes attributes, bool initOnly)
        {
            base.CheckSetValue(value);

            bool changedByAttributes = m_ValueAttributes_UseSetAndIndicateChangeForSets.SetAndIndicateChange(attributes);
            bool changedByValue = SetValuesAndIndicateChange_AlreadyLockedBySyncLockForDPPropertyAccess(value, initOnly);

            if ((!initOnly) && (changedByValue || changedByAttributes))
            {
                this.m_WriteAttemptExpiration = DateTime.UtcNow + m_VariableWriteAttemptTimeout;

                // This is to make sure that if the write request is acknowledged with read, the value is
                // really from after the write.
                m_WriteRequestPhase_ReqPropertyLock = (Int32)WriteRequestPhase.WriteRequest;

                //wrong values in 'value' destroy value - need to be transformed for CommVariable
                if (value is DateTime && m_CommunicationVariable is DateTimeCommunicationVariable)
                {
                    // Under UTC treatment the value is only stamped as UTC; under Local it is
                    // converted from UTC to project-local time before it goes to the variable, the
                    // reverse of the reading path.
                    switch (m_DateTimeTreatment)
                    {
                        case DateTimeKindTreatment.UTC:
                            value = DateTime.SpecifyKind((DateTime)value, DateTimeKind.Utc);
                            break;
                        case DateTimeKindTreatment.Local:
                            value = this.GetLocalTimeFromUtc((DateTime)value);
                            break;
                    }
                }

                // We pass data to our internal communication variable by transformation, in this phase (done within kernel data modification) the IConversionContext can be referenced. 
                m_CommunicationVariable.SetValue(ValueSelection.Request, value, RuntimeValueAttributes.NowAndGood, ValueTransformation.TransformationToDestinationType);
                LaunchDPPropertyChanged_MustBeCalledUnderSyncLockForDPPropertyAccess(initOnly);
            }
            else
            {
                // There is nothing to confirm, so the phase is cleared and the time stamped; the
                // pending-action manager's timestamp moves forward as if a reading had followed.
                m_WriteRequestPhase_ReqPropertyLock = (Int32)WriteRequestPhase.Nothing;
                m_LastReadAfterWrite_ReqPropertyLock = DateTime.UtcNow;
            }
        }

        #region Same method as in CommunicationMethod

        /// <summary>
        /// Only a server-side run command registers the property with the kernel infrastructure;
        /// other run commands do nothing, and starting without a server environment throws.
        /// </summary>
        public override void Start(RunCommand runCommand, IServerEnvironment serverEnvironment, ILocalRunServices localRunServices)
        {
            if (serverEnvironment == null)
                throw new ApplicationException("Cannot start project on a client.");

            if ((runCommand & RunCommand.DataPointType_ScadaServer) == RunCommand.DataPointType_ScadaServer)
            {
                KernelCommunicationInfrastructure infr = KernelCommunicationInfrastructure.GetCommunicationInfrastructureFromKernelVolatileStorage(serverEnvironment);

                if (infr != null)
                    infr.RegisterProperty(this);
                else
                    throw new ApplicationException("CommunicationProperty.Start() - infrastructure cannot be null");
            }
        }

        /// <summary>
        /// Unregisters from the infrastructure. Unlike Start it does not check a run command, and
        /// it throws when there is no server environment or no infrastructure.
        /// </summary>
        public override void Stop(IServerEnvironment serverEnvironment, ILocalRunServices localRunServices)
        {
            if (serverEnvironment != null)
            {
                KernelCommunicationInfrastructure infr = KernelCommunicationInfrastructure.GetCommunicationInfrastructureFromKernelVolatileStorage(serverEnvironment);

                if (infr != null)
                    infr.UnregisterProperty(this);
                else
                    throw new ApplicationException("CommunicationProperty.Start() - infrastructure cannot be null");
            }
            else
                throw new ApplicationException("Cannto start project on client.");
        }

        #endregion


        /// <summary>
        /// Null history values are skipped; any other value is written as one element.
        /// </summary>
        protected override Action<IWriter, object> GetHistoryValueWriter()
        {
            return (writer, value) =>
            {
                if (value != null)
                    writer.WriteValueAsElement("http://dev.vendor.example/scada/comm-props", "v", value);
            };
        }

        #region Pending Action

        /// <summary>
        /// The supplied function reads the last read-after-write time under the parent data point's
        /// lock when a parent exists, the same lock that guards writes to that field.
        /// </summary>
        public override IPendingActionManager CreatePendingActionManager(DateTime rereadLimit)
        {
            return new PropertyRereadPendingActionManager(() =>
            {
                // The communication channel might provide to the property either a reading initiated by us or a spontaneous one it acquired from the end point 
                // (such a mechanism is employed on DB infrastructure). However, for the purposes of most implementations, we need no reading at all and thus we don't inspect the type of 
                // the message.

                if (m_ParentDataPoint != null)
                {
                    lock (m_ParentDataPoint.SyncLockForDPPropertyAccess_ForInternalUseOfProperties)
                        return m_LastReadAfterWrite_ReqPropertyLock;
                }
                else
                {
                    return m_LastReadAfterWrite_ReqPropertyLock;
                }
            }, 2, rereadLimit, rereadLimit.AddMinutes(1));
        }
        #endregion

        #region IConversionContext Members

        /// <summary>
        /// Without a parent project the time is only re-stamped as UTC, with no offset applied.
        /// </summary>
        public virtual DateTime GetLocalTimeFromUtc(DateTime utc)
        {
            if ((m_ParentDataPoint != null) && (m_ParentDataPoint.ParentProject != null))
                return m_ParentDataPoint.ParentProject.GetProjectLocalTimeFromUtcTime(utc);

            return DateTime.SpecifyKind(utc, DateTimeKind.Utc);
        }

        /// <summary>
        /// With no project the local value is stamped as UTC unchanged, so Local treatment then
        /// behaves like UTC treatment.
        /// </summary>
        public virtual DateTime GetUtcTimeFromLocal(DateTime local)
        {
            if ((m_ParentDataPoint != null) && (m_ParentDataPoint.ParentProject != null))
                return m_ParentDataPoint.ParentProject.GetUtcTimeFromProjectLocalTime(local);

            return DateTime.SpecifyKind(local, DateTimeKind.Utc);
        }

        #endregion

        enum WriteRequestPhase { Nothing, WriteRequest, WaitingForRead }

        /// <summary>
        /// A missing dateTimeKind attribute loads as Local, while the constructors default to UTC.
        /// </summary>
        protected override void ReadContent_AlreadyLockedBySyncLockForDPPropertyAccess(IReader reader)
        {
            base.ReadContent_AlreadyLockedBySyncLockForDPPropertyAccess(reader);
            this.m_AssignedChannelName = reader.ReadValueAsAttribute<string>("http://dev.vendor.example/scada/comm-props", "assignedChannel", string.Empty);
            this.m_DateTimeTreatment = reader.ReadValueAsAttribute<DateTimeKindTreatment>("http://dev.vendor.example/scada/comm-props", "dateTimeKind", DateTimeKindTreatment.Local);

            if (m_CommunicationVariable != null) // can be null (when serializing from client)
                this.m_CommunicationVariable.CommunicationParameters = reader.ReadAbstractObject("http://dev.vendor.example/scada/comm-props", "commParams")
                    as ICommunicationParameters;
        }

        protected override void WriteContent_AlreadyLockedBySyncLockForDPPropertyAccess(IWriter writer)
        {
            base.WriteContent_AlreadyLockedBySyncLockForDPPropertyAccess(writer);

            SerializationParameters serializationParameters = writer.SerializationParameters;
            // When the writer's parameters set SerOnlyValues to true, only the base content is
            // written and the channel, date-time treatment and communication parameters are left
            // out. The parameters are also skipped when there are none.
            if ((serializationParameters == null) || (serializationParameters.GetData("SerOnlyValues", false) == false))
            {
                writer.WriteValueAsAttribute<string>("http://dev.vendor.example/scada/comm-props", "assignedChannel", this.m_AssignedChannelName);
                writer.WriteValueAsAttribute<DateTimeKindTreatment>("http://dev.vendor.example/scada/comm-props", "dateTimeKind", this.m_DateTimeTreatment);
                if ((m_CommunicationVariable != null) && (m_CommunicationVariable.CommunicationParameters != null))
                {
                    // The cast requires the parameters to implement IRalrovoSerializable.
                    writer.WriteAbstractObject("http://dev.vendor.example/scada/comm-props", "commParams", (IRalrovoSerializable)m_CommunicationVariable.CommunicationParameters);
                }
            }
        }


    }
}
