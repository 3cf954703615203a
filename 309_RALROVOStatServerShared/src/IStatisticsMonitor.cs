using System;

namespace RALROVO.StatServer.Shared
{
	/// <summary>
	/// Interface that that can be used to get access to a statistics monitor. The monitor
	/// enabled state is affected by the client context (e.g. sampling) and by the monitor
	/// configuration itself (monitor can be disabled in configuration). In addition, the
	/// monitor is only enabled when the server assembly is correctly configured, including
	/// client endpoint configuration.
	/// The recommended usage pattern of the interface is:
	/// <example>
	/// <code>
	/// IStatisticsMonitor monitor = StatMonitorCache.CreateIfAbsent(key, this.statClientConfig);
	/// if (monitor.Enabled)
	/// {
	///	    // perform examinations...
	///	    monitor.Failed = ...
	///	    monitor.ReceivedBytes = ...
	///	    monitor.TransmittedBytes = ...
	///     // diagnostic context
	///     monitor.AddContextData(...);
	/// }
	/// </code>
	/// </example>
	/// <remarks>
	/// Disposing the monitor may include sending a statistics message, including all queued
	/// monitoring data. The statistics message would be sent through asynchronous request(s),
	/// i.e. without blocking the calling thread.
	/// </remarks>
	/// </summary>
	public interface IStatisticsMonitor : IDisposable
	{
		/// <summary>
		/// Whether the monitor is enabled. Only if the monitor is enabled will it actually
		/// deliver example values to the statistics server when disposed.
		/// </summary>
		Boolean Enabled
		{
			// Callers check this before filling in values, since only an enabled monitor delivers
			// them on dispose.
			get;
		}

		/// <summary>
		/// Whether the examined event was a failure. Defaults to some kind of "undefined or undetermined"
		/// Note that the monitor only counts "explicit" success events because defaulted "success"
		/// would be too misleading.
		/// This value is affected by the monitoring context.
		/// </summary>
		Nullable<Boolean> Failed
		{
			// Null means undetermined and is not counted as success; only an explicit false counts
			// as one.
			get;
			set;
		}

		/// <summary>
		/// The duration taken by the examination period.
		/// This value is affected by the monitoring context.
		/// </summary>
		Nullable<TimeSpan> Duration
		{
			// Null leaves the duration unreported instead of sending zero.
			get;
			set;
		}

		/// <summary>
		/// The amount of memory used to receive data.
		/// This value is affected by the monitoring context
		/// </summary>
		Nullable<Int64> ReceivedBytes
		{
			// Null leaves received bytes unreported; any number set is what gets sent.
			get;
			set;
		}

		/// <summary>
		/// The amount of memory used to transmit data.
		/// This value is affected by the monitoring context
		/// </summary>
		Nullable<Int64> TransmittedBytes
		{
			// Null leaves transmitted bytes unreported, just as for received bytes.
			get;
			set;
		}

		/// <summary>
		/// Adds context data to the monitoring context by using the given key and value pair.
		/// This value is affected by the monitoring context
		/// </summary>
		/// <param name="key">The key.</param>
		/// <param name="value">The value.</param>
		/// <param name="isKey">Whether the context data represents key data.</param>
		void AddContextData(String key, String value, Boolean isKey);

		/// <summary>
		/// Pauses the monitor.
		/// </summary>
		void Pause();

		/// <summary>
		/// Resumes the monitor.
		/// </summary>
		void Resume();
	}
}
