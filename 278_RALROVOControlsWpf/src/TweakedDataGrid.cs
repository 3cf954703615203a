namespace RALROVO.Controls.Wpf
{
    using System.Windows.Controls;

    /// <summary>
    /// The IDE's data grid (it never came; written from its users: 419's object list and
    /// 312's/357's selection dialogs place it in XAML and handle its DataGrid events, 312's
    /// <c>PotatoDataGrid</c>/<c>TestDataGrid</c> derive from it and override its key handling). Its users
    /// call only DataGrid's own members.
    /// </summary>
    public class TweakedDataGrid : DataGrid
    {
    }
}
