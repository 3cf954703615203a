/*
 * Base class for data point properties that hold a typed value together with
 * ValuePropertyAttributes (timestamp and quality), a unit, a merge operation and an optional value
 * history. Each public getter and setter takes the parent data point's property lock when a parent
 * exists. It then calls an abstract _AlreadyLocked method that the subclass implements, so
 * subclasses do not lock for themselves. SupportedGetTypes and SupportedSetTypes declare which CLR
 * types a value can be read as or written from, and these are checked by exact type match.
 * Serialization adds to the base name handling: unit, merge operation, and then either the history
 * or the timestamp and quality.
 */
using RALROVO.Core.Extensibility;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.Core.Utility;
using RALROVO.SCADA.Shared.History;
using System;
using System.Diagnostics.CodeAnalysis;

namespace RALROVO.SCADA.Shared.Data
{
    public abstract class DPValueProperty : DPProperty, IMergeable
    {
        public const string SerializeOnlyValuesSerializationParameters = "SerOnlyValues";

        protected string m_Unit;

        /// <summary>
        /// Timestamp and quality of the current value. Changes should go through
        /// SetAndIndicateChange so that a real change can be detected, as SetAttributes does.
        /// </summary>
        protected ValuePropertyAttributes m_ValueAttributes_UseSetAndIndicateChangeForSets;
        protected MergeOperation m_MergeOperation;
        /// <summary>
        /// Null until it is read from storage or created on first use by
        /// AddHistoryValueIfTypeIsSupported.
        /// </summary>
        protected ValuePropertyHistory m_HistoryEnvironment;

        #region Abstract methods

        //P103 Why in the abstract class - because we want (generic type based determine value capabilities)
        public abstract Type[] SupportedGetTypes { get; }
        /// <summary>
        /// These arrays are scanned linearly on every type check, so their length affects speed but
        /// their order does not affect the result.
        /// </summary>
        public abstract Type[] SupportedSetTypes { get; }

        /// <summary>
        /// Subclasses implement these on the assumption that the caller already holds the parent
        /// lock, or that there is no parent to lock.
        /// </summary>
        protected abstract object GetValue_AlreadyLockedBySyncLockForDPPropertyAccess();
        protected abstract object GetTypedValue_AlreadyLockedBySyncLockForDPPropertyAccess(Type t);

        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0", Justification = "Public SetValue method calls it AlreadyChecked")]
        protected abstract void SetValue_AlreadyLockedBySyncLockForDPPropertyAccess(object value, ValuePropertyAttributes attributes, bool initOnly);
        #endregion

        #region Properties

        public ValuePropertyAttributes ValueAttributes { get { return m_ValueAttributes_UseSetAndIndicateChangeForSets; } }
        /// <summary>
        /// Unit and MergeOperation are read and written without the parent lock.
        /// </summary>
        public virtual string Unit { get { return m_Unit; } set { m_Unit = value; } }

        public virtual MergeOperation MergeOperation { get { return m_MergeOperation; } set { m_MergeOperation = value; } }

        public ValuePropertyHistory HistoryEnvironment { get { return m_HistoryEnvironment; } }

        #endregion

        #region Constructors

        public DPValueProperty(string name, string unit, DataPoint parentDataPoint)
            : base(name, parentDataPoint)
        {
            m_Unit = unit;
        }



        #endregion


        #region Type helpers

        /// <summary>
        /// Virtual, so a subclass can change the answer beyond the declared arrays. Every type
        /// check in this class goes through these two methods.
        /// </summary>
        public virtual bool CanGetType(Type t) { return TypesContain(t, SupportedGetTypes); }

        public virtual bool CanSetType(Type t) { return TypesContain(t, SupportedSetTypes); }

        /// <summary>
        /// Compares Type objects by equality, so only the exact type matches. With
        /// SupportedGetTypes {double, int}, asking for long, or for a base or interface type such
        /// as object, returns false. A null array also returns false.
        /// </summary>
        static bool TypesContain(Type t, Type[] arrayToCheck)
        {
            if (arrayToCheck != null)
            {
                //We should use CollectionHelper.Contains method, but because we need maximum performance for property get / set, we will do linear search through array
                for (int i = 0; i < arrayToCheck.Length; i++)
                {
                    if (arrayToCheck[i] == t) return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Null is rejected with ArgumentNullException before the type test. Otherwise the value's
        /// runtime type must pass CanSetType, or InvalidCastException is thrown.
        /// </summary>
        protected void CheckSetValue(object value)
        {
            if (value == null) { throw new ArgumentNullException(); }
            if (!CanSetType(value.GetType())) { throw new InvalidCastException(); }
        }

        protected void CheckGetValue(Type t)
        {
            if (!CanGetType(t)) { throw new InvalidCastException(); }
        }

        #endregion

        public virtual void PriorityRefreshSignalled()
        { }

        #region Get Value
        public virtual object GetValue()
        {
            if (m_ParentDataPoint != null)
            {
                lock (m_ParentDataPoint.SyncLockForDPPropertyAccess_ForInternalUseOfProperties)
                {
                    return GetValue_AlreadyLockedBySyncLockForDPPropertyAccess();
                }
            }
            else
            {
                return GetValue_AlreadyLockedBySyncLockForDPPropertyAccess();
            }
        }

        /// <summary>
        /// Attributes and value are read inside one lock, so the pair comes from the same update.
        /// </summary>
        public virtual object GetValue(out ValuePropertyAttributes attributes)
        {
            if (m_ParentDataPoint != null)
            {
                lock (m_ParentDataPoint.SyncLockForDPPropertyAccess_ForInternalUseOfProperties)
                {
                    attributes = m_ValueAttributes_UseSetAndIndicateChangeForSets;
                    return GetValue_AlreadyLockedBySyncLockForDPPropertyAccess();
                }
            }
            else
            {
                attributes = m_ValueAttributes_UseSetAndIndicateChangeForSets;
                return GetValue_AlreadyLockedBySyncLockForDPPropertyAccess();
            }
        }

        #region Typed version
        public virtual T GetTypedValue<T>()
        {
            if (m_ParentDataPoint != null)
            {
                lock (m_ParentDataPoint.SyncLockForDPPropertyAccess_ForInternalUseOfProperties)
                {
                    // The subclass returns an object for the requested type. The cast here throws
                    // InvalidCastException if that object is not actually a T.
                    return (T)GetTypedValue_AlreadyLockedBySyncLockForDPPropertyAccess(typeof(T));
                }
            }
            else
            {
                return (T)GetTypedValue_AlreadyLockedBySyncLockForDPPropertyAccess(typeof(T));
            }
        }

        public virtual T GetTypedValue<T>(out ValuePropertyAttributes attributes)
        {
            if (m_ParentDataPoint != null)
            {
                lock (m_ParentDataPoint.SyncLockForDPPropertyAccess_ForInternalUseOfProperties)
                {
                    attributes = m_ValueAttributes_UseSetAndIndicateChangeForSets;
                    return (T)GetTypedValue_AlreadyLockedBySyncLockForDPPropertyAccess(typeof(T));
                }
            }
            else
            {
                attributes = m_ValueAttributes_UseSetAndIndicateChangeForSets;
                return (T)GetTypedValue_AlreadyLockedBySyncLockForDPPropertyAccess(typeof(T));
            }
        }

        #endregion
        #region Typed version by multiple types
        /// <summary>
        /// Overload for callers that do not need the attributes; it discards them.
        /// </summary>
        public object GetTypedValue(Type[] prioritiezedAllowedTypes)
        {
            ValuePropertyAttributes attributes; //P103 out parameters in this case (when not provided) can reduced performance 
            return GetTypedValue(prioritiezedAllowedTypes, out attributes);
        }

        // #661-2 locks helper method
        private object GetTypedValueHelper(Type[] prioritiezedAllowedTypes, out ValuePropertyAttributes attributes)
        {
            // Must run under the parent lock when there is a parent; the public overload below
            // ensures that. It picks the first type, in the caller's order, that CanGetType
            // accepts. For {string, double} on a property that supports only double, the double
            // value is returned. If nothing matches, including when the array is empty, it throws
            // InvalidCastException.
            attributes = m_ValueAttributes_UseSetAndIndicateChangeForSets;
            for (int i = 0; i < prioritiezedAllowedTypes.Length; i++)
            {
                if (this.CanGetType(prioritiezedAllowedTypes[i]))
                {
                    return GetTypedValue_AlreadyLockedBySyncLockForDPPropertyAccess(prioritiezedAllowedTypes[i]);
                }
            }
            throw new InvalidCastException();
        }

        public virtual object GetTypedValue(Type[] prioritiezedAllowedTypes, out ValuePropertyAttributes attributes)
        {
            // A null type list is reported as InvalidCastException, the same way as a list with no
            // usable type.
            if (prioritiezedAllowedTypes is null)
            {
                throw new InvalidCastException();
            }

            if (m_ParentDataPoint != null)
            {
                lock (m_ParentDataPoint.SyncLockForDPPropertyAccess_ForInternalUseOfProperties)
                {
                    return GetTypedValueHelper(prioritiezedAllowedTypes, out attributes);
                }
            }
            else
            {
                return GetTypedValueHelper(prioritiezedAllowedTypes, out attributes);
            }
        }

        #endregion
        #endregion

        #region Value Status Properties (deprecated - use only get / set value attributes

        public virtual ValuePropertyAttributes GetAttributes()
        {
            if (m_ParentDataPoint != null)
            {
                lock (m_ParentDataPoint.SyncLockForDPPropertyAccess_ForInternalUseOfProperties)
                {
                    return m_ValueAttributes_UseSetAndIndicateChangeForSets;
                }
            }
            else
            {
                return m_ValueAttributes_UseSetAndIndicateChangeForSets;
            }
        }

        /// <summary>
        /// With a parent, the change event is launched only when SetAndIndicateChange reports a
        /// change, and it runs inside the lock that the launch method requires. Without a parent,
        /// the attributes are updated but no event is launched.
        /// </summary>
        public void SetAttributes(ValuePropertyAttributes attributes)
        {
            if (m_ParentDataPoint != null)
            {
                lock (m_ParentDataPoint.SyncLockForDPPropertyAccess_ForInternalUseOfProperties)
                {
                    if (m_ValueAttributes_UseSetAndIndicateChangeForSets.SetAndIndicateChange(attributes))
                    {
                        LaunchDPPropertyChanged_MustBeCalledUnderSyncLockForDPPropertyAccess(false);
                    }
                }
            }
            else
            {
                m_ValueAttributes_UseSetAndIndicateChangeForSets.SetAndIndicateChange(attributes);//In base p103 without locks
            }
        }
        #endregion

        #region History environment
        protected virtual bool AddToHistory_AlreadyCheckedSetType(ValuePropertyHistoryItem historyItem) { return false; }
        /// <summary>
        /// Returns false, without creating the history, when T is not a supported set type.
        /// Otherwise the history container is created on first use and the item is passed to
        /// AddToHistory_AlreadyCheckedSetType. The base version of that method returns false, so a
        /// true result needs an override.
        /// </summary>
        public bool AddHistoryValueIfTypeIsSupported<T>(ValuePropertyHistoryItem historyItem)
        {
            bool retval = false;
            if (this.CanSetType(typeof(T)))
            {
                if (m_HistoryEnvironment == null) m_HistoryEnvironment = new ValuePropertyHistory();
                retval = AddToHistory_AlreadyCheckedSetType(historyItem);
            }
            return retval;
        }

        /// <summary>
        /// Hooks for value-specific history encoding; they return null in the base class.
        /// ReadContent and WriteContent publish them as serialization parameters before the history
        /// is read or written.
        /// </summary>
        protected virtual Action<IWriter, object> GetHistoryValueWriter() { return null; }
        protected virtual Func<IReader, object> GetHistoryValueReader() { return null; }

        public Func<IReader, object> GetHistoryValueReaderPublic() { return GetHistoryValueReader(); }
        public Action<IWriter, object> GetHistoryValueWriterPublic() { return GetHistoryValueWriter(); }
        #endregion


        #region Set Value
        // p130.01
        public virtual void SetValue(object value, ValuePropertyAttributes attributes, bool initOnly = false)
        {
            // Type checks are left to the subclass setter, which can use CheckSetValue. This
            // wrapper only supplies the lock and passes initOnly through unchanged.
            if (m_ParentDataPoint != null)
            {
                lock (m_ParentDataPoint.SyncLockForDPPropertyAccess_ForInternalUseOfProperties)
                {
                    SetValue_AlreadyLockedBySyncLockForDPPropertyAccess(value, attributes, initOnly);
                }
            }
            else
            {
                SetValue_AlreadyLockedBySyncLockForDPPropertyAccess(value, attributes, initOnly);
            }
        }
        #endregion

        #region Pending action manager
        public virtual IPendingActionManager CreatePendingActionManager(DateTime rereadLimit) { return null; }
        /// <summary>
        /// Does nothing when there is no parent, or when CreatePendingActionManager returns null,
        /// which is what the base version does. Otherwise it replaces the parent's pending action
        /// with a new descriptor holding this action name and reread limit.
        /// </summary>
        public void SetPropertyRereadPendingActionWhenSupported(string actionName, DateTime rereadLimit)
        {
            if (m_ParentDataPoint != null)
            {
                IPendingActionManager pendingActionManager = CreatePendingActionManager(rereadLimit);
                if (pendingActionManager != null)
                {
                    m_ParentDataPoint.PendingAction_MustBeSetOrGetButCannotBeModified = 
                    new PendingActionDescriptor(actionName, rereadLimit, pendingActionManager);
                }
            }
        }
        #endregion

        #region DPProperty implementation (p103) - we should change it according to old properties, because this has no effect in p103
        public const string PrincipalSerializationParameters = "SerPrincip";

        protected override void ReadContent_AlreadyLockedBySyncLockForDPPropertyAccess(IReader reader)
        {
            // Missing attributes fall back to an empty unit, MergeOperation.Merge,
            // DateTime.MinValue and ValuePropertyQuality.Unknown. Because "t" and "q" are not
            // written when a history is present, such a property reads back with these timestamp
            // and quality defaults.
            m_Unit = reader.ReadValueAsAttribute<string>(Ns.SCADAStructureNs, "u", string.Empty).InternSafe();
            m_MergeOperation = reader.ReadValueAsAttribute<MergeOperation>(Ns.SCADAStructureNs, "mo", MergeOperation.Merge);
            m_ValueAttributes_UseSetAndIndicateChangeForSets = new ValuePropertyAttributes(reader.ReadValueAsAttribute<DateTime>(Ns.SCADAStructureNs, "t", DateTime.MinValue), reader.ReadValueAsAttribute<ValuePropertyQuality>(Ns.SCADAStructureNs, "q", ValuePropertyQuality.Unknown));
            //pKSH169
            reader.SerializationParameters.SetData(ValuePropertyHistory.HistoryValueReaderSerializationParameter, GetHistoryValueReader());
            // The reader function registered just above lets the history decode its stored values
            // with this property's value reader, so it must be set before this call.
            m_HistoryEnvironment = reader.ReadObject<ValuePropertyHistory>(Ns.SCADAHistoryNs, "hist");
        }

        public const string OmitExclusiveMergeSerializationParameters = "OmitExcluvive";

        protected override void WriteContent_AlreadyLockedBySyncLockForDPPropertyAccess(IWriter writer)
        {
            SerializationParameters serializationParameters = writer.SerializationParameters;

            // A "SerOnlyValues" parameter set to true leaves out unit and merge operation. With no
            // parameters at all, both are written.
            if (serializationParameters == null || !serializationParameters.GetData<bool>(SerializeOnlyValuesSerializationParameters, false))
            {
                writer.WriteValueAsAttribute<string>(Ns.SCADAStructureNs, "u", m_Unit, string.Empty);
                writer.WriteValueAsAttribute<MergeOperation>(Ns.SCADAStructureNs, "mo", m_MergeOperation, MergeOperation.Merge);
            }
            //pKSH169
            if (m_HistoryEnvironment != null)
            {
                // Registered before any history output, so the history items can encode their
                // values with this property's writer.
                writer.SerializationParameters.SetData(ValuePropertyHistory.HistoryValueWriterSerializationParameter, GetHistoryValueWriter());

                //p9.01 New serialization format - originally serialization used common writer function, because property history has special properties interpretation and versioning it is needed to write to separate xml node
                if (writer.SerializationParameters.GetData<bool>(ValuePropertyHistory.HistoryStorageFormatV2_ParamName, false))
                {
                    // With the V2 flag, the history fields are written directly onto this
                    // property's element in the history namespace instead of as a nested "hist"
                    // object. The error message and the value list are written only when they are
                    // non-empty.
                    writer.WriteValueAsAttribute<Guid>(Ns.SCADAHistoryNs, "dpId", m_HistoryEnvironment.DpId);
                    writer.WriteValueAsAttribute<Guid>(Ns.SCADAHistoryNs, "projectId", m_HistoryEnvironment.ProjectId);
                    writer.WriteValueAsAttribute<string>(Ns.SCADAHistoryNs, "propertyName", m_HistoryEnvironment.PropertyName);
                    writer.WriteValueAsAttribute<TimeSpan>(Ns.SCADAHistoryNs, "interval", m_HistoryEnvironment.Interval);
                    if (!string.IsNullOrEmpty(m_HistoryEnvironment.ErrorMessage))
                    {
                        writer.WriteValueAsElement<string>(Ns.SCADAHistoryNs, "errorMessage", m_HistoryEnvironment.ErrorMessage);
                    }
                    if (m_HistoryEnvironment.History != null && m_HistoryEnvironment.History.Count > 0)
                    {
                        writer.WriteListOfObjects<ValuePropertyHistoryItem>(Ns.SCADAHistoryNs, "values", m_HistoryEnvironment.History);
                    }
                }
                else
                {
                    writer.WriteObject(Ns.SCADAHistoryNs, "hist", m_HistoryEnvironment);
                }
            }
            else
            {
                // Timestamp and quality are written only in this branch, when there is no history.
                writer.WriteValueAsAttribute<DateTime>(Ns.SCADAStructureNs, "t", m_ValueAttributes_UseSetAndIndicateChangeForSets.TimeStamp);
                writer.WriteValueAsAttribute<ValuePropertyQuality>(Ns.SCADAStructureNs, "q", m_ValueAttributes_UseSetAndIndicateChangeForSets.Quality);
            }
        }

        /// <summary>
        /// The base merge changes nothing and returns false.
        /// </summary>
        public virtual bool Merge(IMergeable other) { return false; }
        #endregion
    }
}
