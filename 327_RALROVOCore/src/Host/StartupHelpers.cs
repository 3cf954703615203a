/*
 * Reads thread pool minimum and maximum limits from the Host:Threads configuration section,
 * applies them to the ThreadPool and logs the previous values next to the new ones.
 */
using System;
using System.Threading;

using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;

namespace RALROVO.Core.Host
{
	public static class StartupHelpers
	{
		public static void SetThreadsByConfiguration(IConfiguration configuration, ILogger logger)
		{
			var sectionThreads = configuration.GetSection("Host:Threads");

			int min1 = 200;
			int min2 = 8;
			int max1 = 10000;
			int max2 = 10000;

			// Each key falls back to its default when absent. For example, if only
			// MinWorkerThreads=400 is set, the limits become (400, 8, 10000, 10000).
			if(sectionThreads != null) {
				min1 = sectionThreads.GetValue<Int32>("MinWorkerThreads", min1);
				min2 = sectionThreads.GetValue<Int32>("MinCompletionPortThreads", min2);
				max1 = sectionThreads.GetValue<Int32>("MaxWorkerThreads", max1);
				max2 = sectionThreads.GetValue<Int32>("MaxCompletionPortThreads", max2);
			}

			SetThreads(sectionThreads != null, min1, min2, max1, max2, logger);
		}

		private static void SetThreads(bool @set, int min1n, int min2n, int max1n, int max2n, ILogger logger)
		{
			int min1o, min2o;
			// The current limits are read before any change so that the log line can show the old
			// and new values side by side.
			ThreadPool.GetMinThreads(out min1o, out min2o);

			int max1o, max2o;
			ThreadPool.GetMaxThreads(out max1o, out max2o);

			if(@set) {
				ThreadPool.SetMinThreads(min1n, min2n);
				ThreadPool.SetMaxThreads(max1n, max2n);
				logger?.LogInformation("ThreadPool limits(min1,min2,max1,max2) changed from ({0},{1},{2},{3}) to ({4},{5},{6},{7})", min1o, min2o, max1o, max2o, min1n, min2n, max1n, max2n);
			}
			else {
				logger?.LogInformation("ThreadPool limits(min1,min2,max1,max2) is ({0},{1},{2},{3})", min1o, min2o, max1o, max2o);
			}
		}
	}
}
