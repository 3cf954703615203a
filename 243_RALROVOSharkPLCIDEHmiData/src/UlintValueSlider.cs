using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SharkPLC.IDE.HmiData
{
    /// <summary>
    /// Data model of the ULINT_VALUE_SLIDER Shark control element
    /// </summary>
    [SerializationGuid("E2231896-BF62-40F9-B6A1-7DA46C6158CF")]
    public class UlintValueSlider : ValueSliderBase<ulong>
    {
        /// <summary>
        /// XML tag name of the serialization file
        /// </summary>
        public const string XML_ELEMENT_ulintValueSlider = "ulintValueSlider";

        /// <inheritdoc />
        public override string DefaultName => XML_ELEMENT_ulintValueSlider;
    }
}
