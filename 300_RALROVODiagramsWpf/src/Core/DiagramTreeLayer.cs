using System.Collections.Generic;
using System.Windows;

namespace RALROVO.Diagrams.Wpf
{
    /// <summary>
    /// A layer of the diagram tree (the graph, the FBD rails): its children are the diagram's
    /// elements, ordered by z-index. Written from its callers (300, the FBD editor 369).
    /// </summary>
    public class DiagramTreeLayer : LayerBase
    {
        public DiagramTree DiagramTree
        {
            get { return Parent as DiagramTree; }
        }

        /// <summary>Raises the elements above their next sibling.</summary>
        public void MoveUp(List<UIElement> elements)
        {
            foreach (var element in elements)
            {
                if (Children.Contains(element))
                    SetZIndex(element, GetZIndex(element) + 1);
            }
        }

        /// <summary>Lowers the elements below their previous sibling.</summary>
        public void MoveDown(List<UIElement> elements)
        {
            foreach (var element in elements)
            {
                if (Children.Contains(element))
                    SetZIndex(element, GetZIndex(element) - 1);
            }
        }
    }
}
