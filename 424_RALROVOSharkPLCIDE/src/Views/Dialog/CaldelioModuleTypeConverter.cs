/*
 * Turns a detected Caldelio module, or a bare module id, into display text for WPF bindings. It
 * does this by looking up matching Modbus device prototypes in DevicePrototypeFactory.Current. A
 * match is shown by its prototype view string. Anything unmatched or of another type becomes a
 * localized placeholder or the id in hex. Conversion is one way only.
 */
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using System;
using System.Linq;
using System.Windows.Data;

namespace RALROVO.SharkPLC.IDE.Views.Dialog
{
    /// <summary>
    /// Shows a detected module as its device prototype name. A raw module id is accepted as well as
    /// a CaldelioModule.
    /// </summary>
    public class CaldelioModuleTypeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if(value is UInt32)
            {
                // Only prototypes marked for autodetect with the Caldelio manufacturer id are
                // matched. The first match by module id is used, without regard to firmware
                // version.
                var item = DevicePrototypeFactory.Current.GetDevicesByProtocol(Definitions.Hw.ModbusProtocol.Key)
                    .FirstOrDefault(x => CaldelioDevice_Properties.IncludeInAutodetect.Get(x) &&
                        DevicePrototypeProperties.ManufacturerIdProperty.Get(x) == CaldelioDevice_Properties.CaldelioString &&
                        CaldelioDevice_Properties.ModuleId.Get(x) == (int)(UInt32)value);

                // With no matching prototype the id is shown as at least four upper-case hex
                // digits, e.g. 26 becomes 0x001A while 0x12345 stays 0x12345.
                if (item != null)
                {
                    return DevicePrototypeProperties.GetPrototypeViewString(item);
                }
                else
                {
                    return string.Format("0x{0:X4}", (UInt32)value);
                }
            }
            else if(value is Definitions.Tasks.Caldelio.CaldelioModule)
            {
                var module = value as Definitions.Tasks.Caldelio.CaldelioModule;

                // Unlike the id branch, this lookup also passes the module firmware version, so
                // the prototype chosen can depend on it.
                var device = DevicePrototypeFactory.Current.GetDeviceWithVersion(Definitions.Hw.ModbusProtocol.Key, protoItem =>
                CaldelioDevice_Properties.IncludeInAutodetect.Get(protoItem) &&
                DevicePrototypeProperties.ManufacturerIdProperty.Get(protoItem) == CaldelioDevice_Properties.CaldelioString &&
                CaldelioDevice_Properties.ModuleId.Get(protoItem) == (int)module.Type, (uint)module.FwVersion, false);
                

                if (device == null)
                {
                    return GT.@_("<unknown>");
                }
                else
                {
                    return DevicePrototypeProperties.GetPrototypeViewString(device);
                }
            }
            else
            {
                return GT.@_("<unknown>");
            }

        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Only one-way bindings are supported; writing a value back always throws.
            throw new NotSupportedException();
        }
    }
}
