using System;
using System.Collections.Generic;
using System.Linq;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.SCADA.Shared.Data;
using RALROVO.SCADA.Shared.Plugins.DPProperties;
using RALROVO.SCADA.Shared;
using RALROVO.SCADA.Shared.History;
using RALROVO.SCADA.Shared.Security;
using RALROVO.SCADA.Core;
using RALROVO.SCADA.Shared.Data.Core;
using RALROVO.SCADA.Shared.ToolbarCommunication;

namespace RALROVO.SCADA.Data.BasicDPProperties.ValueProperties
{
    /// <summary>
    /// One time-stamped sample of a double time series.
    /// </summary>
    [SerializationGuid("85D4F122-4656-4293-BB23-70FC1C4DD6B8")]
    public struct DoubleValueTimeLineValue : IRalrovoSerializable
    {
        public DateTime TimeStamp;
        public Double DoubleValue;
        #region IRalrovoSerializable Members

        public string DefaultName
        {
            get { return "doubleValueTimeLine"; }
        }

        public Guid TypeId
        {
            get { return SerializationGuidAttribute.GetTypeGuid(this.GetType()); }
        }

        public void ReadFrom(IReader reader)
        {
            // A missing element reads as DateTime.MinValue and 0.
            this.TimeStamp = reader.ReadValueAsElement<DateTime>("http://dev.scada-vendor.example/scada/basic-props", "ts", DateTime.MinValue);
            this.DoubleValue = reader.ReadValueAsElement<Double>("http://dev.scada-vendor.example/scada/basic-props", "dv", 0);
        }

        public void WriteTo(IWriter writer)
        {
            writer.WriteValueAsElement<DateTime>("http://dev.scada-vendor.example/scada/basic-props", "ts", this.TimeStamp);
            writer.WriteValueAsElement<Double>("http://dev.scada-vendor.example/scada/basic-props", "dv", this.DoubleValue);
        }

        #endregion
    }

    /// <summary>
    /// DP property, která může uchovat čas + double.
    /// </summary>
    [SerializationGuid("CBB72011-257E-4E25-8D29-2E8EC75B12F6")]
    public class DoubleValueTimeLineProperty : DPValueProperty
    {
        /// <summary>
        /// Name of the property
        /// </summary>
        public const String PropertyName = "DoubleValueTimeLine";

        private static readonly Type[] m_SupportedGetTypes = new Type[] { typeof(DoubleValueTimeLineValue[]) };
        private static readonly Type[] m_SupportedSetTypes = new Type[] { typeof(DoubleValueTimeLineValue[]) };

        
        /// <summary>
        /// May be null; it stays null until a value is set or a non-empty list is read from
        /// storage.
        /// </summary>
        private DoubleValueTimeLineValue[] m_Value;

        /// <summary>
        /// Konstruktor
        /// </summary>
        /// <param name="parentDataPoint">Datapoint to which the property belongs</param>
        public DoubleValueTimeLineProperty(DataPoint parentDataPoint) : this("???", String.Empty, parentDataPoint)
        {
        }

        /// <summary>
        /// Konstruktor
        /// </summary>
        /// <param name="name">Name of the property</param>
        /// <param name="unit">Unit of the property's value</param>
        /// <param name="parentDataPoint">Datapoint to which the property belongs</param>
        public DoubleValueTimeLineProperty(String name, String unit, DataPoint parentDataPoint)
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
        /// Returns the property value typed as the type specified. The value is returned from a clone or a safe copy of data.
        /// 
        /// This method is always called under the sync lock that protects all access to DPProperty objects contained on a DataPoint.
        /// </summary>
        /// <param name="t">Types that the value should be typed as.</param>
        /// <returns>A value in the specified type t.</returns>
        protected override Object GetTypedValue_AlreadyLockedBySyncLockForDPPropertyAccess(Type t)
        {
            this.CheckGetValue(t);

            if (t == typeof(DoubleValueTimeLineValue[]))
            {
                return this.m_Value == null ? null : (DoubleValueTimeLineValue[])this.m_Value.Clone();
            }

            throw new ApplicationException("Unexpected exception in GetTypedValue_AlreadyLockedBySyncLockForDPPropertyAccess.");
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
            DoubleValueTimeLineValue[] newValue = (DoubleValueTimeLineValue[])value;

            // Compares by reference first and then element by element. Passing the same array
            // again counts as unchanged even after the caller has edited it in place.
            if (!ReferenceEquals(this.m_Value, newValue) && !DoubleValueTimeLineProperty.ArrayCompare(this.m_Value, newValue))
            {
                changed = true;
                // The caller's array is stored without a copy, so the caller and this property
                // share it.
                this.m_Value = newValue;
            }

            if (changed)
            {
                this.LaunchDPPropertyChanged_MustBeCalledUnderSyncLockForDPPropertyAccess(initOnly);
            }
        }

        /// <summary>
        /// Compares element by element with the structural equality comparer. Two nulls are equal.
        /// A null first array against a non-null second is unequal. A non-null first array against
        /// null is unequal, because the structural Equals returns false for a null argument.
        /// </summary>
        static bool ArrayCompare(DoubleValueTimeLineValue[] a1, DoubleValueTimeLineValue[] a2)
        {
            if ((Object)a1 != null)
                return ((System.Collections.IStructuralEquatable)a1).Equals((Object)a2,
                    System.Collections.StructuralComparisons.StructuralEqualityComparer);
            else return (Object)a1 == (Object)a2;
        }

        /// <summary>
        /// Returns a value.
        /// 
        /// This method is always called under the sync lock that protects all access to DPProperty objects contained on a DataPoint.
        /// </summary>
        /// <returns>The value of the property.</returns>
        protected override Object GetValue_AlreadyLockedBySyncLockForDPPropertyAccess()
        {
            return this.m_Value;
        }

        #region IRalrovoSerializable Members

        public override string DefaultName
        {
            get { return "doubleValueTimeLine"; }
        }

        /// <summary>
        /// Přečte z bufferu data.
        /// </summary>
        /// <param name="reader">Buffer pro čtení</param>
        protected override void ReadContent_AlreadyLockedBySyncLockForDPPropertyAccess(IReader reader)
        {
            base.ReadContent_AlreadyLockedBySyncLockForDPPropertyAccess(reader);

            IList<DoubleValueTimeLineValue> tmp = null;

            tmp = reader.ReadListOfObjects<DoubleValueTimeLineValue>("http://dev.scada-vendor.example/scada/basic-props", "vals", "v");

            // When no list is read, the previous value is kept rather than cleared.
            if (tmp != null)
            {
                this.m_Value = tmp.ToArray();
            }
        }

        /// <summary>
        /// Zapíše data do bufferu.
        /// </summary>
        /// <param name="writer">Buffer pro zápis</param>
        protected override void WriteContent_AlreadyLockedBySyncLockForDPPropertyAccess(IWriter writer)
        {
            base.WriteContent_AlreadyLockedBySyncLockForDPPropertyAccess(writer);

            // Null and empty arrays are both left out of storage, so after reading they leave the
            // existing value unchanged, and an empty series can come back as null.
            if (this.m_Value != null && this.m_Value.Length > 0)
                writer.WriteListOfObjects<DoubleValueTimeLineValue>("http://dev.scada-vendor.example/scada/basic-props", "vals", "v", this.m_Value);
        }
        #endregion
    }

    public class DoubleValueTimeLinePropertyDescription : DPPropertyDescription
    {
        public DoubleValueTimeLinePropertyDescription()
            : base("Double value time line")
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
        public override DPProperty CreateInstance(params object[] creationParameters)
        {
            return new DoubleValueTimeLineProperty((String)creationParameters[0], String.Empty,
                (DataPoint)creationParameters[1]);
        }
    }
}
