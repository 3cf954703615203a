/*
 * Base class for data point properties whose value comes from and goes to a device through a
 * ReadElement and WriteElement, with derived classes supplying only the typed backing field. Reads
 * arrive through Update, which derives a quality, converts DateTime values to UTC and stores the
 * value under the parent data point's property lock; user writes go through SetValue, which queues
 * the value on the WriteElement without storing it. A phase field follows each write from request,
 * through WrittenToDevice, to the read that confirms it, and the time of that read feeds the
 * pending-action manager. Start and Stop register and clear sinks on both elements, and
 * ReadContent/WriteContent persist element configuration, DateTime treatment and error delay.
 */
using System;

using RALROVO.JalmeDor.RT2Com.Shared;
using RALROVO.SCADA.Shared.Data;
using RALROVO.SCADA.Shared.History;
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SCADA.Data.CommunicationDPPropertiesRT2
{
    public abstract class Rt2CommunicationValueProperty
        : DPValueProperty, IConversionContext, IDataPointSink
    {
        /// <summary>
        /// Holds a WriteRequestPhase as an int so WrittenToDevice can change it with
        /// Interlocked.CompareExchange; other changes happen under the property lock.
        /// </summary>
        private int m_WriteRequestPhase_ReqPropertyLock = (int)WriteRequestPhase.Nothing;
        /// <summary>
        /// UTC time of the last read that confirmed a write, or of a set that needed no write;
        /// MinValue until the first one.
        /// </summary>
        private DateTime m_LastReadAfterWrite_ReqPropertyLock = DateTime.MinValue;
        private ReadElement m_ReadElement;
        private WriteElement m_WriteElement;
        private DateTimeKindTreatment m_DateTimeTreatment;
        /// <summary>
        /// Null when no positive delay is configured, in which case the communication error flag
        /// passes through Update unchanged.
        /// </summary>
        private CommErrorDelay m_CommErrorDelay;

        /// <summary>
        /// Says how the device represents DateTime values: UTC values are only relabelled, Local
        /// values are converted through the project's time conversion.
        /// </summary>
        public enum DateTimeKindTreatment
        {
            UTC,
            Local
        }

        /// <summary>
        /// Nothing goes to WriteRequest on a changing user set, to WaitingForRead once
        /// WrittenToDevice is called, and back to Nothing on the next valid read.
        /// </summary>
        private enum WriteRequestPhase
        {
            Nothing,
            WriteRequest,
            WaitingForRead
        }


        /// <summary>
        /// Derived classes compare newValue with their field, store it only when setBackingField is
        /// true, and return whether it differs.
        /// </summary>
        protected abstract bool SetValuesAndIndicateChange_AlreadyLockedBySyncLockForDPPropertyAccess(object newValue, bool setBackingField);

        public ReadElement ReadElement
        {
            get { return m_ReadElement; }
            set { m_ReadElement = value; }
        }

        public WriteElement WriteElement
        {
            get { return m_WriteElement; }
            set { m_WriteElement = value; }
        }

        public DateTimeKindTreatment DateTimeTreatment
        {
            get { return m_DateTimeTreatment; }
            set { m_DateTimeTreatment = value; }
        }

        public CommErrorDelay CommErrorDelay
        {
            get { return m_CommErrorDelay; }
            set { m_CommErrorDelay = value; }
        }

        protected override Action<IWriter, object> GetHistoryValueWriter()
        {
            return delegate(IWriter writer, object value)
            {
                // Null history values produce no element at all.
                if (value == null) return;

                writer.WriteValueAsElement("http://dev.vendor.example/scada/comm-props", "v", value);
            };
        }

        public override IPendingActionManager CreatePendingActionManager(DateTime rereadLimit)
        {
            // The delegate reports the last confirming read time, taking the property lock when a
            // parent exists; 2 is the integer value of WriteRequestPhase.WaitingForRead, and the
            // last argument is one minute after rereadLimit.
            return new PropertyRereadPendingActionManager(
                delegate()
                {
                    DateTime dt;
                    if (m_ParentDataPoint != null)
                    {
                        lock (m_ParentDataPoint.SyncLockForDPPropertyAccess_ForInternalUseOfProperties)
                        {
                            dt = m_LastReadAfterWrite_ReqPropertyLock;
                        }
                    }
                    else
                    {
                        return m_LastReadAfterWrite_ReqPropertyLock;
                    }
                    return dt;
                }, 2 /*WriteRequestPhase.WaitingForRead*/, rereadLimit, rereadLimit.AddMinutes(1) /*Per request only allow max 1 minute retries from the original modification.*/);
        }

        public Rt2CommunicationValueProperty(string name, string unit, DataPoint parentDataPoint)
            : this(name, unit, parentDataPoint, DateTimeKindTreatment.UTC)
        { }

        public Rt2CommunicationValueProperty(string name, string unit, DataPoint parentDataPoint, DateTimeKindTreatment dateTimeTreatment)
            : base(name, unit, parentDataPoint)
        {
            m_DateTimeTreatment = dateTimeTreatment;
        }

        public override bool IsServerProperty { get { return false; } }

        public override bool IsDefinitionProperty { get { return false; } }

        public void Update(ReadElement readElement, bool commError)
        {
            // Blocked data points ignore device reads entirely, so neither value nor quality
            // changes.
            if (CommunicationAllowed())
            {
                // The value is fetched before the lock is taken, as the first supported get type
                // of the concrete class.
                GetValueItem valueItem = readElement.GetValue_ShouldBeCalledFromUpdateCallback(this, SupportedGetTypes[0]);

                if (!commError)
                {
                    commError = valueItem.ComError;
                }

                // The flag is passed through CommErrorDelay together with the current UTC time,
                // and its result becomes the effective error state.
                if (m_CommErrorDelay != null)
                {
                    commError = m_CommErrorDelay.GetCommError(DateTime.UtcNow, commError);
                }

                ValuePropertyQuality quality;
                // CommError takes precedence; otherwise a valid value gives Good and an invalid
                // one Bad.
                if (commError)
                    quality = ValuePropertyQuality.CommError;
                else
                {
                    if (valueItem.ValidValue)
                        quality = ValuePropertyQuality.Good;
                    else
                        quality = ValuePropertyQuality.Bad;
                }

                lock (m_ParentDataPoint.SyncLockForDPPropertyAccess_ForInternalUseOfProperties)
                {
                    bool valuesChanged = false;

                    if (valueItem.ValidValue && !commError)
                    {
                        // Unlike all other DaPropertyBase classes, we need an unconditional call to SetTimestampAndQualityAndIndicateChange()
                        // because while repeatedly connection errors, we do not set the value of the inheriting DaPropertyBase class, and,
                        // consequently, duration between changes is not accumulated. Also it is possible that the item returns
                        // bad quality while configured path does not exist, and this state lasts several hours, for example. 
                        valuesChanged = m_ValueAttributes_UseSetAndIndicateChangeForSets.SetAndIndicateChange(new ValuePropertyAttributes(valueItem.Timestamp, quality), false);

                        // A valid read while WaitingForRead closes the write cycle and stamps the
                        // time seen by the pending-action manager; reads in other phases leave the
                        // phase as it is.
                        if (m_WriteRequestPhase_ReqPropertyLock == (int)WriteRequestPhase.WaitingForRead)
                        {
                            m_WriteRequestPhase_ReqPropertyLock = (int)WriteRequestPhase.Nothing;
                            m_LastReadAfterWrite_ReqPropertyLock = DateTime.UtcNow;
                        }

                        object utcBasedValue = valueItem.Value;
                        if (utcBasedValue is DateTime)
                        {
                            // Device DateTimes are normalised to UTC: with Local treatment 08:00
                            // becomes the project's UTC equivalent, with UTC treatment 08:00 stays
                            // and only its kind is set.
                            switch (m_DateTimeTreatment)
                            {
                                case DateTimeKindTreatment.UTC:
                                    utcBasedValue = DateTime.SpecifyKind((DateTime)utcBasedValue, DateTimeKind.Utc);
                                    break;

                                case DateTimeKindTreatment.Local:
                                    utcBasedValue = GetUtcTimeFromLocal(DateTime.SpecifyKind((DateTime)utcBasedValue, DateTimeKind.Unspecified));
                                    break;
                            }
                        }

                        // Here setBackingField is true, so device reads always update the field;
                        // the OR keeps an attribute change even when the value is unchanged.
                        valuesChanged |= SetValuesAndIndicateChange_AlreadyLockedBySyncLockForDPPropertyAccess(utcBasedValue, true);
                    }
                    else
                    {
                        // An invalid read or a communication error keeps the last value and timestamp and updates only the
                        // quality.
                        valuesChanged = m_ValueAttributes_UseSetAndIndicateChangeForSets.SetAndIndicateChange(new ValuePropertyAttributes(m_ValueAttributes_UseSetAndIndicateChangeForSets.TimeStamp, quality), false);
                    }

                    // One change event per update covers attribute and value changes together.
                    if (valuesChanged)
                    {
                        LaunchDPPropertyChanged_MustBeCalledUnderSyncLockForDPPropertyAccess(false);
                    }
                }
            }
        }

        public bool CommunicationAllowed()
        {
            // A missing parent or block counts as allowed; only the two function-block states stop
            // communication.
            if (m_ParentDataPoint != null)
            {
                lock (m_ParentDataPoint.SyncLockForAlarmAndBlockAccess_ForInternalUseOfDataPoints)
                {
                    Block block = m_ParentDataPoint.Block;
                    BlockState? blockState = (block == null) ? null : (BlockState?)block.BlockStatus_ReqSyncLockForAlarmAndBlockLock.State;

                    if (blockState.HasValue)
                    {
                        switch (blockState.Value)
                        {
                            case BlockState.PermanentFunctionBlock:
                            case BlockState.ConditionalFunctionBlock:
                                return false;
                        }
                    }
                    return true;
                }
            }
            return true;
        }

        public override void PriorityRefreshSignalled()
        {
            if (m_ReadElement != null)
            {
                m_ReadElement.PriorityRefreshSignalled();
            }
        }

        protected override void SetValue_AlreadyLockedBySyncLockForDPPropertyAccess(object value, ValuePropertyAttributes attributes, bool initOnly)
        {
            CheckSetValue(value);
            
            // Attributes are stored at once, but the value is stored only when initOnly is true; a
            // normal set leaves the field alone so the later device read supplies it.
            bool valuesChanged = m_ValueAttributes_UseSetAndIndicateChangeForSets.SetAndIndicateChange(attributes, true);
            bool valueChanged = SetValuesAndIndicateChange_AlreadyLockedBySyncLockForDPPropertyAccess(value, initOnly);

            // A real user change forces the change flag so the event fires, starts a write cycle
            // and queues the value.
            if (!initOnly && (valuesChanged || valueChanged))
            {
                valuesChanged = true;

                m_WriteRequestPhase_ReqPropertyLock = (int)WriteRequestPhase.WriteRequest;

                // The inverse of Update: UTC treatment only sets the kind, Local treatment
                // converts to project local time before the value goes to the device.
                if (value is DateTime)
                {
                    switch (m_DateTimeTreatment)
                    {
                        case DateTimeKindTreatment.UTC:
                            value = DateTime.SpecifyKind((DateTime)value, DateTimeKind.Utc);
                            break;

                        case DateTimeKindTreatment.Local:
                            value = GetLocalTimeFromUtc((DateTime)value);
                            break;
                    }
                }

                // The timestamp from the attributes travels with the queued value.
                m_WriteElement?.QueueWriteElement(this, value, attributes.TimeStamp);

                // Asks the read element for an early read so the written value comes back soon and
                // confirms the write.
                PriorityRefreshSignalled();
            }
            else
            {
                // An init or a set that changes nothing needs no write, so any open cycle is
                // closed and counted as confirmed now.
                m_WriteRequestPhase_ReqPropertyLock = (int)WriteRequestPhase.Nothing;
                m_LastReadAfterWrite_ReqPropertyLock = DateTime.UtcNow;
            }

            if (valuesChanged)
            {
                LaunchDPPropertyChanged_MustBeCalledUnderSyncLockForDPPropertyAccess(initOnly);
            }
        }

        protected override void ReadContent_AlreadyLockedBySyncLockForDPPropertyAccess(IReader reader)
        {
            base.ReadContent_AlreadyLockedBySyncLockForDPPropertyAccess(reader);

            m_ReadElement = reader.ReadAbstractObject("http://dev.vendor.example/scada/comm-props", "r") as ReadElement;
            m_WriteElement = reader.ReadAbstractObject("http://dev.vendor.example/scada/comm-props", "w") as WriteElement;
            // A missing dateTimeKind attribute means UTC.
            m_DateTimeTreatment = reader.ReadValueAsAttribute("http://dev.vendor.example/scada/comm-props", "dateTimeKind", DateTimeKindTreatment.UTC);

            TimeSpan commErrDelay = reader.ReadValueAsAttribute("http://dev.vendor.example/scada/comm-props", "commErrDelay", TimeSpan.Zero);
            // Zero, negative or missing delays disable the delay by leaving it null.
            if (commErrDelay > TimeSpan.Zero)
            {
                m_CommErrorDelay = new CommErrorDelay(commErrDelay);
            }
            else
            {
                m_CommErrorDelay = null;
            }
        }

        protected override void WriteContent_AlreadyLockedBySyncLockForDPPropertyAccess(IWriter writer)
        {
            base.WriteContent_AlreadyLockedBySyncLockForDPPropertyAccess(writer);

            SerializationParameters parameters = writer.SerializationParameters;
            // When the writer carries SerOnlyValues as true, only the base content and the derived
            // value are written, not this configuration.
            if (parameters == null || !parameters.GetData<bool>("SerOnlyValues", false))
            {
                writer.WriteValueAsAttribute("http://dev.vendor.example/scada/comm-props", "dateTimeKind", m_DateTimeTreatment);

                if (m_ReadElement != null)
                {
                    writer.WriteAbstractObject("http://dev.vendor.example/scada/comm-props", "r", m_ReadElement);
                }

                if (m_WriteElement != null)
                {
                    writer.WriteAbstractObject("http://dev.vendor.example/scada/comm-props", "w", m_WriteElement);
                }

                // Only positive delays are written, matching ReadContent, which treats absence as
                // no delay.
                if (m_CommErrorDelay != null && m_CommErrorDelay.Delay > TimeSpan.Zero)
                {
                    writer.WriteValueAsAttribute("http://dev.vendor.example/scada/comm-props", "commErrDelay", m_CommErrorDelay.Delay, default(TimeSpan));
                }
            }
        }

        public override void Start(RunCommand runCommand, RALROVO.SCADA.Shared.Plugins.IServerEnvironment serverEnvironment, RALROVO.SCADA.Shared.Runtime.ILocalRunServices localRunServices)
        {
            if (serverEnvironment != null)
            {
                // Sinks are registered only for a run command with the LocalStart flag set.
                if ((runCommand & RunCommand.LocalStart) == RunCommand.LocalStart)
                {
                    if (m_ReadElement != null)
                    {
                        m_ReadElement.AddDataPointSink(this);
                    }

                    if (m_WriteElement != null)
                    {
                        m_WriteElement.AddDataPointSink(this);
                    }
                }
            }
            else
            {
                throw new ApplicationException("Cannot start project on a client.");
            }
        }

        public void WrittenToDevice()
        {
            // Moves WriteRequest to WaitingForRead atomically; in any other phase the call does
            // nothing, so a late confirmation cannot reopen a closed cycle.
            System.Threading.Interlocked.CompareExchange(ref m_WriteRequestPhase_ReqPropertyLock, (int)WriteRequestPhase.WaitingForRead, (int)WriteRequestPhase.WriteRequest);
        }

        public override void Stop(RALROVO.SCADA.Shared.Plugins.IServerEnvironment serverEnvironment, RALROVO.SCADA.Shared.Runtime.ILocalRunServices localRunServices)
        {
            if (serverEnvironment != null)
            {
                if (m_ReadElement != null)
                {
                    m_ReadElement.ClearDataPointSinks();
                }

                if (m_WriteElement != null)
                {
                    m_WriteElement.ClearDataPointSinks();
                }
            }
            else
            {
                throw new ApplicationException("Cannot start project on a client.");
            }
        }

        /// <summary>
        /// Converts UTC to project time.
        /// </summary>
        public virtual DateTime GetLocalTimeFromUtc(DateTime utc)
        {
            // Without a parent or project the time is returned unconverted, only marked as UTC.
            return m_ParentDataPoint?.ParentProject?.GetProjectLocalTimeFromUtcTime(utc) ?? DateTime.SpecifyKind(utc, DateTimeKind.Utc);
        }

        /// <summary>
        /// Converts project time to UTC.
        /// </summary>
        public virtual DateTime GetUtcTimeFromLocal(DateTime local)
        {
            // Same fallback: the local time is returned unconverted and marked as UTC.
            return m_ParentDataPoint?.ParentProject?.GetUtcTimeFromProjectLocalTime(local) ?? DateTime.SpecifyKind(local, DateTimeKind.Utc);
        }
    }
}
