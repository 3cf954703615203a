/*
 * Defines settings that every module config inherits: the parallel queue count, the exceptions
 * treated as definitive errors, and optional history-clearing values. DefinitiveErrorConfig pairs
 * an exception type name with a message.
 */
namespace RALROVO.NotificationGate.Shared.Config
{
    using System;

    public abstract class ModuleConfigBase
    {
        public ModuleConfigBase()
        {
            ParallelQueuesCount = 0;
            // Null leaves these values unset, unlike the non-nullable ones in HistoryConfig.
            ClearHistoricalDataEnabled = null;
            ClearHistoricalDataTimeBorder = null;
        }

        public int ParallelQueuesCount { get; set; }
        /// <summary>
        /// The constructor does not set this, so it stays null until configured.
        /// </summary>
        public DefinitiveErrorConfig[] DefinitiveErrors { get; set; }

        public bool? ClearHistoricalDataEnabled { get; set; }
        public TimeSpan? ClearHistoricalDataTimeBorder { get; set; }
    }

    public class DefinitiveErrorConfig
    {
        public DefinitiveErrorConfig()
        {
        }

        public string ExceptionType { get; set; }
        public string ExceptionMessage { get; set; }
    }
}
