using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SharkPLC.IDE.HmiData
{
    /// <summary>
    /// Data model of the DINT_VALUE_SLIDER Shark control element
    /// </summary>
    [SerializationGuid("4A9389C5-9A2A-4E68-9535-23095A72DFF7")]
    public class DintValueSlider : ValueSliderBase<int>
    {
        /// <summary>
        /// XML tag name of the serialization file
        /// </summary>
        public const string XML_ELEMENT_dintValueSlider = "dintValueSlider";

        /// <inheritdoc />
        public override string DefaultName => XML_ELEMENT_dintValueSlider;
    }
}
