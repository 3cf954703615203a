using System;

namespace RALROVO.SharkPLC.IDE.Hmi.Base.Views
{
    /// <summary>
    /// A node of the gadget explorer (toolbox) tree: a gadget category or a gadget definition.
    /// </summary>
    public interface IHmiGadgetExplorerItem
    {
        string Name { get; }

        Uri Icon { get; }
    }
}
