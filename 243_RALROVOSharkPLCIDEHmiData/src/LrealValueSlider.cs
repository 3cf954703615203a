using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SharkPLC.IDE.HmiData
{
    /// <summary>
    /// Data model of the LREAL_VALUE_SLIDER Shark control element
    /// </summary>
    [SerializationGuid("C3C8F938-92DD-4B0A-A294-0E3F1816D085")]
    public class LrealValueSlider : ValueSliderBase<double>
    {
        /// <summary>
        /// XML tag name of the serialization file
        /// </summary>
        public const string XML_ELEMENT_lrealValueSlider = "lrealValueSlider";

        /// <inheritdoc />
        public override string DefaultName => XML_ELEMENT_lrealValueSlider;
    }
}
