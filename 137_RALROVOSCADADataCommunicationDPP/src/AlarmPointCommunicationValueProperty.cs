/*
 * Exposes an alarm-point value as a data point property that is backed by a communication
 * variable. The property keeps its own AlarmPointValue in m_Value. Callers that already hold the
 * property lock use the _AlreadyLocked methods to read, compare, replace and serialize that value.
 * Typed get and set accept only the one type listed in the static arrays. A set is checked by
 * CheckSetValue before it is passed to the base class.
 */
namespace RALROVO.SCADA.Data.CommunicationDPProperties
{
    using RALROVO.Core.Persistence.Serialization;
    using RALROVO.JalmeDor.RT2Com.Shared;
    using RALROVO.SCADA.Data;
    using RALROVO.SCADA.Shared;
    using RALROVO.SCADA.Shared.Data;
    using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
    using System;
    using System.Xml.Schema;

    [SerializationGuid("F12E38A3-3557-4FC9-8A55-53D49B180EB8")]
    public class AlarmPointCommunicationValueProperty : CommunicationValueProperty
    {
        #region Private fields ---------------------------------------------------------

        /// <summary>
        /// Both arrays hold only AlarmPointValue. They are static, so every instance shares them
        /// and SupportedGetTypes and SupportedSetTypes return the same array objects.
        /// </summary>
        private static readonly Type[] m_SupportedGetTypes =
                new Type[] { typeof(AlarmPointValue)};
        private static readonly Type[] m_SupportedSetTypes =
                new Type[] { typeof(AlarmPointValue) };

        /// <summary>
        /// The getters read this backing value and the compare-and-set method replaces it. It holds
        /// the type's default until a set or ReadContent assigns it.
        /// </summary>
        private AlarmPointValue m_Value;

        #endregion ----------------------------------------------------------------------

        #region Constructors -----------------------------------------------------------

        /// <summary>
        /// This convenience constructor uses the placeholder name "???", an empty unit and UTC time
        /// treatment, then chains to the full constructor.
        /// </summary>
        public AlarmPointCommunicationValueProperty(DataPoint parentDataPoint)
            : this("???", string.Empty, parentDataPoint,
            DateTimeKindTreatment.UTC)
        {
        }

        /// <summary>
        /// Each call creates a new communication variable with the given name, an empty unit,
        /// ReadWrite access, an empty initial value and a fresh Guid. The unit argument goes to the
        /// base property, not to the variable.
        /// </summary>
        public AlarmPointCommunicationValueProperty(string name, string unit,
                DataPoint parentDataPoint, DateTimeKindTreatment dateTimeKind =
                DateTimeKindTreatment.UTC)
            : base(new BasicTpgCommunicationVariable(name, string.Empty,
                    ValueAccess.ReadWrite, BasicTpgValue.Empty, Guid.NewGuid()), unit,
                    parentDataPoint, dateTimeKind)
        {
        }

        #endregion ----------------------------------------------------------------------

        #region Protected methods ------------------------------------------------------

        /// <inheritdoc />
        protected override object GetTypedValue_AlreadyLockedBySyncLockForDPPropertyAccess(Type t)
        {
            // CheckGetValue runs first. The comparison below then accepts only an exact
            // AlarmPointValue request and throws ApplicationException for anything else.
            this.CheckGetValue(t);

            if (t == typeof(AlarmPointValue))
            {
                // This returns the field itself, not the clone that GetValue_AlreadyLocked
                // returns.
                return m_Value;
            }
            else
            {
                throw new ApplicationException(
                        "Cannot convert to given type: AlarmPointCommunicationValueProperty.");
            }
        }

        /// <inheritdoc />
        protected override bool ValuesEqual_AlreadyLockedBySyncLockForDPPropertyAccess(
                object value) => m_Value.Equals(value);

        /// <inheritdoc />
        protected override bool SetValuesAndIndicateChange_AlreadyLockedBySyncLockForDPPropertyAccess(
                object newValue, bool setBackingField)
        {
            // Change detection relies on AlarmPointValue.Equals. An equal value returns false and
            // leaves the field untouched.
            if (!(m_Value.Equals(newValue)))
            {
                // When setBackingField is false the method only reports that the value differs, so
                // a caller can test for a change without storing it.
                if (setBackingField)
                {
                    m_Value = (AlarmPointValue)newValue;
                }

                return true;
            }

            return false;
        }

        /// <inheritdoc />
        protected override object GetValue_AlreadyLockedBySyncLockForDPPropertyAccess() =>
                m_Value.Clone();

        /// <inheritdoc />
        protected override void SetValue_AlreadyLockedBySyncLockForDPPropertyAccess(
                object value, ValuePropertyAttributes attributes, bool initOnly)
        {
            // CheckSetValue runs before the cast. A value of another type makes the cast throw, so
            // only an AlarmPointValue reaches the base setter.
            this.CheckSetValue(value);
            base.SetValue_AlreadyLockedBySyncLockForDPPropertyAccess(
                    (AlarmPointValue)value, attributes, initOnly);
        }

        protected override void ReadContent_AlreadyLockedBySyncLockForDPPropertyAccess(
                IReader reader)
        {
            // The base content is read before element "v", in the same order WriteContent writes
            // them. Reading in another order would misalign the stream.
            base.ReadContent_AlreadyLockedBySyncLockForDPPropertyAccess(reader);
            m_Value = reader.ReadObject<AlarmPointValue>(
                        @"http://dev.jalmedor.eu/scada/comm-props", "v");
        }

        protected override void WriteContent_AlreadyLockedBySyncLockForDPPropertyAccess(
                IWriter writer)
        {
            base.WriteContent_AlreadyLockedBySyncLockForDPPropertyAccess(writer);
            // The value is written as element "v" in the comm-props namespace, after the base
            // content. ReadContent reads it back under the same name.
            writer.WriteObject(@"http://dev.jalmedor.eu/scada/comm-props", "v", m_Value);
        }

        #endregion ----------------------------------------------------------------------

        #region Public properties ------------------------------------------------------

        public override Type[] SupportedGetTypes => m_SupportedGetTypes;

        public override Type[] SupportedSetTypes => m_SupportedSetTypes;

        public override string DefaultName => "alarmPointValue";

        #endregion ----------------------------------------------------------------------
    }
}
