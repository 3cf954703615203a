using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SharkPLC.IDE.HmiData
{
    /// <summary>
    /// UI element that visualizes a real value slider
    /// </summary>
    [SerializationGuid("2B60B943-F473-47DC-9985-36D6B63C3149")]
    public class RealValueSlider : ValueSliderBase<float>
    {
        /// <summary>
        /// Xml element name of real value slider.
        /// </summary>
        public const string XML_ELEMENT_realValueSlider = "realValueSlider";

        /// <summary>
        /// Xml element definition.
        /// </summary>
        public override string DefaultName
        {
            get
            {
                // The slider value is float; this element name must stay stable for saved files.
                return XML_ELEMENT_realValueSlider;
            }
        }
    }
}
