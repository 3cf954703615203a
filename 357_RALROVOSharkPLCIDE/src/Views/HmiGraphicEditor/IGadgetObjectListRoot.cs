/*
 * Root of a gadget object list, called with a set of gadget views and a grouping list item to
 * adopt them into the group or to dismiss them from it.
 */
using RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor;
using System.Collections.Generic;

namespace RALROVO.SharkPLC.IDE.Views.HmiGraphicEditor
{
    public interface IGadgetObjectListRoot
    {
        void AdoptUngroupedChildren(IEnumerable<IGraphicGadgetView> children, GadgetGroupingObjectListItemView group);
        void DismissGroupedChildren(IEnumerable<IGraphicGadgetView> children, GadgetGroupingObjectListItemView group);
    }
}
