/*
 * A context menu for diagram tools that, once opened for a tool environment, passes each item to
 * an optional filter event. It then sets the command target of each MenuItem container to that
 * environment's diagram component, except for items whose attached ItemTargetType is Element.
 */
using System.Windows.Controls;
using System.Windows;

namespace RALROVO.Diagrams.Wpf.Tools
{
    public class DiagramContextMenu : ContextMenu
    {
        public delegate void FilterOnOpenedHandler(ToolEnvironmentBase env, object item);
        public event FilterOnOpenedHandler OpenedItemsFilter;

        /// <summary>
        /// The handler runs before GetItemTargetType is read, so a handler may change an item's
        /// attached target type and so decide whether that item is retargeted.
        /// </summary>
        internal void RaiseOpenedItemsFilter(ToolEnvironmentBase env)
        {
            // Items are retargeted whether or not a filter handler is attached.
                foreach (DependencyObject itm in Items)
                {
                    if (OpenedItemsFilter != null) OpenedItemsFilter(env, itm);
                    switch (GetItemTargetType(itm))
                    {
                        case ItemTargetType.DiagramComponent:
                            // ContainerFromElement finds the container that hosts the item; only
                            // MenuItem containers are retargeted, and any other container is left
                            // as it is.
                            if (ContainerFromElement(itm) is MenuItem) ((MenuItem)(ContainerFromElement(itm))).CommandTarget = env.DiagramComponent;
                            break;
                        case ItemTargetType.Element:
                            //does nothing
                            break;
                    }
                }
        }

        #region static-dependency property 

        /// <summary>
        /// Any item without an explicit value gets the default DiagramComponent and is therefore
        /// retargeted.
        /// </summary>
        public static readonly DependencyProperty ItemTargetTypeProperty = DependencyProperty.RegisterAttached("ItemTargetType", typeof(ItemTargetType), typeof(DiagramContextMenu), new PropertyMetadata(ItemTargetType.DiagramComponent));

        public enum ItemTargetType { DiagramComponent, Element };
        public static ItemTargetType GetItemTargetType(DependencyObject obj) { return (ItemTargetType)obj.GetValue(ItemTargetTypeProperty); }
        public static void SetItemTargetType(DependencyObject obj, ItemTargetType value) { obj.SetValue(ItemTargetTypeProperty, value); }
        #endregion static-dependency property 
    }
}
