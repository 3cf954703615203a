/*
 * Serves as the base for data point properties that stand for executable actions. Subclasses
 * supply the parameter wrapper and the default way of executing, and this class supplies shared
 * helpers that record action outcomes as events. Each helper gives the event system the parent
 * project's id and a lambda that builds an "ACTION_EXEC" record from the parent data point's path
 * on the default tree and this property's name. The record is built only if the event system
 * invokes that lambda. Action properties persist nothing beyond their name, so the content read
 * and write hooks are empty.
 */
using RALROVO.Core.Persistence.Serialization;
using RALROVO.SCADA.Shared.Events;
using RALROVO.SCADA.Shared.History;
using RALROVO.SCADA.Shared.Plugins;
using RALROVO.SCADA.Shared.Validation.Data;
using System.Linq;
using RALROVO.Core.Access.Authentication;

namespace RALROVO.SCADA.Shared.Data
{
    public abstract class DPActionProperty : DPProperty
    {
        #region Construction
        public DPActionProperty(string name, DataPoint parentDataPoint)
            : base(name, parentDataPoint) { }
        #endregion
        #region Public API
        public abstract ActionParameterSerializationWrapper CreateActionParameterWrapper();

        public abstract ExecuteActionResult ExecuteActionInDefaultManner(ActionParameterSerializationWrapper parameter, PrincipalBase principal, IEventSystemRegister eventSystems, IActionsRegister executeActions);

        /// <summary>
        /// The event system's return value comes back through logWritten. After formattingString
        /// the record receives, in order, this property's name, the data point path, userParam1 and
        /// userParam2 as its format arguments.
        /// </summary>
        public void LogResultOfActionInDefaultManner(string formattingString, object userParam1, object userParam2, IRalrovoIdentity identity, IEventSystemRegister eventSystems, out bool logWritten)
        {
            logWritten = eventSystems.AddNewEvent(m_ParentDataPoint.ParentProject.Id,
                () => EventRecord.New(identity, "ACTION_EXEC", formattingString,
                    Name, m_ParentDataPoint.ParentProject.DataPointsCollection.GetPathWithDataPointNameOnDefaultTree(m_ParentDataPoint), userParam1, userParam2));

        }

        /// <summary>
        /// In the message, {0} is the target property, {1} the data point path, {2} the value type
        /// and {3} this action's name. A unit is appended with a leading space only when it is not
        /// blank, so oldValue 5 with oldUnit "kW" reads "5 kW", and a blank unit leaves just "5".
        /// </summary>
        public bool LogValueChangedByActionInDefaultManner(IEventSystemRegister eventSystems, IRalrovoIdentity identity, string targetPropertyName, string valueTypeName, object oldValue, string oldUnit, object newValue, string newUnit)
        {
            return eventSystems.AddNewEvent(m_ParentDataPoint.ParentProject.Id,
() => EventRecord.New(identity, "ACTION_EXEC",
                "Setting property \"{0}\" of \"{1}\" (\"{2}\") by \"{3}\" from \"{4}{5}\" to \"{6}{7}\"",
                targetPropertyName, m_ParentDataPoint.ParentProject.DataPointsCollection.GetPathWithDataPointNameOnDefaultTree(m_ParentDataPoint),
                valueTypeName, Name, oldValue, string.IsNullOrWhiteSpace(oldUnit) ? string.Empty : string.Format(" {0}", oldUnit),
                newValue, string.IsNullOrWhiteSpace(newUnit) ? string.Empty : string.Format(" {0}", newUnit)));
        }

        /// <summary>
        /// Builds the same record shape as the value-change helper, with the same first four
        /// placeholders and no old or new values. It reports that setting the target property is
        /// misconfigured and returns whatever the event system returns.
        /// </summary>
        public bool LogMisconfiguredInDefaultManner(IEventSystemRegister eventSystems, IRalrovoIdentity identity, string targetPropertyName, string valueTypeName)
        {
            return eventSystems.AddNewEvent(m_ParentDataPoint.ParentProject.Id,
             () => EventRecord.New(identity, "ACTION_EXEC",
                "Setting property \"{0}\" of \"{1}\" (\"{2}\") by \"{3}\" is misconfigured",
                targetPropertyName, m_ParentDataPoint.ParentProject.DataPointsCollection.GetPathWithDataPointNameOnDefaultTree(m_ParentDataPoint),
                valueTypeName, Name));
        }

        #endregion
        #region Overrides
        /// <summary>
        /// Empty because an action property stores only its name, and the base ReadFrom and WriteTo
        /// handle the name before calling these hooks under the parent's lock.
        /// </summary>
        protected override void ReadContent_AlreadyLockedBySyncLockForDPPropertyAccess(IReader reader)
        {
        }
        protected override void WriteContent_AlreadyLockedBySyncLockForDPPropertyAccess(IWriter writer)
        {
        }
        #endregion
    }
}
