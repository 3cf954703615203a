using System;
using System.Globalization;
using RALROVO.SCADA.Shared.Data;
using RALROVO.SCADA.Shared.Runtime;

namespace RALROVO.SCADA.Data.BasicDPCores
{
    /// <summary>
    /// The limit alarm of the analog input cores (the part of their run their older copies (135)
    /// left to a base class that did not come): the rule of the time-span input's limits.
    /// </summary>
    internal static class AnalogAlarms
    {
        /// <summary>
        /// Raises the alarm while an active limit is crossed strictly (below the low or above the high
        /// limit) and cancels it otherwise; a communication error of the source is reported.
        /// </summary>
        public static LocalRunResult Evaluate(ILocalRunServices localRunServices, DPCore core, double value, ValuePropertyAttributes attributes,
            DPValueProperty output, DPValueProperty low, DPValueProperty high, DPValueProperty lowActive, DPValueProperty highActive)
        {
            LocalRunResult result = new LocalRunResult();
            result.CommErrorOnOutputProperty = (attributes.Quality & ValuePropertyQuality.CommError) == ValuePropertyQuality.CommError;
            bool isAlarm = lowActive.GetTypedValue<bool>() && value < low.GetTypedValue<double>()
                || highActive.GetTypedValue<bool>() && value > high.GetTypedValue<double>();
            core.RaiseOrCancelAlarm(localRunServices, isAlarm, true, string.Format(CultureInfo.InvariantCulture, "{0} {1}", value, output.Unit), attributes);
            return result;
        }
    }
}
