/*
 * Exposes a boolean as a data point property backed by a bool communication variable. The property
 * keeps its own value in m_Value. Callers that already hold the property lock use the
 * _AlreadyLocked methods to check, convert, compare, store and serialize it. Incoming values pass
 * through Convert.ToBoolean in the setter, in the equality test and in the compare-and-set method.
 * Typed reads accept only bool.
 */
using System;

namespace RALROVO.SCADA.Data.CommunicationDPProperties
{
    using System.Xml.Schema;
    using RALROVO.Core.Persistence.Serialization;
    using RALROVO.SCADA.Data;
    using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
    using RALROVO.SCADA.Shared;
    using RALROVO.SCADA.Shared.Data;

    [SerializationGuid("6FD7A040-40A4-4185-A1E7-143CF9A6E3B5")]
    public class BoolCommunicationValueProperty : CommunicationValueProperty
    {
        #region Private fields ---------------------------------------------------------

        /// <summary>
        /// Both arrays list only bool and are static, so every instance shares the same arrays.
        /// </summary>
        private static readonly Type[] m_SupportedGetTypes = new Type[]
                { typeof(bool)
        };

        private static readonly Type[] m_SupportedSetTypes = new Type[]
                { typeof(bool)
        };

        /// <summary>
        /// This backing value starts false, matching the false initial value given to the
        /// communication variable.
        /// </summary>
        private bool m_Value;

        #endregion ----------------------------------------------------------------------

        #region Constructors -----------------------------------------------------------

        /// <summary>
        /// This constructor chains to the full one with the placeholder name "???", an empty unit
        /// and UTC time treatment.
        /// </summary>
        public BoolCommunicationValueProperty(DataPoint parentDataPoint)
            : this("???", string.Empty, parentDataPoint, DateTimeKindTreatment.UTC)
        {
        }

        /// <summary>
        /// Each call creates a new bool variable with the given name, an empty unit, ReadWrite
        /// access, initial value false and a fresh Guid. The unit argument goes only to the base
        /// property.
        /// </summary>
        public BoolCommunicationValueProperty(string name, string unit,
                DataPoint parentDataPoint,
                DateTimeKindTreatment dateTimeKind = DateTimeKindTreatment.UTC)
            : base(
                new BoolCommunicationVariable(name, string.Empty, ValueAccess.ReadWrite,
                        false, Guid.NewGuid()), unit, parentDataPoint, dateTimeKind)
        {
        }

        #endregion ----------------------------------------------------------------------

        #region Public properties ------------------------------------------------------

        public override Type[] SupportedGetTypes => m_SupportedGetTypes;

        public override Type[] SupportedSetTypes => m_SupportedSetTypes;

        #endregion ----------------------------------------------------------------------

        #region Protected methods ------------------------------------------------------

        /// <inheritdoc />
        protected override object GetTypedValue_AlreadyLockedBySyncLockForDPPropertyAccess(
                Type t)
        {
            // CheckGetValue runs first. Any requested type other than bool falls through to the
            // ApplicationException below.
            this.CheckGetValue(t);

            if (t == typeof(bool))
            {
                return m_Value;
            }

            throw new ApplicationException(
                    "Unexpected exception in GetTypedValue_AlreadyLockedBySyncLockForDPPropertyAccess.");
        }

        /// <inheritdoc />
        protected override void SetValue_AlreadyLockedBySyncLockForDPPropertyAccess(
                object value, ValuePropertyAttributes attributes, bool initOnly)
        {
            // The value is converted before it reaches the base setter. For example, the string
            // "True" or the number 1 becomes true, and a value that cannot be converted throws.
            this.CheckSetValue(value);
            base.SetValue_AlreadyLockedBySyncLockForDPPropertyAccess(
                    Convert.ToBoolean(value), attributes, initOnly);
        }

        /// <inheritdoc />
        protected override bool ValuesEqual_AlreadyLockedBySyncLockForDPPropertyAccess(
                object value) => Convert.ToBoolean(value) == m_Value;

        protected override bool SetValuesAndIndicateChange_AlreadyLockedBySyncLockForDPPropertyAccess(
                object newValue, bool setBackingField)
        {
            // Despite its name, oldValue holds the converted new value. For example, with m_Value
            // false and newValue 1, it becomes true, differs from m_Value, and is stored when
            // setBackingField is true; the method returns true either way.
            bool oldValue = Convert.ToBoolean(newValue);

            if (m_Value != oldValue)
            {
                if (setBackingField)
                {
                    m_Value = oldValue;
                }

                return true;
            }

            return false;
        }

        /// <inheritdoc />
        protected override object GetValue_AlreadyLockedBySyncLockForDPPropertyAccess() =>
                m_Value;

        #endregion ----------------------------------------------------------------------

        #region Public properties ------------------------------------------------------

        public override string DefaultName => "boolValue";

        #endregion ----------------------------------------------------------------------

        #region RALROVO XML Serializable ---------------------------------------------------

        protected override void ReadContent_AlreadyLockedBySyncLockForDPPropertyAccess(
                IReader reader)
        {
            base.ReadContent_AlreadyLockedBySyncLockForDPPropertyAccess(reader);
            // The base content is read before element "v", mirroring WriteContent. Both sides must
            // keep the same order.
            m_Value = reader.ReadValueAsElement<bool>(
                        @"http://dev.jalmedor.eu/scada/comm-props", "v", false);
        }

        protected override void WriteContent_AlreadyLockedBySyncLockForDPPropertyAccess(
                IWriter writer)
        {
            base.WriteContent_AlreadyLockedBySyncLockForDPPropertyAccess(writer);
            // The boolean is written as element "v" in the comm-props namespace, after the base
            // content.
            writer.WriteValueAsElement<bool>(@"http://dev.jalmedor.eu/scada/comm-props", "v",
                    m_Value);
        }

        #endregion ----------------------------------------------------------------------
    }
}
