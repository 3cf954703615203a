using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Collections;
using RALROVO.SharkPLC.IDE.Definitions.Hmi.Base;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiEditor
{
    /// <summary>
    /// SPECIAL GADGET INTERFACE - DO NOT CALL INTERFACE IMETHODS MANUALLY
    /// 
    /// Provides functionality for gadgets aggregating on of more children 
    /// gadgets.
    /// 
    /// Must be implemented explicitly.
    /// </summary>
    public interface ICustomChildrenTextGadget
        : IHmiTextGadget
    {    
        /// <summary>
        /// The aggregated child gadgets of this gadget.
        /// </summary>
        IObservableList<object> Children { get; }

        /// <summary>
        /// Binds the children to the menu entry that owns this gadget.
        /// </summary>
        void TakeOwnership(HmiTextMenuEntry parent);

        /// <summary>
        /// Called when the owning entry is deleted or restored, so the children can follow.
        /// </summary>
        void OnParentDeleted();

        void OnParentUndeleted();
    }
}
