using System;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor
{
    /// <summary>
    /// Definition of a graphic gadget placed on a page (the grouping gadget is only a
    /// <see cref="HmiGraphicGadgetBaseDefinition"/>); gadget styles are kept per such definition.
    /// </summary>
    public class HmiGraphicGadgetDefinition : HmiGraphicGadgetBaseDefinition
    {
        public HmiGraphicGadgetDefinition(string name, string category, Uri icon, string typeId, Type type)
            : base(name, category, icon, typeId, type)
        {
        }
    }
}
