// Stand-in for the Janus edit controls library (Janus.Windows.EditControls), which is not served.
// Only the members the callers (205, 183-204, 173) use, built on WinForms: a combo box of items and a
// button that picks a colour.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Janus.Windows.EditControls
{
    /// <summary>
    /// Mimics a few Janus edit controls on top of WinForms. UIComboBox wraps its ComboBox items as
    /// UIComboBoxItem entries that carry values. UIColorButton keeps its colour in a UIColorPicker
    /// and lets the standard colour dialog change it.
    /// </summary>
    public enum ComboStyle { Combo, DropDownList }
    public enum ImageHorizontalAlignment { Near, Center, Far, Left, Right }
    public enum TextAlignment { Near, Center, Far }

    public class UIComboBoxItemFormatStyle { public int Alpha { get; set; } }

    public class UIComboBoxItem
    {
        public UIComboBoxItem() { }
        public UIComboBoxItem(string text, object value) { Text = text; Value = value; }
        public string Text { get; set; }
        public object Value { get; set; }
        public bool IsSeparator { get; set; }
        public UIComboBoxItemFormatStyle FormatStyle { get; } = new UIComboBoxItemFormatStyle();
        public override string ToString() => Text;
    }

    /// <summary>The combo's items; an item is also found by its text.</summary>
    public class UIComboBoxItemCollection : System.Collections.IEnumerable
    {
        readonly ComboBox.ObjectCollection m_items;
        internal UIComboBoxItemCollection(ComboBox.ObjectCollection items) { m_items = items; }
        public int Count => m_items.Count;
        public UIComboBoxItem this[int index] => m_items[index] as UIComboBoxItem;
        public UIComboBoxItem this[string text] { get { foreach (object o in m_items) if (o is UIComboBoxItem i && i.Text == text) return i; return null; } }
        public int Add(object item) => m_items.Add(item);
        public void AddRange(UIComboBoxItem[] items) { m_items.AddRange(items); }
        public void Clear() { m_items.Clear(); }
        public int IndexOf(object item) => m_items.IndexOf(item);
        public System.Collections.IEnumerator GetEnumerator() => m_items.GetEnumerator();
    }

    public class UIComboBox : ComboBox
    {
        public new UIComboBoxItemCollection Items => new UIComboBoxItemCollection(base.Items);
        public ComboStyle ComboStyle { get => DropDownStyle == ComboBoxStyle.DropDownList ? ComboStyle.DropDownList : ComboStyle.Combo; set => DropDownStyle = value == ComboStyle.DropDownList ? ComboBoxStyle.DropDownList : ComboBoxStyle.DropDown; }
        /// <summary>
        /// These two are stored only; nothing here applies the border or the visual style to the
        /// control.
        /// </summary>
        public Janus.Windows.UI.BorderStyle BorderStyle { get; set; }
        public Janus.Windows.UI.VisualStyle VisualStyle { get; set; }
        public new UIComboBoxItem SelectedItem { get => base.SelectedItem as UIComboBoxItem; set => base.SelectedItem = value; }
        /// <summary>The selected item's value.</summary>
        public new object SelectedValue => SelectedItem?.Value;
        public Control TextBox => this;
        public event EventHandler Closed { add => DropDownClosed += value; remove => DropDownClosed -= value; }
    }

    public class UIColorEntry
    {
        public UIColorEntry(Color color, string name) { Color = color; ColorName = name; }
        public Color Color { get; }
        public string ColorName { get; }
    }

    public class UIColorEntryCollection
    {
        readonly Dictionary<Color, UIColorEntry> m_entries = new Dictionary<Color, UIColorEntry>();
        public UIColorEntry this[Color color] { get { if (!m_entries.TryGetValue(color, out var e)) m_entries[color] = e = new UIColorEntry(color, color.IsNamedColor ? color.Name : ColorTranslator.ToHtml(color)); return e; } }
    }

    public class UIColorPicker
    {
        public Point Location { get; set; }
        public string Name { get; set; }
        public Size Size { get; set; }
        public int TabIndex { get; set; }
        public Color SelectedColor { get; set; }
        public UIColorEntryCollection ColorEntries { get; } = new UIColorEntryCollection();
    }

    /// <summary>A button showing its colour; a click picks another through the colour dialog.</summary>
    public class UIColorButton : Button
    {
        public UIColorPicker ColorPicker { get; } = new UIColorPicker();
        public Color SelectedColor { get => ColorPicker.SelectedColor; set { ColorPicker.SelectedColor = value; BackColor = value; } }
        public ImageHorizontalAlignment ImageHorizontalAlignment { get; set; }
        public TextAlignment TextHorizontalAlignment { get; set; }
        protected override void OnClick(EventArgs e)
        {
            base.OnClick(e);
            using (var dlg = new ColorDialog { Color = SelectedColor })
                if (dlg.ShowDialog(this) == DialogResult.OK) SelectedColor = dlg.Color;
        }
    }
}
