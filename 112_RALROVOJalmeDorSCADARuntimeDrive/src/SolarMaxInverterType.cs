/*
 * Each member is a distinct bit, so `Flags` values combine with bitwise OR.
 */
using System;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.SolarMax
{
    /// <summary>
    /// Типы поддерживаемых инверторов
    /// </summary>
    [Flags]
    public enum SolarMaxInverterType : int
    {
        SM_2000E_6000C = 1,
        SM_20C_300C = 2,
        MaxMeteo = 4,
        MaxCount = 8,
        /// <summary>
        /// OR-ing all five members gives 1+2+4+8+16 = 31.
        /// </summary>
        MaxConnect = 16
    }
}
