// Janus.Windows.UI.Tab stand-in: a TabControl raising the Janus tab events.
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace Janus.Windows.UI.Tab
{
    public enum TabVisualStyle { Standard, Office, VS, Office2003, Office2007, VS2005 }
    public enum TextOrientation { Horizontal, VerticalLeft, VerticalRight }
    public class TabEventArgs : EventArgs
    {
        public TabEventArgs(UITabPage page, UITabPage previous) { Page = page; PreviousPage = previous; }
        public UITabPage Page { get; }
        public UITabPage PreviousPage { get; }
    }
    public delegate void TabEventHandler(object sender, TabEventArgs e);
    public class TabCancelEventArgs : CancelEventArgs
    {
        public TabCancelEventArgs(UITabPage page) { Page = page; }
        public UITabPage Page { get; }
    }
    public delegate void TabCancelEventHandler(object sender, TabCancelEventArgs e);

    public class UITabPage : TabPage
    {
        public bool TabVisible { get; set; } = true;
        /// <summary>The page's position among its tab control's pages (-1 outside one).</summary>
        public int Index => Parent is TabControl tab ? tab.TabPages.IndexOf(this) : -1;
    }

    public class UITab : TabControl, ISupportInitialize
    {
        UITabPage m_previous;
        public bool MultiLine { get => Multiline; set => Multiline = value; }
        public bool ShowCloseButton { get; set; }
        public TabVisualStyle VisualStyle { get; set; }
        public TextOrientation TextOrientation { get; set; }
        public new UITabPage SelectedTab { get => base.SelectedTab as UITabPage; set => base.SelectedTab = value; }
        public event TabEventHandler SelectedTabChanged;
        public event TabCancelEventHandler ClosingTab;
        public event TabEventHandler TabClosed;
        protected override void OnSelectedIndexChanged(EventArgs e)
        {
            base.OnSelectedIndexChanged(e);
            RaiseSelectedTabChanged();
        }
        /// <summary>The first page added becomes the selected tab, also before the control has a handle (where
        /// the TabControl selects it without raising SelectedIndexChanged).</summary>
        protected override void OnControlAdded(ControlEventArgs e)
        {
            base.OnControlAdded(e);
            if (SelectedIndex < 0 && TabCount == 1)
            {
                SelectedIndex = 0;
                RaiseSelectedTabChanged();
            }
        }
        protected override void OnControlRemoved(ControlEventArgs e)
        {
            base.OnControlRemoved(e);
            if (e.Control == m_previous) m_previous = null;
        }
        /// <summary>A page removed: the tab then selected is shown and raised as SelectedTabChanged.</summary>
        protected override Control.ControlCollection CreateControlsInstance() => new PageCollection(this);
        class PageCollection : TabControl.ControlCollection
        {
            readonly UITab m_owner;
            public PageCollection(UITab owner) : base(owner) { m_owner = owner; }
            public override void Remove(Control value) { base.Remove(value); m_owner.SelectedTab?.Show(); m_owner.RaiseSelectedTabChanged(); }
        }
        /// <summary>The focus leaving a page being removed passes to the tab control before its selected index
        /// follows the removal: no selected page is entered then.</summary>
        protected override void OnEnter(EventArgs e) { if (SelectedIndex < TabCount) base.OnEnter(e); }
        void RaiseSelectedTabChanged()
        {
            var page = SelectedTab;
            if (page == m_previous) return;
            SelectedTabChanged?.Invoke(this, new TabEventArgs(page, m_previous));
            m_previous = page;
        }
        /// <summary>Closes a page as the close button does: ClosingTab may cancel, TabClosed follows.</summary>
        public void CloseTab(UITabPage page)
        {
            var args = new TabCancelEventArgs(page);
            ClosingTab?.Invoke(this, args);
            if (args.Cancel) return;
            TabPages.Remove(page);
            TabClosed?.Invoke(this, new TabEventArgs(page, null));
        }
        public void BeginInit() { }
        public void EndInit() { }
    }

    public class UITabLayoutConverter : TypeConverter { }
}
