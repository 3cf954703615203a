/*
 * Selects a TreeDataModel node inside a TreeListView, expanding each ancestor so its container
 * exists. It collects the ParentNode chain, then walks from root to target through each level's
 * container generator, selecting, scrolling to and focusing the final row. The SelectItem attached
 * property runs the same routine whenever it is set to a new node.
 */
using RALROVO.DataModel;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;


namespace RALROVO.Controls.Wpf
{
    public static class TreeListViewExtensions
    {
        public static void SelectTreeDataModelItem(this TreeListView treeListView, object item)
        {
            TreeDataModel treeDataModel = item as TreeDataModel;

            // Pushing from the node up through its parents makes the pops come out root first.
            Stack<TreeDataModel> parentNodes = new Stack<TreeDataModel>();
            while (treeDataModel != null)
            {
                parentNodes.Push(treeDataModel);
                treeDataModel = treeDataModel.ParentNode;
            }

            ItemContainerGenerator containerGenerator = treeListView.ItemContainerGenerator;
            while (parentNodes.Count > 0)
            {
                TreeListViewItem treeListViewItem =
                  containerGenerator.ContainerFromItem(parentNodes.Pop()) as TreeListViewItem;
                if (treeListViewItem == null)
                {
                    // A missing container is skipped and the generator stays at the current level,
                    // so the next node is looked up there.
                    continue;
                }

                treeListViewItem.IsExpanded = true;
                if (parentNodes.Count == 0)
                {
                    treeListViewItem.IsSelected = true;
                    treeListViewItem.BringIntoView();
                    treeListView.Focus();
                    break;
                }
                else
                {
                    // Forces layout so the item just expanded generates its child containers
                    // before ContainerFromItem is called on them.
                    treeListView.UpdateLayout();
                    containerGenerator = treeListViewItem.ItemContainerGenerator;
                }
            }
        }

        /// <summary>
        /// The callback acts only when the target is a TreeListView and the new value is a
        /// TreeDataModel; setting an equal value again raises no change callback.
        /// </summary>
        public static readonly DependencyProperty SelectItemProperty =
            DependencyProperty.RegisterAttached("SelectItem", typeof(TreeDataModel), typeof(TreeListViewExtensions),
            new FrameworkPropertyMetadata((DependencyObject d, DependencyPropertyChangedEventArgs e) =>
            {
                TreeListView treeListView = d as TreeListView;
                TreeDataModel treeDataModel = e.NewValue as TreeDataModel;
                if (treeListView != null && treeDataModel != null)
                {
                    SelectTreeDataModelItem(treeListView, treeDataModel);
                }
            }));

        public static TreeDataModel GetSelectItem(DependencyObject obj)
        {
            return (TreeDataModel)obj.GetValue(SelectItemProperty);
        }

        public static void SetSelectItem(DependencyObject obj, TreeDataModel value)
        {
            obj.SetValue(SelectItemProperty, value);
        }
    }
}
