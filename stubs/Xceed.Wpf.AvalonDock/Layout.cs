// Stand-in for AvalonDock's layout model (Xceed.Wpf.AvalonDock.Layout): a tree of layout elements
// (root, panels, panes, anchorables, documents) that keeps each child's parent, with the members the
// SharkPLC IDE shell calls; serializable with XmlSerializer as the shell's layout loading uses it.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Serialization;

namespace Xceed.Wpf.AvalonDock.Layout
{
    public interface ILayoutElement
    {
        ILayoutContainer Parent { get; }
        ILayoutRoot Root { get; }
    }

    public interface ILayoutContainer : ILayoutElement
    {
        IEnumerable<ILayoutElement> Children { get; }
        void RemoveChild(ILayoutElement element);
        void ReplaceChild(ILayoutElement oldElement, ILayoutElement newElement);
    }

    public interface ILayoutRoot
    {
        DockingManager Manager { get; }
    }

    public interface ILayoutPanelElement : ILayoutElement
    {
    }

    public interface ILayoutUpdateStrategy
    {
        bool BeforeInsertAnchorable(LayoutRoot layout, LayoutAnchorable anchorableToShow, ILayoutContainer destinationContainer);
        void AfterInsertAnchorable(LayoutRoot layout, LayoutAnchorable anchorableShown);
        bool BeforeInsertDocument(LayoutRoot layout, LayoutDocument anchorableToShow, ILayoutContainer destinationContainer);
        void AfterInsertDocument(LayoutRoot layout, LayoutDocument anchorableShown);
    }

    [Serializable]
    [XmlInclude(typeof(LayoutPanel)), XmlInclude(typeof(LayoutAnchorablePane)), XmlInclude(typeof(LayoutDocumentPane)),
     XmlInclude(typeof(LayoutDocumentPaneGroup)), XmlInclude(typeof(LayoutAnchorable)), XmlInclude(typeof(LayoutDocument))]
    public abstract class LayoutElement : ILayoutElement
    {
        [XmlIgnore]
        public ILayoutContainer Parent { get; internal set; }

        [XmlIgnore]
        public ILayoutRoot Root
        {
            get
            {
                ILayoutElement element = this;
                while (element.Parent != null)
                {
                    element = element.Parent;
                }
                return element as ILayoutRoot;
            }
        }
    }

    /// <summary>A layout element holding children of one kind; adding a child makes this its parent.</summary>
    [Serializable]
    public abstract class LayoutGroup<T> : LayoutElement, ILayoutContainer where T : class, ILayoutElement
    {
        private readonly ObservableCollection<T> m_Children = new ObservableCollection<T>();

        protected LayoutGroup()
        {
            m_Children.CollectionChanged += OnChildrenCollectionChanged;
        }

        public string Name { get; set; }

        public ObservableCollection<T> Children => m_Children;

        IEnumerable<ILayoutElement> ILayoutContainer.Children => m_Children;

        private void OnChildrenCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
            {
                foreach (LayoutElement element in e.OldItems.OfType<LayoutElement>())
                {
                    if (element.Parent == this)
                    {
                        element.Parent = null;
                    }
                }
            }
            if (e.NewItems != null)
            {
                foreach (LayoutElement element in e.NewItems.OfType<LayoutElement>())
                {
                    if (element.Parent != null && element.Parent != this)
                    {
                        element.Parent.RemoveChild(element);
                    }
                    element.Parent = this;
                }
            }
        }

        public void RemoveChild(ILayoutElement element)
        {
            m_Children.Remove((T)element);
        }

        public void ReplaceChild(ILayoutElement oldElement, ILayoutElement newElement)
        {
            int index = m_Children.IndexOf((T)oldElement);
            m_Children.RemoveAt(index);
            m_Children.Insert(index, (T)newElement);
        }
    }

    [Serializable]
    public abstract class LayoutPositionableGroup<T> : LayoutGroup<T> where T : class, ILayoutElement
    {
        [XmlIgnore]
        public GridLength DockWidth { get; set; } = new GridLength(1.0, GridUnitType.Star);

        [XmlIgnore]
        public GridLength DockHeight { get; set; } = new GridLength(1.0, GridUnitType.Star);
    }

    [Serializable]
    public class LayoutPanel : LayoutPositionableGroup<LayoutElement>, ILayoutPanelElement
    {
        public LayoutPanel()
        {
        }

        public LayoutPanel(LayoutElement firstChild)
        {
            Children.Add(firstChild);
        }

        public Orientation Orientation { get; set; }
    }

    [Serializable]
    public class LayoutAnchorablePane : LayoutPositionableGroup<LayoutAnchorable>, ILayoutPanelElement
    {
        public LayoutAnchorablePane()
        {
        }

        public LayoutAnchorablePane(LayoutAnchorable anchorable)
        {
            Children.Add(anchorable);
        }

        [XmlIgnore]
        public LayoutContent SelectedContent => Children.FirstOrDefault(x => x.IsSelected);
    }

    [Serializable]
    public class LayoutDocumentPane : LayoutPositionableGroup<LayoutContent>, ILayoutPanelElement
    {
        [XmlIgnore]
        public LayoutContent SelectedContent => Children.FirstOrDefault(x => x.IsSelected);
    }

    [Serializable]
    public class LayoutDocumentPaneGroup : LayoutPositionableGroup<LayoutDocumentPane>, ILayoutPanelElement
    {
    }

    [Serializable]
    public class LayoutAnchorGroup : LayoutGroup<LayoutAnchorable>
    {
    }

    [Serializable]
    public class LayoutAnchorSide : LayoutGroup<LayoutAnchorGroup>
    {
    }

    [Serializable]
    public class LayoutFloatingWindow : LayoutGroup<LayoutElement>
    {
    }

    [Serializable]
    public abstract class LayoutContent : LayoutElement
    {
        private bool m_IsSelected;
        private bool m_IsActive;

        public event EventHandler IsSelectedChanged;

        public string ContentId { get; set; }

        public string Title { get; set; }

        [XmlIgnore]
        public object Content { get; set; }

        public bool IsSelected
        {
            get { return m_IsSelected; }
            set
            {
                if (m_IsSelected != value)
                {
                    m_IsSelected = value;
                    IsSelectedChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>An active content is also selected.</summary>
        public bool IsActive
        {
            get { return m_IsActive; }
            set
            {
                m_IsActive = value;
                if (value)
                {
                    IsSelected = true;
                }
            }
        }

        public double FloatingWidth { get; set; }

        public double FloatingHeight { get; set; }
    }

    [Serializable]
    public class LayoutAnchorable : LayoutContent
    {
        private bool m_IsHidden;

        public double AutoHideWidth { get; set; }

        public double AutoHideMinWidth { get; set; }

        public double AutoHideHeight { get; set; }

        public double AutoHideMinHeight { get; set; }

        [XmlIgnore]
        public bool IsHidden => m_IsHidden;

        /// <summary>Hiding moves the anchorable to the root's hidden list; showing it takes it back out.</summary>
        [XmlIgnore]
        public bool IsVisible
        {
            get { return !m_IsHidden; }
            set
            {
                if (value == !m_IsHidden)
                {
                    return;
                }
                LayoutRoot root = Root as LayoutRoot;
                m_IsHidden = !value;
                if (root == null)
                {
                    return;
                }
                if (m_IsHidden)
                {
                    Parent?.RemoveChild(this);
                    root.Hidden.Add(this);
                    Parent = root;
                }
                else
                {
                    root.Hidden.Remove(this);
                    Parent = null;
                    LayoutAnchorablePane pane = root.Descendents().OfType<LayoutAnchorablePane>().FirstOrDefault();
                    if (pane == null)
                    {
                        pane = new LayoutAnchorablePane();
                        root.RootPanel.Children.Add(pane);
                    }
                    pane.Children.Add(this);
                }
            }
        }
    }

    [Serializable]
    public class LayoutDocument : LayoutContent
    {
    }

    /// <summary>The layout's root: the panel tree, the four auto-hide sides, floating windows and hidden anchorables.</summary>
    [Serializable]
    public class LayoutRoot : LayoutElement, ILayoutContainer, ILayoutRoot
    {
        private LayoutPanel m_RootPanel;

        public LayoutRoot()
        {
            RootPanel = new LayoutPanel(new LayoutDocumentPaneGroup { Children = { new LayoutDocumentPane() } });
            TopSide = new LayoutAnchorSide { Parent = this };
            RightSide = new LayoutAnchorSide { Parent = this };
            LeftSide = new LayoutAnchorSide { Parent = this };
            BottomSide = new LayoutAnchorSide { Parent = this };
        }

        [XmlIgnore]
        public DockingManager Manager { get; internal set; }

        public LayoutPanel RootPanel
        {
            get { return m_RootPanel; }
            set
            {
                if (m_RootPanel != null && m_RootPanel.Parent == this)
                {
                    m_RootPanel.Parent = null;
                }
                m_RootPanel = value;
                if (m_RootPanel != null)
                {
                    m_RootPanel.Parent = this;
                }
            }
        }

        public LayoutAnchorSide TopSide { get; set; }

        public LayoutAnchorSide RightSide { get; set; }

        public LayoutAnchorSide LeftSide { get; set; }

        public LayoutAnchorSide BottomSide { get; set; }

        public ObservableCollection<LayoutFloatingWindow> FloatingWindows { get; } = new ObservableCollection<LayoutFloatingWindow>();

        public ObservableCollection<LayoutAnchorable> Hidden { get; } = new ObservableCollection<LayoutAnchorable>();

        IEnumerable<ILayoutElement> ILayoutContainer.Children
        {
            get
            {
                yield return RootPanel;
                yield return TopSide;
                yield return RightSide;
                yield return LeftSide;
                yield return BottomSide;
                foreach (LayoutFloatingWindow window in FloatingWindows)
                {
                    yield return window;
                }
                foreach (LayoutAnchorable anchorable in Hidden)
                {
                    yield return anchorable;
                }
            }
        }

        /// <summary>Removes an element wherever it stands in the layout.</summary>
        public void RemoveChild(ILayoutElement element)
        {
            if (element is LayoutAnchorable anchorable && Hidden.Remove(anchorable))
            {
                return;
            }
            if (element is LayoutFloatingWindow window && FloatingWindows.Remove(window))
            {
                return;
            }
            if (element.Parent != null && element.Parent != this)
            {
                element.Parent.RemoveChild(element);
            }
        }

        public void ReplaceChild(ILayoutElement oldElement, ILayoutElement newElement)
        {
            if (oldElement == RootPanel)
            {
                RootPanel = (LayoutPanel)newElement;
            }
        }
    }

    public static class Extensions
    {
        /// <summary>Every element below the given one, depth first.</summary>
        public static IEnumerable<ILayoutElement> Descendents(this ILayoutElement element)
        {
            ILayoutContainer container = element as ILayoutContainer;
            if (container == null)
            {
                yield break;
            }
            foreach (ILayoutElement child in container.Children.Where(x => x != null))
            {
                yield return child;
                foreach (ILayoutElement descendent in child.Descendents())
                {
                    yield return descendent;
                }
            }
        }

        /// <summary>The nearest parent of the given type, or null.</summary>
        public static T FindParent<T>(this ILayoutElement element)
        {
            ILayoutContainer parent = element.Parent;
            while (parent != null && !(parent is T))
            {
                parent = parent.Parent;
            }
            return parent is T found ? found : default(T);
        }
    }
}
