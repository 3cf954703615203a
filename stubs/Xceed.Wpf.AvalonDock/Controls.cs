// Stand-in for AvalonDock's layout controls (Xceed.Wpf.AvalonDock.Controls): the pane, tab and
// content controls the shell's theme styles and its adapters recognise, the layout items (close
// command, view), and the visual-tree search AvalonDock offers as an extension.
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Xceed.Wpf.AvalonDock.Layout;

namespace Xceed.Wpf.AvalonDock.Controls
{
    public abstract class LayoutItem : FrameworkElement
    {
        public LayoutContent LayoutElement { get; private set; }

        public object Model => LayoutElement?.Content;

        public ICommand CloseCommand { get; set; }

        /// <summary>The presenter showing the content.</summary>
        public ContentPresenter View { get; private set; }

        internal void Attach(LayoutContent content)
        {
            LayoutElement = content;
            View = new ContentPresenter { Content = content.Content };
        }
    }

    public class LayoutAnchorableItem : LayoutItem
    {
    }

    public class LayoutDocumentItem : LayoutItem
    {
    }

    public class LayoutDocumentPaneControl : TabControl
    {
        public ILayoutElement Model { get; set; }
    }

    public class LayoutAnchorablePaneControl : TabControl
    {
        public ILayoutElement Model { get; set; }
    }

    public class LayoutDocumentControl : Control
    {
        public LayoutContent Model { get; set; }
    }

    public class LayoutAnchorableControl : Control
    {
        public LayoutAnchorable Model { get; set; }
    }

    public class LayoutDocumentTabItem : Control
    {
        public LayoutContent Model { get; set; }

        public LayoutItem LayoutItem => Model?.Root?.Manager?.GetLayoutItemFromModel(Model);
    }

    public class LayoutAnchorableTabItem : Control
    {
        public LayoutContent Model { get; set; }
    }

    public class LayoutFloatingWindowControl : Window
    {
    }

    public static class Extentions
    {
        /// <summary>Every visual descendant of the given type, depth first.</summary>
        public static IEnumerable<T> FindVisualChildren<T>(this DependencyObject depObj) where T : DependencyObject
        {
            if (depObj == null)
            {
                yield break;
            }
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(depObj); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(depObj, i);
                if (child is T found)
                {
                    yield return found;
                }
                foreach (T childOfChild in child.FindVisualChildren<T>())
                {
                    yield return childOfChild;
                }
            }
        }
    }
}
