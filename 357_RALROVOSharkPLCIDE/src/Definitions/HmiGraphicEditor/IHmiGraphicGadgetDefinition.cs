/*
 * Adds a string TypeId to the gadget definition contract for graphic gadgets.
 */
using RALROVO.SharkPLC.IDE.Definitions.Hmi.Base;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor
{
    public interface IHmiGraphicGadgetDefinition : IHmiGadgetDefinition
    {
        string TypeId { get; }
    }
}
