// Janus.Windows.UI.Dock stand-in: panels docked in the manager's form around its fill area (a control docked
// Fill, such as the MDI client); a group shows its panels as tabs, a panel outside a group a caption with a close button.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace Janus.Windows.UI.Dock
{
    public enum PanelDockStyle { Left, Right, Top, Bottom, Fill }
    public enum PanelGroupStyle { Tab, TabGroup, VerticalTiles, HorizontalTiles, OutlookNavigator }
    public class PanelActionEventArgs : EventArgs
    {
        public PanelActionEventArgs(UIPanelBase panel) { Panel = panel; }
        public UIPanelBase Panel { get; }
    }
    public delegate void PanelActionEventHandler(object sender, PanelActionEventArgs e);

    public class UIPanelCollection : Janus.Windows.UI.KeyedItemCollection<UIPanelBase>
    {
        public UIPanelCollection() { KeyOf = p => p.Name; }
    }

    public class UIPanelBase : Panel, ISupportInitialize
    {
        bool m_closed;
        Panel m_caption;
        public Guid Id { get; set; }
        public UIPanelGroup ParentGroup { get; internal set; }
        internal UIPanelManager Manager;
        Label m_close;
        InheritableBoolean m_closeButton;
        public InheritableBoolean CloseButtonVisible
        {
            get => m_closeButton;
            set { m_closeButton = value; if (m_close != null) m_close.Visible = value != InheritableBoolean.False; }
        }
        public Point FloatingLocation { get; set; }
        public Size FloatingSize { get; set; }
        public bool Closed
        {
            get => m_closed;
            set { if (m_closed == value) return; m_closed = value; Visible = !value; Manager?.RaisePanelClosedChanged(this); }
        }
        /// <summary>Outside a group the panel shows its Text as a caption; its close button closes it.</summary>
        internal void ShowCaption(bool show)
        {
            if (m_caption == null && show)
            {
                m_caption = new Panel { Dock = DockStyle.Top, Height = 20, BackColor = SystemColors.ActiveCaption };
                var title = new Label { Dock = DockStyle.Fill, Text = Text, ForeColor = SystemColors.ActiveCaptionText, TextAlign = ContentAlignment.MiddleLeft };
                TextChanged += (s, e) => title.Text = Text;
                m_caption.Controls.Add(title);
                m_close = new Label { Dock = DockStyle.Right, Width = 20, Text = "x", ForeColor = SystemColors.ActiveCaptionText, TextAlign = ContentAlignment.MiddleCenter, Visible = CloseButtonVisible != InheritableBoolean.False };
                m_close.Click += (s, e) => Closed = true;
                m_caption.Controls.Add(m_close);
                Controls.Add(m_caption);
            }
            if (m_caption != null) m_caption.Visible = show;
        }
        public void BeginInit() { }
        public void EndInit() { }
    }

    public class UIPanelInnerContainer : Panel { }

    /// <summary>A dockable panel: its inner container fills it.</summary>
    public class UIPanel : UIPanelBase
    {
        UIPanelInnerContainer m_inner;
        public UIPanelInnerContainer InnerContainer
        {
            get => m_inner;
            set { m_inner = value; if (value != null) { value.Dock = DockStyle.Fill; Controls.Add(value); value.BringToFront(); } }
        }
    }

    /// <summary>A group of panels shown as tabs.</summary>
    public class UIPanelGroup : UIPanelBase
    {
        readonly TabControl m_tabs = new TabControl { Dock = DockStyle.Fill };
        public UIPanelGroup()
        {
            Controls.Add(m_tabs);
            Panels.Added = p =>
            {
                p.ParentGroup = this;
                var page = new TabPage(p.Text) { Tag = p };
                p.TextChanged += (s, e) => page.Text = p.Text;
                m_tabs.TabPages.Add(page);
                Arrange();
            };
            Panels.Removed = p =>
            {
                p.ParentGroup = null;
                p.Parent?.Controls.Remove(p);
                foreach (TabPage page in m_tabs.TabPages) if (page.Tag == p) { m_tabs.TabPages.Remove(page); break; }
                Arrange();
            };
        }
        public UIPanelCollection Panels { get; } = new UIPanelCollection();
        PanelGroupStyle m_style;
        public PanelGroupStyle GroupStyle { get => m_style; set { m_style = value; Arrange(); } }
        /// <summary>The tab styles show the panels as tabs; the tile styles stack them in the group's height
        /// (vertical) or width (horizontal), each with its caption, the last taking what is left.</summary>
        void Arrange()
        {
            bool tiles = m_style == PanelGroupStyle.VerticalTiles || m_style == PanelGroupStyle.HorizontalTiles;
            m_tabs.Visible = !tiles;
            for (int i = 0; i < Panels.Count; i++)
            {
                UIPanelBase p = Panels[i];
                (tiles ? (Control)this : m_tabs.TabPages[i]).Controls.Add(p);
                p.ShowCaption(tiles && p is UIPanel);
                p.Dock = !tiles || i == Panels.Count - 1 ? DockStyle.Fill : m_style == PanelGroupStyle.VerticalTiles ? DockStyle.Top : DockStyle.Left;
                if (tiles) { p.Size = new Size(Width / Panels.Count, Height / Panels.Count); p.BringToFront(); }
            }
        }
        public UIPanel SelectedPanel
        {
            get => m_tabs.SelectedTab?.Tag as UIPanel;
            set { foreach (TabPage page in m_tabs.TabPages) if (page.Tag == value) m_tabs.SelectedTab = page; }
        }
    }

    /// <summary>A saved arrangement of the panels (kept as the XML text it came from).</summary>
    public class UIPanelLayout
    {
        internal string XmlString { get; set; }
        public string GetXmlString() => XmlString;
        public static UIPanelLayout FromXMLString(string xml) => new UIPanelLayout { XmlString = xml };
    }

    /// <summary>Docks its panels in the container form by the dock information given between BeginPanelInfo and EndPanelInfo.</summary>
    public class UIPanelManager : Component, ISupportInitialize
    {
        readonly Dictionary<Guid, DockStyle> m_dock = new Dictionary<Guid, DockStyle>();
        readonly Dictionary<Guid, Size> m_size = new Dictionary<Guid, Size>();
        readonly Dictionary<Guid, PanelGroupStyle> m_style = new Dictionary<Guid, PanelGroupStyle>();
        public UIPanelManager() { Panels.Added = Place; Panels.Removed = p => p.Parent?.Controls.Remove(p); }
        public UIPanelManager(IContainer container) : this() { container?.Add(this); }
        public UIPanelCollection Panels { get; } = new UIPanelCollection();
        Control m_container;
        public Control ContainerControl
        {
            get => m_container;
            set { m_container = value; if (value != null) value.ControlAdded += (s, e) => Arrange(); }
        }
        public bool TabbedMdi { get; set; }
        public Color BackColorGradientAutoHideStrip { get; set; }
        public event PanelActionEventHandler PanelClosedChanged;
        internal void RaisePanelClosedChanged(UIPanelBase panel) { PanelClosedChanged?.Invoke(this, new PanelActionEventArgs(panel)); }
        void Place(UIPanelBase panel)
        {
            panel.Manager = this;
            if (ContainerControl == null) return;
            panel.Dock = m_dock.TryGetValue(panel.Id, out var d) ? d : DockStyle.Left;
            if (m_size.TryGetValue(panel.Id, out var s) && s.Width > 0) panel.Size = s;
            if (panel is UIPanelGroup g && m_style.TryGetValue(panel.Id, out var gs)) g.GroupStyle = gs;
            panel.ShowCaption(panel is UIPanel);
            if (panel.Parent != ContainerControl) ContainerControl.Controls.Add(panel);
            Arrange();
        }
        /// <summary>Docks the container's other controls (command bars, status bar) first, then the panels in their
        /// order, outermost first; what is docked Fill takes the space left.</summary>
        void Arrange()
        {
            foreach (UIPanelBase p in Panels) if (p.Parent == ContainerControl) p.BringToFront();
            foreach (Control c in ContainerControl.Controls.Cast<Control>().ToArray()) if (c.Dock == DockStyle.Fill) c.BringToFront();
        }
        public void BeginPanelInfo() { }
        /// <summary>The dock information follows the panels' adding: each panel takes its edge and size now.</summary>
        public void EndPanelInfo() { foreach (UIPanelBase p in Panels) Place(p); }
        static DockStyle ToDock(PanelDockStyle s) => s == PanelDockStyle.Left ? DockStyle.Left : s == PanelDockStyle.Right ? DockStyle.Right : s == PanelDockStyle.Top ? DockStyle.Top : s == PanelDockStyle.Bottom ? DockStyle.Bottom : DockStyle.Fill;
        /// <summary>
        /// The closed and autoHide arguments are ignored in this stub, so a panel given as closed
        /// or auto-hidden still shows docked and open, while the Janus manager starts it closed or
        /// hidden at its edge.
        /// </summary>
        public void AddDockPanelInfo(Guid id, PanelGroupStyle style, PanelDockStyle dock, bool closed, Size size, bool autoHide)
        { m_dock[id] = ToDock(dock); m_size[id] = size; m_style[id] = style; }
        public void AddDockPanelInfo(Guid id, PanelDockStyle dock, Size size, bool autoHide) { m_dock[id] = ToDock(dock); m_size[id] = size; }
        public void AddDockPanelInfo(Guid id, Guid parentId, int height, bool autoHide) { }
        public void AddDockPanelInfo(Guid id, Guid parentId, PanelGroupStyle style, bool closed, int height, bool autoHide) { }
        /// <summary>
        /// Floating panel info is dropped in this stub, so a panel given only this info is docked
        /// Left by Place instead of floating on its own as in Janus.
        /// </summary>
        public void AddFloatingPanelInfo(Guid id, Point location, Size size, bool closed) { }
        public void AddFloatingPanelInfo(Guid id, Guid parentId, int height, bool closed) { }
        public void AddFloatingPanelInfo(Guid id, PanelGroupStyle style, bool closed, Point location, Size size, bool b) { }
        /// <summary>
        /// GetLayout gives a layout with no XML here and LoadLayout changes nothing, so a saved
        /// arrangement is never restored; the Janus manager records and reapplies the panels'
        /// positions.
        /// </summary>
        public UIPanelLayout GetLayout() => new UIPanelLayout();
        public void LoadLayout(UIPanelLayout layout) { }
        public void RemoveRedundantGroups() { }
        public void BeginInit() { }
        public void EndInit() { }
    }
}
