/*
 * Reads total processor usage through a Windows performance counter, turning any failure into a
 * lasting error state that GetCpuUsage reports instead of throwing.
 */
using System;
using System.Diagnostics;

namespace RALROVO.Core.ServerMonitor
{
    [Obsolete("Use ISystemStats/SystemStats instead.")]
    public class CpuInfo : IDisposable
    {
        private PerformanceCounter m_PerformanceCounter;
        private bool m_IsProblem;
        private Exception m_LastError;
        public CpuInfo()
        {
            try
            {
                m_PerformanceCounter = new PerformanceCounter("Processor", "% Processor Time", true);
                m_PerformanceCounter.InstanceName = "_Total";
            }
            catch (Exception ex)
            {
                m_IsProblem = true;
                m_LastError = ex;
            }
        }

        /// <summary>
        /// Returns true with the current percentage, or false with the stored exception; once
        /// creation or a read has failed, no further reads are attempted.
        /// </summary>
        public bool GetCpuUsage(out float resultValue, out Exception exception)
        {
            resultValue = 0;
            exception = null;
            if (!m_IsProblem)
            {
                try
                {
                    // As with any rate counter, the first NextValue after creation returns 0
                    // because there is no earlier sample.
                    resultValue = m_PerformanceCounter.NextValue();
                }
                catch (Exception ex)
                {
                    m_LastError = ex;
                    m_IsProblem = true;
                }
            }
            if (m_IsProblem)
            {
                exception = m_LastError;
            }
            return !m_IsProblem;
        }



        public void Dispose()
        {
            // Null when the counter constructor threw.
            if (m_PerformanceCounter != null)
            {
                m_PerformanceCounter.Dispose();
            }
        }
    }
}
