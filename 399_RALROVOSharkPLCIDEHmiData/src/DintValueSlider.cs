using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SharkPLC.IDE.HmiData
{
    /// <summary>
    /// UI element that visualizes a dint value slider
    /// </summary>
    [SerializationGuid("4A9389C5-9A2A-4E68-9535-23095A72DFF7")]
    public class DintValueSlider : ValueSliderBase<int>
    {
        /// <summary>
        /// Xml element name of dint value slider.
        /// </summary>
        public const string XML_ELEMENT_dintValueSlider = "dintValueSlider";

        /// <summary>
        /// Xml element definition.
        /// </summary>
        public override string DefaultName
        {
            get
            {
                // The slider value is int; this element name must stay stable for saved files.
                return XML_ELEMENT_dintValueSlider;
            }
        }
    }
}
