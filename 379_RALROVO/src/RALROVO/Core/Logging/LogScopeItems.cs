using RALROVO.Core.Logging;
using RALROVO.Core.Extensibility;

namespace RALROVO.Core.Logging
{
    /// <summary>
    /// Interface pro přidání logScope itemů
    /// </summary>
    public interface ILogScopeItems
    {
        /// <summary>
        /// Nastavi daný scope jako dokončený.
        /// </summary>
        /// <param name="level">Úroveň scopu</param>
        /// <param name="logItems">Item ke scopu.</param>
        void AddLogScopeItems(LogScopeLevel level, LogScopeItems logItems);
    }

    /// <summary>
    /// Úroveň logScope
    /// </summary>
    public enum LogScopeLevel
    {
        /// <summary>
        /// Hlavní scope
        /// </summary>
        MainInfo = 0,
        /// <summary>
        /// Kompletní scope
        /// </summary>
        FullInfo = 1
    }
}
