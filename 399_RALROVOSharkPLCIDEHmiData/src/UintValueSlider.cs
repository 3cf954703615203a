using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SharkPLC.IDE.HmiData
{
    /// <summary>
    /// UI element that visualizes a uint value slider
    /// </summary>
    [SerializationGuid("127BB437-6A46-4856-9049-66CF1B3AA8D9")]
    public class UintValueSlider : ValueSliderBase<ushort>
    {
       /// <summary>
        /// Xml element name of uint value slider.
        /// </summary>
        public const string XML_ELEMENT_uintValueSlider = "uintValueSlider";

        /// <summary>
        /// Xml element definition.
        /// </summary>
        public override string DefaultName
        {
            get
            {
                // Despite the name this slider uses ushort values; the element name must stay
                // stable.
                return XML_ELEMENT_uintValueSlider;
            }
        }
    }
}
