/*
 * Lets a caller get, as one list, every variable a gadget is bound to; DigitalSetterGadget builds
 * a new one-element list on each call.
 */
using System.Collections.Generic;

namespace RALROVO.JalmeDor.SCADA.Application.Shared.Gadgets.BasicGadgets.AccessoryClasses
{
    public interface IAttachedVariables
    {
        List<AttachedVariable> AttachedVariables
        {
            get;
        }
    }
}
