using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SharkPLC.IDE.HmiData
{
    /// <summary>
    /// Data model of the UINT_VALUE_SLIDER Shark control element
    /// </summary>
    [SerializationGuid("127BB437-6A46-4856-9049-66CF1B3AA8D9")]
    public class UintValueSlider : ValueSliderBase<ushort>
    {
        /// <summary>
        /// XML tag name of the serialization file
        /// </summary>
        public const string XML_ELEMENT_uintValueSlider = "uintValueSlider";

        /// <inheritdoc />
        public override string DefaultName => XML_ELEMENT_uintValueSlider;
    }
}
