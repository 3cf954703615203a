/*
 * WPF one-way converter that shows a UniPi module as the display name of its matching device
 * prototype.
 */
using System.Globalization;
using System.Windows.Data;
using RALROVO.ApplicationModel.Messaging;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.IDE.Defintions.Tasks.UniPi;
using RALROVO.SharkPLC.IDE.Definitions.Hw;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;

namespace RALROVO.SharkPLC.IDE.Views.Dialog
{
  public class UnipiModuleTypeConverter : IValueConverter
  {
    public object Convert( object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture )
    {
      // The lookup uses the same criteria as the import step: a UniPi manufacturer, a model ID
      // ending in "_" plus the four-digit hex type, and the firmware version. A module shown with
      // a name here therefore has a prototype available for import.
      if( value is RALROVO.SharkPLC.IDE.Defintions.Tasks.UniPi.UniPiModule )
      {
        var module = value as UniPiModule;
        var item = DevicePrototypeFactory.Current.GetDeviceWithVersion( ModbusProtocol.Key,
          protoItem => DevicePrototypeProperties.ManufacturerIdProperty.Get( protoItem ) == "UniPiTechnology"
                       && DevicePrototypeProperties.ModelIdProperty.Get( protoItem ).ToUpperInvariant()
                         .EndsWith( "_" + module.Type.ToString( "X4" ) ),
          module.FwVersion );
        // Both a missing prototype and a value that is not a UniPiModule produce the localized
        // "<unknown>" text.
        return item != null ? DevicePrototypeProperties.GetPrototypeDisplayViewString( item ) : "<unknown>".GT();
      }
      return "<unknown>".GT();
    }

    public object ConvertBack( object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture )
    {
      // Conversion back is not supported, so bindings using this converter must be one-way.
      throw new System.NotSupportedException();
    }
  }
}
