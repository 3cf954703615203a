/*
 * Reads a data-point table gadget's id from the shared item id property, and its unit, returning
 * an empty string when the stored unit is null or whitespace.
 */
using System;

namespace RALROVO.SharkPLC.IDE.Definitions.DpTableTemplateModel
{
    public static class DpTableGadgetExtensions
    {
        public static Guid GetId(this DpTableGadget dpTableGadget)
        {
            return ItemProperties.IdProperty.Get(dpTableGadget);
        }

        public static string GetUnit(this DpTableGadget dpTableGadget)
        {
            string result = DpTableGadgetProperties.Unit.Get(dpTableGadget);
            if (string.IsNullOrWhiteSpace(result))
                result = string.Empty;
            return result;
        }
    }
}
