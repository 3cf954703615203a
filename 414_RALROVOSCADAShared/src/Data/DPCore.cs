namespace RALROVO.SCADA.Shared.Data
{
    using RALROVO.Core.Access.Authentication;
    using RALROVO.Core.Extensibility;
    using RALROVO.Core.Persistence.Serialization;
    using RALROVO.SCADA.Shared.Events;
    using RALROVO.SCADA.Shared.History;
    using RALROVO.SCADA.Shared.Plugins;
    using RALROVO.SCADA.Shared.Runtime;
    using System;

    /// <summary>
    /// Abstract for core of <see cref="DataPoint"/>, contains main three methods. Also see links available.
    /// </summary>
    public abstract class DPCore : IRalrovoSerializable
    {
        #region Fields

        /// <summary>
        /// Always non-null after construction; the constructor rejects null.
        /// </summary>
        protected DataPoint m_ParentDataPoint;

        private bool m_ExecTransformationOnGetHistory;

        #endregion

        #region Methods

        /// <summary>
        /// Abstract method that is implemented differenly in different types of <see cref="DataPoint"/>s. Default properties determined by type of device that is to be represented (Current, Voltage etc.) are created here by 
        /// <see cref="DataPoint.CreateValuePropertyInDefaultManner(string, TranslatableString, TranslatableString, MergeChanges, MergeOperation, string, DPSourceAttribute, ValueTypeName, bool, EventRetentionLevel, ValuePropertyQuality, DoubleWithPrecision?, DoubleWithPrecision?, DoubleWithPrecision?, string)"/> and 
        /// <see cref="DataPoint.CreateActionPropertyInDefaultManner{PropertyType, ExecuteResult}(string, TranslatableString, TranslatableString, EventRetentionLevel, ExecuteResult, Action{int, INvmTyped, PrincipalBase, ExecuteResult})"/> methods. The Default properties can be custom responce of non <see cref="DCAlgorithm.Unknown"/> <see cref="DataPoint"/>s (<see cref="E3DcSource"/>
        /// or <see cref="LocalSource"/> to default values of. Other members will be set according to <see cref="PropertyTypeSelector"/> parameters. Defining Source Input Output COUNT in custom property types require using
        /// one or more attributes <see cref="PropertyDeviceIO"/> or <see cref="PropertyFakeIO"/> to tell server how many I/O channels are to be bound.
        /// </summary>
        /// <param name="propertySelection">User selection of creation of properties.</param>
        public abstract void CreateDefaultProperties(PropertyTypeSelector propertySelection);

        /// <summary>
        /// Method is called repeatedly many times per second. Returns <see cref="LocalRunResult"/> in either case of error/success dependent on <see cref="DCAlgorithm"/>. The programmer can call one or more utility methods in <see cref="Runtime.ILocalRunServices"/>.
        /// </summary>
        /// <param name="localRunServices">All utility methods available in MSS: set <see cref="Alarm"/> MSS raw scaled value, or set or get MSS state directly as one value, check <see cref="MssRawStateConsts"/> for list of all states; 
        /// check this for priority mode.. Check <see cref="IScadaLogger"/> for logging services.</param>
        public abstract LocalRunResult LocalRun(ILocalRunServices localRunServices);

        /// <summary>
        /// Called by server after <see cref="Project"/> has been successfully loaded.
        /// </summary>
        /// <param name="runCommand">Last <see cref="RunCommand"/> unless <see cref="RunCommand.Stop"/>.</param>
        /// <param name="serverEnvironment"><see cref="IServerEnvironment"/>.</param>
        public abstract bool Initialize(RunCommand runCommand, IServerEnvironment serverEnvironment);

        /// <summary>
        /// Default method called before start of cyclic run of device (<see cref="DPCore.LocalRun(ILocalRunServices)"/> of this <see cref="DataPoint"/> and its drivers (<see cref="DPDriver.Run(RunCommand, IDPEarlySyncEngine)"/>).
        /// </summary>
        /// <param name="runCommand">Last <see cref="RunCommand"/> unless <see cref="RunCommand.Stop"/>.</param>
        public virtual void Start(RunCommand runCommand)
        {
        }

        /// <summary>
        /// Default method called after cyclic run of device has been stopped: <see cref="RunCommand.Stop"/>.
        /// </summary>
        public virtual void Stop()
        {
        }

        /// <summary>
        /// Callback to notify <see cref="CoreT"/> that the user acknowledged <see cref="Alarm"/>.
        /// </summary>
        public virtual void OnAlarmAcknowledged()
        {
        }

        /// <summary>
        /// Callback to notify <see cref="CoreT"/> that the user reset <see cref="Alarm"/>.
        /// </summary>
        public virtual void OnAlarmReset()
        {
        }

        /// <summary>
        /// Method to execute actions requested by users either by API, or by means of scripts.
        /// </summary>
        /// <param name="action"><see cref="DPActionProperty"/>.</param>
        /// <param name="parameter">Action parameter.</param>
        /// <param name="principal">User/Account requesting action.</param>
        /// <param name="serverEnvironment"><see cref="IServerEnvironment"/>.</param>
        /// <param name="localRunServices"><see cref="ILocalRunServices"/>.</param>
        /// <returns>Action result.</returns>
        public virtual ExecuteActionResult ExecuteAction(DPActionProperty action, ActionParameterSerializationWrapper parameter, PrincipalBase principal, IServerEnvironment serverEnvironment, ILocalRunServices localRunServices)
        {
            return ExecuteActionResult.Nothing;
        }

        /// <summary>
        /// <returns>True in case of a <see cref="DataPointScript"/>, false otherwise.</returns>
        /// </summary>
        public virtual bool IsScript()
        {
            return false;
        }

        /// <summary>
        /// Method that can be called by <see cref="CoreT"/> when use of generic alarm is disable - instead, the code of device driver tests conditions for alarm of device. Handle <see cref="LocalRunResult.CommErrorOnOutputProperty"/> and calls 
        /// <see cref="RaiseOrCancelAlarm(ILocalRunServices, bool, bool, string, ValuePropertyAttributes)"/> and <see cref="ProcessGenericAlarms(ILocalRunServices)"/>.
        /// </summary>
        /// <param name="localRunServices"><see cref="ILocalRunServices"/>.</param>
        /// <param name="isAlarm">True if alarm condition is present, meaning should raise or keep KO alarm, false otherwise, meaning should cancel KO alarm.</param>
        /// <param name="checkGenericAlarm">True if generic alarms should be checked in no alarm condition, false otherwise.</param>
        /// <param name="alarmLogLine">Alarm log line to write along with other status if the method determines alarm status transition (T0 to T1 or T1 to T0).</param>
        /// <param name="sourcePropertyAttrs">Attributes of device io channels, to consider KO or not.</param>
        public virtual void RaiseOrCancelAlarm(ILocalRunServices localRunServices, bool isAlarm, bool checkGenericAlarm, string alarmLogLine, ValuePropertyAttributes sourcePropertyAttrs)
        {
            // Local variables
            string disable = String.Empty;

            // Check generic alarms has priority
            bool generic = checkGenericAlarm ? (m_ParentDataPoint.Alarm == null ? false : m_ParentDataPoint.Alarm.IsAnyGenericAlarmActive(m_ParentDataPoint, out disable)) : false;

            // No alarm condition
            bool rst = !generic && !isAlarm;

            // Don't raise alarm if io are KO
            isAlarm = isAlarm & sourcePropertyAttrs.Quality.HasFlag(ValuePropertyQuality.Good);
            
            // Generic alarms raise even when the channel quality is not Good. A device alarm needs
            // Good quality.
            if (isAlarm | generic)
            {
                // When raising only because of a generic alarm, the device log line is left out
                // and just the generic description is used.
                localRunServices.RaiseAlarm_WillLockSyncLockForAlarmAndBlockAccess(String.Format("{0}{1}{2}", isAlarm ? alarmLogLine : String.Empty, alarmLogLine?.Length > 0 && disable?.Length > 0 ? "; " : String.Empty, disable));
            }
            else if (rst)
            {
                // The cancel path uses "rst", computed before the quality mask. When a device
                // alarm is reported with non-Good quality and no generic alarm, neither raise nor
                // cancel runs, and the alarm state is left as it was.
                localRunServices.CancelAlarm_WillLockSyncLockForAlarmAndBlockAccess(String.Format("{0}{1}{2}", alarmLogLine, alarmLogLine?.Length > 0 && disable?.Length > 0 ? "; " : String.Empty, disable));
            }
        }

        /// <summary>
        /// Method that raises <see cref="Alarm"/> or cancels.
        /// </summary>
        /// <param name="localRunServices"><see cref="ILocalRunServices"/>.</param>
        public virtual void ProcessGenericAlarms(ILocalRunServices localRunServices)
        {
            // Without a parent or an alarm object there is nothing to evaluate, and the call does
            // nothing.
            if (this.m_ParentDataPoint != null && this.m_ParentDataPoint.Alarm != null)
            {
                // Local variables
                bool? raiseAlarmLogState = this.m_ParentDataPoint.Alarm.CheckGenericAlarmsActive(this.m_ParentDataPoint, out string description);

                // A null result means no transition, so the alarm is neither raised nor cancelled.
                if (raiseAlarmLogState.HasValue)
                {
                    if (raiseAlarmLogState.Value)
                    {
                        localRunServices.RaiseAlarm_WillLockSyncLockForAlarmAndBlockAccess(description);
                    }
                    else
                    {
                        localRunServices.CancelAlarm_WillLockSyncLockForAlarmAndBlockAccess(description);
                    }
                }
            }
        }

        /// <summary>
        /// Method is supposed to be used in AE's default implementations/manners of individual datapoint core to notify scada log. <see cref="CoreT.LogValueChangedInDefaultManner(IEventSystemRegister, IRalrovoIdentity, string, object, string, object, string)"/> 
        /// directly accesses <see cref="IEventSystemRegister"/>.
        /// </summary>
        /// <param name="eventSystems">For adding new custom <see cref="ScadaEvent"/> items, see <see cref="IEventSystemRegister.AddNewEventOfDatapoint(Guid, Guid, Func{EventRecord})"/></param>
        /// <param name="identity"><see cref="IRalrovoIdentity"/> of user.</param>
        /// <param name="valueTypeName">String representing kind of this value like Float, Integer etc.</param>
        /// <param name="oldValue">Old value of the <see cref="DataPointScript.Invalidate"/> property.</param>
        /// <param name="oldUnit">Old unit of the <see cref="DataPointScript.Invalidate"/> property.</param>
        /// <param name="newValue">New value of the <see cref="DataPointScript.Invalidate"/> property.</param>
        /// <param name="newUnit">New unit of the <see cref="DataPointScript.Invalidate"/> property.</param>
        public bool LogValueChangedInDefaultManner(IEventSystemRegister eventSystems, IRalrovoIdentity identity, string valueTypeName, object oldValue, string oldUnit, object newValue, string newUnit)
        {
            // Placeholders are {0} data point path, {1} value type, and {2}{3} / {4}{5} old and
            // new value with unit. A unit is prefixed with a space only when it is not blank.
            return eventSystems.AddNewEventOfDatapoint(this.m_ParentDataPoint.ParentProject.Id, this.m_ParentDataPoint.Id, () => EventRecord.New(identity, "ACTION_EXEC", "Setting value of \"{0}\" (\"{1}\") from \"{2}{3}\" to \"{4}{5}\"", this.m_ParentDataPoint.ParentProject.DataPointsCollection.GetPathWithDataPointNameOnDefaultTree(this.m_ParentDataPoint), valueTypeName, oldValue, string.IsNullOrWhiteSpace(oldUnit) ? string.Empty : $" {oldUnit}", newValue, string.IsNullOrWhiteSpace(newUnit) ? string.Empty : $" {newUnit}"));
        }

        /// <summary>
        /// Method that adds a history item for supported types of value property.
        /// </summary>
        /// <typeparam name="T"><see cref="ValuePropertyHistoryValue"/>.</typeparam>
        /// <param name="propertyWithHistory"><see cref="DPValueProperty"/>.</param>
        /// <param name="historyItem"><see cref="ValuePropertyHistoryItem"/>.</param>
        public virtual void AddHistoryValue<T>(DPValueProperty propertyWithHistory, ValuePropertyHistoryItem historyItem)
        {
            propertyWithHistory.AddHistoryValueIfTypeIsSupported<T>(historyItem);
        }

        /// <summary>
        /// Copies the attributes of the "Source" value property onto "Output". If either property
        /// is missing, or there is no parent, nothing happens.
        /// </summary>
        public void AssignSourceAttributesToOutput()
        {
            // Local variables
            if (this.m_ParentDataPoint != null)
            {
                DPValueProperty source = this.m_ParentDataPoint.GetValueProperty("Source");

                DPValueProperty output = this.m_ParentDataPoint.GetValueProperty("Output");

                if( source != null && output != null)
                {
                    output.SetAttributes(source.GetAttributes());
                }
            }  
        }

        #endregion

        #region Properties

        /// <summary>
        /// Flag.
        /// </summary>
        public bool ExecTransformationOnGetHistory
        {
            get
            {
                return m_ExecTransformationOnGetHistory;
            }

            set
            {
                m_ExecTransformationOnGetHistory = value;
            }
        }

        #endregion

        #region Life cycle

        /// <summary>
        /// Main initialization. Implemeners will add their code for save and dispose of their resources.
        /// </summary>
        /// <param name="parentDataPoint">Parent of this <see cref="CoreT"/>. Cannot be null.</param>
        public DPCore(DataPoint parentDataPoint)
        {
            // Every member dereferences the parent, so null is rejected here.
            if (parentDataPoint == null)
            {
                throw new ArgumentNullException("parentDataPoint cannot be null");
            }

            // Step 1:
            this.m_ParentDataPoint = parentDataPoint;
        }
        #endregion

        #region IRalrovoSerializable

        /// <summary>
        /// Default name for serialization.
        /// </summary>
        public abstract string DefaultName { get; }

        /// <summary>
        /// Type Id for serialization mechanism.
        /// </summary>
        public Guid TypeId
        {
            get
            {
                return SerializationGuidAttribute.GetTypeGuid(this.GetType());
            }
        }

        /// <summary>
        /// Deserialization.
        /// </summary>
        /// <param name="reader"></param>
        public virtual void ReadFrom(IReader reader)
        {
            m_ExecTransformationOnGetHistory = reader.ReadValueAsAttribute<Boolean>("http://dev.vendor.example/scada/datapoints", "execTransfOnGetHistory", false);
        }

        /// <summary>
        /// Serialization.
        /// </summary>
        /// <param name="writer"></param>
        public virtual void WriteTo(IWriter writer)
        {
            bool serWithoutServerProps = false;
            // When the parameter is absent, server properties are written.
            if (!writer.TryGetSerializationParameter("SerWithoutServerProps", out serWithoutServerProps))
            {
                serWithoutServerProps = false;
            }

            // With "SerWithoutServerProps" true, the flag is left out. The reader then sees false.
            if (!serWithoutServerProps)
            {
                writer.WriteValueAsAttribute("http://dev.vendor.example/scada/datapoints", "execTransfOnGetHistory", m_ExecTransformationOnGetHistory, false);
            }
        }

        #endregion
    }
}
