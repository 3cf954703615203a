using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SharkPLC.IDE.HmiData
{
    /// <summary>
    /// UI element that visualizes a sint value slider
    /// </summary>
    [SerializationGuid("2DBD7462-9021-4569-B0EB-C35DDFB6CF8B")]
    public class SintValueSlider : ValueSliderBase<sbyte>
    {
        /// <summary>
        /// Xml element name of sint value slider.
        /// </summary>
        public const string XML_ELEMENT_sintValueSlider = "sintValueSlider";

        /// <summary>
        /// Xml element definition.
        /// </summary>
        public override string DefaultName
        {
            get
            {
                // The slider value is sbyte; this element name must stay stable for saved files.
                return XML_ELEMENT_sintValueSlider;
            }
        }
    }
}
