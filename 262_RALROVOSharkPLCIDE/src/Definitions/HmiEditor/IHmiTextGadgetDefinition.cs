using RALROVO.SharkPLC.IDE.Hmi.Base.Views;
using RALROVO.SharkPLC.IDE.Definitions.Hmi.Base;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiEditor
{
    /// <summary>
    /// Base interface for text gadget type definitions.
    /// </summary>
    public interface IHmiTextGadgetDefinition
        : IHmiGadgetDefinition, IHmiGadgetExplorerItem
    {
        /// <summary>
        /// Identifying key of this gadget type.
        /// </summary>
        string Key { get; }
        /// <summary>
        /// The one name and icon of the definition and of its gadget explorer node.
        /// </summary>
        new string Name { get; }
        new System.Uri Icon { get; }
        /// <summary>
        /// A template instance of this gadget type.
        /// </summary>
        IHmiTextGadget EmptyInstance { get; }

        #region properties

        /// <summary>
        /// Whether gadgets of this type may host child gadgets.
        /// </summary>
        bool CanHostChildren { get; }

        #endregion
    }

}
