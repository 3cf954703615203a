using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SharkPLC.IDE.HmiData
{
    /// <summary>
    /// Data model of the REAL_VALUE_SLIDER Shark control element
    /// </summary>
    [SerializationGuid("2B60B943-F473-47DC-9985-36D6B63C3149")]
    public class RealValueSlider : ValueSliderBase<float>
    {
        /// <summary>
        /// XML tag name of the serialization file
        /// </summary>
        public const string XML_ELEMENT_realValueSlider = "realValueSlider";

        /// <inheritdoc />
        public override string DefaultName => XML_ELEMENT_realValueSlider;
    }
}
