using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SharkPLC.IDE.HmiData
{
    /// <summary>
    /// Data model of the SINT_VALUE_SLIDER Shark control element
    /// </summary>
    [SerializationGuid("2DBD7462-9021-4569-B0EB-C35DDFB6CF8B")]
    public class SintValueSlider : ValueSliderBase<sbyte>
    {
        /// <summary>
        /// XML tag name of the serialization file
        /// </summary>
        public const string XML_ELEMENT_sintValueSlider = "sintValueSlider";

        /// <inheritdoc />
        public override string DefaultName => XML_ELEMENT_sintValueSlider;
    }
}
