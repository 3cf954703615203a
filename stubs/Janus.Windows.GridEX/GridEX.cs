// Stand-in for the Janus GridEX library (Janus.Windows.GridEX, .EditControls), which is not served.
// Only the members the callers (205, 181, 183-204, 032, 087, 173) use, built on WinForms: GridEX hosts a
// DataGridView that shows the rows of its DataSource (one column per public property), edits them in place,
// checks rows through a check-box column and hides the rows its RootTable filter leaves out.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace Janus.Windows.GridEX
{
    /// <summary>
    /// Mimics the Janus GridEX grid on WinForms. GridEX hosts a DataGridView, and its table,
    /// column, row, cell and selection objects are thin wrappers made afresh on each access around
    /// that grid's columns, rows and cells. Setting DataSource or the RootTable filter runs
    /// ApplyFilter, which binds either the source itself or a list of the items the filter keeps.
    /// Check marks live in a set keyed by each row's bound item, so they survive a filter change
    /// but are cleared when DataSource is set. Grid events are forwarded as Janus-style events.
    /// </summary>
    public enum BorderStyle { None, Solid, Sunken, Raised, RaisedBevel, SunkenLight3D, Flat, Default }
    public enum ButtonAppearance { Regular, Flat, Popup }
    public enum EditType { Default, NoEdit, TextBox, CheckBox, Combo, DropDown, Custom }
    public enum FilterMode { None, Automatic, Manual }
    public enum HideSelection { Highlight, HighlightInactive, NoHighlight }
    public enum InheritableBoolean { Default, True, False }
    public enum NumericEditFormatMask { Default, None, General, Currency, Integer, NumberGeneral }
    public enum NumericEditMode { Value, CustomFormat }
    public enum NumericEditValueType { Double, Byte, Long, UnsignedInt, Int32, Decimal }
    public enum OwnerDrawnArea { None, DataArea }
    public enum ScrollBars { None, Horizontal, Vertical, Both, Automatic }
    public enum SelectionMode { SingleSelection, MultipleSelection }
    public enum TextAlignment { Near, Center, Far, Empty }
    public enum VisualStyle { Standard, Office, Office2003, Office2007, VS2005 }
    public enum ConditionOperator { Equal, NotEqual, BeginsWith, Contains }

    /// <summary>A grid layout; kept as the layout string it was given.</summary>
    public class GridEXLayout
    {
        /// <summary>
        /// Only the string is kept: LoadLayout stores it, and no columns, filters or widths are
        /// ever applied from it, unlike GridEX, which lays the grid out from a loaded layout.
        /// </summary>
        public string LayoutString { get; set; }
        public string GetXmlString() => LayoutString;
        public static GridEXLayout FromXMLString(string xml) => new GridEXLayout { LayoutString = xml };
    }

    public class GridEXValueListItem
    {
        public GridEXValueListItem(object value, string text) { Value = value; Text = text; }
        public object Value { get; }
        public string Text { get; }
    }

    public class GridEXValueListItemCollection : CollectionBase
    {
        /// <summary>
        /// The list and ReplaceValues are stored but never used for display, so cells show raw
        /// values rather than the items' text.
        /// </summary>
        public bool ReplaceValues { get; set; }
        public int Add(GridEXValueListItem item) => List.Add(item);
    }

    public class GridEXColumn
    {
        internal GridEXColumn(DataGridViewColumn column) { Column = column; }
        internal readonly DataGridViewColumn Column;
        public string Key => Column.Name;
        /// <summary>A column the code binds itself: its grid then shows only the columns the code names (as a layout would).</summary>
        public string DataMember { get => Column.DataPropertyName; set { Column.DataPropertyName = value; Column.DataGridView.AutoGenerateColumns = false; } }
        public GridEXValueListItemCollection ValueList { get; } = new GridEXValueListItemCollection();
        public bool Visible { get => Column.Visible; set => Column.Visible = value; }
        /// <summary>
        /// Only NoEdit is honoured, as a read-only column; every other edit type reads back as
        /// Default and sets up no different cell editor.
        /// </summary>
        public EditType EditType { get => Column.ReadOnly ? EditType.NoEdit : EditType.Default; set => Column.ReadOnly = value == EditType.NoEdit; }
        /// <summary>
        /// Kept but never consulted; sorting follows the DataGridView's own rules.
        /// </summary>
        public IComparer SortComparer { get; set; }
        public override bool Equals(object obj) => obj is GridEXColumn c && c.Column == Column;
        public override int GetHashCode() => Column.GetHashCode();
        public static bool operator ==(GridEXColumn a, GridEXColumn b) => Equals(a, b);
        public static bool operator !=(GridEXColumn a, GridEXColumn b) => !Equals(a, b);
    }

    public class GridEXColumnCollection
    {
        readonly DataGridView m_grid;
        internal GridEXColumnCollection(DataGridView grid) { m_grid = grid; }
        public int Count => m_grid.Columns.Count;
        public GridEXColumn this[int index] => new GridEXColumn(m_grid.Columns[index]);
        public GridEXColumn this[string key]
        {
            get
            {
                foreach (DataGridViewColumn c in m_grid.Columns)
                    if (c.Name == key || c.DataPropertyName == key) return new GridEXColumn(c);
                // the design-time layout would hold it: a column bound to the property of that name
                var added = new DataGridViewTextBoxColumn { Name = key, DataPropertyName = key, HeaderText = key };
                m_grid.Columns.Add(added);
                return new GridEXColumn(added);
            }
        }
    }

    /// <summary>A filter: one column compared with a value, or a group of conditions that must all hold.</summary>
    public class GridEXFilterCondition
    {
        public GridEXFilterCondition() { }
        public GridEXFilterCondition(GridEXColumn column, ConditionOperator op, object value1) { Column = column; Operator = op; Value1 = value1; }
        public GridEXColumn Column { get; set; }
        public ConditionOperator Operator { get; set; }
        public object Value1 { get; set; }
        public GridEXFilterConditionCollection Conditions { get; } = new GridEXFilterConditionCollection();
        /// <summary>The group this condition stands for (a loaded layout's filter is a group).</summary>
        public GridEXFilterCondition FilterCondition => this;
        public void AddCondition(GridEXFilterCondition condition) { Conditions.Add(condition); }
        internal bool Matches(object item)
        {
            foreach (GridEXFilterCondition c in Conditions) if (!c.Matches(item)) return false;
            if (Column == null || item == null) return true;
            var prop = TypeDescriptor.GetProperties(item)[Column.DataMember];
            string value = Convert.ToString(prop?.GetValue(item)) ?? "", wanted = Convert.ToString(Value1) ?? "";
            switch (Operator)
            {
                case ConditionOperator.NotEqual: return !string.Equals(value, wanted, StringComparison.OrdinalIgnoreCase);
                case ConditionOperator.BeginsWith: return value.StartsWith(wanted, StringComparison.OrdinalIgnoreCase);
                case ConditionOperator.Contains: return value.IndexOf(wanted, StringComparison.OrdinalIgnoreCase) >= 0;
                default: return string.Equals(value, wanted, StringComparison.OrdinalIgnoreCase);
            }
        }
    }

    public class GridEXFilterConditionCollection : CollectionBase
    {
        public GridEXFilterCondition this[int index] => (GridEXFilterCondition)List[index];
        public int Add(GridEXFilterCondition c) => List.Add(c);
    }

    public class GridEXTable
    {
        readonly GridEX m_owner;
        GridEXFilterCondition m_filter;
        internal GridEXTable(GridEX owner) { m_owner = owner; Columns = new GridEXColumnCollection(owner.Grid); }
        public GridEXColumnCollection Columns { get; }
        public GridEXFilterCondition FilterCondition { get => m_filter; set { m_filter = value; m_owner.ApplyFilter(); } }
    }

    public class GridEXCell
    {
        internal GridEXCell(DataGridViewCell cell) { Cell = cell; }
        internal GridEXCell(string text) { m_text = text; }
        internal readonly DataGridViewCell Cell;
        string m_text; object m_value;
        public object Value { get => Cell != null ? Cell.Value : m_value; set { if (Cell != null) Cell.Value = value; else m_value = value; } }
        public string Text { get => Cell != null ? Cell.FormattedValue as string : m_text; set { if (Cell != null) Cell.Value = value; else m_text = value; } }
    }

    public class GridEXCellCollection
    {
        readonly DataGridViewRow m_row;
        readonly Dictionary<string, GridEXCell> m_free;
        internal GridEXCellCollection(DataGridViewRow row) { m_row = row; }
        internal GridEXCellCollection(Dictionary<string, GridEXCell> free) { m_free = free; }
        public GridEXCell this[string key]
        {
            get
            {
                if (m_free != null) { if (!m_free.TryGetValue(key, out var c)) m_free[key] = c = new GridEXCell((string)null); return c; }
                foreach (DataGridViewCell cell in m_row.Cells)
                    if (cell.OwningColumn.Name == key || cell.OwningColumn.DataPropertyName == key) return new GridEXCell(cell);
                return null;
            }
        }
        public GridEXCell this[int index] => m_row != null ? new GridEXCell(m_row.Cells[index]) : null;
        public GridEXCell this[GridEXColumn column] => this[column.Key];
    }

    public class GridEXRow
    {
        internal GridEXRow(DataGridViewRow row, GridEX owner) { Row = row; m_owner = owner; }
        internal readonly DataGridViewRow Row;
        readonly GridEX m_owner;
        public object DataRow => Row.DataBoundItem;
        public int Position => Row.Index;
        internal Dictionary<string, GridEXCell> FreeCells;
        public GridEXCellCollection Cells => FreeCells != null ? new GridEXCellCollection(FreeCells) : new GridEXCellCollection(Row);
        public bool IsChecked { get => m_owner.IsRowChecked(Row); set => m_owner.SetRowChecked(Row, value); }
    }

    public class GridEXSelectedItem
    {
        readonly GridEXRow m_row;
        internal GridEXSelectedItem(GridEXRow row) { m_row = row; }
        public GridEXRow GetRow() => m_row;
        public int Position => m_row.Position;
    }

    public class GridEXSelectedItemCollection
    {
        readonly GridEX m_owner;
        internal GridEXSelectedItemCollection(GridEX owner) { m_owner = owner; }
        public int Count => m_owner.Grid.SelectedRows.Count;
        public GridEXSelectedItem this[int index] => new GridEXSelectedItem(new GridEXRow(m_owner.Grid.SelectedRows[index], m_owner));
        public void Clear() { m_owner.Grid.ClearSelection(); }
        public void Add(int position) { m_owner.Grid.Rows[position].Selected = true; }
    }

    public class GridEXEditorsControlStyle { public ButtonAppearance ButtonAppearance { get; set; } }

    public class ColumnActionEventArgs : EventArgs
    {
        public ColumnActionEventArgs(GridEXColumn column) { Column = column; }
        public GridEXColumn Column { get; }
    }
    public delegate void ColumnActionEventHandler(object sender, ColumnActionEventArgs e);
    public class RowActionEventArgs : EventArgs
    {
        public RowActionEventArgs(GridEXRow row) { Row = row; }
        public GridEXRow Row { get; }
    }
    public delegate void RowActionEventHandler(object sender, RowActionEventArgs e);
    public class EditingCellEventArgs : CancelEventArgs
    {
        public EditingCellEventArgs(GridEXColumn column, object value) { Column = column; Value = value; }
        public GridEXColumn Column { get; }
        public object Value { get; }
    }
    public delegate void EditingCellEventHandler(object sender, EditingCellEventArgs e);
    public class InitCustomEditEventArgs : EventArgs
    {
        public InitCustomEditEventArgs(object value, int editChar) { Value = value; EditChar = editChar; }
        public object Value { get; }
        public int EditChar { get; }
        public Control EditControl { get; set; }
    }
    public delegate void InitCustomEditEventHandler(object sender, InitCustomEditEventArgs e);
    public class EndCustomEditEventArgs : EventArgs
    {
        public EndCustomEditEventArgs(Control editControl, object value) { EditControl = editControl; Value = value; }
        public Control EditControl { get; }
        public object Value { get; set; }
        public bool DataChanged { get; set; }
    }
    public delegate void EndCustomEditEventHandler(object sender, EndCustomEditEventArgs e);
    public class DrawGridAreaEventArgs : EventArgs
    {
        internal DrawGridAreaEventArgs(DataGridViewCellPaintingEventArgs e, GridEXRow row, GridEXColumn column, Font font)
        { m_e = e; Row = row; Column = column; Font = font; Bounds = e.CellBounds; ForeBrush = new SolidBrush(e.CellStyle.ForeColor); }
        readonly DataGridViewCellPaintingEventArgs m_e;
        public Graphics Graphics => m_e.Graphics;
        public Rectangle Bounds { get; }
        public GridEXRow Row { get; }
        public GridEXColumn Column { get; }
        public Font Font { get; }
        public Brush ForeBrush { get; }
        public StringFormat StringFormat { get; } = new StringFormat();
        public OwnerDrawnArea GridArea => OwnerDrawnArea.DataArea;
        public bool Handled { get => m_e.Handled; set => m_e.Handled = value; }
        public void PaintBackground() { m_e.PaintBackground(m_e.ClipBounds, true); }
    }
    public delegate void DrawGridAreaEventHandler(object sender, DrawGridAreaEventArgs e);

    /// <summary>The grid: a DataGridView showing the DataSource's rows, with a check column and the Janus events.</summary>
    public class GridEX : Control, ISupportInitialize
    {
        internal readonly DataGridView Grid = new DataGridView { Dock = DockStyle.Fill, AllowUserToAddRows = false, SelectionMode = DataGridViewSelectionMode.FullRowSelect };
        readonly HashSet<object> m_checked = new HashSet<object>();
        readonly Dictionary<string, GridEXCell> m_filter_cells = new Dictionary<string, GridEXCell>();
        object m_source;

        public GridEX()
        {
            RootTable = new GridEXTable(this);
            SelectedItems = new GridEXSelectedItemCollection(this);
            Controls.Add(Grid);
            Grid.CellValueChanged += (s, e) => { if (e.ColumnIndex >= 0) CellValueChanged?.Invoke(this, new ColumnActionEventArgs(new GridEXColumn(Grid.Columns[e.ColumnIndex]))); };
            Grid.CellDoubleClick += (s, e) => { if (e.RowIndex >= 0) RowDoubleClick?.Invoke(this, new RowActionEventArgs(new GridEXRow(Grid.Rows[e.RowIndex], this))); };
            Grid.CellContentClick += (s, e) => { if (e.ColumnIndex >= 0 && Grid.Columns[e.ColumnIndex] is DataGridViewButtonColumn) ColumnButtonClick?.Invoke(this, new ColumnActionEventArgs(new GridEXColumn(Grid.Columns[e.ColumnIndex]))); };
            Grid.CellBeginEdit += (s, e) =>
            {
                var args = new EditingCellEventArgs(new GridEXColumn(Grid.Columns[e.ColumnIndex]), Grid.Rows[e.RowIndex].Cells[e.ColumnIndex].Value);
                EditingCell?.Invoke(this, args);
                e.Cancel = args.Cancel;
            };
            Grid.CellPainting += (s, e) =>
            {
                if (DrawGridArea == null || e.RowIndex < 0 || e.ColumnIndex < 0) return;
                DrawGridArea(this, new DrawGridAreaEventArgs(e, new GridEXRow(Grid.Rows[e.RowIndex], this), new GridEXColumn(Grid.Columns[e.ColumnIndex]), Font));
            };
            Grid.MouseUp += (s, e) => OnMouseUp(e);
            Grid.MouseDown += (s, e) => OnMouseDown(e);
        }

        public object DataSource
        {
            get => m_source;
            set { m_source = value; m_checked.Clear(); Grid.DataSource = null; ApplyFilter(); }
        }
        public GridEXTable RootTable { get; }
        public GridEXSelectedItemCollection SelectedItems { get; }
        public GridEXLayout DesignTimeLayout { get; set; }
        public GridEXEditorsControlStyle EditorsControlStyle { get; } = new GridEXEditorsControlStyle();
        /// <summary>
        /// AllowCardSizing and the plain auto-properties below, from FilterMode to ScrollBars, are
        /// stored only and change nothing on the DataGridView, whereas GridEX uses them to shape
        /// the grid.
        /// </summary>
        public bool AllowCardSizing { get; set; }
        public bool ColumnAutoResize { get => Grid.AutoSizeColumnsMode == DataGridViewAutoSizeColumnsMode.Fill; set => Grid.AutoSizeColumnsMode = value ? DataGridViewAutoSizeColumnsMode.Fill : DataGridViewAutoSizeColumnsMode.None; }
        public FilterMode FilterMode { get; set; }
        public int FrozenColumns { get; set; }
        public bool GroupByBoxVisible { get; set; }
        public HideSelection HideSelection { get; set; }
        public bool Hierarchical { get; set; }
        public InheritableBoolean TotalRow { get; set; }
        public VisualStyle VisualStyle { get; set; }
        public ScrollBars ScrollBars { get; set; }
        public SelectionMode SelectionMode { get => Grid.MultiSelect ? SelectionMode.MultipleSelection : SelectionMode.SingleSelection; set => Grid.MultiSelect = value == SelectionMode.MultipleSelection; }
        public int RowCount => Grid.Rows.Count;
        public int RecordCount => Grid.Rows.Count;
        /// <summary>The filter row's cells (the grid shows no filter row; its cells keep what the code writes).</summary>
        public GridEXRow FilterRow => new GridEXRow(null, this) { FreeCells = m_filter_cells };

        /// <summary>The current row's index (-1 none; -2, the filter row, leaves the current row as it is).</summary>
        public int Row
        {
            get => Grid.CurrentCell?.RowIndex ?? -1;
            set { if (value >= 0 && value < Grid.Rows.Count) Grid.CurrentCell = Grid.Rows[value].Cells[Math.Max(0, Col)]; }
        }
        public int Col
        {
            get => Grid.CurrentCell?.ColumnIndex ?? 0;
            set { if (Grid.CurrentCell != null && value < Grid.Columns.Count) Grid.CurrentCell = Grid.Rows[Grid.CurrentCell.RowIndex].Cells[value]; }
        }
        public int FirstRow
        {
            get => Grid.FirstDisplayedScrollingRowIndex;
            set { if (value < Grid.Rows.Count) Grid.FirstDisplayedScrollingRowIndex = value; }
        }

        public GridEXRow GetRow() => Row >= 0 ? new GridEXRow(Grid.Rows[Row], this) : null;
        public GridEXRow GetRow(int position) => new GridEXRow(Grid.Rows[position], this);
        public GridEXRow[] GetRows() => Grid.Rows.Cast<DataGridViewRow>().Where(r => r.Visible).Select(r => new GridEXRow(r, this)).ToArray();
        public GridEXRow[] GetCheckedRows() => Grid.Rows.Cast<DataGridViewRow>().Where(IsRowChecked).Select(r => new GridEXRow(r, this)).ToArray();
        public GridEXRow[] GetUncheckedRows() => Grid.Rows.Cast<DataGridViewRow>().Where(r => !IsRowChecked(r)).Select(r => new GridEXRow(r, this)).ToArray();
        public object GetValue(GridEXColumn column) => Row >= 0 ? Grid.Rows[Row].Cells[column.Column.Index].Value : null;
        public void CheckAllRecords() { foreach (DataGridViewRow r in Grid.Rows) SetRowChecked(r, true); }
        public void UnCheckAllRecords() { foreach (DataGridViewRow r in Grid.Rows) SetRowChecked(r, false); }
        internal bool IsRowChecked(DataGridViewRow r) => m_checked.Contains(r.DataBoundItem ?? r);
        internal void SetRowChecked(DataGridViewRow r, bool value) { if (value) m_checked.Add(r.DataBoundItem ?? r); else m_checked.Remove(r.DataBoundItem ?? r); }
        public void Refetch() { (BindingContext?[m_source ?? new object()] as CurrencyManager)?.Refresh(); Grid.Invalidate(); }
        public void UpdateData() { Grid.EndEdit(); ApplyFilter(); }
        public void RemoveFilters() { RootTable.FilterCondition = null; }
        public GridEXLayout GetLayout() => DesignTimeLayout ?? new GridEXLayout();
        public void LoadLayout(GridEXLayout layout) { DesignTimeLayout = layout; }

        /// <summary>Shows the DataSource's items that the RootTable filter keeps (all of them without a filter).</summary>
        internal void ApplyFilter()
        {
            GridEXFilterCondition filter = RootTable.FilterCondition;
            object shown = filter == null || !(m_source is IEnumerable items) ? m_source : items.Cast<object>().Where(filter.Matches).ToList();
            if (!ReferenceEquals(Grid.DataSource, shown)) Grid.DataSource = shown;
        }

        public event ColumnActionEventHandler CellValueChanged;
        public event EventHandler SelectionChanged { add => Grid.SelectionChanged += value; remove => Grid.SelectionChanged -= value; }
        public event ColumnActionEventHandler ColumnButtonClick;
        public event RowActionEventHandler RowDoubleClick;
        public event EditingCellEventHandler EditingCell;
        /// <summary>
        /// InitCustomEdit, EndCustomEdit and ApplyingFilter are never raised here, so their
        /// handlers never run, although GridEX raises them during custom edits and filtering.
        /// </summary>
        public event InitCustomEditEventHandler InitCustomEdit;
        public event EndCustomEditEventHandler EndCustomEdit;
        public event DrawGridAreaEventHandler DrawGridArea;
        public event CancelEventHandler ApplyingFilter;
        /// <summary>
        /// Both are empty, so initialization batching has no effect here.
        /// </summary>
        public void BeginInit() { }
        public void EndInit() { }
    }
}

namespace Janus.Windows.GridEX.EditControls
{
    public class EditBox : TextBox
    {
        public TextAlignment TextAlignment { get => TextAlign == HorizontalAlignment.Right ? TextAlignment.Far : TextAlign == HorizontalAlignment.Center ? TextAlignment.Center : TextAlignment.Near; set => TextAlign = value == TextAlignment.Far ? HorizontalAlignment.Right : value == TextAlignment.Center ? HorizontalAlignment.Center : HorizontalAlignment.Left; }
        public VisualStyle VisualStyle { get; set; }
        /// <summary>
        /// Hides TextBox.BorderStyle with a stored value that does not change the box's border.
        /// </summary>
        public new BorderStyle BorderStyle { get; set; }
        public Size AutoScrollMargin { get; set; }
        public Size AutoScrollMinSize { get; set; }
    }

    /// <summary>A text box holding a number of the given value type.</summary>
    public class NumericEditBox : EditBox
    {
        public NumericEditValueType ValueType { get; set; }
        /// <summary>
        /// FormatMask and EditMode are stored only; the text shows what was typed or what the Value
        /// setter formats.
        /// </summary>
        public NumericEditFormatMask FormatMask { get; set; }
        public NumericEditMode EditMode { get; set; }
        public int DecimalDigits { get; set; } = -1;
        public object Value
        {
            get
            {
                double.TryParse(Text, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.CurrentCulture, out double d);
                switch (ValueType)
                {
                    case NumericEditValueType.Byte: return (byte)d;
                    case NumericEditValueType.Long: return (long)d;
                    case NumericEditValueType.UnsignedInt: return (uint)d;
                    case NumericEditValueType.Int32: return (int)d;
                    case NumericEditValueType.Decimal: return (decimal)d;
                    default: return d;
                }
            }
            set => Text = DecimalDigits >= 0 && value is IFormattable f && !(value is byte || value is int || value is long || value is uint) ? f.ToString("F" + DecimalDigits, null) : Convert.ToString(value);
        }
    }

    public class IntegerUpDown : NumericUpDown
    {
        /// <summary>
        /// Stored only; the text alignment of the NumericUpDown is not changed.
        /// </summary>
        public TextAlignment TextAlignment { get; set; }
    }
}
