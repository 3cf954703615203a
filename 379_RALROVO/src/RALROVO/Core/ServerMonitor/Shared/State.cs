using System.ServiceModel;
using System.ServiceModel.Web;

namespace RALROVO.Core.ServerMonitor.Shared
{
    /// <summary>
    /// Aktuální stav monitorovaného serveru.
    /// </summary>
    public enum State
    {
        /// <summary>
        /// Prázný stav
        /// </summary>
        Empty = -1,
        /// <summary>
        /// Server běží
        /// </summary>
        Running = 0,
        /// <summary>
        /// Server běží a nebyla detekována žádná chyba
        /// </summary>
        Ok = 1,
        /// <summary>
        /// Server je zastaven
        /// </summary>
        Stopped = 2,
        /// <summary>
        /// Server je běží, ale nelze se k němu připojit
        /// </summary>
        CantConnect = 3,
        /// <summary>
        /// Server běží, ale došlo k nějaké chybě
        /// </summary>
        Error = 4,
    }
}
