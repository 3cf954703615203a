using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SharkPLC.IDE.HmiData
{
    /// <summary>
    /// Data model of the USINT_VALUE_SLIDER Shark control element
    /// </summary>
    [SerializationGuid("8B92AD7B-97B5-4960-ACCF-00DB613DDECE")]
    public class UsintValueSlider : ValueSliderBase<byte>
    {
        /// <summary>
        /// XML tag name of the serialization file
        /// </summary>
        public const string XML_ELEMENT_usintValueSlider = "usintValueSlider";

        /// <inheritdoc />
        public override string DefaultName => XML_ELEMENT_usintValueSlider;
    }
}
