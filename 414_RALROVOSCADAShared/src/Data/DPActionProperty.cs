namespace RALROVO.SCADA.Shared.Data
{
    using RALROVO.Core.Access.Authentication;
    using RALROVO.Core.Extensibility;
    using RALROVO.Core.Persistence;
    using RALROVO.Core.Persistence.Serialization;
    using RALROVO.SCADA.Shared.Events;
    using System;

    /// <summary>
    /// Abstract for <see cref="DataPoint"/> action properties that contain shared content. Inherits <see cref="DPProperty"/>.
    /// </summary>
    public abstract class DPActionProperty : DPProperty
    {
        #region Fields
        
        /// <summary>
        /// Defaults to false and is serialized as the "confirm" element.
        /// </summary>
        private bool m_ConfirmButtonPress;

        #endregion

        #region Methods

        /// <summary>
        /// Abstract method that is implemented differenly in different types of <see cref="DataPoint"/>s. ONLY Creates <see cref="ActionParameterSerializationWrapper"/>, to fill its properties from client, select its properties with 
        /// auto id, etc. The parameter is then sent to <see cref="ExecuteAction(ActionParameterSerializationWrapper)"/>.
        /// </summary>
        public abstract ActionParameterSerializationWrapper CreateActionParameterWrapper();

        /// <summary>
        /// Abstract method that is implemented differenly in different types of <see cref="DataPoint"/>s. ONLY process state machine action properties: scada logs and similar. The method must implement one of following ways: unless activated 
        /// (has no action) <see cref="NI"/> <see cref="ExecuteActionResult"/> must be returned, unless denied by user <see cref="CNE"/> <see cref="ExecuteActionResult"/> mest be returned. If the programmer 
        /// wants custom response, he/she must use variables in <see cref="CurrentState"/> property, processed periodically in device-driver part of <see cref="DataPoint.Run(RunCommand)"/>. The action request in 
        /// the form of parameter in <see cref="ActionParameterSerializationWrapper"/> is handled as follows: the correct parameter is chosen, then the custom content is deserialized, then host content must be properly 
        /// casted and finally proceses in method <see cref="ExecuteAction(DPActionProperty, ActionParameterSerializationWrapper, PrincipalBase, IServerEnvironment, ILocalRunServices)"/>
        /// </summary>
        /// <param name="parameter">Contains deserialized custom content.</param>
        /// <param name="principal">Identity of user.</param>
        /// <param name="eventSystems">For adding new custom <see cref="ScadaEvent"/> items, see <see cref="IEventSystemRegister.AddNewEventOfDatapoint(Guid, Guid, Func{EventRecord})"/></param>
        public abstract ExecuteActionResult ExecuteActionInDefaultManner(ActionParameterSerializationWrapper parameter, PrincipalBase principal, IEventSystemRegister eventSystems, IActionsRegister executeActions);

        #endregion

        #region Properties

        /// <summary>
        /// This property is true if action is to be executed confirmable, false otherwise; default value is false. This property is set according to request by client and will be true only if app developer allows it in definition of datapoint/of the action... 
        /// publicly available method or flags. Class created by app developer doesn't have to provide the interface for this attribute, the default value will be used and only set from outside.
        /// </summary>
        public bool ConfirmButtonPress
        {
            get
            {
                return m_ConfirmButtonPress;
            }

            set
            {
                m_ConfirmButtonPress = value;
            }
        }

        #endregion

        #region Life cycle

        /// <summary>
        /// Creation. Check full description in parent.
        /// </summary>
        /// <param name="name">Name of this <see cref="DPValueProperty"/> used as a key in dictionary.</param>
        /// <param name="parentDataPoint"><see cref="DataPoint"/> where this property belongs.</param>
        public DPActionProperty(string name, DataPoint parentDataPoint) :
            base(name, parentDataPoint)
        {
        }

        #endregion

        #region Methods

        /// <summary>
        /// Method is supposed to be used in AE's default implementations/manners of individual datapoint action properties to log result of the action, like activate an output or similar.
        /// </summary>
        /// <param name="formattingString">Use {0} and {1} where {0} is name of this action and {1} is localized name of modified property.</param>
        /// <param name="userParam1">Optional user parameter 1, replaced by placeholder {2} in <paramref name="formattingString"/>. Can be null.</param> 
        /// <param name="userParam2">Optional user parameter 2, replaced by placeholder {3} in <paramref name="formattingString"/>. Can be null.</param> 
        /// <param name="identity"><see cref="IRalrovoIdentity"/> of user.</param>
        /// <param name="eventSystems">For adding new custom <see cref="ScadaEvent"/> items, see <see cref="IEventSystemRegister.AddNewEventOfDatapoint(Guid, Guid, Func{EventRecord})"/></param>
        /// <param name="logWritten">Return value, true if written in <paramref name="eventSystems"/>.<see cref="IEventSystemRegister.AddNewEventOfDatapoint(Guid, Guid, Func{EventRecord})"/>.</param>
        public void LogResultOfActionInDefaultManner(string formattingString, object userParam1, object userParam2, IRalrovoIdentity identity, IEventSystemRegister eventSystems, out bool logWritten)
        {
            // The record is built inside a callback, so the path lookup runs only if the event
            // system invokes it. The parent data point must have a ParentProject, which is
            // dereferenced before the call.
            logWritten = eventSystems.AddNewEventOfDatapoint(this.m_ParentDataPoint.ParentProject.Id, this.m_ParentDataPoint.Id, () => EventRecord.New(identity, "ACTION_EXEC", formattingString, this.Name, this.m_ParentDataPoint.ParentProject.DataPointsCollection.GetPathWithDataPointNameOnDefaultTree(this.m_ParentDataPoint), userParam1, userParam2));
        }

        /// <summary>
        /// Method is supposed to be used in AE's default implementations/manners of individual datapoint action properties to log new value of a datapoint as result of the action, like change output voltage.
        /// </summary>
        /// <param name="eventSystems">For adding new custom <see cref="ScadaEvent"/> items, see <see cref="IEventSystemRegister.AddNewEventOfDatapoint(Guid, Guid, Func{EventRecord})"/></param>
        /// <param name="identity"><see cref="IRalrovoIdentity"/> of user.</param>
        /// <param name="targetPropertyName">Name of property to set in this <see cref="DataPoint"/> (this action is its property).</param>
        /// <param name="valueTypeName">A string representing what kind of value should be set, for example: Float, Integer etc.</param>
        /// <param name="oldValue">Value of property to set in this <see cref="DataPoint"/> (this action is its property), before new value is to be set.</param>
        /// <param name="oldUnit">Value of unit of the property to set in this <see cref="DataPoint"/> (this action is its property), before new value is to be set.</param>
        /// <param name="newValue">Value of property to set in this <see cref="DataPoint"/> (this action is its property), after new value was set.</param>
        /// <param name="newUnit">Value of unit of the property to set in this <see cref="DataPoint"/> (this action is its property), after new value was set.</param>
        public bool LogValueChangedByActionInDefaultManner(IEventSystemRegister eventSystems, IRalrovoIdentity identity, string targetPropertyName, string valueTypeName, object oldValue, string oldUnit, object newValue, string newUnit)
        {
            // Placeholders are {0} target property, {1} data point path, {2} value type, {3} this
            // action's name, and {4}{5} / {6}{7} value and unit. A non-blank unit gets a leading
            // space, for example 230 and "V" give "230 V", and a blank unit adds nothing.
            return eventSystems.AddNewEventOfDatapoint(this.m_ParentDataPoint.ParentProject.Id, this.m_ParentDataPoint.Id, () => EventRecord.New(identity, "ACTION_EXEC", "Setting property \"{0}\" of \"{1}\" (\"{2}\") by \"{3}\" from \"{4}{5}\" to \"{6}{7}\"", targetPropertyName, this.m_ParentDataPoint.ParentProject.DataPointsCollection.GetPathWithDataPointNameOnDefaultTree(this.m_ParentDataPoint), valueTypeName, this.Name, oldValue, string.IsNullOrWhiteSpace(oldUnit) ? string.Empty : $" {oldUnit}", newValue, string.IsNullOrWhiteSpace(newUnit) ? string.Empty : $" {newUnit}"));
        }

        /// <summary>
        /// Method is supposed to be used in AE's default implementations/manners of individual datapoint action properties to log misconfigured attempt to perfom an action, like change output voltage.
        /// </summary>
        /// <param name="eventSystems">For adding new custom <see cref="ScadaEvent"/> items, see <see cref="IEventSystemRegister.AddNewEventOfDatapoint(Guid, Guid, Func{EventRecord})"/></param>
        /// <param name="identity"><see cref="IRalrovoIdentity"/> of user.</param>
        /// <param name="targetPropertyName">Name of property to set in this <see cref="DataPoint"/> (this action is its property).</param>
        /// <param name="valueTypeName">A string representing what kind of value should be set, for example: Float, Integer etc.</param>
        public bool LogMisconfiguredInDefaultManner(IEventSystemRegister eventSystems, IRalrovoIdentity identity, string targetPropertyName, string valueTypeName)
        {
            // This uses the same placeholder order as the value-change message, without the
            // values.
            return eventSystems.AddNewEventOfDatapoint(this.m_ParentDataPoint.ParentProject.Id, this.m_ParentDataPoint.Id, () => EventRecord.New(identity, "ACTION_EXEC", "Setting property \"{0}\" of \"{1}\" (\"{2}\") by \"{3}\" is misconfigured", targetPropertyName, this.m_ParentDataPoint.ParentProject.DataPointsCollection.GetPathWithDataPointNameOnDefaultTree(this.m_ParentDataPoint), valueTypeName, this.Name));
        }

        #endregion

        #region DPProperty

        /// <summary>
        /// Custom properties (descedants in namespace tree) read.
        /// </summary>
        /// <param name="reader">The reader.</param>
        protected override void ReadContent_AlreadyLockedBySyncLockForDPPropertyAccess(IReader reader)
        {
            // A missing element reads as false, matching the default WriteTo omits.
            m_ConfirmButtonPress = reader.ReadValueAsElement<Boolean>("http://dev.vendor.example/scada/basic-props", "confirm", false);
        }

        /// <summary>
        /// Custom properties (descedants in namespace tree) written.
        /// </summary>
        /// <param name="writer">The writer.</param>
        protected override void WriteContent_AlreadyLockedBySyncLockForDPPropertyAccess(IWriter writer)
        {
            // False equals the default and is therefore not written.
            writer.WriteValueAsElement<Boolean>("http://dev.vendor.example/scada/basic-props", "confirm", m_ConfirmButtonPress, false);
        }

        #endregion
    }
}
