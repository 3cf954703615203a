using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SharkPLC.IDE.HmiData
{
    /// <summary>
    /// Data model of the LINT_VALUE_SLIDER Shark control element
    /// </summary>
    [SerializationGuid("BCC4FA2D-E175-47E3-9E6F-EA34446C1509")]
    public class LintValueSlider : ValueSliderBase<long>
    {
        /// <summary>
        /// XML tag name of the serialization file
        /// </summary>
        public const string XML_ELEMENT_lintValueSlider = "lintValueSlider";

        /// <inheritdoc />
        public override string DefaultName => XML_ELEMENT_lintValueSlider;
    }
}
