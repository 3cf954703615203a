// Janus.Windows.UI.Dock stand-in: panels docked in the manager's form; a group shows its panels as tabs.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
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
        public Guid Id { get; set; }
        public UIPanelGroup ParentGroup { get; internal set; }
        internal UIPanelManager Manager;
        public InheritableBoolean CloseButtonVisible { get; set; }
        public Point FloatingLocation { get; set; }
        public Size FloatingSize { get; set; }
        public bool Closed
        {
            get => m_closed;
            set { if (m_closed == value) return; m_closed = value; Visible = !value; Manager?.RaisePanelClosedChanged(this); }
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
            set { m_inner = value; if (value != null) { value.Dock = DockStyle.Fill; Controls.Add(value); } }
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
                p.Dock = DockStyle.Fill;
                page.Controls.Add(p);
                m_tabs.TabPages.Add(page);
            };
            Panels.Removed = p =>
            {
                p.ParentGroup = null;
                foreach (TabPage page in m_tabs.TabPages) if (page.Tag == p) { m_tabs.TabPages.Remove(page); break; }
            };
        }
        public UIPanelCollection Panels { get; } = new UIPanelCollection();
        public PanelGroupStyle GroupStyle { get; set; }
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
        public UIPanelManager() { Panels.Added = Place; Panels.Removed = p => p.Parent?.Controls.Remove(p); }
        public UIPanelManager(IContainer container) : this() { container?.Add(this); }
        public UIPanelCollection Panels { get; } = new UIPanelCollection();
        public Control ContainerControl { get; set; }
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
            if (panel.Parent != ContainerControl) ContainerControl.Controls.Add(panel);
        }
        public void BeginPanelInfo() { }
        /// <summary>The dock information follows the panels' adding: each panel takes its edge and size now.</summary>
        public void EndPanelInfo() { foreach (UIPanelBase p in Panels) Place(p); }
        static DockStyle ToDock(PanelDockStyle s) => s == PanelDockStyle.Left ? DockStyle.Left : s == PanelDockStyle.Right ? DockStyle.Right : s == PanelDockStyle.Top ? DockStyle.Top : s == PanelDockStyle.Bottom ? DockStyle.Bottom : DockStyle.Fill;
        public void AddDockPanelInfo(Guid id, PanelGroupStyle style, PanelDockStyle dock, bool closed, Size size, bool autoHide)
        { m_dock[id] = ToDock(dock); m_size[id] = size; }
        public void AddDockPanelInfo(Guid id, PanelDockStyle dock, Size size, bool autoHide) { m_dock[id] = ToDock(dock); m_size[id] = size; }
        public void AddDockPanelInfo(Guid id, Guid parentId, int height, bool autoHide) { }
        public void AddDockPanelInfo(Guid id, Guid parentId, PanelGroupStyle style, bool closed, int height, bool autoHide) { }
        public void AddFloatingPanelInfo(Guid id, Point location, Size size, bool closed) { }
        public void AddFloatingPanelInfo(Guid id, Guid parentId, int height, bool closed) { }
        public void AddFloatingPanelInfo(Guid id, PanelGroupStyle style, bool closed, Point location, Size size, bool b) { }
        public UIPanelLayout GetLayout() => new UIPanelLayout();
        public void LoadLayout(UIPanelLayout layout) { }
        public void RemoveRedundantGroups() { }
        public void BeginInit() { }
        public void EndInit() { }
    }
}
