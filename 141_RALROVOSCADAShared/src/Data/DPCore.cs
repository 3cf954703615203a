/*
 * Supplies the base for the runtime behaviour attached to a data point. Subclasses create default
 * properties, initialize, run locally and may execute actions, while this class holds the required
 * parent data point and offers shared helpers. The lifecycle hooks and alarm callbacks do nothing
 * by default, and ExecuteAction returns Nothing, so a subclass overrides only what it needs.
 * Generic alarm processing takes a three-state answer from the parent's alarm and raises or
 * cancels accordingly. The one persisted setting is the flag for running transformations when
 * history is read.
 */
using RALROVO.Core.Persistence.Serialization;
using RALROVO.SCADA.Shared.Events;
using RALROVO.SCADA.Shared.History;
using RALROVO.SCADA.Shared.Plugins;
using RALROVO.SCADA.Shared.Runtime;
using RALROVO.SCADA.Shared.XmlNamespaces;
using RALROVO.StatServer.Shared.AuditLog;
using RALROVO.StatServer.Shared.Contracts;
using RALROVO.StatServer.Shared.History;
using System;
using System.Linq;
using RALROVO.Core.Utility;
using RALROVO.Core.Access.Authentication;

namespace RALROVO.SCADA.Shared.Data
{
    public abstract class DPCore : IRalrovoSerializable
    {
        #region Temp_to_serializable_parent_data_point
        /// <summary>
        /// Assigned in the constructor, which rejects null, and shared with subclasses for locking
        /// and property lookup.
        /// </summary>
        protected DataPoint m_ParentDataPoint;
        #endregion

        #region ExecTransformationOnGetHistory var
        private bool m_ExecTransformationOnGetHistory = false;

        public bool ExecTransformationOnGetHistory
        {
            get => m_ExecTransformationOnGetHistory;
            set => m_ExecTransformationOnGetHistory = value;
        }
        #endregion
        public DPCore(DataPoint parentDataPoint)
        {
            if (parentDataPoint == null)
            {
                throw new ArgumentNullException(nameof(parentDataPoint) + " cannot be null");
            }
            m_ParentDataPoint = parentDataPoint;
        }

        public abstract void CreateDefaultProperties(PropertyTypeSelector propertySelection);

        public virtual void Start(RunCommand runCommand)
        {
        }

        /// <summary>
        /// Called only after true RunLocally, this is called for ALL data point types self, data point type DOES NOT need to call override after returning overriden result
        /// </summary>
        public abstract LocalRunResult LocalRun(ILocalRunServices localRunServices);
        public virtual void Stop()
        {
        }
        public abstract bool Initialize(RunCommand runCommand, IServerEnvironment serverEnvironment);

        public virtual void OnAlarmAcknowledged()
        {
        }
        public virtual void OnAlarmReset()
        {
        }

        public abstract string DefaultName { get; }

        public virtual ExecuteActionResult ExecuteAction(DPActionProperty action, ActionParameterSerializationWrapper parameter, RALROVO.Core.Access.Authentication.PrincipalBase principal, IServerEnvironment serverEnvironment)
        {
            return ExecuteActionResult.Nothing;
        }
        public virtual bool IsScript()
        {
            return false;
        }

        /// <summary>
        /// Does nothing when the data point has no alarm. A null check result leaves the alarm
        /// untouched, true raises and false cancels, and checkResult is passed on as the text in
        /// both cases. Both calls take the alarm sync lock themselves.
        /// </summary>
        public virtual void ProcessGenericAlarms(ILocalRunServices localRunServices)
        {
            if (m_ParentDataPoint != null && m_ParentDataPoint.Alarm != null)
            {
                var alarmCheckResult = m_ParentDataPoint.Alarm.CheckGenericAlarmsActive(m_ParentDataPoint, out string checkResult);
                if (alarmCheckResult.HasValue)
                {
                    if (alarmCheckResult.Value)
                    {
                        localRunServices.RaiseAlarm_WillLockSyncLockForAlarmAndBlockAccess(checkResult);
                    }
                    else
                    {
                        localRunServices.CancelAlarm_WillLockSyncLockForAlarmAndBlockAccess(checkResult);
                    }
                }
            }
        }
        /// <summary>
        /// Uses the action helpers' wording but without a property name: {0} is the data point path
        /// and {1} the value type. A blank unit adds nothing, so 3 with unit "bar" reads "3 bar",
        /// and 3 with an empty unit reads "3".
        /// </summary>
        public bool LogValueChangedInDefaultManner(IEventSystemRegister eventSystems, IRalrovoIdentity identity, string valueTypeName, object oldValue, string oldUnit, object newValue, string newUnit)
        {
            return eventSystems.AddNewEvent(m_ParentDataPoint.ParentProject.Id,
                 () => EventRecord.New(identity, "ACTION_EXEC",
                    "Setting value of \"{0}\" (\"{1}\") from \"{2}{3}\" to \"{4}{5}\"",
                    m_ParentDataPoint.ParentProject.DataPointsCollection.GetPathWithDataPointNameOnDefaultTree(m_ParentDataPoint), valueTypeName,
                    oldValue, string.IsNullOrWhiteSpace(oldUnit) ? string.Empty : string.Format(" {0}", oldUnit),
                    newValue, string.IsNullOrWhiteSpace(newUnit) ? string.Empty : string.Format(" {0}", newUnit)));
        }

        /// <summary>
        /// Forwards the item to the property's type-checked add. The method is virtual so a core
        /// can change how history items reach the property.
        /// </summary>
        public virtual void AddHistoryValue<T>(DPValueProperty propertyWithHistory, ValuePropertyHistoryItem historyItem)
        {
            propertyWithHistory.AddHistoryValueIfTypeIsSupported<T>(historyItem);
        }

        #region IRalrovoSerializable Members
        /// <summary>
        /// Taken from the runtime type's SerializationGuid attribute, so each concrete subclass
        /// reports its own id rather than DPCore's.
        /// </summary>
        public Guid TypeId => SerializationGuidAttribute.GetTypeGuid(this.GetType());
        #endregion

        /// <summary>
        /// Copies Source attributes to Output, but only if source property and output property is present
        /// </summary>
        public void AssignSourceAttributesToOutput()
        {
            if (m_ParentDataPoint != null)
            {
                var src = m_ParentDataPoint.GetValueProperty(DPProperty.SourcePropertyName);
                var dst = m_ParentDataPoint.GetValueProperty(DPProperty.OutputPropertyName);
                if (src != null && dst != null)
                {
                    dst.SetAttributes(src.GetAttributes());
                }
            }
        }

        #region IRalrovoSerializable Members
        /// <summary>
        /// A missing attribute reads as false, which is the same default WriteTo passes.
        /// </summary>
        public virtual void ReadFrom(IReader reader)
        {
            m_ExecTransformationOnGetHistory = reader.ReadValueAsAttribute(RALROVOProject.SchemaNamespace,
                "execTransfOnGetHistory",
                false);
        }

        /// <summary>
        /// A missing SerWithoutServerProps parameter counts as false, so the flag is written. It is
        /// left out only when the writer explicitly asks to exclude server properties.
        /// </summary>
        public virtual void WriteTo(IWriter writer)
        {
            if (!writer.TryGetSerializationParameter(DPProperty.DoNotSerializeServerPropertiesSerializationParameters, out bool serWithoutServerProps))
            {
                serWithoutServerProps = false;
            }

            if (!serWithoutServerProps)
            {
                writer.WriteValueAsAttribute(RALROVOProject.SchemaNamespace, "execTransfOnGetHistory",
                    m_ExecTransformationOnGetHistory,
                    false);
            }
        }
        #endregion
    }
}
