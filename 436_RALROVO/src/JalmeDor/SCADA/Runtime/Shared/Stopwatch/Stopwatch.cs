/*
 * Measures elapsed seconds between Start and Stop, or up to now while running, using
 * System.Diagnostics.Stopwatch timestamps and frequency. Two private helpers keep the
 * counter-style out-parameter calls and always return true. A new instance is stopped with start
 * and current time equal, so ElapsedSeconds reads 0 until Start is called.
 */
using System.Runtime.InteropServices;

namespace RALROVO.JalmeDor.SCADA.Runtime.Shared.Stopwatch {
    /// <summary>
    /// A wrapper over the high-resolution counter, read through System.Diagnostics.Stopwatch
    /// timestamps (Kernel32 QueryPerformanceCounter on Windows, the monotonic clock under Mono).
    /// </summary>
    public class Stopwatch {
        private static bool QueryPerformanceCounter(
            out long lpPerformanceCount) {
            lpPerformanceCount = System.Diagnostics.Stopwatch.GetTimestamp();
            return true;
        }

        private static bool QueryPerformanceFrequency(
            out long lpFrequency) {
            lpFrequency = System.Diagnostics.Stopwatch.Frequency;
            return true;
        }

        private bool m_stopped;
        private long m_start_time;
        private long m_current_time;
        private long m_frequency;

        public Stopwatch() {
            m_stopped = true;
            QueryPerformanceFrequency(out m_frequency);
            QueryPerformanceCounter(out m_start_time);
            m_current_time = m_start_time;
        }

        public void Start() {
            m_stopped = false;
            QueryPerformanceCounter(out m_start_time);
            m_current_time = m_start_time;
        }

        public void Stop() {
            QueryPerformanceCounter(out m_current_time);
            m_stopped = true;
        }

        /// <summary>
        /// While running, the counter is read now; once stopped, the frozen span is returned. With
        /// a frequency of 10,000,000 counts per second, a difference of 25,000,000 counts gives 2.5
        /// s.
        /// </summary>
        public double ElapsedSeconds {
            get {
                if (!m_stopped)
                    QueryPerformanceCounter(out m_current_time);
                return ((double)(m_current_time - m_start_time)/(double)m_frequency);
            }
        }
    }
}
