/*
 * Turns a PLC endpoint into display text for WPF bindings. An IP endpoint shows only its address,
 * and a serial endpoint shows its port name and baud rate. Any other value shows the translated
 * text n/a.
 */
using System;
using System.Globalization;
using System.Net;
using System.Windows.Data;
using RALROVO.Core.Gettext;
using RALROVO.Drivers.SscpParser;

namespace Resources.Dialogs
{
    public class EndPointAddressConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value != null && value is IPlcEndpoint)
            {
                var endpoint = value as IPlcEndpoint;
                if (endpoint is PlcIPEndpoint)
                {
                    var ipE = endpoint as PlcIPEndpoint;
                    // If the IP endpoint's value is not an IPEndPoint, control falls through to
                    // the n/a text.
                    if (ipE.IPEndPoint is IPEndPoint)
                    {
                        return (ipE.IPEndPoint as IPEndPoint).Address.ToString();
                    }
                }
                else if (endpoint is PlcSerialEndpoint)
                {
                    var se = endpoint as PlcSerialEndpoint;
                    return GT._("Serial {0}, Baudrate: {1}", se.PortName, se.BaudRate);
                }
            }

            return GT._("n/a");
        }

        /// <summary>
        /// Converting back always yields an empty string.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return "";
        }
    }
}
