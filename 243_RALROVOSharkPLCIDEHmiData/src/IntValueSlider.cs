using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SharkPLC.IDE.HmiData
{
    /// <summary>
    /// Data model of the INT_VALUE_SLIDER Shark control element
    /// </summary>
    [SerializationGuid("96E7C585-984E-4486-9E62-168808F55A1B")]
    public class IntValueSlider : ValueSliderBase<short>
    {
        /// <summary>
        /// XML tag name of the serialization file
        /// </summary>
        public const string XML_ELEMENT_intValueSlider = "intValueSlider";

        /// <inheritdoc />
        public override string DefaultName => XML_ELEMENT_intValueSlider;
    }
}
