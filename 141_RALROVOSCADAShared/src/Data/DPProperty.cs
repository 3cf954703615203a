/*
 * Forms the base for the named properties of a data point. It keeps the name, the parent link and
 * the time of the last change. It also wraps persistence so the name is handled here while
 * subclasses read and write their content under the parent's property-access lock. Change
 * notification goes through a private event whose subscriptions take that same lock. Subclasses
 * that already hold the lock call the launch method to mark the parent changed, notify subscribers
 * and stamp the change time, which IsNewestThan compares for time filtering.
 */
using RALROVO.Core.Persistence.Serialization;
using RALROVO.Core.Utility;
using RALROVO.SCADA.Shared.History;
using RALROVO.SCADA.Shared.Plugins;
using RALROVO.SCADA.Shared.Runtime;
using RALROVO.StatServer.Shared.History;
using System;
using System.Linq;

namespace RALROVO.SCADA.Shared.Data
{
    public abstract class DPProperty : IRalrovoSerializable
    {
        #region Public static fields
        /// <summary>
        /// Parameter keys: SerWithoutName is read by SerializeNameIfNeeded, SerWithoutServerProps
        /// by DPCore.WriteTo, and the OmitDefinitionProps text is matched as a literal by
        /// DataPointValueItem.
        /// </summary>
        public const string SourcePropertyName = "Source";
        public const string OutputPropertyName = "Output";
        public const string DoNotSerializeNameSerializationParameters = "SerWithoutName";
        public const string DoNotSerializeServerPropertiesSerializationParameters = "SerWithoutServerProps";
        public const string OmitDefinitionPropertiesSerializationParameters = "OmitDefinitionProps"; // only content is omitted, class valueProperty, dpCore is still serialized
        #endregion

        #region Temp_to_serializable_param
        /// <summary>
        /// Holds the UTC time of the latest change launch, including init-only launches. It is null
        /// until the first launch, and while null IsNewestThan returns false.
        /// </summary>
        protected System.Nullable<DateTime> m_LastChange = null;
        #endregion

        private string m_Name;
        protected DataPoint m_ParentDataPoint;

        #region Notification Observer
        private event OnDPPropertyChangedEventHandler DPPropertyChangedWorker;

        /// <summary>
        /// Adding and removing take the parent's lock, so the parent must be set before
        /// subscribing, because lock on null throws. Handlers are then invoked while that lock is
        /// held.
        /// </summary>
        public event OnDPPropertyChangedEventHandler DPPropertyChanged_LaunchedUnderSyncLockForDPPropertyAccess
        {
            add
            {
                lock (m_ParentDataPoint.SyncLockForDPPropertyAccess_ForInternalUseOfProperties)
                {
                    DPPropertyChangedWorker += value;
                }
            }
            remove
            {
                lock (m_ParentDataPoint.SyncLockForDPPropertyAccess_ForInternalUseOfProperties)
                {
                    DPPropertyChangedWorker -= value;
                }
            }
        }
        #endregion
        #region Construction
        public DPProperty(string name, DataPoint parentDataPoint)
        {
            m_Name = name;
            m_ParentDataPoint = parentDataPoint;
        }
        #endregion
        #region Public API
        public string Name => m_Name;
        public abstract bool IsServerProperty { get; }
        public abstract bool IsDefinitionProperty { get; }
        public DataPoint ParentDataPoint { get => m_ParentDataPoint; set => m_ParentDataPoint = value; }
        #endregion

        #region Protected API
        /// <summary>
        /// With initOnly true the parent is not marked changed and no handler runs, yet the
        /// timestamp is still set. The null check and the invocation rely on the caller holding the
        /// lock that guards subscription.
        /// </summary>
        protected void LaunchDPPropertyChanged_MustBeCalledUnderSyncLockForDPPropertyAccess(bool initOnly)
        {
            if (!initOnly)
            {
                // 1) sets change of parent data point
                if (m_ParentDataPoint != null)
                    m_ParentDataPoint.SetChange();

                // 2) notifies everybody
                if (DPPropertyChangedWorker != null)
                    DPPropertyChangedWorker(this);
            }
            m_LastChange = DateTime.UtcNow;
        }
        #endregion
        #region Public API Overridables
        /// <summary>
        /// This method is called after loading everything from persistance is done, just before data point Initialize call
        /// </summary>
        public virtual void Start(RunCommand runCommand, IServerEnvironment serverEnvironment, ILocalRunServices localRunServices)
        {
        }
        public virtual void Initialize(DataPointsCollection projectCollection)
        {
        }
        public virtual void Stop(IServerEnvironment serverEnvironment, ILocalRunServices localRunServices)
        {
        }

        public abstract string DefaultName { get; }
        #endregion
        #region IRalrovoSerializable Members
        public Guid TypeId => SerializationGuidAttribute.GetTypeGuid(this.GetType());
        /// <summary>
        /// The name is read and interned before the lock is taken, and a missing "n" attribute
        /// yields "???". Without a parent, content is read with no lock at all.
        /// </summary>
        public virtual void ReadFrom(IReader reader)
        {
            DeserializeName(reader);
            if (m_ParentDataPoint != null)
            {
                // content is serialized under lock (because they can contain data point properties (History, for example)
                lock (m_ParentDataPoint.SyncLockForDPPropertyAccess_ForInternalUseOfProperties)
                {
                    ReadContent_AlreadyLockedBySyncLockForDPPropertyAccess(reader);
                }
            }
            else
            {
                // can happen during unitTesting as there no relationships/hierarchy is set
                ReadContent_AlreadyLockedBySyncLockForDPPropertyAccess(reader);
            }
        }

        protected void DeserializeName(IReader reader)
        {
            m_Name = StringHelper.InternSafe(reader.ReadValueAsAttribute(RALROVO.SCADA.Shared.XmlNamespaces.RALROVOProject.SchemaNamespace, "n", "???"));
        }

        protected abstract void ReadContent_AlreadyLockedBySyncLockForDPPropertyAccess(IReader reader);
        /// <summary>
        /// Mirrors ReadFrom: the name goes out first without the lock, then the content is written
        /// under the parent's lock when a parent exists.
        /// </summary>
        public virtual void WriteTo(IWriter writer)
        {

            SerializeNameIfNeeded(writer);
            if (m_ParentDataPoint != null)
            {
                // content is serialized under lock (because they can contain data point properties (History, for example)
                lock (m_ParentDataPoint.SyncLockForDPPropertyAccess_ForInternalUseOfProperties)
                {
                    WriteContent_AlreadyLockedBySyncLockForDPPropertyAccess(writer);
                }
            }
            else
            {
                // can happen during unitTesting as there no relationships/hierarchy is set
                WriteContent_AlreadyLockedBySyncLockForDPPropertyAccess(writer);
            }
        }

        /// <summary>
        /// Writes the name unless the writer has parameters and they set SerWithoutName to true.
        /// Output written that way reads back with the name "???".
        /// </summary>
        protected void SerializeNameIfNeeded(IWriter writer)
        {
            var spar = writer.SerializationParameters;
            if (spar == null || !spar.GetData(DoNotSerializeNameSerializationParameters, false))
            {
                writer.WriteValueAsAttribute(XmlNamespaces.RALROVOProject.SchemaNamespace, "n", m_Name);
            }
        }

        protected abstract void WriteContent_AlreadyLockedBySyncLockForDPPropertyAccess(IWriter writer);

        /// <summary>
        /// For example, a property named Source of class X prints as "Source [X]".
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0} [{1}]", m_Name, this.GetType().Name);
        }
        #endregion

        /// <summary>
        /// Returns false when no change has been launched yet. An equal time counts as not newer,
        /// so a change at exactly the filter time is excluded.
        /// </summary>
        public bool IsNewestThan(DateTime than)
        {
            return m_LastChange.HasValue && m_LastChange > than;
        }
    }


}
