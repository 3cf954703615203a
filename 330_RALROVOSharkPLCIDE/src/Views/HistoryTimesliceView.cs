/*
 * Grid row view model holding one timestamp of a history log.
 */
using System;
using RALROVO.ApplicationModel;

namespace RALROVO.SharkPLC.IDE.Views
{
	public class HistoryTimesliceView : IViewModel
	{
		public HistoryTimesliceView(DateTime dt)
		{
			Timestamp = dt;
		}

		public DateTime Timestamp { get; private set; }
	}
}
