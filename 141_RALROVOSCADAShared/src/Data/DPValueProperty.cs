using RALROVO.Core.Extensibility;
using System;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.Core.Utility;
using RALROVO.SCADA.Shared.History;


namespace RALROVO.SCADA.Shared.Data
{
    /// <summary>
    /// Base class for all data-type base property with value.
    /// </summary>
    public abstract class DPValueProperty : DPProperty, IMergeable
	{
		/// <summary>
		/// Serialization parameter name for writing values only.
		/// </summary>
		public const string SerializeOnlyValuesSerializationParameters = "SerOnlyValues";
        
		/// <summary>
		/// Serialization parameter name for the principal.
		/// </summary>
		public const string PrincipalSerializationParameters = "SerPrincip";


		/// <summary>
		/// Unit of this variable.
		/// </summary>
		protected string m_Unit;

		/// <summary>
		/// Variable attributes.
		/// </summary>
		protected ValuePropertyAttributes m_ValueAttributes_UseSetAndIndicateChangeForSets;

		/// <summary>
		/// Data history objects. Value can be <see langword= "NULL" />.
		/// </summary>
		protected ValuePropertyHistory m_HistoryEnvironment;


        /// <summary>
        /// Supported types to Get. Check what type casting is supported. The orders is checked as the data type casts are priorities.
        /// </summary>
        public abstract Type[] SupportedGetTypes { get; }

        /// <summary>
        /// Supported types to Set. Check what type casting is supported. The orders is checked as the data type casts are priorities.
        /// </summary>
        public abstract Type[] SupportedSetTypes { get; }

        /// <summary>
        /// Get value to publish in a good form already locked by SyncLockForDPPropertyAccess.
        /// </summary>
        protected abstract object GetValue_AlreadyLockedBySyncLockForDPPropertyAccess();

        /// <summary>
        /// Get typed value to publish, already locked by SyncLockForDPPropertyAccess.
        /// </summary>
        protected abstract object GetTypedValue_AlreadyLockedBySyncLockForDPPropertyAccess(Type t);

        /// <summary>
        /// Set value to already locked property.
        /// </summary>
        protected abstract void SetValue_AlreadyLockedBySyncLockForDPPropertyAccess(object value, ValuePropertyAttributes attributes, bool initOnly);



		/// <summary>
		/// Variable attributes.
		/// </summary>
		public ValuePropertyAttributes ValueAttributes => m_ValueAttributes_UseSetAndIndicateChangeForSets;

		/// <summary>
		/// Unit of this variable.
		/// </summary>
		public virtual string Unit
		{
			get => m_Unit;
			set => m_Unit = value;
		}

		/// <summary>
		/// Contains data history objects. Value can be <see langword= "NULL" />.
		/// </summary>
		public ValuePropertyHistory HistoryEnvironment => m_HistoryEnvironment;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="unit">The unit.</param>
        /// <param name="parentDataPoint">The parent data point.</param>
        public DPValueProperty(string name, string unit, DataPoint parentDataPoint) : base(name, parentDataPoint)
		{
			m_Unit = unit;
		}

		/// <summary>
		/// Checks if given type can be used with <see cref="GetValue()"/> and <see cref="GetTypedValue(Type[],out ValuePropertyAttributes)"/> functions.
		/// </summary>
		/// <param name="t">The type.</param>
		/// <returns><c>true</c> if the type is supported for reading, <c>false</c> in opposite situation.</returns>
		public virtual bool CanGetType(System.Type t)
        {
            // The match is exact type equality, so a base class or interface of a supported type
            // is not accepted.
            return TypesContain(t, SupportedGetTypes);
        }

		private static bool TypesContain(Type t, Type[] arrayToCheck)
        {
            // A null array counts as supporting no type at all.
            if (arrayToCheck != null)
			{
                for (int i = 0; i < arrayToCheck.Length; ++i)
				{
                    if (arrayToCheck[i] == t)
					{
                        return true;
					}
				}
            }

            return false;
        }

		/// <summary>
		/// Checks if given type can be used with <see cref="SetValue(object, ValuePropertyAttributes, bool)"/>.
		/// </summary>
		/// <param name="t">The type.</param>
		/// <returns><c>true</c> if the type is supported for writing, <c>false</c> in opposite situation.</returns>
		public virtual bool CanSetType(System.Type t)
        {
			return TypesContain(t, SupportedSetTypes);
		}

		/// <summary>
		/// Checks if given object can be used with <see cref="SetValue(object, ValuePropertyAttributes, bool)"/>. Protected in the contrary to CanSetType.
		/// </summary>
		/// <param name="value">The object to set.</param>
		/// <exception cref="System.InvalidCastException">The value can not be set this variable.</exception>
		protected void CheckSetValue(object value)
        {
            if (value == null)
			{
                throw new System.ArgumentNullException();
			}

            // Checked against the runtime type of the value, not the declared type of the
            // argument.
            if (!CanSetType(value.GetType()))
			{
                throw new System.InvalidCastException();
			}
        }

        /// <summary>
        /// Checks if given type can be returned by this property object.
        /// </summary>
        /// <param name="t">The given type.</param>
        /// <exception cref="System.InvalidCastException">The type can not be read from this variable.</exception>
        protected void CheckGetValue(System.Type t)
        {
            if (!CanGetType(t))
			{
                throw new System.InvalidCastException();
			}
        }

		/// <summary>
		/// Notifies the variable that priority refresh was requested. (To accelerate things like closed-loop applications).
		/// </summary>
		public virtual void PriorityRefreshSignalled()
		{
		}


        /// <summary>
        /// Does not throw, no attempt to convert. Void datatype is not supported. Return value can be <c>null</c>.
        /// </summary>
        /// <returns>Returns the value of the property.</returns>
        public virtual object GetValue()
		{
			// Without a parent there is no lock to take, so the read runs unlocked; callers
			// sharing such a property across threads must lock it themselves.
			if (m_ParentDataPoint != null)
			{
				lock (m_ParentDataPoint.SyncLockForDPPropertyAccess_ForInternalUseOfProperties)
				{
					return GetValue_AlreadyLockedBySyncLockForDPPropertyAccess();
				}
			}

			return GetValue_AlreadyLockedBySyncLockForDPPropertyAccess();
		}

		/// <summary>
		/// Does not throw, no attempt to convert. Void datatype is not supported.
		/// Return value can be <c>null</c>. Modifies <paramref name="attributes"/> to current value.
		/// </summary>
		/// <param name="attributes">return value for properties attributes</param>
		/// <returns>Returns the value of the property.</returns>
		public virtual object GetValue(out ValuePropertyAttributes attributes)
		{
			if (m_ParentDataPoint != null)
			{
				lock (m_ParentDataPoint.SyncLockForDPPropertyAccess_ForInternalUseOfProperties)
				{
					// Attributes and value are read under one lock so they describe the same
					// moment.
					attributes = m_ValueAttributes_UseSetAndIndicateChangeForSets;

					return GetValue_AlreadyLockedBySyncLockForDPPropertyAccess();
				}
			}

			// Same pairing as above, but without a parent nothing keeps a concurrent set from
			// landing between the two reads.
			attributes = m_ValueAttributes_UseSetAndIndicateChangeForSets;

			return GetValue_AlreadyLockedBySyncLockForDPPropertyAccess();
		}

		/// <summary>
		/// Checks that requested type is supported and returns value of this property as requested. If type request isn't
		/// supported an exception will be thrown. This doesn't try to convert the value.
		/// </summary>
		/// <typeparam name="T">The type of value to request.</typeparam>
		/// <returns>The casted value object.</returns>
		/// <exception cref="System.InvalidCastException">If cast could not be done.</exception>
		public virtual T GetTypedValue<T>()
		{
			if (m_ParentDataPoint != null)
			{
				lock (m_ParentDataPoint.SyncLockForDPPropertyAccess_ForInternalUseOfProperties)
				{
					return (T)GetTypedValue_AlreadyLockedBySyncLockForDPPropertyAccess(typeof(T));
				}
			}

			return (T)GetTypedValue_AlreadyLockedBySyncLockForDPPropertyAccess(typeof(T));
		}

		/// <summary>
		/// Checks that requested type is supported and returns value of this property as requested. If type request isn't
		/// supported an exception will be thrown. Modifies <paramref name="attributes"/> to current value. This doesn't try
		/// to convert the value.
		/// </summary>
		/// <typeparam name="T">The type of value to request.</typeparam>
		/// <param name="attributes">return value for properties attributes</param>
		/// <returns>The casted value object.</returns>
		/// <exception cref="System.InvalidCastException">If cast could not be done.</exception>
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

			attributes = m_ValueAttributes_UseSetAndIndicateChangeForSets;

			return (T)GetTypedValue_AlreadyLockedBySyncLockForDPPropertyAccess(typeof(T));
		}

		/// <summary>
		/// Iterates the given types to return the cast object value. This is specially designed for cases
		/// like variant when we do not exactly know that which types are supported by this data point.
		/// If none of the given types are supported an exception will be thrown. This must not be called with
		/// <c>null</c> array. This doesn't try to convert the value.
		/// </summary>
		/// <param name="prioritiezedAllowedTypes">List of types in priorization order.</param>
		/// <returns>The value as cast to one of the given types.</returns>
		/// <exception cref="System.InvalidCastException">If value could not be returned as any of given
		/// types.</exception>
		public object GetTypedValue(Type[] prioritiezedAllowedTypes)
		{
			// The attributes from the helper are dropped; only the value is returned.
			return GetTypedValue(prioritiezedAllowedTypes, out ValuePropertyAttributes dummy);
		}

		private object GetTypedValueHelper(Type[] prioritiezedAllowedTypes, out ValuePropertyAttributes attributes)
        {
            // Attributes are filled before the search so they are set even when it ends in
            // InvalidCastException.
            attributes = m_ValueAttributes_UseSetAndIndicateChangeForSets;
            // The first supported type wins: with {double, string} and a property supporting both,
            // the value comes back as double.
            for (int i = 0; i < prioritiezedAllowedTypes.Length; ++i)
            {
                if (CanGetType(prioritiezedAllowedTypes[i]))
                {
                    return GetTypedValue_AlreadyLockedBySyncLockForDPPropertyAccess(prioritiezedAllowedTypes[i]);
                }
            }

            // Reached when no listed type is supported, including an empty array.
            throw new System.InvalidCastException();
        }

		/// <summary>
		/// Iterates the given types to return the cast object value. This is specially designed for cases
		/// like variant when we do not exactly know that which types are supported by this data point.
		/// If none of the given types are supported an exception will be thrown. This must not be called with
		/// <c>null</c> array. Modifies <paramref name="attributes"/> to current value. This doesn't try
		/// to convert the value.
		/// </summary>
		/// <param name="prioritiezedAllowedTypes">List of types in priorization order.</param>
		/// <param name="attributes">return value for properties attributes</param>
		/// <returns>The value as cast to one of the given types.</returns>
		/// <exception cref="System.InvalidCastException">If value could not be returned as any of given
		/// types.</exception>
		public virtual object GetTypedValue(Type[] prioritiezedAllowedTypes, out ValuePropertyAttributes attributes)
        {
		    // A null array gives the same InvalidCastException as an array with no supported type,
		    // which keeps callers to one exception type.
		    if (prioritiezedAllowedTypes == null)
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

		    return GetTypedValueHelper(prioritiezedAllowedTypes, out attributes);
		}

		/// <summary>
		/// Gets modified attributes for this property.
		/// </summary>
		/// <returns>Variable containing attributes for this value.</returns>
		public virtual ValuePropertyAttributes GetAttributes()
		{
			if (m_ParentDataPoint != null)
			{
				lock (m_ParentDataPoint.SyncLockForDPPropertyAccess_ForInternalUseOfProperties)
				{
					return m_ValueAttributes_UseSetAndIndicateChangeForSets;
				}
			}

			return m_ValueAttributes_UseSetAndIndicateChangeForSets;
		}

		/// <summary>
		/// Sets attributes for this property.
		/// </summary>
		/// <param name="attributes">Variable containing attributes for value.</param>
		public void SetAttributes(ValuePropertyAttributes attributes)
		{
			if (m_ParentDataPoint != null)
			{
				lock (m_ParentDataPoint.SyncLockForDPPropertyAccess_ForInternalUseOfProperties)
				{
					// The change event fires only when SetAndIndicateChange reports a difference,
					// and it fires while the lock is still held.
					if(m_ValueAttributes_UseSetAndIndicateChangeForSets.SetAndIndicateChange(attributes))
					{
						LaunchDPPropertyChanged_MustBeCalledUnderSyncLockForDPPropertyAccess(false);
					}
				}
			}
			else
			{
				// Without a parent there is no data point to notify, so the change flag is
				// ignored.
				m_ValueAttributes_UseSetAndIndicateChangeForSets.SetAndIndicateChange(attributes);
			}
		}

		/// <summary>
		/// Adds a single history collector to specified input data type.
		/// </summary>
		/// <param name="historyItem">Cast value of historyItem type.</param>
		/// <returns>True if given data type could be added to history logging.</returns>
		protected virtual bool AddToHistory_AlreadyCheckedSetType(ValuePropertyHistoryItem historyItem)
		{
			return false;
		}

        /// <summary>
        /// Adds a single history collector to specified input data type.
        /// </summary>
        /// <param name="historyItem">Cast value of historyItem type.</param>
        /// <returns>True if given data type could be added to history logging.</returns>
        public bool AddHistoryValueIfTypeIsSupported<T>(ValuePropertyHistoryItem historyItem)
        {
            if(CanSetType(typeof(T)))
			{
                // The history object is created lazily and only for a supported type; an
                // unsupported type leaves it null.
                if (this.m_HistoryEnvironment == null)
				{
                    this.m_HistoryEnvironment = new ValuePropertyHistory();
				}

                // The base implementation returns false, so a history object may be created even
                // though nothing was added.
                return AddToHistory_AlreadyCheckedSetType(historyItem);
			}

            return false;
        }

		
		/// <summary>
		/// Returns function for history serialization that is used to write, as a value of <see cref="ValuePropertyHistoryItem.Value"/>
		/// member, of this object's most special supported type.
		/// For non-void types may return null if no serialization is supported. Shouldn't be called on void types.
		/// </summary>
		/// <returns>Function that writes this value's "special value" (the most specific type, e.g. CompositeValue is more specific than string)</returns>
		protected virtual Action<IWriter, object> GetHistoryValueWriter()
		{
			return null;
		}

		/// <summary>
		/// Returns function for history deserialization that is used to read <see cref="ValuePropertyHistoryItem.Value"/>
		/// member as an appropriate value type.
		/// May return null if no deserialization is supported.
		/// </summary>
		/// <returns>Function that reads node as an object and returns the object; or null if not supported.</returns>
		protected virtual Func<IReader, object> GetHistoryValueReader()
		{
			return null;
		}

		/// <summary>
		/// Wrapper for protected method - <see cref="DPValueProperty.GetHistoryValueReader()"/>.
		/// </summary>
		public Func<IReader, object> GetHistoryValueReaderPublic()
        {
			return GetHistoryValueReader();
        }

		/// <summary>
		/// Wrapper for protected method - <see cref="DPValueProperty.GetHistoryValueWriter()"/>.
		/// </summary>
		public Action<IWriter, object> GetHistoryValueWriterPublic()
        {
			return GetHistoryValueWriter();
        }

        /// <summary>
        /// Sets value for this variable.
        /// </summary>
        /// <param name="value">Value to set.</param>
        /// <param name="attributes">Value attributes to set.</param>
        /// <param name="initOnly">If true, then set value if its status is not good only.</param>
        public virtual void SetValue(object value, ValuePropertyAttributes attributes, bool initOnly = false)
		{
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


        /// <summary>
        /// Create IPendingActionManager or return null if it is not necessary (for values, that can be set immediately).
        /// </summary>
        public virtual IPendingActionManager CreatePendingActionManager(DateTime rereadLimit)
        {
            return null;
        }

        /// <summary>
        /// Creates PendingActionSetOrRefresh or PendingActionSetOrRefreshForDelayedSet
        /// for this variable in the Property's datapoint. The decision of creation of xxxSet or xxxSetForDelayedSet is that
        /// this program may expect something completely different from the server than one may expect in the case
        /// of XxxSet action type.
        /// </summary>
        /// <param name="actionName">Name of the action.</param>
        /// <param name="rereadLimit">The last moment when the value needs to be read.</param>
        public void SetPropertyRereadPendingActionWhenSupported(string actionName, DateTime rereadLimit)
		{
			if (m_ParentDataPoint != null)
			{
                // CreatePendingActionManager DOESN'T NEED TO BE LOCKED BY SyncLockForDPPropertyAccess
                IPendingActionManager pam = CreatePendingActionManager(rereadLimit);
                // Null means the value is set immediately, so no pending action is stored on the
                // data point.
                if (pam != null)
                {
                    // The new descriptor replaces the data point's pending action as a whole and
                    // is never changed in place.
                    m_ParentDataPoint.PendingAction_MustBeSetOrGetButCannotBeModified
								= new PendingActionDescriptor(actionName, rereadLimit, pam);
                }
			}

			return;
		}

        /// <summary>
        /// Reads content of this object from given reader already locked by SyncLockForDPPropertyAccess.
        /// </summary>
        /// <param name="reader">The serialization message to use.</param>
        protected override void ReadContent_AlreadyLockedBySyncLockForDPPropertyAccess(IReader reader)
        {
            // A missing unit is read as an empty string, matching the default the writer leaves
            // out.
            m_Unit = StringHelper.InternSafe(reader.ReadValueAsAttribute(
                DataPoint.DataXmlNamespaceString, DataPoint.XmlAttributeStr_Unit, string.Empty));
            // A missing time stamp reads as DateTime.MinValue and a missing quality as Unknown.
            m_ValueAttributes_UseSetAndIndicateChangeForSets = new ValuePropertyAttributes(
                reader.ReadValueAsAttribute(
                    DataPoint.DataXmlNamespaceString, DataPoint.XmlAttributeStr_TimeStamp, DateTime.MinValue),
                reader.ReadValueAsAttribute(
                    DataPoint.DataXmlNamespaceString, DataPoint.XmlAttributeStr_Quality, ValuePropertyQuality.Unknown));

            // The setter is used in order to store reference to this DP and to protect part of code against race-conditions.
            // This may require redesign in new DP system, so that the setter would not be necessary.
            reader.SerializationParameters.SetData("histValReader",GetHistoryValueReader());

			// The history reader must already be in the serialization parameters when this history
			// object is read.
			m_HistoryEnvironment = reader.ReadObject<ValuePropertyHistory>(
                    DataPoint.HistoryXmlNamespaceString, DataPoint.XmlElementStr_History);
        }

        /// <summary>
        /// Writes content of this object to given writer.
        /// </summary>
        /// <param name="writer">The serialization message to use.</param>
        protected override void WriteContent_AlreadyLockedBySyncLockForDPPropertyAccess(IWriter writer)
        {
            SerializationParameters parameters = writer.SerializationParameters;

            // The unit is written unless the parameter is present and true; a null parameter set
            // still writes it.
            if(parameters?.GetData(SerializeOnlyValuesSerializationParameters, default(bool)) != true)
            {
                writer.WriteValueAsAttribute(DataPoint.DataXmlNamespaceString, DataPoint.XmlAttributeStr_Unit, m_Unit, string.Empty);
            }

            if (m_HistoryEnvironment != null)
            {
                // The history writer must be in the serialization parameters before the history
                // object is written.
                writer.SerializationParameters.SetData("histValWriter", GetHistoryValueWriter());

                // Before this change, serialization was done for object 'historyObjects' and the resulting XMl looked something like this:
                //    <hist>
                //        <hobj dpId="a2fb38ef-245e-4989-876b-853f1f71ea65" projectId="40259deb-8509-46b7-904f-a5d4acae2cd3"
                //            propertyName="AI-1" val_ascdt="2007-05-16T15:19:22">
                //            <val>0.8</val> ... 
                // So the serialization was to deliver a list of 'hobj' nodes and each such node contained all the data about single point in time 
                //      ('val_ascdt' attribute), including: dpId, projectId, propertyName and the value. The new 'hist' node is this:
                //      <hist
                //          dpId="e518ee1e-0d2c-4b16-859e-471e5a32a662"
                //          interval="00:15:00"
                //          projectId="4717625a-72ce-4a7b-9551-fdf4dc07628f"
                //          propertyName="AI-1">
                //              <vals>
                //                  <v hv_ascdt="2019-11-11 07:00:00">6.7</v>
                //                  <v hv_ascdt="2019-11-11 07:15:00">8.1</v>
                // In order to keep switchable compatibility, make the serialization that actually do the change depend on a parameter in the writer's serialization parameters.
                // In another place (history backend) there's code related to this parameter - search string: isHistoryV2
                if (writer.SerializationParameters.GetData<bool>("isHistoryV2", false) == true)
                {
                    // This layout writes the history fields directly into the current element
                    // instead of wrapping them in a history child, as the non-V2 branch does.
                    writer.WriteValueAsAttribute(DataPoint.HistoryXmlNamespaceString, DataPoint.XmlAttributeStr_DpId, m_HistoryEnvironment.DpId);
                    writer.WriteValueAsAttribute(DataPoint.HistoryXmlNamespaceString, "projectId", m_HistoryEnvironment.ProjectId);
                    writer.WriteValueAsAttribute(DataPoint.HistoryXmlNamespaceString, "propertyName", m_HistoryEnvironment.PropertyName);
                    writer.WriteValueAsAttribute(DataPoint.HistoryXmlNamespaceString, DataPoint.XmlAttributeStr_HistoryInterval, m_HistoryEnvironment.Interval);
                    if(!string.IsNullOrEmpty(m_HistoryEnvironment.ErrorMessage))
                        writer.WriteValueAsElement(DataPoint.HistoryXmlNamespaceString, "errorMessage", m_HistoryEnvironment.ErrorMessage);
                    // An empty or null history list writes no values element at all.
                    if (m_HistoryEnvironment.History != null && m_HistoryEnvironment.History.Count > 0)
                        writer.WriteListOfObjects(DataPoint.HistoryXmlNamespaceString, "values", m_HistoryEnvironment.History);
                }
                else 
                    writer.WriteObject(DataPoint.HistoryXmlNamespaceString, DataPoint.XmlElementStr_History, m_HistoryEnvironment);
            }
            else
            {
                // Time stamp and quality are written only without history, yet ReadContent always
                // reads them back; with history they come back as MinValue and Unknown.
                writer.WriteValueAsAttribute(DataPoint.DataXmlNamespaceString, DataPoint.XmlAttributeStr_TimeStamp, m_ValueAttributes_UseSetAndIndicateChangeForSets.TimeStamp);
                writer.WriteValueAsAttribute(DataPoint.DataXmlNamespaceString, DataPoint.XmlAttributeStr_Quality, m_ValueAttributes_UseSetAndIndicateChangeForSets.Quality);
            }
        }

		/// <summary>
		/// Attempts to merge other variable into this. Returns true if successful. Does nothing otherwide.
		/// For magic property compatibility only.
		/// </summary>
		/// <param name="other">The other IMergable object.</param>
		/// <returns>True if success.</returns>
		public virtual bool Merge(IMergeable other)
        {
            return false;
        }

	}

}
