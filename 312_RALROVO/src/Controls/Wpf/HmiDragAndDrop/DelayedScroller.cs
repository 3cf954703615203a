/*
 * Scrolls a DataGrid automatically while a drag hovers over it, with repeats that speed up.
 * StartTimer schedules the first tick after 400 ms. Each tick reschedules the one-shot timer,
 * starting at 300 ms and dropping by 20 ms per tick down to 80 ms, then sends DoStuff to the
 * dispatcher captured at construction. DoStuff scrolls toward the bottom or the top depending on
 * which half of the grid held the start point.
 */
using System;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace RALROVO.Controls.Wpf.HmiDragAndDrop
{
	public class DelayedScroller : IDelayedHelper, IDisposable
	{
		private const int InitialDelay = 400;
		private const int MaximalSubsequentDelay = 300;
		private const int MinimalSubsequentDelay = 80;
		private const int DelayStep = 20;
		private IDragAndDropScrollable m_Target;
		private DataGrid m_DataGrid;
		private ScrollViewer m_ScrollViewer;
		object m_Lock = new object();
		private Timer m_Timer;
		private Dispatcher m_Dispatcher;
		private bool m_Finished;
		private Point m_InitialPoint;
		/// <summary>
		/// Null means no repeat has been scheduled since the last StartTimer; otherwise it holds
		/// the last delay in ms.
		/// </summary>
		private int? m_currentDelay;

		public DelayedScroller(IDragAndDropScrollable target, DataGrid dataGrid)
		{
			if (target == null)
			{
				throw new ArgumentNullException();
			}
			m_Target = target;
			m_DataGrid = dataGrid;
			m_Dispatcher = Dispatcher.CurrentDispatcher;
			m_Timer = new Timer(TimerCallback);
			m_ScrollViewer = VisualTreeHelpers.GetFirstChild<ScrollViewer>(m_DataGrid);
		}

		public void StartTimer(Point point)
		{
			lock (m_Lock)
			{
				if (m_Finished)
					return;
				m_currentDelay = null;
				m_InitialPoint = point;
				m_Timer.Change(InitialDelay, Timeout.Infinite);
			}
		}

		/// <summary>
		/// Moving inside the grid leaves the countdown alone, so the direction stays the one set by
		/// the StartTimer point.
		/// </summary>
		public void ResetTimer(Point point)
		{
		}

		private double Distance(Point p1, Point p2)
		{
			var deltaX = (p1.X - p2.X);
			var deltaY = (p1.Y - p2.Y);
			return Math.Sqrt(deltaX * deltaX + deltaY * deltaY);
		}

		private void TimerCallback(object state)
		{
			lock (m_Lock)
			{
				if (m_Finished)
					return;
				if (m_currentDelay == null)
				{
					m_Timer.Change((m_currentDelay = MaximalSubsequentDelay).Value, Timeout.Infinite);
				}
				else if (m_currentDelay > MinimalSubsequentDelay)
				{
					// The delays run 300, 280, 260 … 100, 80; after that the else branch keeps 80.
					m_Timer.Change((m_currentDelay = Math.Max(MinimalSubsequentDelay, m_currentDelay - DelayStep??0)).Value, Timeout.Infinite);
				}
				else
				{
					m_Timer.Change(m_currentDelay.Value, Timeout.Infinite);
				}
				Console.WriteLine(m_currentDelay);
				m_Dispatcher.InvokeAsync(DoStuff);
			}
		}

		private void DoStuff()
		{
			// With no ScrollViewer or at most one row there is nothing to scroll. An empty grid
			// stops the ticks for good, but a one-row grid keeps ticking.
			if (m_ScrollViewer == null || m_DataGrid.Items.Count<=1)
			{
				if (m_DataGrid.Items.Count < 1)
				{
					m_Finished = true;
				}
				return;
			}
			var at_the_end=true;
			// The offsets are treated as row counts: an offset of 5 with a viewport of 10 gives
			// rows 4 and 15, and the last one is capped at Count-1.
			var firstVisibleItem = (int)Math.Max(m_ScrollViewer.VerticalOffset-1, 0);
			var lastVisibleItem = (int)Math.Min(m_ScrollViewer.VerticalOffset + m_ScrollViewer.ViewportHeight, m_DataGrid.Items.Count - 1);
			// Example: with ActualHeight 200, a start Y of 150 is past the midpoint and scrolls
			// down, while Y 80 scrolls up.
			if (Math.Abs(m_InitialPoint.Y) < Math.Abs(m_DataGrid.ActualHeight / 2))
				at_the_end = false;
			if (at_the_end)
			{
				m_DataGrid.ScrollIntoView(m_DataGrid.Items[lastVisibleItem]);
				return;
			}
			m_DataGrid.ScrollIntoView(m_DataGrid.Items[firstVisibleItem]);
		}

		public void Dispose()
		{
			lock (m_Lock)
			{
				m_Finished = true;
				if (m_Timer != null)
				{
					m_Timer.Dispose();
					m_Timer = null;
					m_Dispatcher = null;
				}
			}
		}
	}

}
