using System;

namespace RALROVO.StatServer.Shared
{

    /// <summary>
    /// Statistics counter to be used by statistics output.
    /// </summary>
    public interface IStatisticsMonitor : IDisposable
    {
        /// <summary>
        /// Flag, if statistics are enabled.
        /// </summary>
        bool Enabled { get; }

        /// <summary>
        /// Failed detection. Must be explicitly initialized.
        /// </summary>
        bool? Failed { get; set; }

        /// <summary>
        /// Internal duration. Must be explicitly initialized.
        /// </summary>
        TimeSpan? Duration { get; set; }

        /// <summary>
        /// Amount of bytes received. Must be explicitly initialized.
        /// </summary>
        long? ReceivedBytes { get; set; }

        /// <summary>
        /// Amount of bytes transmitted. Must be explicitly initialized.
        /// </summary>
        long? TransmittedBytes { get; set; }

        /// <summary>
        /// Adds custom statistics key to message.
        /// </summary>
        /// <param name="key">Name of the entry key.</param>
        /// <param name="value">Value to be stored in statistics system. Only MessageOperation.SET_ACTUAL is supported.</param>
        /// <param name="operation">Message opetation.</param>
        /// <param name="unit">Value unit (kB, ms, item, %, etc.).</param>
        void AddCustomKey(string key, double value, MessageOperation operation, string unit = null);
        /// <summary>
        /// Adds any custom data.
        /// </summary>
        /// <param name="key">Data key.</param>
        /// <param name="value">Data value.</param>
        /// <param name="isKey">True, if data is true known data.</param>
        void AddContextData(string key, string value, bool isKey);
        /// <summary>
        /// Pause and Resume come as a pair; each Pause call is expected to be matched by a Resume.
        /// </summary>
        void Pause();
        void Resume();
    }
}
