using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SharkPLC.IDE.HmiData
{
    /// <summary>
    /// UI element that visualizes a lreal value slider
    /// </summary>
    [SerializationGuid("C3C8F938-92DD-4B0A-A294-0E3F1816D085")]
    public class LrealValueSlider : ValueSliderBase<double>
    {
        /// <summary>
        /// Xml element name of lreal value slider.
        /// </summary>
        public const string XML_ELEMENT_lrealValueSlider = "lrealValueSlider";

        /// <summary>
        /// Xml element definition.
        /// </summary>
        public override string DefaultName
        {
            get
            {
                // The slider value is double; this element name must stay stable for saved files.
                return XML_ELEMENT_lrealValueSlider;
            }
        }
    }
}
