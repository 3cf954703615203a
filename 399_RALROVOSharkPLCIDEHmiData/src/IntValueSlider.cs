using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SharkPLC.IDE.HmiData
{
    /// <summary>
    /// UI element that visualizes a integer value slider
    /// </summary>
    [SerializationGuid("96E7C585-984E-4486-9E62-168808F55A1B")]
    public class IntValueSlider : ValueSliderBase<short>
    {
        /// <summary>
        /// Xml element name of int value slider.
        /// </summary>
        public const string XML_ELEMENT_intValueSlider = "intValueSlider";

        /// <summary>
        /// Xml element definition.
        /// </summary>
        public override string DefaultName
        {
            get
            {
                // Despite the name this slider uses short values; the element name must stay
                // stable.
                return XML_ELEMENT_intValueSlider;
            }
        }
    }
}
