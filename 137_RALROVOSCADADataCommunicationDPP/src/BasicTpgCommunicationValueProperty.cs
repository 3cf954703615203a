/*
 * Exposes a BasicTpgValue as a data point property backed by a communication variable of the
 * matching type. The property keeps its own copy of the value in m_Value. Callers that already
 * hold the property lock use the _AlreadyLocked methods to read, compare, replace and serialize
 * it. Typed access is limited to the one type in the static arrays, and a set is checked by
 * CheckSetValue before it goes to the base class.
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

    [SerializationGuid("FA471065-6595-4EBF-B250-715345D060F0")]
    public class BasicTpgCommunicationValueProperty : CommunicationValueProperty
    {
        #region Private fields ---------------------------------------------------------

        /// <summary>
        /// Both arrays list only BasicTpgValue. Every instance shares them through the
        /// SupportedGetTypes and SupportedSetTypes properties.
        /// </summary>
        private static readonly Type[] m_SupportedGetTypes =
                new Type[] { typeof(BasicTpgValue)};
        private static readonly Type[] m_SupportedSetTypes =
                new Type[] { typeof(BasicTpgValue) };

        /// <summary>
        /// The getters read this backing value and the compare-and-set method replaces it. It holds
        /// the type's default until a set or ReadContent assigns it.
        /// </summary>
        private BasicTpgValue m_Value;

        #endregion ----------------------------------------------------------------------

        #region Constructors -----------------------------------------------------------

        /// <summary>
        /// This constructor chains to the full one with the placeholder name "???", an empty unit
        /// and UTC time treatment.
        /// </summary>
        public BasicTpgCommunicationValueProperty(DataPoint parentDataPoint)
            : this("???", string.Empty, parentDataPoint,
            DateTimeKindTreatment.UTC)
        {
        }

        /// <summary>
        /// Each call builds a new variable with the given name, an empty unit, ReadWrite access,
        /// BasicTpgValue.Empty and a fresh Guid. The unit argument is passed to the base property
        /// only.
        /// </summary>
        public BasicTpgCommunicationValueProperty(string name, string unit,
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
            // CheckGetValue runs before the exact type test. Any request other than BasicTpgValue
            // ends in ApplicationException.
            this.CheckGetValue(t);

            if (t == typeof(BasicTpgValue))
            {
                // This returns the field itself, whereas GetValue_AlreadyLocked returns the result
                // of Clone.
                return m_Value;
            }
            else
            {
                throw new ApplicationException(
                        "Cannot convert to given type: BasicTpgCommunicationValueProperty.");
            }
        }

        /// <inheritdoc />
        protected override bool ValuesEqual_AlreadyLockedBySyncLockForDPPropertyAccess(
                object value) => m_Value.Equals(value);

        /// <inheritdoc />
        protected override bool SetValuesAndIndicateChange_AlreadyLockedBySyncLockForDPPropertyAccess(
                object newValue, bool setBackingField)
        {
            // Equality is decided by BasicTpgValue.Equals. An equal value returns false and the
            // field is left as it is.
            if (!(m_Value.Equals(newValue)))
            {
                // When setBackingField is false the method only reports a difference, so a caller
                // can check for a change without storing it.
                if (setBackingField)
                {
                    m_Value = (BasicTpgValue)newValue;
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
            // The cast runs after CheckSetValue and throws for a value of another type. Only a
            // BasicTpgValue is handed to the base setter.
            this.CheckSetValue(value);
            base.SetValue_AlreadyLockedBySyncLockForDPPropertyAccess(
                    (BasicTpgValue)value, attributes, initOnly);
        }

        protected override void ReadContent_AlreadyLockedBySyncLockForDPPropertyAccess(
                IReader reader)
        {
            // The base content comes first and element "v" second, mirroring WriteContent.
            // Changing either order alone would break reading of saved content.
            base.ReadContent_AlreadyLockedBySyncLockForDPPropertyAccess(reader);
            m_Value = reader.ReadObject<BasicTpgValue>(
                        @"http://dev.jalmedor.eu/scada/comm-props", "v");
        }

        protected override void WriteContent_AlreadyLockedBySyncLockForDPPropertyAccess(
                IWriter writer)
        {
            base.WriteContent_AlreadyLockedBySyncLockForDPPropertyAccess(writer);
            // The value is written as element "v" in the comm-props namespace, after the base
            // content, where ReadContent expects it.
            writer.WriteObject(@"http://dev.jalmedor.eu/scada/comm-props", "v", m_Value);
        }

        #endregion ----------------------------------------------------------------------

        #region Public properties ------------------------------------------------------

        public override Type[] SupportedGetTypes => m_SupportedGetTypes;

        public override Type[] SupportedSetTypes => m_SupportedSetTypes;

        public override string DefaultName => "basicTpgValue";

        #endregion ----------------------------------------------------------------------
    }
}
