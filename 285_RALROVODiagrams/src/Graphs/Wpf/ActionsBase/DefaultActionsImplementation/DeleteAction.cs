/*
 * Deletes diagram elements by removing their models from the underlay graph of each element's
 * parent graph. Links, nodes and ports are handled in that order of checks, and any other element
 * is skipped.
 */
using RALROVO.Diagrams.Graphs.Wpf.GraphBase;
using RALROVO.Diagrams.Wpf;
using System.Collections.Generic;
using System.Windows;

namespace RALROVO.Diagrams.Graphs.Wpf.ActionsBase.DefaultActionsImplementation
{
    public class DeleteAction : Diagrams.Wpf.ActionsBase.DefaultActionsImplementation.DeleteAction
    {
        public override void Delete(DependencyObject o, IEnumerable<DependencyObject> elements)
        {
            // The action check runs before anything is removed.
            CheckAction(o);

            var elementsList = new List<DependencyObject>(elements);

            // The foreach casts each element to FrameworkElement, so an element of any other type
            // throws InvalidCastException.
            foreach (FrameworkElement element in elements)
            {
                if (element is GraphicalLink)
                    ((GraphicalLink)element).ParentGraph.UnderlayGraph.Links.Remove(((GraphicalLink)element).WrappedModel);
                else if (element is GraphicalNode)
                    ((GraphicalNode)element).ParentGraph.UnderlayGraph.Nodes.Remove(((GraphicalNode)element).WrappedModel);
                else if (element is GraphicalPort)
                    ((GraphicalPort)element).ParentGraph.UnderlayGraph.Ports.Remove(((GraphicalPort)element).WrappedModel);
            }
        }
    }
}
