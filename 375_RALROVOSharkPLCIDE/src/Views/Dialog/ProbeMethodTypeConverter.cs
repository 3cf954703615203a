/*
 * Maps a PlcProbingMethod to a translated display label through GT._, one way only. Any other
 * value, and any enum member not listed, gives an empty string.
 */
namespace RALROVO.SharkPLC.IDE.Views.Dialog
{
    using System;
    using System.Globalization;
    using System.Windows.Data;
    using RALROVO.Core.Gettext;
    using RALROVO.SharkPLC.IDE.Definitions.Tasks;

    public class ProbeMethodTypeConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is PlcProbingMethod plcProbingMethod)
            {
                switch (plcProbingMethod)
                {
                    case PlcProbingMethod.UdpBroadcast:
                        return GT._("UDP broadcast");

                    case PlcProbingMethod.DeployParams:
                        return GT._("Use deploy parameters");

                    case PlcProbingMethod.Manual:
                        return GT._("Manual");
                }
            }

            return "";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Labels are never parsed back into methods; conversion back throws.
            throw new NotSupportedException();
        }

        #endregion IValueConverter Members
    }
}
