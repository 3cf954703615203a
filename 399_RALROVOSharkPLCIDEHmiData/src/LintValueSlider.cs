using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SharkPLC.IDE.HmiData
{
    /// <summary>
    /// UI element that visualizes a lint value slider
    /// </summary>
    [SerializationGuid("BCC4FA2D-E175-47E3-9E6F-EA34446C1509")]
    public class LintValueSlider : ValueSliderBase<long>
    {
        /// <summary>
        /// Xml element name of lint value slider.
        /// </summary>
        public const string XML_ELEMENT_lintValueSlider = "lintValueSlider";

        /// <summary>
        /// Xml element definition.
        /// </summary>
        public override string DefaultName
        {
            get
            {
                // The slider value is long; this element name must stay stable for saved files.
                return XML_ELEMENT_lintValueSlider;
            }
        }
    }
}
