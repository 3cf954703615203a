/*
 * Hooks a store calls on rate items: timer sampling, periodic recount.
 */
using System;

namespace RALROVO.Core.ServerMonitor.Core
{
	internal interface IValueItemRate
	{
		void SampleMaker(object sender, DateTime elapsedUtcTime);
		void RecountSamplesRateMinute(DateTime elapsedUtcTime);
	}
}
