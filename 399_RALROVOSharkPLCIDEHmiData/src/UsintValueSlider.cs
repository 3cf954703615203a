using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SharkPLC.IDE.HmiData
{
    /// <summary>
    /// UI element that visualizes a usint value slider
    /// </summary>
    [SerializationGuid("8B92AD7B-97B5-4960-ACCF-00DB613DDECE")]
    public class UsintValueSlider : ValueSliderBase<byte>
    {
        /// <summary>
        /// Xml element name of usint value slider.
        /// </summary>
        public const string XML_ELEMENT_usintValueSlider = "usintValueSlider";

        /// <summary>
        /// Xml element definition.
        /// </summary>
        public override string DefaultName
        {
            get
            {
                // The slider value is byte; this element name must stay stable for saved files.
                return XML_ELEMENT_usintValueSlider;
            }
        }
    }
}
