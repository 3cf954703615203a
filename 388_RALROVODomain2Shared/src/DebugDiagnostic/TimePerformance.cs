/*
 * Provides one shared TimePerformance object, created by the static field initializer and returned
 * by GetInstance; the private constructor stops code elsewhere from creating more.
 */
using RALROVO.Domain2.Shared.Extensions;

namespace RALROVO.Domain2.Shared.DebugDiagnostic
{
    public class TimePerformance // Singleton
    {

        private static TimePerformance m_instance = new TimePerformance();
        private TimePerformance()
        {
        }
        public static TimePerformance GetInstance
        {
            get
            {
                return m_instance;
            }
        }

        public void Start(string key)
        {
        }
        public void Stop(string key)
        {
        }
    }
}
