// Stand-in for the Janus WinForms UI library (Janus.Windows.UI: CommandBars, Dock, Tab, StatusBar), which is
// not served. Only the members the callers (205, 173, 183-204, 032, 087) use, built on WinForms:
// command bars are tool strips whose items raise the commands' Click, panels are docked panels,
// tabs a TabControl, the status bar a StatusStrip.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace Janus.Windows.UI
{
    /// <summary>
    /// Imitates the command bar part of the Janus WinForms UI library on plain WinForms. A
    /// UICommandManager holds the master commands, and each bar, rebar or context menu turns its
    /// own commands into tool strip items through UICommand.CreateItem. CreateItem looks up the
    /// manager's command of the same Key and takes text, image, state and sub-commands from it.
    /// Items re-read that master command when it raises Changed, and drop-downs refill each time
    /// they open, so later edits show up. A click raises the command's Click, then the bar's
    /// CommandClick and the manager's. Bars are built only once EndInit sets Initialized; before
    /// that, adding a command does not rebuild a bar.
    /// </summary>
    public enum InheritableBoolean { Default, True, False }
    public enum BorderStyle { None, Solid, Sunken, Raised, RaisedBevel, SunkenLight3D, Default }
    public enum VisualStyle { Standard, OfficeXP, Office2003, Office2007, VS2005, Office2010 }

    /// <summary>Keyed list the Janus collections share; <see cref="Added"/> lets the owner show an added item.</summary>
    public class KeyedItemCollection<T> : CollectionBase where T : class
    {
        internal Action<T> Added, Removed;
        internal Func<T, string> KeyOf = x => null;
        public T this[int index] => (T)List[index];
        public T this[string key] { get { foreach (T x in List) if (KeyOf(x) == key) return x; return null; } }
        public int Add(T item) { int i = List.Add(item); Added?.Invoke(item); return i; }
        public void AddRange(T[] items) { foreach (T x in items) Add(x); }
        public void Remove(T item) { if (!List.Contains(item)) return; List.Remove(item); Removed?.Invoke(item); }
        public bool Contains(T item) => List.Contains(item);
    }
}

namespace Janus.Windows.UI.CommandBars
{
    public enum CommandBarType { Menu, ToolBar, MenuBar }
    public enum CommandMergeType { Add, Append, Insert, MergeItems, Remove, Replace }
    public enum CommandStyle { Default, Image, Text, TextImage }
    public enum CommandType { Command, Check, CheckButton, Container, ContainerMenu, Control, ControlContainer, ControlPopup, GroupHeader, Label, Separator }
    public enum ShortcutBehavior { Always, OnlyWhenMainFormIsActive }

    public class CommandEventArgs : EventArgs
    {
        public CommandEventArgs(UICommand command) { Command = command; }
        public UICommand Command { get; }
    }
    public delegate void CommandEventHandler(object sender, CommandEventArgs e);

    public class UICommandCollection : Janus.Windows.UI.KeyedItemCollection<UICommand>
    {
        public UICommandCollection() { KeyOf = c => c.Key; }
    }

    /// <summary>A command. A bar or menu holds commands of the same Key as the manager's: the item it shows
    /// takes text, image, state and sub-commands from the manager's command and a click raises its Click.</summary>
    public class UICommand : Component
    {
        InheritableBoolean m_checked = InheritableBoolean.False, m_enabled = InheritableBoolean.Default, m_visible = InheritableBoolean.Default;
        string m_text;
        public UICommand() { }
        public UICommand(string key) { Key = key; }
        public UICommand(string key, string text) { Key = key; Text = text; }
        public string Key { get; set; }
        public string Name { get; set; }
        public string Text { get => m_text; set { m_text = value; Changed?.Invoke(this, EventArgs.Empty); } }
        public string ToolTipText { get; set; }
        public InheritableBoolean Enabled { get => m_enabled; set { m_enabled = value; Changed?.Invoke(this, EventArgs.Empty); } }
        public InheritableBoolean Visible { get => m_visible; set { m_visible = value; Changed?.Invoke(this, EventArgs.Empty); } }
        public InheritableBoolean Checked { get => m_checked; set { m_checked = value; Changed?.Invoke(this, EventArgs.Empty); } }
        public bool IsChecked => Checked == InheritableBoolean.True;
        public CommandStyle CommandStyle { get; set; }
        public CommandType CommandType { get; set; }
        public UICommandCollection Commands { get; } = new UICommandCollection();
        Control m_control;
        UICommand m_master;
        /// <summary>The control the command hosts. Asked for, a command of an editable control without one gets a
        /// combo box of the edit controls library; a bar's or menu's command of the same Key gives the manager's.</summary>
        public Control Control
        {
            get
            {
                if (m_master != null) return m_master.Control;
                if (m_control == null && IsEditableControl == InheritableBoolean.True)
                    m_control = (Control)Activator.CreateInstance(Type.GetType("Janus.Windows.EditControls.UIComboBox, Janus.Windows.EditControls", true));
                return m_control;
            }
            set { m_control = value; Manager?.RebuildBars(); }
        }
        internal UICommandManager Manager;
        public int ControlWidth { get; set; }
        public Icon Icon { get; set; }
        public Image Image { get; set; }
        public int ImageIndex { get; set; } = -1;
        public Color ImageReplaceableColor { get; set; }
        public InheritableBoolean IsEditableControl { get; set; }
        public int MergeOrder { get; set; }
        public CommandMergeType MergeType { get; set; }
        public Shortcut Shortcut { get; set; }
        public InheritableBoolean ShowTextInContainers { get; set; }
        public event CommandEventHandler Click;
        internal event EventHandler Changed;
        internal event EventHandler Expanding;
        public void Expand() { Expanding?.Invoke(this, EventArgs.Empty); }

        /// <summary>The item showing the command: on a bar (<paramref name="onBar"/>) the command's control is hosted (a popup
        /// control in the drop-down of a button); in a drop-down a combo box control lists its items as sub-items.</summary>
        internal ToolStripItem CreateItem(bool inMenu, bool onBar, UICommandManager manager, CommandEventHandler ownerClick)
        {
            UICommand master = manager?.Commands[Key] ?? this;
            if (master != this) m_master = master;
            UICommandCollection subs = Commands.Count > 0 ? Commands : master.Commands;
            CommandType type = master.CommandType != CommandType.Command ? master.CommandType : CommandType;
            if (type == CommandType.Separator || Key == "Separator") return new ToolStripSeparator();
            if (type == CommandType.Label) return new ToolStripLabel(master.Text);
            Control control = master.Control;
            ToolStripControlHost Host(int width) => new ToolStripControlHost(control) { AutoSize = false, Size = new Size(width, control.Height) };
            if (control != null && onBar && type != CommandType.ControlPopup) return Host(master.ControlWidth > 0 ? master.ControlWidth : control.Width);
            var combo = onBar ? null : control as ComboBox;
            ToolStripItem item = control != null && onBar ? new ToolStripDropDownButton { DropDown = new ToolStripDropDown { Items = { Host(control.Width) } } }
                : inMenu || subs.Count > 0 || combo != null ? new ToolStripMenuItem() : (ToolStripItem)new ToolStripButton();
            void Apply()
            {
                item.Text = master.Text ?? Text;
                item.Image = master.Image ?? master.Icon?.ToBitmap() ?? (manager?.ImageList != null && master.ImageIndex >= 0 && master.ImageIndex < manager.ImageList.Images.Count ? manager.ImageList.Images[master.ImageIndex] : null);
                item.ToolTipText = master.ToolTipText;
                item.Enabled = master.Enabled != InheritableBoolean.False && Enabled != InheritableBoolean.False;
                item.Visible = master.Visible != InheritableBoolean.False && Visible != InheritableBoolean.False;
                item.DisplayStyle = !inMenu && (master.CommandStyle == CommandStyle.Image || CommandStyle == CommandStyle.Image) && item.Image != null ? ToolStripItemDisplayStyle.Image : ToolStripItemDisplayStyle.ImageAndText;
                if (item is ToolStripMenuItem m) m.Checked = master.IsChecked; else if (item is ToolStripButton b) b.Checked = master.IsChecked;
            }
            Apply();
            master.Changed += (s, e) => Apply();
            if (combo != null)
            {
                var menu = (ToolStripMenuItem)item;
                void FillCombo()
                {
                    menu.DropDownItems.Clear();
                    for (int i = 0; i < combo.Items.Count; i++)
                    {
                        int index = i;
                        menu.DropDownItems.Add(new ToolStripMenuItem(combo.GetItemText(combo.Items[i]), null, (s, e) =>
                        {
                            combo.SelectedIndex = index;
                            var args = new CommandEventArgs(master);
                            master.Click?.Invoke(master, args);
                            ownerClick?.Invoke(this, args);
                        }) { Checked = combo.SelectedIndex == i });
                    }
                }
                FillCombo();
                menu.DropDownOpening += (s, e) => FillCombo();
                return item;
            }
            if (item is ToolStripMenuItem mi)
            {
                void Fill() { mi.DropDownItems.Clear(); foreach (UICommand c in subs) mi.DropDownItems.Add(c.CreateItem(true, false, manager, ownerClick)); }
                Fill();
                mi.DropDownOpening += (s, e) => Fill();
                master.Expanding += (s, e) => mi.ShowDropDown();
            }
            item.Click += (s, e) =>
            {
                if (subs.Count > 0 || item is ToolStripDropDownButton) return;
                if (type == CommandType.Check || type == CommandType.CheckButton) master.Checked = master.IsChecked ? InheritableBoolean.False : InheritableBoolean.True;
                var args = new CommandEventArgs(master);
                master.Click?.Invoke(master, args);
                ownerClick?.Invoke(this, args);
            };
            return item;
        }
    }

    public class UICommandBarCollection : Janus.Windows.UI.KeyedItemCollection<UICommandBar>
    {
        public UICommandBarCollection() { KeyOf = b => b.Key; }
    }

    /// <summary>A menu bar or toolbar: a tool strip showing its commands.</summary>
    public class UICommandBar : MenuStrip, ISupportInitialize
    {
        public UICommandBar()
        {
            Commands.Added = c => { if (CommandManager != null && CommandManager.Initialized) Rebuild(); };
            Commands.Removed = c => Rebuild();
        }
        internal void Rebuild()
        {
            Items.Clear();
            foreach (UICommand c in Commands) Items.Add(c.CreateItem(CommandBarType != CommandBarType.ToolBar, true, CommandManager, RaiseCommandClick));
        }
        public string Key { get; set; }
        public UICommandCollection Commands { get; } = new UICommandCollection();
        public CommandBarType CommandBarType { get; set; } = CommandBarType.ToolBar;
        public UICommandManager CommandManager { get; set; }
        public CommandStyle CommandsStyle { get; set; }
        public InheritableBoolean AllowClose { get; set; }
        public InheritableBoolean AllowCustomize { get; set; }
        public InheritableBoolean AllowMerge { get; set; }
        public InheritableBoolean ShowCustomizeButton { get; set; }
        public Point FloatingLocation { get; set; }
        public Size FloatingSize { get; set; }
        public int MergeRowOrder { get; set; }
        public int RowIndex { get; set; }
        public event CommandEventHandler CommandClick;
        void RaiseCommandClick(object sender, CommandEventArgs e)
        {
            CommandClick?.Invoke(this, e);
            CommandManager?.RaiseCommandClick(e);
        }
        public void BeginInit() { }
        public void EndInit() { }
    }

    /// <summary>A row of command bars docked on one side of the manager's form.</summary>
    public class UIRebar : Panel, ISupportInitialize
    {
        public UIRebar()
        {
            AutoSize = true;
            CommandBars.Added = b => { b.Dock = DockStyle.Top; Controls.Add(b); b.BringToFront(); };
        }
        public UICommandBarCollection CommandBars { get; } = new UICommandBarCollection();
        public UICommandManager CommandManager { get; set; }
        public void BeginInit() { }
        public void EndInit() { }
    }

    public class UIContextMenuCollection : Janus.Windows.UI.KeyedItemCollection<UIContextMenu>
    {
        public UIContextMenuCollection() { KeyOf = m => m.Key; }
    }

    /// <summary>A context menu strip of its commands.</summary>
    public class UIContextMenu : Component, ISupportInitialize
    {
        internal readonly ContextMenuStrip Strip = new ContextMenuStrip();
        public UIContextMenu()
        {
            Strip.Opening += (s, e) =>
            {
                Strip.Items.Clear();
                foreach (UICommand c in Commands) Strip.Items.Add(c.CreateItem(true, false, CommandManager, (o, a) => CommandManager?.RaiseCommandClick(a)));
                e.Cancel = Strip.Items.Count == 0;
            };
        }
        public string Key { get; set; }
        public UICommandCollection Commands { get; } = new UICommandCollection();
        public UICommandManager CommandManager { get; set; }
        public void BeginInit() { }
        public void EndInit() { }
    }

    /// <summary>A saved arrangement of the command bars (kept as the XML text it came from).</summary>
    public class UICommandBarsLayout
    {
        public string Key { get; set; }
        internal string XmlString { get; set; }
        public string GetXmlString() => XmlString;
        public static UICommandBarsLayout FromXMLString(string xml) => new UICommandBarsLayout { XmlString = xml };
    }

    public class UICommandBarsLayoutCollection : Janus.Windows.UI.KeyedItemCollection<UICommandBarsLayout>
    {
        public UICommandBarsLayoutCollection() { KeyOf = l => l.Key; }
    }

    /// <summary>Holds the commands, bars and context menus of a form and raises CommandClick for any of them.</summary>
    public class UICommandManager : Component, ISupportInitialize
    {
        public UICommandManager() { Commands.Added = c => c.Manager = this; }
        public UICommandManager(IContainer container) : this() { container?.Add(this); }
        public Guid Id { get; set; }
        public UICommandCollection Commands { get; } = new UICommandCollection();
        public UICommandBarCollection CommandBars { get; } = new UICommandBarCollection();
        public UIContextMenuCollection ContextMenus { get; } = new UIContextMenuCollection();
        public UICommandBarsLayoutCollection Layouts { get; } = new UICommandBarsLayoutCollection();
        public Control ContainerControl { get; set; }
        public UIRebar TopRebar { get; set; }
        public UIRebar BottomRebar { get; set; }
        public UIRebar LeftRebar { get; set; }
        public UIRebar RightRebar { get; set; }
        public ImageList ImageList { get; set; }
        public Stream LayoutStream { get; set; }
        public bool AllowMerge { get; set; }
        public InheritableBoolean AllowClose { get; set; }
        public ShortcutBehavior ShortcutBehavior { get; set; }
        public event CommandEventHandler CommandClick;
        internal void RaiseCommandClick(CommandEventArgs e) { CommandClick?.Invoke(this, e); }
        /// <summary>
        /// In this stub a new, empty layout is returned, so its GetXmlString gives null; the Janus
        /// manager returns the bars' current arrangement.
        /// </summary>
        public UICommandBarsLayout GetLayout() => new UICommandBarsLayout();
        /// <summary>
        /// This stub ignores the layout, so a saved arrangement is never applied; the Janus manager
        /// rearranges the bars from it.
        /// </summary>
        public void LoadLayout(UICommandBarsLayout layout) { }
        public void UnmergeCommandManager() { }
        public void SetContextMenu(Control control, UIContextMenu menu) { control.ContextMenuStrip = menu?.Strip; }
        internal bool Initialized;
        /// <summary>A command's control given after the bars are built: the bars show it.</summary>
        internal void RebuildBars() { if (Initialized) foreach (UICommandBar bar in CommandBars) bar.Rebuild(); }
        public void BeginInit() { }
        public void EndInit()
        {
            Initialized = true;
            // bars not placed on a rebar go to the top of the form
            foreach (UICommandBar bar in CommandBars)
            {
                if (bar.CommandManager == null) bar.CommandManager = this;
                bar.Rebuild();
                if (bar.Parent == null && TopRebar != null) TopRebar.CommandBars.Add(bar);
                else if (bar.Parent == null && ContainerControl != null) { bar.Dock = DockStyle.Top; ContainerControl.Controls.Add(bar); }
            }
        }
    }
}
