using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SharkPLC.IDE.HmiData
{
    /// <summary>
    /// UI element that visualizes a ulint value slider
    /// </summary>
    [SerializationGuid("E2231896-BF62-40F9-B6A1-7DA46C6158CF")]
    public class UlintValueSlider : ValueSliderBase<ulong>
    {
        /// <summary>
        /// Xml element name of ulint value slider.
        /// </summary>
        public const string XML_ELEMENT_ulintValueSlider = "ulintValueSlider";

        /// <summary>
        /// Xml element definition.
        /// </summary>
        public override string DefaultName
        {
            get
            {
                // The slider value is ulong; this element name must stay stable for saved files.
                return XML_ELEMENT_ulintValueSlider;
            }
        }
    }
}
