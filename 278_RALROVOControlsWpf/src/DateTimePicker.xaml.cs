/*
 * Keeps three dependency properties in step: the public DateTime and the private Date and Time.
 * Setting any one of them rebuilds DateTime from a date part and a time-of-day part, and its
 * callback then pushes the parts back out. The chain ends because WPF runs a change callback only
 * when the effective value really changes. As a result, the second write of an equal value stops
 * the recursion.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace RALROVO.Controls.Wpf
{
    public partial class DateTimePicker : UserControl
	{
		/// <summary>
		/// When DateTime changes, Time is written first. This re-enters the Time callback, which
		/// writes back an equal DateTime and so raises no change. Date then receives the full
		/// value, time included.
		/// </summary>
		public static readonly DependencyProperty DateTimeProperty = DependencyProperty.Register("DateTime", typeof(DateTime), typeof(DateTimePicker), new FrameworkPropertyMetadata((d, e) => {
			var me = d as DateTimePicker;
			(d as DateTimePicker).Time = ((DateTime)e.NewValue).TimeOfDay;
			me.Date = (DateTime)e.NewValue;
		}));

		public static readonly DependencyProperty TimeProperty = DependencyProperty.Register("Time", typeof(TimeSpan), typeof(DateTimePicker), new FrameworkPropertyMetadata((d, e) =>
		{
			var me = d as DateTimePicker;
			var era = me.DateTime;
			// Subtracting the time of day leaves midnight of the current date. For example, 09:00
			// on day D becomes D at 00:00, and adding a new Time of 14:30 gives D at 14:30.
			var raw = era.Subtract(era.TimeOfDay); // get current Date
			me.DateTime = raw.AddTicks(((TimeSpan)e.NewValue).Ticks);
		}));
		public static readonly DependencyProperty DateProperty = DependencyProperty.Register("Date", typeof(DateTime), typeof(DateTimePicker), new FrameworkPropertyMetadata((d, e) => {
			var me = d as DateTimePicker;
			var nin = (DateTime)e.NewValue;
			var raw = nin.Subtract(nin.TimeOfDay);
			// The time is taken from the current Time, so picking a new date keeps the time of day
			// that was already chosen.
			me.DateTime = raw.AddTicks(me.Time.Ticks);
		}));
		public DateTime DateTime { get { return (DateTime)GetValue(DateTimeProperty); } set { SetValue(DateTimeProperty, value); } }
		private TimeSpan Time { get { return (TimeSpan)GetValue(TimeProperty); } set { SetValue(TimeProperty, value); } }
		private DateTime Date { get { return (DateTime)GetValue(DateProperty); } set { SetValue(DateProperty, value); } }

		public DateTimePicker()
		{
			InitializeComponent();
		}
	}
}
