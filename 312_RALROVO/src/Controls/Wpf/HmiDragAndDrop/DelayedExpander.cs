/*
 * Flips an expandable item's IsExpanded once the pointer has stayed near one spot for 1300 ms
 * during a drag. StartTimer arms a one-shot timer, and ResetTimer restarts it whenever the point
 * moves more than 1 unit from the last anchor. The timer callback runs on a pool thread, sets
 * m_Finished under m_Lock and sends the toggle to the dispatcher captured at construction, so each
 * instance toggles at most once.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Threading;

namespace RALROVO.Controls.Wpf.HmiDragAndDrop
{
	public class DelayedExpander : IDelayedHelper, IDisposable
	{
		private const int dueTime = 1300;
		private const int resetThresholdDistance = 1;
		private IDragAndDropExpandable m_Expandable;
		object m_Lock = new object();
		private Timer m_Timer;
		private Dispatcher m_Dispatcher;
		private bool m_Finished;
		private Point m_InitialPoint;

		public DelayedExpander(IDragAndDropExpandable expandable)
		{
			if (expandable == null)
			{
				throw new ArgumentNullException();
			}
			m_Expandable = expandable;
			m_Dispatcher = Dispatcher.CurrentDispatcher;
			m_Timer = new Timer(TimerCallback);
		}

		public void StartTimer(Point point)
		{
			lock (m_Lock)
			{
				if (m_Finished)
					return;
				m_InitialPoint = point;
				m_Timer.Change(dueTime, Timeout.Infinite);
			}
		}

		public void ResetTimer(Point point)
		{
			lock (m_Lock)
			{
				if (m_Finished)
					return;
				// Example: with anchor (10,10), the point (10.5,10.5) is about 0.71 away and the
				// countdown goes on, while (12,10) is 2 away, restarts it and becomes the new
				// anchor.
				if (Distance(point, m_InitialPoint) > resetThresholdDistance)
				{
					m_Timer.Change(dueTime, Timeout.Infinite);
					m_InitialPoint = point;
				}
			}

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
				m_Finished = true;
				m_Dispatcher.InvokeAsync(()=>m_Expandable.IsExpanded=!m_Expandable.IsExpanded);
			}
		}

		/// <summary>
		/// m_Finished makes a pending callback do nothing, and it makes later StartTimer or
		/// ResetTimer calls return before they touch the null timer.
		/// </summary>
		public void Dispose()
		{
			lock (m_Lock)
			{
				if (m_Timer != null)
				{
					m_Timer.Dispose();
					m_Timer = null;
					m_Finished = true;
					m_Dispatcher = null;
				}
			}
		}
	}
}
