/*
 * Reads total processor usage from a Windows performance counter. The first failure, in the
 * constructor or in a read, is kept and reported on every later call instead of retrying. Dispose
 * releases the counter.
 */
using System;
using System.Diagnostics;

namespace RALROVO.Core.ServerMonitor
{
	public class CpuInfo : IDisposable
	{
		private PerformanceCounter m_PerformanceCounter;
		private bool m_IsProblem;
		private Exception m_LastError;

		public CpuInfo()
		{
			try
			{
				// The third argument opens the counter read-only.
				m_PerformanceCounter = new PerformanceCounter("Processor", "% Processor Time", true);
				m_PerformanceCounter.InstanceName = "_Total";
			}
			catch (Exception e)
			{
				m_IsProblem = true;
				m_LastError = e;
			}
		}

		/// <summary>
		/// Once m_IsProblem is set it stays set, so every later call returns false with resultValue
		/// 0 and the stored exception.
		/// </summary>
		public bool GetCpuUsage(out float resultValue, out Exception exception)
		{
			resultValue = 0;
			exception = null;
			if (!m_IsProblem)
			{
				try
				{
					resultValue = m_PerformanceCounter.NextValue();
				}
				catch (Exception e)
				{
					m_LastError = e;
					m_IsProblem = true;
				}
			}
			if (m_IsProblem)
				exception = m_LastError;

			return !m_IsProblem;
		}

		public void Dispose()
		{
			if (m_PerformanceCounter != null)
				m_PerformanceCounter.Dispose();
		}
	}
}
