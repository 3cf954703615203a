// Janus.Windows.UI.StatusBar stand-in: a StatusStrip with one label per panel.
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Janus.Windows.UI.StatusBar
{
    public class UIStatusBarPanel : Component
    {
        internal readonly ToolStripStatusLabel Label = new ToolStripStatusLabel();
        public string Key { get; set; }
        public string Text { get => Label.Text; set => Label.Text = value; }
        public int Width { get => Label.Width; set { Label.AutoSize = false; Label.Width = value; } }
        public int MinWidth { get; set; }
        public Color BorderColor { get; set; }
        /// <summary>
        /// MinWidth, BorderColor and ProgressBarValue are only stored here and change nothing
        /// shown, while the Janus panel draws them.
        /// </summary>
        public int ProgressBarValue { get; set; }
    }

    public class UIStatusBarPanelCollection : Janus.Windows.UI.KeyedItemCollection<UIStatusBarPanel>
    {
        public UIStatusBarPanelCollection() { KeyOf = p => p.Key; }
    }

    public class UIStatusBar : StatusStrip
    {
        public UIStatusBar() { Panels.Added = p => Items.Add(p.Label); }
        public UIStatusBarPanelCollection Panels { get; } = new UIStatusBarPanelCollection();
        public Color PanelsBorderColor { get; set; }
    }
}
