using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SharkPLC.IDE.HmiData
{
    /// <summary>
    /// Data model of the UDINT_VALUE_SLIDER Shark control element
    /// </summary>
    [SerializationGuid("BEDD2C3F-92F6-4BA4-B053-E978D5DBF746")]
    public class UdintValueSlider : ValueSliderBase<uint>
    {
        /// <summary>
        /// XML tag name of the serialization file
        /// </summary>
        public const string XML_ELEMENT_udintValueSlider = "udintValueSlider";

        /// <inheritdoc />
        public override string DefaultName => XML_ELEMENT_udintValueSlider;
    }
}
