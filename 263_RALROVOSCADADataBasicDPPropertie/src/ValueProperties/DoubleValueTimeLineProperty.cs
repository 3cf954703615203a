/*
 * Stores a time line of timestamped double samples as a single data point property value. Each
 * sample is a serializable struct written as ts and dv elements. The property holds an array of
 * samples and reports a change when the attributes change or when the array differs both by
 * reference and by content. It persists the array as a vals list of v items after the base
 * content, and a null or empty array is not written at all.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.SCADA.Shared.Data;
using RALROVO.SCADA.Shared.Plugins.DPProperties;

namespace RALROVO.SCADA.Data.BasicDPProperties.ValueProperties
{
    [SerializationGuid("85D4F122-4656-4293-BB23-70FC1C4DD6B8")]
    public struct DoubleValueTimeLineValue : IRalrovoSerializable
    {
        /// <summary>
        /// Sample time. It reads back as DateTime.MinValue when the ts element is missing, and a
        /// missing dv element gives 0.0.
        /// </summary>
        public DateTime TimeStamp;
        public double DoubleValue;

        #region IRalrovoSerializable Members

        public string DefaultName
        {
            get { return "doubleValueTimeLine"; }
        }

        public void ReadFrom(IReader reader)
        {
            TimeStamp = reader.ReadValueAsElement<DateTime>("http://schemas.example/scada/basic-props", "ts", DateTime.MinValue);
            DoubleValue = reader.ReadValueAsElement<double>("http://schemas.example/scada/basic-props", "dv", 0.0);
        }

        public Guid TypeId
        {
            // Reads the Guid from the SerializationGuid attribute on this struct's runtime type.
            get { return SerializationGuidAttribute.GetTypeGuid(this.GetType()); }
        }

        public void WriteTo(IWriter writer)
        {
            writer.WriteValueAsElement<DateTime>("http://schemas.example/scada/basic-props", "ts", TimeStamp);
            writer.WriteValueAsElement<double>("http://schemas.example/scada/basic-props", "dv", DoubleValue);
        }

        #endregion IRalrovoSerializable Members
    }

    [SerializationGuid("CBB72011-257E-4E25-8D29-2E8EC75B12F6")]
    public class DoubleValueTimeLineProperty : DPValueProperty
    {
        public const string PropertyName = "DoubleValueTimeLine";

        /// <summary>
        /// Stays null until a value is set or loaded. A set value is stored as the caller's array
        /// instance, not a copy, and the getter returns that same instance.
        /// </summary>
        private DoubleValueTimeLineValue[] m_Value;

        public DoubleValueTimeLineProperty(DataPoint parentDataPoint)
            : this("???", string.Empty, parentDataPoint)
        {
        }

        public DoubleValueTimeLineProperty(string name, string unit, DataPoint parentDataPoint)
            : base(name, unit, parentDataPoint)
        {
        }

        public override bool IsServerProperty
        {
            get { return false; }
        }

        public override bool IsDefinitionProperty
        {
            get { return false; }
        }

        public override Type[] SupportedGetTypes
        {
            get
            {
                return m_SupportedGetTypes;
            }
        }

        public override Type[] SupportedSetTypes
        {
            get
            {
                return m_SupportedSetTypes;
            }
        }

        protected override object GetTypedValue_AlreadyLockedBySyncLockForDPPropertyAccess(Type t)
        {
            CheckGetValue(t);
            if (t == typeof(DoubleValueTimeLineValue[]))
            {
                return m_Value;
            }
            else
            {
                throw new ApplicationException("Unexpected exception in GetTypedValue_AlreadyLockedBySyncLockForDPPropertyAccess.");
            }
        }

        protected override void SetValue_AlreadyLockedBySyncLockForDPPropertyAccess(object value, ValuePropertyAttributes attributes, bool initOnly)
        {
            CheckSetValue(value);

            // An attribute change alone counts as a change, so an unchanged array with new
            // attributes still raises the changed event.
            bool change = m_ValueAttributes_UseSetAndIndicateChangeForSets.SetAndIndicateChange(attributes, false);

            DoubleValueTimeLineValue[] newValue = (DoubleValueTimeLineValue[])value;
            // The reference test is a fast path. Structural comparison then checks the length and
            // each sample, so a different array holding the same samples leaves both m_Value and
            // change untouched.
            if (m_Value != newValue && !ArrayCompare(m_Value, newValue))
            {
                change = true;
                m_Value = newValue;
            }

            if (change)
                LaunchDPPropertyChanged_MustBeCalledUnderSyncLockForDPPropertyAccess(initOnly);
        }

        /// <summary>
        /// If a1 is null, the result is true only when a2 is also null. Otherwise the arrays are
        /// equal when their lengths match and each pair of structs is equal field by field, for
        /// example two one-element arrays holding the same timestamp and 1.5.
        /// </summary>
        private static bool ArrayCompare(DoubleValueTimeLineValue[] a1, DoubleValueTimeLineValue[] a2)
            => a1 is not null ? ((IStructuralEquatable)a1).Equals(a2, StructuralComparisons.StructuralEqualityComparer) : a1 == a2;

        protected override object GetValue_AlreadyLockedBySyncLockForDPPropertyAccess()
        {
            return m_Value;
        }

        public override string DefaultName
        {
            get { return "doubleValueTimeLine"; }
        }

        #region additional save/load functionality

        protected override void ReadContent_AlreadyLockedBySyncLockForDPPropertyAccess(IReader reader)
        {
            base.ReadContent_AlreadyLockedBySyncLockForDPPropertyAccess(reader);
            IList<DoubleValueTimeLineValue>? list = reader.ReadListOfObjects<DoubleValueTimeLineValue>("http://schemas.example/scada/basic-props", "vals", "v");
            // If no vals list is present, m_Value keeps whatever it held before loading.
            if (list != null)
            {
                m_Value = new DoubleValueTimeLineValue[list.Count];
                list.CopyTo(m_Value, 0);
            }
        }

        protected override void WriteContent_AlreadyLockedBySyncLockForDPPropertyAccess(IWriter writer)
        {
            base.WriteContent_AlreadyLockedBySyncLockForDPPropertyAccess(writer);
            // Because empty arrays are skipped, an empty array and a null array both load back as
            // an absent list, which leaves m_Value unchanged.
            if ((m_Value != null) && (m_Value.Length > 0))
            {
                writer.WriteListOfObjects<DoubleValueTimeLineValue>("http://schemas.example/scada/basic-props",
                                                                    "vals",
                                                                    "v",
                                                                    m_Value);
            }
        }

        #endregion additional save/load functionality

        private static readonly Type[] m_SupportedGetTypes = new Type[] { typeof(DoubleValueTimeLineValue[]) };
        private static readonly Type[] m_SupportedSetTypes = new Type[] { typeof(DoubleValueTimeLineValue[]) };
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

        public override DPProperty CreateInstance(params object[] creationParameters)
        {
            // Expects the name at index 0 and the parent DataPoint at index 1. The unit is always
            // empty.
            return new DoubleValueTimeLineProperty((string)creationParameters[0], string.Empty, (DataPoint)creationParameters[1]);
        }
    }
}
