/*
 * Turns a boolean binding value into a new DataGrid column collection for a state list. It always
 * adds a read-only, star-width text column bound to each row's DisplayValue. A read-only template
 * column showing the default state is added as well, unless the value is false. The style and the
 * cell template are looked up in the application resources.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Globalization;

using RALROVO.Controls.Wpf;
using RALROVO.Core.Gettext;

namespace RALROVO.SharkPLC.IDE.Views.Dialog
{
  public class IsDefaultStateVisibleDataGridColumnsConverter : IValueConverter
  {
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
      // Any value that is not a bool, including null, keeps the default-state column visible.
      bool showDefaultHaltVoieStates = true;
      if (value is bool)
        showDefaultHaltVoieStates = (bool)value;

      DataGridColumnCollection stateDefinitionColumns = new DataGridColumnCollection();

      DataGridTextColumn textTextColumn = new DataGridTextColumn()
      {
        IsReadOnly = true,
        Header = GT._("State"),
        Binding = new Binding("DisplayValue") { Mode = BindingMode.OneWay },
        Width = new DataGridLength(1, DataGridLengthUnitType.Star),
        ElementStyle = (Application.Current.FindResource("rc_datagrid_TextBlockStyle") as Style),
      };
      stateDefinitionColumns.Add(textTextColumn);

      if (showDefaultHaltVoieStates)
      {
        DataGridTemplateColumn defaultStateColumn = new DataGridTemplateColumn()
        {
          Header = GT._("Default State"),
          CellTemplate = Application.Current.FindResource("StateMappingViewDefaultStateCellTemplate") as DataTemplate,
          CellEditingTemplate = null,
          IsReadOnly = true,
        };
        stateDefinitionColumns.Add(defaultStateColumn);
      }
      return stateDefinitionColumns;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
      // Converting back throws, so this converter can only be used in one-way bindings.
      throw new NotImplementedException();
    }
  }
}
