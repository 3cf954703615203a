using System;
using System.Linq;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.SCADA.Shared.Data;
using RALROVO.SCADA.Shared.Plugins.DPProperties;

namespace RALROVO.SCADA.Data.BasicDPProperties.ValueProperties
{
    /// <summary>
    /// Stores a data point's tag set under the fixed name "Tags_V1", which TagValueDataFilter uses
    /// to find it.
    /// </summary>
    [SerializationGuid("E1B9DDBD-BF76-4C04-9F61-0626D2D774BB")]
    public class TagValueProperty : DPValueProperty
    {
        /// <summary>
        /// Name of the property
        /// </summary>
        public const String PropertyName = "Tags_V1";

        private static readonly Type[] m_SupportedGetTypes = new Type[] { typeof(TagTupleCollection) };
        private static readonly Type[] m_SupportedSetTypes = new Type[] { typeof(TagTupleCollection) };

        private TagTupleCollection m_Value;

        /// <summary>
        /// Konstruktor
        /// </summary>
        /// <param name="parentDataPoint">Datapoint to which the property belongs</param>
        public TagValueProperty(DataPoint parentDataPoint) : this("???", String.Empty, parentDataPoint)
        {
        }

        /// <summary>
        /// Konstruktor
        /// </summary>
        /// <param name="name">Name of the property</param>
        /// <param name="unit">Unit of the property's value</param>
        /// <param name="parentDataPoint">Datapoint to which the property belongs</param>
        public TagValueProperty(String name, String unit, DataPoint parentDataPoint)
            : base(name, unit, parentDataPoint)
        {
        }

        /// <summary>
        /// Is a server property?
        /// </summary>
        public override bool IsServerProperty
        {
            get { return false; }
        }

        /// <summary>
        /// Supported get types
        /// </summary>
        public override Type[] SupportedGetTypes
        {
            get { return m_SupportedGetTypes; }
        }

        /// <summary>
        /// Supported set types
        /// </summary>
        public override Type[] SupportedSetTypes
        {
            get { return m_SupportedSetTypes; }
        }

        /// <summary>
        /// Sets the value of the property.
        /// 
        /// This method is always called under the sync lock that protects all access to DPProperty objects contained on a DataPoint.
        /// </summary>
        /// <param name="value">A value. The value must be of of 'supported get types'.</param>
        /// <param name="attributes">A Value property change attributes. Can be null.</param>
        /// <param name="initOnly">True if the event should indicate that the value was only initialized. This value is taken into account only while searching for events to launch
        /// when the attributes argument is Nothing. If attributes is null, the reference to attributes.IsOnlyInit is used instead.</param>
        protected override void SetValue_AlreadyLockedBySyncLockForDPPropertyAccess(Object value, ValuePropertyAttributes attributes, Boolean initOnly)
        {
            this.CheckSetValue(value);
            Boolean changed = this.m_ValueAttributes_UseSetAndIndicateChangeForSets.SetAndIndicateChange(attributes);
            TagTupleCollection newValue = (TagTupleCollection)value;

            // Only a different reference counts as a change; passing the same instance again, even
            // if modified in place, does not store a clone and raises the event only if the
            // attributes changed.
            if (!ReferenceEquals(this.m_Value, newValue))
            {
                changed = true;
                // Stores a clone so later changes by the caller to its collection do not reach the
                // stored value. A null newValue with a non-null stored value throws
                // NullReferenceException here.
                this.m_Value = newValue.Clone();
            }

            if (changed)
            {
                this.LaunchDPPropertyChanged_MustBeCalledUnderSyncLockForDPPropertyAccess(initOnly);
            }
        }

        /// <summary>
        /// Returns a value.
        /// 
        /// This method is always called under the sync lock that protects all access to DPProperty objects contained on a DataPoint.
        /// </summary>
        /// <returns>The value of the property.</returns>
        protected override Object GetValue_AlreadyLockedBySyncLockForDPPropertyAccess()
        {
            // Returns the stored collection itself, not a copy, so a caller that modifies it
            // changes the property's value without raising a change event.
            return this.m_Value;
        }

        /// <summary>
        /// Returns the property value typed as the type specified. The value is returned from a clone or a safe copy of data.
        /// 
        /// This method is always called under the sync lock that protects all access to DPProperty objects contained on a DataPoint.
        /// </summary>
        /// <param name="t">Types that the value should be typed as.</param>
        /// <returns>A value in the specified type t.</returns>
        protected override Object GetTypedValue_AlreadyLockedBySyncLockForDPPropertyAccess(Type t)
        {
            this.CheckGetValue(t);

            if (t == typeof(TagTupleCollection))
            {
                return this.m_Value == null ? null : this.m_Value.Clone();
            }

            throw new ApplicationException("Unexpected exception in GetTypedValue_AlreadyLockedBySyncLockForDPPropertyAccess.");
        }

        #region IRalrovoSerializable Members

        public override string DefaultName
        {
            get { return "tagValue"; }
        }

        /// <summary>
        /// Přečte z bufferu data.
        /// </summary>
        /// <param name="reader">Buffer pro čtení</param>
        protected override void ReadContent_AlreadyLockedBySyncLockForDPPropertyAccess(IReader reader)
        {
            base.ReadContent_AlreadyLockedBySyncLockForDPPropertyAccess(reader);
            // Replaces the stored collection with the one read under "v", the name WriteContent
            // uses.
            this.m_Value = reader.ReadObject<TagTupleCollection>("http://dev.scada-vendor.example/scada/basic-props", "v");
        }

        /// <summary>
        /// Zapíše data do bufferu.
        /// </summary>
        /// <param name="writer">Buffer pro zápis</param>
        protected override void WriteContent_AlreadyLockedBySyncLockForDPPropertyAccess(IWriter writer)
        {
            base.WriteContent_AlreadyLockedBySyncLockForDPPropertyAccess(writer);
            // Writes the stored collection under "v", the name ReadContent expects.
            writer.WriteObject("http://dev.scada-vendor.example/scada/basic-props", "v", (IRalrovoSerializable)this.m_Value);
        }

        #endregion
    }

    public class TagValuePropertyDescription : DPPropertyDescription
    {
        public TagValuePropertyDescription()
            : base("Tag variable")
        {
        }

        public override bool IsActionProperty
        {
            get { return false; }
        }

        /// <summary>
        /// Method that creates new instance of the DPProperty according to this description. When calling it on IPC server the parameters have
        /// to be instances of MarshalByRefObjects.
        /// </summary>
        /// <param name="creationParameters">Parameters of property. First item of the array is a name. Second item of the
        /// array is a parent DataPoint. </param>
        /// <returns>
        /// New instance of the DPProperty.
        /// </returns>
        public override DPProperty CreateInstance(params object[] creationParameters) {
            return new TagValueProperty((String)creationParameters[0], String.Empty,
                (DataPoint)creationParameters[1]);
        }
    }
}
