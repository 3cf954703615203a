/*
 * Keeps a list of dates as the rows of the scheduler grid, rebuilding the row count and row labels
 * from that list after each change. A mouse release at the same point as the press, left of the
 * grid, toggles the clicked row as the active day. It then raises OnDaySelected with that row's
 * date, or with DateTime.MinValue when the selection is cleared. Code that edits Dates directly
 * must call ActualizeDaysStrings afterwards.
 */
using System;
using System.Collections;
using System.Windows.Forms;

namespace RALROVO.Schedulers.WeeklyScheduler
{
	public class SchedulerControlExtendedDays : SchedulerControl
	{
		public delegate void DaySelectedHandle(System.Object sender, System.DateTime date);
		private DaySelectedHandle m_daySelectedHandlers;
		/// <summary>
		/// Add and remove lock the instance, so concurrent subscriptions cannot lose a handler.
		/// </summary>
		public event DaySelectedHandle OnDaySelected
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add
			{
				m_daySelectedHandlers += value; 
			}
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove
			{
				 m_daySelectedHandlers -= value; 
			}
		}
		
		ArrayList m_dates;
		public ArrayList Dates { get { return m_dates; } }
		/// <summary>
		/// Clears the row count and labels so the control shows no rows until AddDay is called.
		/// </summary>
		public SchedulerControlExtendedDays()
		{
			m_dates = new ArrayList();
			DaysCount = 0;
			DaysNames.Clear();

		}
		public void AddDay(System.DateTime date)
		{
			m_dates.Add(date);
			ActualizeDaysStrings();
		}

        public void DeleteDay(System.DateTime date)
		{
			// ArrayList.Remove drops only the first equal date, and a missing date is ignored,
			// though rows are still refreshed.
			m_dates.Remove(date);
			ActualizeDaysStrings();
		}

		public void DeleteAll()
		{
			m_dates.Clear();
			DaysCount = 0;
			ActualizeDaysStrings();
			CancelDaySelection();
		}

		/// <summary>
		/// Row i is labelled with the short date of m_dates[i], so row and list indexes match; two
		/// added dates give DaysCount 2 and two labels.
		/// </summary>
		public void ActualizeDaysStrings()
		{
			DaysCount = m_dates.Count;
			DaysNames.Clear();
			foreach (System.DateTime date in m_dates)
				DaysNames.Add(date.ToShortDateString());
			Redraw();
		}

		protected override void OnMouseUp(MouseEventArgs e)
		{
			// Only a click without movement counts as a day selection.
			if (m_mouse_down_position.Equals(new RALROVOPointF(e.X, e.Y)) && e.X > 0)
			{
				if (e.X < m_scheduler.GridRectangle.Left)
				{
					int i = m_scheduler.YPosition2Day(e.Y);
					// Clicking the already active row clears the selection, and MinValue tells
					// handlers that no day is selected.
					if (i == m_scheduler.ActiveDay)
					{
						m_scheduler.ActiveDay = -1;
						if (m_daySelectedHandlers != null)
							m_daySelectedHandlers(this, System.DateTime.MinValue);
					}
					else
					{
						m_scheduler.ActiveDay = i;
						Redraw();
						if (m_daySelectedHandlers != null)
							m_daySelectedHandlers(this, (System.DateTime) m_dates[m_scheduler.ActiveDay]);
					}
				}
			}			
			base.OnMouseUp (e);
		}

		public void CancelDaySelection()
		{
			m_scheduler.ActiveDay = -1;
			if (m_daySelectedHandlers != null)
				m_daySelectedHandlers(this, System.DateTime.MinValue);
		}
	}
}
