/*
 * Draws a six-row calendar of the shown month into an off-screen bitmap and copies it onto the
 * control, with each special event drawn as a coloured bar on every day it covers. Weeks start on
 * Monday. Setting ShownMonth or SpecialEvents repaints at once. The repaint also sets
 * m_FirstDayOfCalendar, and clicks need that value to turn a pixel back into a time. Clicking an
 * event opens it for editing; clicking an empty spot opens the dialog with a new whole-day event
 * built from the first selector item.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using static RALROVO.JalmeDor.SCADA.Runtime.Shared.Data.TPGSetupToXMLStringConversions;

namespace RALROVO.Schedulers.WeeklyScheduler
{
	public partial class CalendarBase : Control
	{
		/// <summary>
		/// Measured once at construction; sets the header height and how far each event bar sits
		/// below the day number.
		/// </summary>
		private int m_TextHeight;
		private DateTime m_FirstDayOfCurrentMonth;
		/// <summary>
		/// Written only by ReDrawBitmap, so PosToDateTime gives meaningful times only after a paint
		/// has run.
		/// </summary>
		private DateTime m_FirstDayOfCalendar;
		/// <summary>
		/// Read on clicks and whenever an event is painted, so it must be assigned before either
		/// happens.
		/// </summary>
		private TPGSetup m_TPGSetup;

		public CalendarBase()
		{
			InitializeComponent();
			CtorStuff();
		}
		public CalendarBase(IContainer container)
		{
			container.Add(this);
			InitializeComponent();
			CtorStuff();
		}
		private void CtorStuff()
		{
			m_TextHeight = (int)CreateGraphics().MeasureString("1234567890", m_Font).Height;
		}
		public TPGSetup TPGSetup
		{
			get { return m_TPGSetup; }
			set { m_TPGSetup = value; }
		}

		private readonly System.Globalization.CultureInfo m_CZ_Culture = new System.Globalization.CultureInfo("cs-CZ");

		private SolidBrush m_BackgroundBrush = new SolidBrush(Color.WhiteSmoke);
		private Font m_Font = new Font("Arial", 10, FontStyle.Regular);
		private Pen m_BlackPen = new Pen(Color.Black);
		private SolidBrush m_BlackBrush = new SolidBrush(Color.Black);
		private Bitmap m_Bitmap = new Bitmap(10, 10);

		/// <summary>
		/// A null assignment is ignored, so this property never replaces the list with null.
		/// </summary>
		public List<TPGItem> SpecialEvents { get { return m_SpecialEvents; } set { if (value != null) { m_SpecialEvents = value; Redraw(); } } }
		private List<TPGItem> m_SpecialEvents = new List<TPGItem>();

		/// <summary>
		/// Any day is moved to the 1st of its month, so a value on the 17th becomes the 1st of that
		/// month.
		/// </summary>
		public DateTime ShownMonth { get { return m_FirstDayOfCurrentMonth; } set { m_FirstDayOfCurrentMonth = new DateTime(value.Year, value.Month, 1); Redraw(); } }

		private void Redraw()
		{
			// Paints at once through OnPaint instead of waiting for an invalidate; OnPaint never
			// reads its argument, so null is accepted.
			OnPaint(null);
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			base.OnMouseDown(e);

			var pos = new Point(e.X, e.Y);

			TPGItem foundEvent = FindTPGItemByTime(PosToDateTime(pos));

			if (foundEvent != TPGItem.Zero)
			{
				m_SpecialEvents = CalendarTextEditOverview.EditSelectedEvent(foundEvent, m_SpecialEvents, m_TPGSetup);
				Redraw();
			}
			else
			{
				var dlg = new CalendarTextEditOverview(m_SpecialEvents, m_TPGSetup);
				// A new event is offered only when the first selector item exists and is a
				// SelectorItem; otherwise the dialog is created but never shown.
				if (m_TPGSetup.SelectorItems.Count > 0 && m_TPGSetup.SelectorItems[0] is TPGSetup.SelectorItem)
				{
					var ev = TPGItem.Zero;
					DateTime initDay = PosToDateTime(pos);
					ev.Start = new TimeSpan(initDay.Date.Ticks);
					// 86399 seconds after midnight, so the default event ends at 23:59:59 of the
					// clicked day.
					ev.End = ev.Start.Add(TimeSpan.FromSeconds(60 * 60 * 24 - 1));
					ev.ID = Convert.ToInt32((m_TPGSetup.SelectorItems[0] as TPGSetup.SelectorItem).Value);
					ev.Int64Value = ev.ID;
					ev.DoubleValue = ev.ID;
					// GetColorFromString matches this label later to choose the bar colour.
					ev.StringValue = (m_TPGSetup.SelectorItems[0] as TPGSetup.SelectorItem).Label;
					dlg.AddEvent(ev);
					if (dlg.ShowDialog() == DialogResult.OK)
					{
						m_SpecialEvents = dlg.EditedEvents;
					}
				}
			}
		}

		private TPGItem FindTPGItemByTime(DateTime date)
		{
			foreach (var specialEvent in m_SpecialEvents)
			{
				// The test is half-open: an event covers its start but not its end. When events
				// overlap, the first one in the list is returned.
				if (specialEvent.Start.Ticks <= date.Ticks && specialEvent.End.Ticks > date.Ticks)
				{
					return specialEvent;
				}
			}

			return TPGItem.Zero;
		}

		protected override void OnResize(EventArgs e)
		{
			m_Bitmap = new Bitmap(Math.Max(30, Width), Math.Max(20, Height));
			Redraw();
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			ReDrawBitmap();
			using (Graphics g = CreateGraphics())
			{
				g.DrawImage(m_Bitmap, 0, 0);
			}
		}

		private DateTime PosToDateTime(Point pos)
		{
			// Integer division picks the week row, and multiplying by seven gives the day offset
			// from the first Monday.
			int day = ((pos.Y - GetHeaderHeight()) / GetDayHeight()) * 7;
			// X is read as a fraction of the whole week, so it gives both the day column and the
			// time of day. For example, dayWidth 100 and X 250 give 250 / 700 * 10080 = 3600
			// minutes, which is noon on Wednesday of that row.
			int minute = (int)((pos.X / (7.0 * GetDayWidth())) * (24.0 * 7.0 * 60.0));

			return m_FirstDayOfCalendar.AddDays(day).AddMinutes(minute);
		}

		private Point DateToPos(long ticks)
		{
			return DateToPos(new DateTime(ticks));
		}

		private Point DateToPos(DateTime date)
		{
			// Week offset from the first row, counted in whole weeks from the Monday on or before
			// the 1st of the shown month.
			var firstMonday = m_FirstDayOfCurrentMonth.AddDays(-GetCZDayOfWeek(m_FirstDayOfCurrentMonth.DayOfWeek));
			// Floor keeps days before the first Monday on negative rows, and the event loop hides
			// those rows. The result is a (column, row) cell, not pixels.
			var weekOfMonth = (int)Math.Floor((date.Date - firstMonday).TotalDays / 7.0);
			var DOW = GetCZDayOfWeek(date.DayOfWeek);

			return new Point(DOW, weekOfMonth);
		}

		private int GetCZDayOfWeek(DayOfWeek dow)
		{
			// Makes Monday 0 and Sunday 6: Sunday (0) gives 6 and Monday (1) gives 0.
			return (((int)dow) + 6) % 7;
		}

		private int GetHeaderHeight()
		{
			return m_TextHeight + 4;
		}

		/// <summary>
		/// Example: Height 200 with a 20-pixel header gives 180 / 6 - 1 = 29 pixels per row.
		/// </summary>
		private int GetDayHeight()
		{
			// Six week rows share the height below the header. One pixel per row is left for the
			// grid line.
			return ((Height - GetHeaderHeight()) / 6) - 1; //-1 is for black lines
		}

		private int GetDayWidth()
		{
			return Width / 7;
		}

		private void ReDrawBitmap()
		{
			var g = Graphics.FromImage(m_Bitmap);

			int dayWidth = GetDayWidth();
			int dayHeight = GetDayHeight();
			int month = m_FirstDayOfCurrentMonth.Month;

			g.FillRectangle(m_BackgroundBrush, 0, 0, Width, Height);

			for (int i = 0; i < 7; i++)
			{
				// (i + 1) % 7 maps column 0 to Monday and column 6 to Sunday. The names come from
				// the current culture, cut to two characters.
				string dayAbbreviation = CultureInfo.CurrentCulture.DateTimeFormat.GetDayName((DayOfWeek)((i + 1) % 7)).Substring(0, 2); //1 Po , 2 Ut ....
				g.DrawString(dayAbbreviation, m_Font, m_BlackBrush, (int)((i + 0.5) * dayWidth) - g.MeasureString(dayAbbreviation, m_Font).Width / 2, 1);
			}

			m_FirstDayOfCalendar = m_FirstDayOfCurrentMonth.AddDays(-GetCZDayOfWeek(m_FirstDayOfCurrentMonth.DayOfWeek)); //nastaveni na prvni pondeli zobrazeneho mesice

			var date = m_FirstDayOfCalendar;
			// Only 42 cells (six rows) are drawn. GetDayHeight and the visibility checks below
			// also assume six rows.
			for (int i = 0; i < 42; i++) //max 6 tydnu
			{
				var pos = DateToPos(date);

				Color rectColor;
				// Days from neighbouring months are greyed; Monday to Friday (0 to 4) get a light
				// fill and weekends a darker one.
				if (month != date.Month)
				{
					rectColor = Color.WhiteSmoke;
				}
				else if (GetCZDayOfWeek(date.DayOfWeek) < 5)
				{
					rectColor = Color.AliceBlue;
				}
				else
				{
					rectColor = Color.LightSkyBlue;
				}

				using (var b = new SolidBrush(rectColor))
				{
					g.FillRectangle(b, pos.X * dayWidth, (pos.Y * dayHeight) + GetHeaderHeight(), dayWidth, dayHeight);
				}

				g.DrawRectangle(m_BlackPen, pos.X * dayWidth, (pos.Y * dayHeight) + GetHeaderHeight(), dayWidth, dayHeight);
				g.DrawString(date.Day.ToString(), m_Font, m_BlackBrush, pos.X * dayWidth + 2, pos.Y * dayHeight + GetHeaderHeight());

				date = date.AddDays(1);
			}

			if (m_SpecialEvents != null)
			{
				foreach (var ev in m_SpecialEvents)
				{
					Point start = DateToPos(ev.Start.Ticks);
					Point end = DateToPos(ev.End.Ticks);

					// The event is skipped unless its start row is above the sixth row and its end
					// row is not before the first.
					if ((start.Y < 6) && end.Y > -1) //only if month is visible
					{
						// Start and End are TimeSpans holding DateTime ticks, as OnMouseDown
						// builds them, so they convert directly to dates.
						DateTime startDay = new DateTime(ev.Start.Ticks);
						DateTime currentDateTime = new DateTime(startDay.Year, startDay.Month, startDay.Day, 0, 0, 0);

						// Steps one calendar day at a time from midnight of the start day, so a
						// multi-day event becomes one bar per day.
						while (currentDateTime.Ticks < ev.End.Ticks)
						{
							Point currPos = DateToPos(currentDateTime);

							// Days outside the six visible rows are stepped over but not painted.
							if ((currPos.Y > -1) && (currPos.Y < 6))//only if line is visible
							{
								using (var b = new SolidBrush(GetColorFromString(ev.StringValue)))
								{
									// 864000000000 is the number of ticks in a day, so the part of
									// the day before the start, or after the end, is scaled to
									// cell pixels. For example, dayWidth 101 and a start at 06:00
									// give a quarter of 100, a 25-pixel gap.
									int begHours = (int)((Math.Max(0, ev.Start.Ticks - currentDateTime.Ticks) * (dayWidth - 1)) / 864000000000.0);
									int endHours = (int)((Math.Max(0, currentDateTime.AddDays(1).Ticks - ev.End.Ticks) * (dayWidth - 1)) / 864000000000.0);

									Rectangle area = new Rectangle((currPos.X * dayWidth) + 1 + begHours, (currPos.Y * dayHeight) + GetHeaderHeight() + m_TextHeight, dayWidth - 1 - begHours - endHours, dayHeight - m_TextHeight);
									g.FillRectangle(b, area);
									g.DrawString(ev.StringValue, m_Font, m_BlackBrush, area);
								}
							}
							currentDateTime = currentDateTime.AddDays(1);
						}
					}
				}
			}
			g.Dispose();
		}

		private Color GetColorFromString(string label)
		{
			// The first selector with an equal label sets the colour; labels with no match fall
			// back to Firebrick.
			foreach (TPGSetup.SelectorItem item in m_TPGSetup.SelectorItems)
			{
				if (item.Label == label)
				{
					return Color.FromArgb(item.ColorARGB);
				}
			}

			return Color.Firebrick;
		}
	}
}
