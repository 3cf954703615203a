/*
 * Lets a caller collect every VisualAttributes a gadget uses in one list, for example one entry
 * per setter value.
 */
using System.Collections.Generic;

namespace RALROVO.JalmeDor.SCADA.Application.Shared.Gadgets.BasicGadgets.AccessoryClasses
{
    public interface IVisualAttributes
    {
        List<VisualAttributes> VisualAttributesList
        {
            get;
        }
    }
}
