/*
 * Turns a gadget view into a group with its own Guid identity and an observable list of child
 * gadget views.
 */
using System;
using RALROVO.Core.Collections;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor
{
    public interface IGroupingGraphicGadgetView : IGraphicGadgetView
    {
        public Guid Id { get; set; }
        
        public bool IsZIndexScope { get; }

        public IObservableList<IGraphicGadgetView> Children { get; }

        public bool CanCopyChildren { get; }
    }
}
