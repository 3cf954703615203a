/*
 * Holds one SCADA data point: its Id, name, parent project, named value and action property
 * collections, a core object, and an optional alarm and block, and persists all of these through
 * ReadFrom and WriteTo. After ReadFrom, Initialize must be called to re-attach the parent project,
 * initialize the block condition, and link each property back to this point before initializing
 * it. Three separate lock objects split the concurrency: one for property access, one for alarm,
 * block and pending-action state (which also stamps LastChange), and one for the lazily resolved
 * diagnostics entry. A change flag raised by SetChange is consumed once by GetChangedAndResetFlag,
 * with both using Interlocked.
 */
using System;
using System.Collections.Generic;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.Core.Persistence;
using RALROVO.Core.Persistence.Json;
using RALROVO.Core.Utility;

namespace RALROVO.SCADA.Shared.Data
{
    /// <summary>
    /// TypeId reads this Guid back through SerializationGuidAttribute.GetTypeGuid, so it identifies
    /// the type in serialized data.
    /// </summary>
    [SerializationGuid("4324B47D-7327-4e8d-B150-91EAAD63B850")]
    public class DataPoint :
        IComparable,
        Core.Access.Authentication.IExternalPermissionElement,
        IRalrovoSerializable
    {
        /// <summary>
        /// ReadFrom writes this field directly, so the cached diagnostics entry is cleared only
        /// when the value is assigned through the Id setter.
        /// </summary>
        private Guid m_Id;
        /// <summary>
        /// Set by the constructor and replaced by Initialize; GetDomain and AddDiagError read it.
        /// </summary>
        private Project m_ParentProject;
        private string m_Name;
        private Alarm m_Alarm;
        private Block m_Block;
        /// <summary>
        /// ReadFrom reads this as an abstract object, so the concrete DPCore subtype comes from the
        /// stored data; alarm acknowledge and reset calls are forwarded to it.
        /// </summary>
        private DPCore m_Core;

        /// <summary>
        /// Must be set/get under DataPoint lock
        /// </summary>
        public PendingActionDescriptor PendingAction_MustBeSetOrGetButCannotBeModified
        {
            // The getter is internal, so code outside this assembly can only assign a pending
            // action, not read it.
            internal get
            {
                lock (SyncLockForDPPropertyAccess_ForInternalUseOfProperties)
                {
                    return m_PendingAction_NeedsSyncLockForAlarmAndBlockAccess;
                }
            }
            set
            {
                // Assigning a pending action also stamps LastChange with the current UTC time, and
                // both fields are written under the same lock so they change together.
                lock (SyncLockForAlarmAndBlockAccess_ForInternalUseOfDataPoints)
                {
                    m_PendingAction_NeedsSyncLockForAlarmAndBlockAccess = value;
                    m_LastChange_NeedsSyncLockForAlarmAndBlockAccess = DateTime.UtcNow;
                }
            }
        }

        /// <summary>
        /// LastChange is also updated by TreatPendingActions_LocksSyncLockForAlarmAndBlockAccess
        /// when a pending action expires.
        /// </summary>
        public DateTime LastChange_WillLockSyncLockForAlarmAndBlockAccess
        {
            get
            {
                lock (SyncLockForAlarmAndBlockAccess_ForInternalUseOfDataPoints)
                {
                    return m_LastChange_NeedsSyncLockForAlarmAndBlockAccess;
                }
            }
            set
            {
                lock (SyncLockForAlarmAndBlockAccess_ForInternalUseOfDataPoints)
                {
                    m_LastChange_NeedsSyncLockForAlarmAndBlockAccess = value;
                }
            }
        }
        private DateTime m_LastChange_NeedsSyncLockForAlarmAndBlockAccess;
        /// <summary>
        /// Holds 0 or 1 and is only touched through Interlocked.Exchange, so SetChange and
        /// GetChangedAndResetFlag can run on different threads without extra locking.
        /// </summary>
        private int m_DataPointChanged_UseInterlocked;
        /// <summary>
        /// Null until the first AddDiagError resolves it from the server environment; it is read
        /// and written only under m_DiagDatapointLock.
        /// </summary>
        protected SCADA.Shared.Diagnostics.DiagDatapoint m_DiagDatapoint_ReqLock;
        // It must be used under lock. Because of serialization, there are two objects used for syncing access .
        private PendingActionDescriptor m_PendingAction_NeedsSyncLockForAlarmAndBlockAccess;

        // Typically, these will be lists with single item (exception will be value property for 
        // queue/histogram implementation).
        private DPPropertyCollection<DPValueProperty> m_ValueProperties;
        /// <summary>
        /// Null until AddActionProperty creates it or ReadFrom loads it; WriteTo omits it while it
        /// is null.
        /// </summary>
        private DPPropertyCollection<DPActionProperty> m_ActionProperties;

        /// <summary>
        /// DPValueProperty update and access is protected with SyncLockForDPPropertyAccess_ForInternalUseOfProperties.
        /// </summary>
        /// <remarks>
        /// Getter is used by GUI (Designer, SCADA View, FAT),
        /// setter is used by KNXCore to add DPValueProperty during its initialization.
        /// </remarks>
        public DPPropertyCollection<DPValueProperty> ValueProperties { get { return m_ValueProperties; } set { m_ValueProperties = value; } }

        /// <summary>
        /// DPActionProperty update and access is protected with SyncLockForDPPropertyAccess_ForInternalUseOfProperties.
        /// </summary>
        public DPPropertyCollection<DPActionProperty> ActionProperties { get { return m_ActionProperties; } set { m_ActionProperties = value; } }

        /// <summary>
        /// There is no setter; only the constructor and Initialize change the parent project.
        /// </summary>
        public Project ParentProject { get { return m_ParentProject; } }

        public Guid Id
        {
            get { return m_Id; }

            set
            {
                m_Id = value;

                // The cached diagnostics entry was looked up under the old Id, so it is dropped
                // and the next AddDiagError looks it up again under the new Id.
                lock (m_DiagDatapointLock)
                {
                    m_DiagDatapoint_ReqLock = null;
                }
            }
        }
        // In Designer, Id can be changed, in Server Id is fixed.

        public string Name { get { return m_Name; } set { m_Name = value; } }

        public DPCore Core { get { return m_Core; } set { m_Core = value; } }

        public Alarm Alarm { get { return m_Alarm; } set { m_Alarm = value; } }

        public Block Block { get { return m_Block; } set { m_Block = value; } }

        public string GetDomain(Func<Guid, string> getDomainByRootId)
        {
            // Returns null when there is no parent project.
            return m_ParentProject?.GetDomain(getDomainByRootId);
        }

        /// <summary>
        /// This object should be locked when accessing internal members of <see cref="DataPoint"/>. 
        /// In exception only a path for pairs of GetValueProperty/GetActionProperty returning non-null 
        /// e.g. during FAT File, this lock is not applied.
        /// </summary>
        public readonly object SyncLockForDPPropertyAccess_ForInternalUseOfProperties = new object();

        /// <summary>
        /// All code that may access m_Alarm or m_Block (use m_PendingAction_NeedsSyncLockForAlarmAndBlockAccess as well).
        /// As is use for pending action as well, it is NOT used for reading values.
        /// </summary>
        public readonly object SyncLockForAlarmAndBlockAccess_ForInternalUseOfDataPoints = new object();

        /// <summary>
        /// Each data point instance can be used by its container Datapoints? collection
        /// and also singly in Jobs. So there is a dedicated lock object.
        /// </summary>
        protected readonly object m_DiagDatapointLock = new object();

        public DataPoint(Project parentProject)
        {
            // Only the project is stored; the collections, core, alarm and block stay null until
            // they are assigned, added or read.
            m_ParentProject = parentProject;
        }

        /// <summary>
        /// Must be called under SyncLockForDPPropertyAccess_ForInternalUseOfProperties.
        /// </summary>
        internal void SetChange()
        {
            // Repeated calls before a reset collapse into a single pending change.
            System.Threading.Interlocked.Exchange(ref m_DataPointChanged_UseInterlocked, 1);
        }

        public bool GetChangedAndResetFlag()
        {
            // Exchange returns the previous value, so one caller sees true per change: SetChange,
            // SetChange, then GetChangedAndResetFlag gives true, and a second call gives false.
            return 1 == System.Threading.Interlocked.Exchange(ref m_DataPointChanged_UseInterlocked, 0);
        }

        public void AddValueProperty(DPValueProperty prop)
        {
            // The collection is created on first use and given this data point as its owner.
            if (m_ValueProperties == null)
            {
                m_ValueProperties = new DPPropertyCollection<DPValueProperty>(this);
            }

            m_ValueProperties.Set(prop);
        }

        public void AddOrUpdateValueProperty(DPValueProperty prop, bool initOnly)
        {
            if (prop != null)
            {
                // When a property with the same name already exists, its value and attributes are
                // copied into that existing instance instead of storing prop, so references to the
                // existing object stay valid; a null prop is ignored.
                if (m_ValueProperties != null && m_ValueProperties[prop.Name] != null)
                {
                    ValuePropertyAttributes attributes;
                    object value = prop.GetValue(out attributes);

                    m_ValueProperties[prop.Name].SetValue(value, attributes, initOnly);
                }
                else
                {
                    // Reached when there is no collection yet or no property of that name.
                    AddValueProperty(prop);
                }
            }
        }

        public void AddActionProperty(DPActionProperty prop)
        {
            if (m_ActionProperties == null)
            {
                m_ActionProperties = new DPPropertyCollection<DPActionProperty>(this);
            }

            m_ActionProperties.Set(prop);
        }

        public DPValueProperty GetValueProperty(string propertyName)
        {
            if (m_ValueProperties != null)
            {
                return m_ValueProperties[propertyName];
            }

            return null;
        }

        public void AddDiagError(string error, Plugins.IServerEnvironment serverEnvironment)
        {
            lock (m_DiagDatapointLock)
            {
                // The entry is looked up in the project diagnostics by ParentProject.Id and this
                // Id, so ParentProject must be set whenever a server environment is passed in.
                if (m_DiagDatapoint_ReqLock == null)
                {
                    m_DiagDatapoint_ReqLock =

                        serverEnvironment != null ?
                        serverEnvironment.DiagScada.Projects[ParentProject.Id].Datapoints[this.Id]
                        : null;
                }

                // Without a server environment the entry stays null and the error is dropped; the
                // lookup is tried again on the next call.
                if (m_DiagDatapoint_ReqLock != null)
                {
                    m_DiagDatapoint_ReqLock.AddError(error);
                }
            }
        }

        public void AddDiagError(ref bool ok, bool conditionToAddError, string error, Plugins.IServerEnvironment serverEnvironment)
        {
            // ok is only ever cleared, never set to true, so a chain of calls accumulates any
            // failure.
            if (conditionToAddError)
            {
                this.AddDiagError(error, serverEnvironment);
                ok = false;
            }
        }

        public DPValueProperty GetAndCheckValueProperty(
            ref bool ok, string propertyName, bool required, Type getType, Type setType,
            Plugins.IServerEnvironment serverEnvironment)
        {
            // Each check below is independent and may record its own error. For example, with
            // required true and no such property, only "Missing property" is logged, ok becomes
            // false and null is returned, because both type checks need a non-null property.
            DPValueProperty valueProperty = this.GetValueProperty(propertyName);
            AddDiagError(ref ok, required && valueProperty == null,
                string.Format("Missing property '{0}'.", propertyName), serverEnvironment);
            AddDiagError(ref ok, getType != null && valueProperty != null && !valueProperty.CanGetType(getType),
                string.Format("Type of property '{0}' does not support getting type of '{1}'.", propertyName,
                    getType != null ? getType.Name : null), serverEnvironment);
            AddDiagError(ref ok, setType != null && valueProperty != null && !valueProperty.CanSetType(setType),
                string.Format("Type of property '{0}' does not support setting type of '{1}'.", propertyName,
                    setType != null ? setType.Name : null), serverEnvironment);
            return valueProperty;
        }

        public DPActionProperty GetActionProperty(string propertyName)
        {
            if (m_ActionProperties != null)
            {
                return m_ActionProperties[propertyName];
            }

            return null;
        }

        public void SetUnit(string unit, IEnumerable<string> valuePropertyNames)
        {
            // A null unit is stored as an empty string.
            if (unit == null)
            {
                unit = string.Empty;
            }

            if (valuePropertyNames != null)
            {
                foreach (string valuePropName in valuePropertyNames)
                {
                    // Names with no matching value property are skipped without error.
                    DPValueProperty valueProp = GetValueProperty(valuePropName);

                    if (valueProp != null)
                    {
                        valueProp.Unit = unit;
                    }
                }
            }
        }

        public override string ToString()
        {
            // Produces the name followed by the Id in brackets, for example "Pump1 [<guid>]".
            return string.Format("{0} [{1}]", m_Name, m_Id);
        }

        public void Initialize(Project project, DataPointsCollection dataPointCollection)
        {
            // The order matters: the parent project is set first, then the block condition and
            // properties are initialized against the same collection.
            m_ParentProject = project;
            InitializeBlock(dataPointCollection);
            InitializeProperties(dataPointCollection);
        }

        private void InitializeBlock(DataPointsCollection dataPointCollection)
        {
            if (Block != null)
            {
                // When a Block is present, its BlockDefinition is dereferenced without a null
                // check.
                BlockCondition blockCondition = Block.BlockDefinition.BlockCondition;

                if (blockCondition != null)
                {
                    blockCondition.Initialize(dataPointCollection);
                }
            }
        }

        private void InitializeProperties(DataPointsCollection dataPointCollection)
        {
            if (ValueProperties != null)
            {
                foreach (var p in ValueProperties)
                {
                    // Each property is pointed back at this data point before its own Initialize
                    // runs.
                    p.Value.ParentDataPoint = this;
                    p.Value.Initialize(dataPointCollection);
                }
            }

            if (ActionProperties != null)
            {
                foreach (var p in ActionProperties)
                {
                    p.Value.ParentDataPoint = this;
                    p.Value.Initialize(dataPointCollection);
                }
            }
        }

        public void TreatPendingActions_LocksSyncLockForAlarmAndBlockAccess()
        {
            lock (SyncLockForAlarmAndBlockAccess_ForInternalUseOfDataPoints)
            {
                // Manage pending SCADA actions (pre-timer for alarm state change e.g.).
                if (m_PendingAction_NeedsSyncLockForAlarmAndBlockAccess != null)
                {
                    DateTime nowUtc = DateTime.UtcNow;

                    // The expiry check uses a single "now" value, which is also stored as
                    // LastChange, so the stamp matches the moment of expiry; actions that are
                    // still active are left untouched.
                    if (
                        !m_PendingAction_NeedsSyncLockForAlarmAndBlockAccess.m_PendingActionManager.StillActive(
                            nowUtc, m_PendingAction_NeedsSyncLockForAlarmAndBlockAccess.m_ActionName))
                    {
                        m_PendingAction_NeedsSyncLockForAlarmAndBlockAccess = null;
                        m_LastChange_NeedsSyncLockForAlarmAndBlockAccess = nowUtc;
                    }
                }
            }
        }

        public int CompareTo(object obj)
        {
            DataPoint dataPoint = obj as DataPoint;

            if (dataPoint != null)
            {
                // Ordering uses only the Id, so two points with the same Id compare as equal
                // whatever their names.
                return m_Id.CompareTo(dataPoint.m_Id);
            }

            // Any object that is not a DataPoint, null included, sorts before this one.
            return 1;
        }

        internal virtual void OnAlarmAcknowledged_MustBeCalledUnderSyncLockForAlarmAndBlockLock()
        {
            // This forwards to the core, so m_Core must be set before an alarm is acknowledged.
            m_Core.OnAlarmAcknowledged();
        }

        internal virtual void OnAlarmReset_MustBeCalledUnderSyncLockForAlarmAndBlockLock()
        {
            m_Core.OnAlarmReset();
        }

        /// <summary>
        /// Static, so one instance is shared by every data point and subclass.
        /// </summary>
        protected static Core.License.AutoLicenceCheck m_LicenceCheck = new Core.License.AutoLicenceCheck();

        #region IRalrovoSerializable Members

        public Guid TypeId
        {
            // Uses the runtime type rather than DataPoint itself.
            get { return SerializationGuidAttribute.GetTypeGuid(this.GetType()); }
        }

        public string DefaultName
        {
            get { return "dataPoint"; }
        }

        public void ReadFrom(Core.Persistence.Serialization.IReader reader)
        {
            // A missing id reads as Guid.Empty and a missing name as "???"; the name goes through
            // StringHelper.InternSafe. ReadFrom does not call Initialize, which must follow it.
            m_Id = reader.ReadValueAsAttribute("http://dev.scadavendor.example/scada/datapoints", "id", Guid.Empty);
            m_Name = StringHelper.InternSafe(reader.ReadValueAsAttribute("http://dev.scadavendor.example/scada/datapoints", "n", "???"));

            m_ValueProperties = reader.ReadObject<DPPropertyCollection<DPValueProperty>>("http://dev.scadavendor.example/scada/datapoints", "v", this);
            m_ActionProperties = reader.ReadObject<DPPropertyCollection<DPActionProperty>>("http://dev.scadavendor.example/scada/datapoints", "a", this);

            m_Core = reader.ReadAbstractObject("http://dev.scadavendor.example/scada/datapoints", "core", this) as DPCore;

            // Alarm and block are assigned under their lock so that readers holding it never see
            // only one of them replaced.
            lock (SyncLockForAlarmAndBlockAccess_ForInternalUseOfDataPoints)
            {
                m_Alarm = reader.ReadObject<Alarm>("http://dev.scadavendor.example/scada/datapoints", "alr", this);
                m_Block = reader.ReadObject<Block>("http://dev.scadavendor.example/scada/datapoints", "blk", this);
            }
        }

        public void WriteTo(Core.Persistence.Serialization.IWriter writer)
        {
            // Guid.Empty is passed as the default, matching the default ReadFrom uses for a
            // missing id.
            writer.WriteValueAsAttribute("http://dev.scadavendor.example/scada/datapoints", "id", m_Id, Guid.Empty);
            writer.WriteValueAsAttribute("http://dev.scadavendor.example/scada/datapoints", "n", m_Name);

            if (m_ValueProperties != null)
            {
                writer.WriteObject("http://dev.scadavendor.example/scada/datapoints", "v", m_ValueProperties);
            }

            if (m_ActionProperties != null)
            {
                writer.WriteObject("http://dev.scadavendor.example/scada/datapoints", "a", m_ActionProperties);
            }

            writer.WriteAbstractObject("http://dev.scadavendor.example/scada/datapoints", "core", m_Core);

            // Alarm and block are read under the same lock, so they are written as a consistent
            // pair; null ones are skipped.
            lock (SyncLockForAlarmAndBlockAccess_ForInternalUseOfDataPoints)
            {
                if (m_Alarm != null)
                {
                    writer.WriteObject("http://dev.scadavendor.example/scada/datapoints", "alr", m_Alarm);
                }

                if (m_Block != null)
                {
                    writer.WriteObject("http://dev.scadavendor.example/scada/datapoints", "blk", m_Block);
                }
            }
        }

        #endregion
    }
}
