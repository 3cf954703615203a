using RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.BKPrecision
{
    /// <summary>
    /// Třída pro uložení data-only (nasf) parametrů ovladače
    /// </summary>
    public class BKPrecisionDriverParameters : IDriverParameters
    {
        /// <summary>
        /// Čas pro timeout odpovědi
        /// </summary>
        public int ReceiveTimeout = 500;

        /// <summary>
        /// Časová prodleva mezi dotazy
        /// </summary>
        public int PauseBetweenRequests = 50;

        /// <summary>
        /// Adresa zařízení
        /// </summary>
        public int DeviceAddress = 0;
    }
}
