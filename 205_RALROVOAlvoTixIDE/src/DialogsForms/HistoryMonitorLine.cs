using System;
using System.Collections.Generic;

namespace RALROVO.AlvoTix.IDE.DialogsForms
{
	/// <summary>One sample of a monitored variable.</summary>
	public struct DateValue
	{
		public DateTime Date;
		public double Value;

		public DateValue(DateTime date, double value)
		{
			Date = date;
			Value = value;
		}
	}

	/// <summary>The samples of one monitored variable not yet drawn by the history graph.</summary>
	public class Line
	{
		public List<DateValue> Values = new List<DateValue>();
	}
}
