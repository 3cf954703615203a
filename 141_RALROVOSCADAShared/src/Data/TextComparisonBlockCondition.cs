/*
 * Blocks while the text value of one data point property equals a configured string. Initialize
 * resolves the property from the collection, and ConditionHolds then compares the property's
 * current string with the configured text. Until Initialize has found a usable source, the
 * condition never holds.
 */
using System;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.Core.Utility;

namespace RALROVO.SCADA.Shared.Data
{
    /// <summary>
    /// A block condition which check a string value of the data point property.
    /// </summary>
    [SerializationGuid("74C04D50-07C6-4586-8053-79C00320CEF7")]
    public class TextComparisonBlockCondition : InterfaceValueDependentBlockCondition
    {
        private const string XmlNamespace = "http://dev.example/scada/datapoints";

        #region Constructors

        public TextComparisonBlockCondition()
        {
        }

        public TextComparisonBlockCondition(Guid dpId, string propertyName, string conditionHoldsText)
            : base(dpId, propertyName)
        {
            m_ConditionHoldsText = conditionHoldsText;
        }

        #endregion

        private string m_ConditionHoldsText;
        private DPValueProperty m_ConditionalSource_JustForRuntime;

        /// <summary>
        /// The cached source is reset first. It stays null if the data point is missing, has no
        /// value properties, lacks the named property, or cannot supply a string.
        /// </summary>
        internal override void Initialize(DataPointsCollection dataPointCollection)
        {
            m_ConditionalSource_JustForRuntime = null;
            DataPoint sourceDp = dataPointCollection[m_DpId];
            if (sourceDp != null && sourceDp.ValueProperties != null)
            {
                DPValueProperty valueProperty = sourceDp.ValueProperties[m_PropertyName];
                if (valueProperty != null && valueProperty.CanGetType(typeof (string)))
                {
                    m_ConditionalSource_JustForRuntime = valueProperty;
                }
            }
        }

        /// <summary>
        /// The string == operator is ordinal and case-sensitive. With a configured text of "ON", a
        /// value of "ON" holds, while "on" or null does not.
        /// </summary>
        public override bool ConditionHolds()
        {
            return m_ConditionalSource_JustForRuntime != null
                && m_ConditionalSource_JustForRuntime.GetTypedValue<string>() == m_ConditionHoldsText;
        }

        #region Serialization support
        public override void ReadFrom(IReader reader)
        {
            // The base attributes dpId and propName are handled first, then condText.
            base.ReadFrom(reader);

            m_ConditionHoldsText = StringHelper.InternSafe(reader.ReadValueAsAttribute(XmlNamespace, "condText", string.Empty));
        }

        public override void WriteTo(IWriter writer)
        {
            base.WriteTo(writer);

            // An empty condition text is passed as the default, which mirrors the fallback used in
            // ReadFrom.
            writer.WriteValueAsAttribute(XmlNamespace, "condText", m_ConditionHoldsText, string.Empty);
        }
        #endregion
    }
}
