/*
 * Draws a time axis whose values are DateTime tick counts, producing labelled grid-line placements
 * for two layers: clock-interval marks (seconds up to a day) and calendar marks (day, week, month,
 * year). The ShownTimeMarks and ShownDateMarks setters rebuild the TimeMark lists from their
 * flags, and InfoHoldBack decides which calendar marks and day-label details appear. For each
 * layer, the Get...LegendsValuesAndPositionsArraylist methods walk the marks from coarsest to
 * finest, stepping through the shown range with each mark's nearest/next functions. They share one
 * pixel-usage array, so a pixel already taken by a coarser grid line rejects later marks.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Design;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.ComponentModel;

namespace RALROVO.Graphs.Implementation.Base
{
	public class TimeAxis: Axis
	{
		/// <summary>
		/// One kind of grid mark: a fixed interval in ticks, a dashed pen in its colour, and
		/// optional delegates that override the default rounding, stepping and labelling.
		/// </summary>
		public class TimeMark
		{
			public	delegate long FindNearestDelegate(long val);
			public	delegate long GetNextDelegate(long val);
			public	delegate string MakeStringDelegate(long val);

			/// <summary>
			/// When these are left null, the wrapper methods below fall back to fixed-interval
			/// behaviour based on Ticks.
			/// </summary>
			public	FindNearestDelegate	FindNearestTimeNative;
			public	GetNextDelegate GetNextTimeNative;
			public	MakeStringDelegate MakeStringNative;

			public	Color			Color;
			public	long			Ticks;
			public	string			Name;
			public	Pen				Pen;

			public TimeMark(Color color, long ticks, string name)
			{
				Color = color;
				Ticks = ticks;
				Name = name;
				Pen = new Pen(Color);
				Pen.DashStyle = DashStyle.Dash;
			}

			/// <summary>
			/// Finds the first mark position for a value; without a delegate it passes Ticks as the
			/// step to BaseFunctions.AdvancedRound.
			/// </summary>
			public long FindNearestTime(long val)
			{
				if (FindNearestTimeNative == null)
					return (long)BaseFunctions.AdvancedRound(Ticks, val);
				else
					return FindNearestTimeNative(val);
			}
			/// <summary>
			/// Without a delegate, marks are evenly spaced by Ticks; calendar marks with uneven
			/// lengths (month, year) supply their own stepping.
			/// </summary>
			public long GetNextTime(long val)
			{
				if (GetNextTimeNative == null)
					return val + Ticks;
				else
					return GetNextTimeNative(val);
			}
			/// <summary>
			/// Falls back to the fixed placeholder "???" when no formatter delegate was assigned.
			/// </summary>
			public string MakeString(long val)
			{
				if (MakeStringNative == null)
					return "???";
				else
					return MakeStringNative(val);
			}
		}

		/// <summary>
		/// Bit flags, so any combination of clock intervals can be enabled at once; each set bit
		/// yields one TimeMark in CreateHourTimeMarks.
		/// </summary>
		[Flags]
		public enum TimeMarksEnum
		{
			Second = 0x1, 
			MinuteQuarter = 0x2, 
			Minute = 0x4, 
			FiveMinutes = 0x8, 
			TenMinutes = 0x10,
			HourQuarter = 0x20,
			HourHalf = 0x40, 
			Hour = 0x80, 
			DayQuarter = 0x100, 
			DayHalf = 0x200, 
			Day =0x400,
		}

		[Flags]
		public enum DateMarksEnum
		{
			Day = 0x1,
			Week = 0x2,
			Month = 0x4,
			Year = 0x8,
		}

		/// <summary>
		/// Says which calendar part is taken as known, so coarser marks are hidden and day labels
		/// shortened; the InfoHoldBack setter maps each value to the m_show_* flags.
		/// </summary>
		public enum InfoHoldBackType
		{
			None = 0,
			Year = 1,
			Month = 2,
			Week = 3,
			Day = 4
		}

		/// <summary>
		/// Holds the replaceable day names, month names and week-begin label used by the
		/// formatters; each property reads or writes one slot of the arrays.
		/// </summary>
		public	class	Strings
		{
			string[]	m_days_names = {"Mo", "Tu", "We", "Th", "Fr", "Sa", "Su"};
			string[]	m_months_names = {"January", "February", "March", "April", "May", "June", "July", "August", "September", "October", "November", "December"};
			string		m_week_beg = "week begin";
			public	string	Sunday
			{
				get	{return m_days_names[6];}
				set {m_days_names[6] = value;}
			}
			public	string	Monday
			{
				get	{return m_days_names[0];}
				set {m_days_names[0] = value;}
			}
			public	string	Tuesday
			{
				get	{return m_days_names[1];}
				set {m_days_names[1] = value;}
			}
			public	string	Wednesday
			{
				get	{return m_days_names[2];}
				set {m_days_names[2] = value;}
			}
			public	string	Thursday
			{
				get	{return m_days_names[3];}
				set {m_days_names[3] = value;}
			}
			public	string	Friday
			{
				get	{return m_days_names[4];}
				set {m_days_names[4] = value;}
			}
			public	string	Saturday
			{
				get	{return m_days_names[5];}
				set {m_days_names[5] = value;}
			}

			public	string	January
			{
				get	{return m_months_names[0];}
				set {m_months_names[0] = value;}
			}
			public	string	February
			{
				get	{return m_months_names[1];}
				set {m_months_names[1] = value;}
			}
			public	string	March
			{
				get	{return m_months_names[2];}
				set {m_months_names[2] = value;}
			}
			public	string	April
			{
				get	{return m_months_names[3];}
				set {m_months_names[3] = value;}
			}
			public	string	May
			{
				get	{return m_months_names[4];}
				set {m_months_names[4] = value;}
			}
			public	string	June
			{
				get	{return m_months_names[5];}
				set {m_months_names[5] = value;}
			}
			public	string	July
			{
				get	{return m_months_names[6];}
				set {m_months_names[6] = value;}
			}
			public	string	August
			{
				get	{return m_months_names[7];}
				set {m_months_names[7] = value;}
			}
			public	string	September
			{
				get	{return m_months_names[8];}
				set {m_months_names[8] = value;}
			}
			public	string	October
			{
				get	{return m_months_names[9];}
				set {m_months_names[9] = value;}
			}
			public	string	November
			{
				get	{return m_months_names[10];}
				set {m_months_names[10] = value;}
			}
			public	string	December
			{
				get {return m_months_names[11];}
				set {m_months_names[11] = value;}
			}

			public	string	WeekBegin
			{
				get	{return m_week_beg;}
				set {m_week_beg = value;}
			}

			public	Strings()
			{}

			/// <summary>
			/// Expects a DayOfWeek number, where Sunday is 0, while the array starts at Monday, so
			/// the switch remaps: index 0 returns slot 6 and index 1 returns slot 0. Anything
			/// outside 0..6 gives "unknown".
			/// </summary>
			public	string	GetDayString(int index)
			{
				if (index < 0 || index > 6)
					return "unknown";
				switch ((DayOfWeek)index)
				{
					case DayOfWeek.Monday:
						return m_days_names[0];
					case DayOfWeek.Tuesday:
						return m_days_names[1];
					case DayOfWeek.Wednesday:
						return m_days_names[2];
					case DayOfWeek.Thursday:
						return m_days_names[3];
					case DayOfWeek.Friday:
						return m_days_names[4];
					case DayOfWeek.Saturday:
						return m_days_names[5];
					case DayOfWeek.Sunday:
						return m_days_names[6];
					default:
						return "unknown";
				}
			}

			/// <summary>
			/// Index is zero-based, so callers pass DateTime.Month minus 1; values outside 0..11
			/// give "unknown".
			/// </summary>
			public	string	GetMonthString(int index)
			{
				if (index < 0 || index > 11)
					return "unknown";
				else
					return m_months_names[index];
			}
		}

		public	static	long m_ticks_per_second = TimeSpan.TicksPerSecond;

		TimeMarksEnum	m_shown_time_marks;
		DateMarksEnum	m_shown_date_marks;

		/// <summary>
		/// The four m_show_* flags are derived from m_info_hold_back by its setter and read by
		/// IsTimeMarkValid.
		/// </summary>
		InfoHoldBackType m_info_hold_back;
		bool			m_show_years;
		bool			m_show_month;
		bool			m_show_weeks;
		bool			m_show_days;

		/// <summary>
		/// Both lists hold TimeMark objects ordered from finest to coarsest interval; the placement
		/// methods rely on that order when iterating backwards.
		/// </summary>
		protected	ArrayList	m_hour_marks;
		protected	ArrayList	m_day_marks;

		Strings			m_strings;

		/// <summary>
		/// Setting the flags rebuilds m_day_marks at once, so edits in the property grid take
		/// effect immediately.
		/// </summary>
		[Editor(typeof(FlaggedEnumEditor),typeof(UITypeEditor))]
		public	DateMarksEnum	ShownDateMarks
		{
			get {return m_shown_date_marks;}
			set
			{
				m_shown_date_marks = value;
				CreateDaysMarks();
			}
		}
		[Editor(typeof(FlaggedEnumEditor), typeof(UITypeEditor))]
		public	TimeMarksEnum	ShownTimeMarks
		{
			get {return m_shown_time_marks;}
			set 
			{
				m_shown_time_marks = value;
				CreateHourTimeMarks();
			}
		}

		/// <summary>
		/// Example: Month hides years and weeks but keeps month and day marks; Week keeps only day
		/// marks; Day hides all four calendar marks.
		/// </summary>
		public	InfoHoldBackType	InfoHoldBack
		{
			get {return m_info_hold_back;}
			set
			{
				m_info_hold_back = value;
				m_show_years = ((value == InfoHoldBackType.None));
				m_show_month = ((value == InfoHoldBackType.None) || (value == InfoHoldBackType.Year));
				m_show_weeks = ((value == InfoHoldBackType.None));
				m_show_days = ((value == InfoHoldBackType.None) || (value == InfoHoldBackType.Year) || (value == InfoHoldBackType.Month) || (value == InfoHoldBackType.Week));
			}
		}

		public	Strings	DatesStrings
		{
			get {return m_strings;}
		}

		public	ArrayList	DayMarks
		{
			get	{return m_day_marks;}
		}

		public	ArrayList	HourMarks
		{
			get	{return m_hour_marks;}
		}
			
	/// <summary>
	/// Lists must exist before the Create* calls, which clear them. The ShownTimeMarks and
	/// ShownDateMarks assignments at the end rebuild both lists with the defaults; FiveMinutes and
	/// TenMinutes are left off.
	/// </summary>
	public TimeAxis() 
	{
		InicialzeAxisWithLastWeek();
		m_hour_marks = new ArrayList();
		m_day_marks = new ArrayList();
		CreateHourTimeMarks();
		CreateDaysMarks();
		m_strings = new Strings();

		m_info_hold_back = InfoHoldBackType.None;
		m_show_years = true;
		m_show_month = true;
		m_show_weeks = true;
		m_show_days = true;

		//default marks
		ShownTimeMarks = TimeMarksEnum.Second
					| TimeMarksEnum.MinuteQuarter
					| TimeMarksEnum.Minute
					| TimeMarksEnum.HourQuarter
					| TimeMarksEnum.HourHalf
					| TimeMarksEnum.Hour
					| TimeMarksEnum.DayQuarter
					| TimeMarksEnum.DayHalf
					| TimeMarksEnum.Day;
		ShownDateMarks = DateMarksEnum.Day
					| DateMarksEnum.Week 
					| DateMarksEnum.Month 
					| DateMarksEnum.Year;
	}

		/// <summary>
		/// Shows the seven days up to now and lets the base class recompute its scaling through
		/// RecountAll.
		/// </summary>
		void InicialzeAxisWithLastWeek()
		{
			m_shown_data_min = DateTime.Now.AddDays(-7.0).Ticks;
			m_shown_data_max = DateTime.Now.Ticks;
			RecountAll();
		}

		/// <summary>
		/// Rebuilds the clock marks from m_shown_time_marks in ascending interval order, each
		/// labelled as HH:mm.ss via MakeHourString. Example: MinuteQuarter gives 15 ×
		/// TicksPerSecond = 150,000,000 ticks.
		/// </summary>
		void CreateHourTimeMarks()
		{
			m_hour_marks.Clear();

			TimeMark tm;
			//every second
			if ((m_shown_time_marks & TimeMarksEnum.Second) == TimeMarksEnum.Second)
			{
				tm = new TimeMark(Color.Gold, m_ticks_per_second, "second");
				tm.MakeStringNative = MakeHourString;
				m_hour_marks.Add(tm);
			}
			//every quarter of the minute
			if ((m_shown_time_marks & TimeMarksEnum.MinuteQuarter) == TimeMarksEnum.MinuteQuarter)
			{
				tm = new TimeMark(Color.Goldenrod, 15*m_ticks_per_second, "15 sec");
				tm.MakeStringNative = MakeHourString;
				m_hour_marks.Add(tm);
			}
			//every minute
			if ((m_shown_time_marks & TimeMarksEnum.Minute) == TimeMarksEnum.Minute)
			{
				tm = new TimeMark(Color.PaleVioletRed, 60*m_ticks_per_second, "min");
				tm.MakeStringNative = MakeHourString;
				m_hour_marks.Add(tm);
			}
			//every five minutes
			if ((m_shown_time_marks & TimeMarksEnum.FiveMinutes) == TimeMarksEnum.FiveMinutes)
			{
				tm = new TimeMark(Color.PaleVioletRed, 5*60*m_ticks_per_second, "5 min");
				tm.MakeStringNative = MakeHourString;
				m_hour_marks.Add(tm);
			}
			//every ten minutes
			if ((m_shown_time_marks & TimeMarksEnum.TenMinutes) == TimeMarksEnum.TenMinutes)
			{
				tm = new TimeMark(Color.PaleVioletRed, 10*60*m_ticks_per_second, "10 min");
				tm.MakeStringNative = MakeHourString;
				m_hour_marks.Add(tm);
			}
			//every quarter of the hour
			if ((m_shown_time_marks & TimeMarksEnum.HourQuarter) == TimeMarksEnum.HourQuarter)
			{
				tm = new TimeMark(Color.Plum, 15*60*m_ticks_per_second, "1/4 hour");
				tm.MakeStringNative = MakeHourString;
				m_hour_marks.Add(tm);
			}
			//every half hour
			if ((m_shown_time_marks & TimeMarksEnum.HourHalf) == TimeMarksEnum.HourHalf)
			{
				tm = new TimeMark(Color.Orchid, 30*60*m_ticks_per_second, "1/2 hour");
				tm.MakeStringNative = MakeHourString;
				m_hour_marks.Add(tm);
			}
			//every  hour
			if ((m_shown_time_marks & TimeMarksEnum.Hour) == TimeMarksEnum.Hour)
			{
				tm = new TimeMark(Color.Brown, 60*60*m_ticks_per_second, "1 hour");
				tm.MakeStringNative = MakeHourString;
				m_hour_marks.Add(tm);
			}
			//every 6 hours
			if ((m_shown_time_marks & TimeMarksEnum.DayQuarter) == TimeMarksEnum.DayQuarter)
			{
				tm = new TimeMark(Color.Olive, 6*60*60*m_ticks_per_second, "6 hour");
				tm.MakeStringNative = MakeHourString;
				m_hour_marks.Add(tm);
			}
			//every 12 hours
			if ((m_shown_time_marks & TimeMarksEnum.DayHalf) == TimeMarksEnum.DayHalf)
			{
				tm = new TimeMark(Color.Green, 12*60*60*m_ticks_per_second, "1/2 day");
				tm.MakeStringNative = MakeHourString;
				m_hour_marks.Add(tm);
			}
			//every day
			if ((m_shown_time_marks & TimeMarksEnum.Day) == TimeMarksEnum.Day)
			{
				tm = new TimeMark(Color.DarkOliveGreen, 24*60*60*m_ticks_per_second, "1 day");
				tm.MakeStringNative = MakeHourString;
				m_hour_marks.Add(tm);
			}
		}

		/// <summary>
		/// Rebuilds the calendar marks with dotted, wider pens, from day up to year; the Name
		/// strings given here are the keys IsTimeMarkValid switches on.
		/// </summary>
		void CreateDaysMarks()
		{
			m_day_marks.Clear();

			TimeMark tm;
			//every day
			if ((m_shown_date_marks & DateMarksEnum.Day) == DateMarksEnum.Day)
			{
				tm = new TimeMark(Color.DarkOliveGreen, 24*60*60*m_ticks_per_second, "day");
				tm.MakeStringNative = MakeDayString;
				tm.Pen.DashStyle = DashStyle.Dot;
				tm.Pen.Width = 2.0f;
				m_day_marks.Add(tm);
			}

			//firs day in the week
			if ((m_shown_date_marks & DateMarksEnum.Week) == DateMarksEnum.Week)
			{
				// The week mark keeps the default fixed 7-day stepping but snaps its first
				// position to a Monday through FindNearestWeek.
				tm = new TimeMark(Color.SteelBlue, 24*60*60*m_ticks_per_second*7, "week");
				tm.FindNearestTimeNative = FindNearestWeek;
				tm.MakeStringNative = MakeWeekString;
				tm.Pen.DashStyle = DashStyle.Dot;
				tm.Pen.Width = 2.0f;
				m_day_marks.Add(tm);
			}

			//first day in the month
			if ((m_shown_date_marks & DateMarksEnum.Month) == DateMarksEnum.Month)
			{
				// The 30-day Ticks value is only a nominal span used for the pixel-spacing test;
				// actual stepping goes by calendar months through GetNextMounth.
				tm = new TimeMark(Color.Navy, 24*60*60*m_ticks_per_second*30, "month");
				tm.FindNearestTimeNative = FindNearestMonth;
				tm.GetNextTimeNative = GetNextMounth;
				tm.MakeStringNative = MakeMonthString;
				tm.Pen.DashStyle = DashStyle.Dot;
				tm.Pen.Width = 2.0f;
				m_day_marks.Add(tm);
			}

			//first day in the year
			if ((m_shown_date_marks & DateMarksEnum.Year) == DateMarksEnum.Year)
			{
				// 365L keeps the product in long arithmetic; as with months, real stepping uses
				// GetNextYear.
				tm = new TimeMark(Color.Red, 365L*24*60*60*m_ticks_per_second, "year");
				tm.FindNearestTimeNative = FindNearestYear;
				tm.GetNextTimeNative = GetNextYear;
				tm.MakeStringNative = MakeYearString;
				tm.Pen.DashStyle = DashStyle.Dot;
				tm.Pen.Width = 3.0f;
				m_day_marks.Add(tm);
			}
		}

		/// <summary>
		/// Turns one mark value into a label placement, or returns null when its pixel is out of
		/// range, is a DummyBounds pixel, or already carries a grid line from a coarser mark.
		/// </summary>
		LegendPlacement CreateLegendPlacement(Graphics g, long val, TimeMark tm, PixelUsage[] is_pixel_used)
		{
			float p = Value2PixelPosition(val);
			float pixel_spread;
			SizeF ms;
			String label;

			int pp = (int)p;
			if (pp >= 0
				&& pp < is_pixel_used.Length
				&& is_pixel_used[pp] != PixelUsage.DummyBounds)
			{
				// The GridLine bit is set before measuring, so later marks landing on the same
				// pixel are dropped even if this label does not fit.
				if ((is_pixel_used[pp] & PixelUsage.GridLine) != 0)
					return null;
				is_pixel_used[pp] |= PixelUsage.GridLine;
						
				label = tm.MakeString(val);
				ms = g.MeasureString(label, m_font);
				pixel_spread = ms.Width + m_min_pixels_between_texts;
				// FitTextIntoLegend gets half the label width plus the minimum gap, centred on p;
				// its result only sets the fits flag, and the placement is returned either way.
				bool fits = FitTextIntoLegend( p, pixel_spread/2,  is_pixel_used);
				return new LegendPlacement(label, (decimal)val, p, fits);
			}
			return null;
		}

			/// <summary>
			/// Produces every placement of one mark inside the shown range, or null when the mark
			/// is hidden by InfoHoldBack or its interval spans fewer pixels than
			/// m_min_pixels_between_lines.
			/// </summary>
			ArrayList PlaceTimeMark(Graphics g, TimeMark tm, PixelUsage[] is_pixel_used)
		{
			if (is_pixel_used == null || tm == null || IsTimeMarkValid(tm) == false)
				return null;

			if (Value2Pixels(tm.Ticks) < m_min_pixels_between_lines)
				return null;

			// old_val starts one below val so the loop is entered at least once when val is in
			// range.
			long val = tm.FindNearestTime((long)ShownDataMin);
			long old_val = val - 1;
			ArrayList  result = new ArrayList();
			// The old_val != val test ends the walk when GetNextTime can no longer advance, as
			// GetNextMounth and GetNextYear do near DateTime.MaxValue.
			while (val < ShownDataMax && old_val != val)
			{
				LegendPlacement item = CreateLegendPlacement(g, val, tm, is_pixel_used);
				if (item != null)
				{
					item.Pen	= tm.Pen;
					result.Add(item);
				}
				old_val = val;
				val = tm.GetNextTime(val);
			}
			return result;
		}

		/// <summary>
		/// Iterates from the end of the list, coarsest mark first, so year lines claim their pixels
		/// before month, week and day lines; the hour variant below does the same with its own
		/// fresh pixel array.
		/// </summary>
		public ArrayList GetDayLegendsValuesAndPositionsArraylist(Graphics g)
		{
			ArrayList result = new ArrayList();
			ArrayList new_part;
			PixelUsage[] is_pixel_used = new PixelUsage[(int)PixelMax + 1];
			InicalizePixelUsage(is_pixel_used);
			for (int i = m_day_marks.Count - 1; i >= 0; --i)
			{
				new_part = PlaceTimeMark(g, m_day_marks[i] as TimeMark, is_pixel_used);
				if (new_part != null)
					result.AddRange(new_part);
			}
			return result;
		}

		public ArrayList GetHourLegendsValuesAndPositionsArraylist(Graphics g)
		{
			ArrayList result = new ArrayList();
			ArrayList new_part;
			PixelUsage[] is_pixel_used = new PixelUsage[(int)PixelMax + 1];
			InicalizePixelUsage(is_pixel_used);
			for (int i = m_hour_marks.Count - 1; i >= 0; --i)
			{
				new_part = PlaceTimeMark(g, m_hour_marks[i] as TimeMark, is_pixel_used);
				if (new_part != null)
					result.AddRange(new_part);
			}
			return result;
		}

		/// <summary>
		/// Gates calendar marks by name against the InfoHoldBack flags; any other name, including
		/// every clock mark, is always allowed.
		/// </summary>
		bool IsTimeMarkValid(TimeMark tm)
		{
			switch (tm.Name)
			{
				case "year":
					return m_show_years;
				case "month":
					return m_show_month;
				case "week":
					return m_show_weeks;
				case "day":
					return m_show_days;
				default:
					return true;
			}
		}

		/// <summary>
		/// Negative values are clamped to 0. The result is "HH:mm.ss", a line break, then day name
		/// and "DD:MM.YYYY".
		/// </summary>
		public string MakeFullTwoLinesString(long val)
		{
			if (val < 0)
				val = 0;
			DateTime dt = BaseFunctions.CreateDateTimeSecure(val);
			return dt.Hour.ToString("D2")+":"+ 
				   dt.Minute.ToString("D2")+"."+ 
				   dt.Second.ToString("D2")+"\n"+
				   m_strings.GetDayString((int)dt.DayOfWeek)+" "+ 
				   dt.Day.ToString("D2")+":"+ 
				   dt.Month.ToString("D2")+"."+ 
				   dt.Year.ToString("D4");
		}
		/// <summary>
		/// Combines the day label, which depends on InfoHoldBack, with the time of day.
		/// </summary>
		public override string MakeString(double val)
		{
			return MakeDayString((long)val) + " " + MakeHourString((long)val);
		}

		public string MakeHourString(long val)
		{
			DateTime dt = BaseFunctions.CreateDateTimeSecure(val);
			return dt.Hour.ToString("D2")+":"+ 
				   dt.Minute.ToString("D2")+"."+
				   dt.Second.ToString("D2");
		}

		/// <summary>
		/// Example: Year gives "DD.MM", Month only "DD", Week only the day name, Day an empty
		/// string, and None day name plus full "DD.MM.YYYY".
		/// </summary>
		public string MakeDayString(long val)
		{
			DateTime dt = BaseFunctions.CreateDateTimeSecure(val);
			string dayText = "???";
			switch(m_info_hold_back)
			{
				case InfoHoldBackType.Year:
					dayText = string.Format("{0}.{1}", dt.Day.ToString("D2"), dt.Month.ToString("D2"));
					break;
				case InfoHoldBackType.Month:
					dayText = string.Format("{0}", dt.Day.ToString("D2"));
					break;
				case InfoHoldBackType.Week:
					dayText = string.Format("{0}", m_strings.GetDayString((int)dt.DayOfWeek)); 
					break;
				case InfoHoldBackType.Day:
					dayText = ""; 
					break;
				default: //None
					dayText = string.Format("{0} {1}.{2}.{3}", m_strings.GetDayString((int)dt.DayOfWeek), dt.Day.ToString("D2"), dt.Month.ToString("D2"), dt.Year.ToString("D4")); 
					break;
			}
			return dayText;
		}

		/// <summary>
		/// Returns the configured WeekBegin text whatever val is.
		/// </summary>
		public string MakeWeekString(long val)
		{
			if (val < 0)
				val = 0;
			DateTime dt = BaseFunctions.CreateDateTimeSecure(val);
			string weekText = "???";
			weekText = m_strings.WeekBegin ;
			return weekText;
		}

		public string MakeMonthString(long val)
		{
			if (val < 0)
				val = 0;
			DateTime dt = BaseFunctions.CreateDateTimeSecure(val);
			string monthText = "???";
			monthText = m_strings.GetMonthString(dt.Month-1);
			return monthText;
		}

		public string MakeYearString(long val)
		{
			if (val < 0)
				val = 0;
			DateTime dt = BaseFunctions.CreateDateTimeSecure(val);
			string yearText = "???";
			yearText = dt.Year.ToString("D4");
			return yearText;
		}

		/// <summary>
		/// Rounds to midnight of the nearest Monday: Tuesday to Thursday go back 1 to 3 days and
		/// Friday to Sunday go forward 3 to 1 days. Example: a Friday value moves 3 days ahead to
		/// Monday.
		/// </summary>
		public long FindNearestWeek(long val)
		{
			if (val < 0)
				val = 0;
			DateTime dt = BaseFunctions.CreateDateTimeSecure(val);
			DateTime dt_mon = new DateTime(dt.Year, dt.Month, dt.Day, 0, 0, 0, 0);
			switch (dt.DayOfWeek)
			{
				case DayOfWeek.Monday:
					return dt_mon.Ticks;
				case DayOfWeek.Tuesday:
					DateTime dt1 = dt_mon.AddDays(-1);
					return dt1.Ticks;
				case DayOfWeek.Wednesday:
					DateTime dt2 = dt_mon.AddDays(-2);
					return dt2.Ticks;
				case DayOfWeek.Thursday:
					DateTime dt3 = dt_mon.AddDays(-3);
					return dt3.Ticks;
				case DayOfWeek.Friday:
					DateTime dt4 = dt_mon.AddDays(3);
					return dt4.Ticks;
				case DayOfWeek.Saturday:
					DateTime dt5 = dt_mon.AddDays(2);
					return dt5.Ticks;
				case DayOfWeek.Sunday:
					return dt_mon.AddDays(1).Ticks;
				default:
					return dt_mon.Ticks;
			}
		}

		/// <summary>
		/// Rounds to the first of this month or the next; the halfway day is DaysInMonth/2 using
		/// integer division.
		/// </summary>
		public long FindNearestMonth(long val)
		{
			if (val < 0)
				val = 0;
			DateTime dt = BaseFunctions.CreateDateTimeSecure(val);
			DateTime dt_mon = new DateTime(dt.Year, dt.Month, 1, 0, 0, 0, 0);
			// Example: in a 30-day month the limit is 15, so day 14 maps to the 1st of this month
			// and day 15 to the 1st of the next.
			if (dt.Day < DateTime.DaysInMonth(dt.Year, dt.Month)/2)
				return dt_mon.Ticks;
			else
				return dt_mon.AddMonths(1).Ticks;
		}

		/// <summary>
		/// Adds one calendar month; within a month of DateTime.MaxValue it returns val unchanged,
		/// which ends the PlaceTimeMark loop instead of overflowing.
		/// </summary>
		public long GetNextMounth(long val)
		{
			DateTime dt = BaseFunctions.CreateDateTimeSecure(val);
			if (dt <= DateTime.MaxValue.AddMonths(-1))
				return dt.AddMonths(1).Ticks;
			else
				return dt.Ticks;
		}

		/// <summary>
		/// Rounds to 1 January of this year or the next; days of year below 182 (365/2 in integers)
		/// stay in the current year.
		/// </summary>
		public long FindNearestYear(long val)
		{
			if (val < 0)
				val = 0;
			DateTime dt = BaseFunctions.CreateDateTimeSecure(val);
			DateTime dt_mon = new DateTime(dt.Year, 1, 1, 0, 0, 0, 0);
			if (dt.DayOfYear < 365/2)
				return dt_mon.Ticks;
			else
				return dt_mon.AddYears(1).Ticks;
		}

		/// <summary>
		/// Same overflow guard as GetNextMounth, stepping one calendar year.
		/// </summary>
		public long GetNextYear(long val)
		{
			DateTime dt = BaseFunctions.CreateDateTimeSecure(val);
			if (dt <= DateTime.MaxValue.AddYears(-1))
				return dt.AddYears(1).Ticks;
			else
				return dt.Ticks;
		}
	}
}
