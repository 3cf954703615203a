/*
 * Defines obsolete history recording modes as combinable bit flags.
 */
using System;

namespace RALROVO.SCADA.Data.BasicDPProperties.ValueProperties
{
    [Obsolete("Use RALROVO.Data.HistoryProperties.*")]
    [Flags]
    public enum HistoryMode
    {
        None = 0x0000,
        Sampling = 0x0001,
        AnyChange = 0x0002,
        AbsoluteChange = 0x0004,
        PercentualChange = 0x0008,
        SpedifiedByValProp = 0x0080,
        /// <summary>
        /// Combines 0x0004 and 0x0008 into 0x000C; HysteresisActive adds AnyChange to give 0x000E.
        /// </summary>
        HysteresisWithReference = AbsoluteChange | PercentualChange,
        HysteresisActive = HysteresisWithReference | AnyChange
    }
}
