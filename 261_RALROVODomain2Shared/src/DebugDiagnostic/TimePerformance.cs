/*
 * Single shared instance reached through GetInstance, since the constructor is private. It offers
 * Init, Start and Stop entry points that take a logger factory or a timing key.
 */
using Microsoft.Extensions.Logging;

namespace RALROVO.Domain2.Shared.DebugDiagnostic
{
	public class TimePerformance
	{
		public static TimePerformance GetInstance => m_instance;
		private static TimePerformance m_instance = new TimePerformance();

		private TimePerformance()
		{
		}

		private ILogger m_Logger;

		public void Init(ILoggerFactory loggerFactory)
		{
		}

		public void Start(string key)
		{

		}

		public void Stop(string key)
		{
			
		}
	}
}
