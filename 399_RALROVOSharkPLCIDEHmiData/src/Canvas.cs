using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SharkPLC.IDE.HmiData
{
    /// <summary>
    /// Panel that positions children by left/top offset.
    /// </summary>
    [SerializationGuid("8565F6B3-FECB-47D5-89FB-E6D8C5942880")]
    public class Canvas : Panel
    {
        /// <summary>
        /// Xml element definition.
        /// </summary>
        public const string XML_ELEMENT_canvas = "canvas";

        /// <summary>
        /// Default name for element.
        /// </summary>
        public override string DefaultName
        {
            get
            {
                // This element name identifies canvas panels in saved files and must stay stable.
                return XML_ELEMENT_canvas;
            }
        }
    }
}
