using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SharkPLC.IDE.HmiData
{
    /// <summary>
    /// UI element that visualizes a udint value slider
    /// </summary>
    [SerializationGuid("BEDD2C3F-92F6-4BA4-B053-E978D5DBF746")]
    public class UdintValueSlider : ValueSliderBase<uint>
    {
        /// <summary>
        /// Xml element name of udint value slider.
        /// </summary>
        public const string XML_ELEMENT_udintValueSlider = "udintValueSlider";

        /// <summary>
        /// Xml element definition.
        /// </summary>
        public override string DefaultName
        {
            get
            {
                // The slider value is uint; this element name must stay stable for saved files.
                return XML_ELEMENT_udintValueSlider;
            }
        }
    }
}
