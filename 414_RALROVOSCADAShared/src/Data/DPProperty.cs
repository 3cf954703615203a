/*
 * Base class for a named property of a data point, saved and loaded through IRalrovoSerializable.
 * Most state access is guarded by the parent data point's
 * SyncLockForDPPropertyAccess_ForInternalUseOfProperties. Event subscription, ReadFrom and WriteTo
 * take that lock themselves. Subclasses must call
 * LaunchDPPropertyChanged_MustBeCalledUnderSyncLockForDPPropertyAccess while already holding it.
 * ReadFrom and WriteTo handle the name attribute "n" outside the lock, then hand the rest to the
 * subclass's ReadContent and WriteContent methods. When there is no parent, those content methods
 * run with no lock at all.
 */
using RALROVO.Core.Extensibility;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.Core.Utility;
using RALROVO.SCADA.Shared.Plugins;
using RALROVO.SCADA.Shared.Runtime;
using System;

namespace RALROVO.SCADA.Shared.Data
{
    public abstract class DPProperty : IRalrovoSerializable
    {
        public const string SourcePropertyName = "Source";
        public const string OutputPropertyName = "Output";

        /// <summary>
        /// Time of the last change launch, in UTC. It stays null until the first
        /// LaunchDPPropertyChanged call, and while it is null IsNewestThan returns false.
        /// </summary>
        protected DateTime? m_LastChange;
        private string m_Name;
        protected DataPoint m_ParentDataPoint;

        public abstract bool IsServerProperty { get; }
        public abstract bool IsDefinitionProperty { get; }

        #region Events
        /// <summary>
        /// Backing delegate. It is only changed through the locked accessors below and only invoked
        /// from the launch method, which runs under the same lock.
        /// </summary>
        private event OnDPPropertyChangedEventHandler DPPropertyChangedWorker;
		public event OnDPPropertyChangedEventHandler DPPropertyChanged_LaunchedUnderSyncLockForDPPropertyAccess
		{
            //P103 add 3 lock into property access
            add
            {
                // Subscribing dereferences the parent, so ParentDataPoint must be set first, or
                // adding a handler throws a NullReferenceException.
                lock (m_ParentDataPoint.SyncLockForDPPropertyAccess_ForInternalUseOfProperties)
                    DPPropertyChangedWorker += value;
            }
            remove
            {
                lock (m_ParentDataPoint.SyncLockForDPPropertyAccess_ForInternalUseOfProperties)
                    DPPropertyChangedWorker -= value;
            }
		}

		/// <summary>
		/// With initOnly true the parent is not marked as changed and no handler runs, but the
		/// timestamp still moves. Handlers run synchronously on the caller's thread while the
		/// parent lock is held.
		/// </summary>
		protected void LaunchDPPropertyChanged_MustBeCalledUnderSyncLockForDPPropertyAccess(bool initOnly)
        {
            if (!initOnly)
            {
                if (m_ParentDataPoint != null)
                {
                    m_ParentDataPoint.SetChange();
                }

                if (DPPropertyChangedWorker != null) 
                {
                    DPPropertyChangedWorker(this);
                }
            }

            // Stamped on every call, including initOnly ones, so IsNewestThan also counts
            // initialisation as a change.
            m_LastChange = DateTime.UtcNow;
        }

        /// <summary>
        /// Empty lifecycle hooks for subclasses to override.
        /// </summary>
        public virtual void Initialize(DataPointsCollection projectCollection)
        { }

        public virtual void Start(RunCommand runCommand, IServerEnvironment serverEnvironment, ILocalRunServices localRunServices)
        { }

        public virtual void Stop(IServerEnvironment serverEnvironment, ILocalRunServices localRunServices)
        { }

        #endregion

        #region Abstract methods
        public abstract string DefaultName { get; }
        #endregion

        #region Properties

        public string Name { get { return m_Name; } }
        //P103 access to parent
        public DataPoint ParentDataPoint { get { return m_ParentDataPoint; } set { m_ParentDataPoint = value; } }
        #endregion


        #region Constructors 
        public DPProperty(string name, DataPoint parentDataPoint)
        {
            m_Name = name;
            m_ParentDataPoint = parentDataPoint;
        }
        #endregion


        #region IRalrovoSerializable members
        public Guid TypeId
        {
            get { return SerializationGuidAttribute.GetTypeGuid(GetType()); }
        }

        // P103
        public virtual void ReadFrom(IReader reader)
        {
            // The name is read before the lock is taken. Only the subclass content is read under
            // the parent lock.
            DeserializeName(reader);

            //Locking is necessary on ReadContent of property, because ReadContent can use m_ParentDataPoint
            //(for example in historical environment definition - DataPointsCollection is needed)

            if (m_ParentDataPoint != null)
            {
                lock (m_ParentDataPoint.SyncLockForDPPropertyAccess_ForInternalUseOfProperties)
                {
                    ReadContent_AlreadyLockedBySyncLockForDPPropertyAccess(reader);
                }
            }
            else
            {
                ReadContent_AlreadyLockedBySyncLockForDPPropertyAccess(reader);
            }
        }

        protected abstract void ReadContent_AlreadyLockedBySyncLockForDPPropertyAccess(IReader reader);

        protected void DeserializeName(IReader reader)
        {
            // When the "n" attribute is absent, the name becomes "???". The string is then passed
            // through InternSafe.
            m_Name = reader.ReadValueAsAttribute<string>(Ns.SCADAStructureNs, "n", "???").InternSafe();
        }

        public virtual void WriteTo(IWriter writer)
        {
            SerializeNameIfNeeded(writer);

            if (m_ParentDataPoint != null)
            {
                lock (m_ParentDataPoint.SyncLockForDPPropertyAccess_ForInternalUseOfProperties)
                {
                    WriteContent_AlreadyLockedBySyncLockForDPPropertyAccess(writer);
                }
            }
            else
            {
                WriteContent_AlreadyLockedBySyncLockForDPPropertyAccess(writer);
            }
        }

        protected abstract void WriteContent_AlreadyLockedBySyncLockForDPPropertyAccess(IWriter writer);

        public const string DoNotSerializeNameSerializationParameters = "SerWithoutName";
        public const string DoNotSerializeServerPropertiesSerializationParameters = "SerWithoutServerProps";
        public const string OmitDefinitionPropertiesSerializationParameters = "OmitDefinitionProps";

        protected void SerializeNameIfNeeded(IWriter writer)
        {
            SerializationParameters serializationParameters = writer.SerializationParameters;

            // The name is written unless the writer carries a "SerWithoutName" parameter set to
            // true. With no parameters at all, it is always written.
            if (serializationParameters == null || !serializationParameters.GetData<bool>(DPProperty.DoNotSerializeNameSerializationParameters, false))
            {
                writer.WriteValueAsAttribute<string>(Ns.SCADAStructureNs, "n", m_Name);
            }
        }
        #endregion


        #region General
        public override string ToString()
        {
            // For example, a property named Level whose runtime type is AnalogProperty yields
            // "Level [AnalogProperty]".
            return string.Format("{0} [{1}]", m_Name, this.GetType().Name);
        }

        /// <summary>
        /// The comparison is strict: a change stamped exactly at 'than' gives false.
        /// </summary>
        public bool IsNewestThan(DateTime than) { return m_LastChange.HasValue ? m_LastChange.Value > than : false; }
        #endregion
    }
}
