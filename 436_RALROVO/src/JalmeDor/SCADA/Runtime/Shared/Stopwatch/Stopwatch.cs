using System.Runtime.InteropServices;

namespace RALROVO.JalmeDor.SCADA.Runtime.Shared.Stopwatch {
    /// <summary>
    /// A wrapper over the Windows high-resolution counter; the results of the native calls are not
    /// checked.
    /// </summary>
    public class Stopwatch {
        [DllImport("Kernel32.dll")]
        private static extern bool QueryPerformanceCounter(
            out long lpPerformanceCount);

        [DllImport("Kernel32.dll")]
        private static extern bool QueryPerformanceFrequency(
            out long lpFrequency);

        private bool m_stopped;
        private long m_start_time;
        private long m_current_time;
        private long m_frequency;

        public Stopwatch() {
            m_stopped = true;
            // The frequency is read once, in counts per second.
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
        /// While running this reads the counter live; after Stop it stays fixed. Example: 3,000,000
        /// counts at 1,000,000 per second gives 3.0.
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
