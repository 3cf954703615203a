// Stand-in for AvalonDock's DockingManager (Xceed.Wpf.AvalonDock) and its XAML namespace: the
// control holding a LayoutRoot, the documents/anchorables sources, the layout items made for the
// layout's contents, and LayoutChanged.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using Xceed.Wpf.AvalonDock.Controls;
using Xceed.Wpf.AvalonDock.Layout;

[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/avalondock", "Xceed.Wpf.AvalonDock")]
[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/avalondock", "Xceed.Wpf.AvalonDock.Controls")]
[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/avalondock", "Xceed.Wpf.AvalonDock.Layout")]

namespace Xceed.Wpf.AvalonDock
{
    public class DockingManager : Control
    {
        public static readonly DependencyProperty LayoutProperty = DependencyProperty.Register(
            "Layout", typeof(LayoutRoot), typeof(DockingManager),
            new FrameworkPropertyMetadata(null, (d, e) => ((DockingManager)d).OnLayoutChanged((LayoutRoot)e.OldValue, (LayoutRoot)e.NewValue),
                (d, value) => value ?? new LayoutRoot()));

        public static readonly DependencyProperty AnchorablesSourceProperty = DependencyProperty.Register(
            "AnchorablesSource", typeof(IEnumerable), typeof(DockingManager), new FrameworkPropertyMetadata(null));

        public static readonly DependencyProperty DocumentsSourceProperty = DependencyProperty.Register(
            "DocumentsSource", typeof(IEnumerable), typeof(DockingManager), new FrameworkPropertyMetadata(null));

        public static readonly DependencyProperty LayoutUpdateStrategyProperty = DependencyProperty.Register(
            "LayoutUpdateStrategy", typeof(ILayoutUpdateStrategy), typeof(DockingManager), new FrameworkPropertyMetadata(null));

        private readonly Dictionary<LayoutContent, LayoutItem> m_LayoutItems = new Dictionary<LayoutContent, LayoutItem>();

        public DockingManager()
        {
            Layout = new LayoutRoot();
        }

        public event EventHandler LayoutChanged;

        /// <summary>Setting null gives an empty default layout.</summary>
        public LayoutRoot Layout
        {
            get { return (LayoutRoot)GetValue(LayoutProperty); }
            set { SetValue(LayoutProperty, value); }
        }

        public IEnumerable AnchorablesSource
        {
            get { return (IEnumerable)GetValue(AnchorablesSourceProperty); }
            set { SetValue(AnchorablesSourceProperty, value); }
        }

        public IEnumerable DocumentsSource
        {
            get { return (IEnumerable)GetValue(DocumentsSourceProperty); }
            set { SetValue(DocumentsSourceProperty, value); }
        }

        public ILayoutUpdateStrategy LayoutUpdateStrategy
        {
            get { return (ILayoutUpdateStrategy)GetValue(LayoutUpdateStrategyProperty); }
            set { SetValue(LayoutUpdateStrategyProperty, value); }
        }

        /// <summary>The layout item of a content of this manager's layout (made on first request), else null.</summary>
        public LayoutItem GetLayoutItemFromModel(LayoutContent content)
        {
            if (content == null || content.Root != Layout)
            {
                return null;
            }
            LayoutItem item;
            if (!m_LayoutItems.TryGetValue(content, out item))
            {
                item = content is LayoutAnchorable ? (LayoutItem)new LayoutAnchorableItem() : new LayoutDocumentItem();
                item.Attach(content);
                m_LayoutItems.Add(content, item);
            }
            return item;
        }

        private void OnLayoutChanged(LayoutRoot oldLayout, LayoutRoot newLayout)
        {
            if (oldLayout != null)
            {
                oldLayout.Manager = null;
            }
            m_LayoutItems.Clear();
            if (newLayout != null)
            {
                newLayout.Manager = this;
            }
            LayoutChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
