namespace RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor.MK
{
    /// <summary>
    /// A list of all the graphic gadget group keys for embedded wizard
    /// </summary>
    public static class HmiGraphicGadgetGroupKeys
    {
        /// <summary>
        /// Embedded graphic gadgets for the standard look
        /// </summary>
        public const string EwGraphicGadgets_Standard = "Embedded Graphic Gadgets/Standard";

        /// <summary>
        /// Embedded graphic gadgets for the oceanic look
        /// </summary>
        public const string EwGraphicGadgets_Oceanic = "Embedded Graphic Gadgets/Oceanic";
    }
}
