/*
 * Spreads the Update calls of deferred controls across idle dispatcher passes. Add records the
 * time of the last request and hides a visible control at Render priority. If the control is newly
 * added and no worker chain is running, Add also queues Worker at ContextIdle. Worker waits until
 * 50 ms have passed since the last Add. It then updates up to 150 controls per pass and queues
 * itself again until the set is empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Threading;

namespace RALROVO.Controls.Wpf
{
	internal static class DeferredControlsPool
	{
		private static readonly HashSet<IDeferredControl> m_ToBeRefreshedSet = new HashSet<IDeferredControl>();

		/// <summary>
		/// This is true while a Worker call is queued or running, so that at most one worker chain
		/// exists.
		/// </summary>
		private static volatile bool m_Working;

		private static DateTime m_LastUpdate;

		public static void Add(IDeferredControl deferredControl)
		{
			m_LastUpdate = DateTime.Now;

			Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
			{
				// Hidden keeps the control's layout space while it waits. SetCurrentValue changes
				// the value without replacing a binding on Visibility.
				if (deferredControl.Visibility == Visibility.Visible)
					((DependencyObject)deferredControl).SetCurrentValue(Wpf.DeferredContentControl.VisibilityProperty, Visibility.Hidden);
			}), DispatcherPriority.Render);

			if (m_ToBeRefreshedSet.Add(deferredControl) && !m_Working)
			{
				m_Working = true;

				Dispatcher.CurrentDispatcher.BeginInvoke(new Action(Worker), DispatcherPriority.ContextIdle);
			}
		}

		public static void Remove(IDeferredControl deferredControl)
		{
			m_ToBeRefreshedSet.Remove(deferredControl);
		}

		private static void Worker()
		{
			if (m_ToBeRefreshedSet.Count == 0)
			{
				m_Working = false;
				return;
			}

			// Each Add pushes this window forward. Requests that keep arriving every 20 ms
			// therefore postpone all updates, and Worker keeps posting itself until the requests
			// pause.
			if (DateTime.Now - m_LastUpdate > TimeSpan.FromMilliseconds(50))
			{
				// A copy of the first 150 controls is taken, because items are removed from the
				// set inside the loop and a HashSet cannot change while it is being enumerated.
				foreach (var content in m_ToBeRefreshedSet.Take(150).ToList())
				{
					m_ToBeRefreshedSet.Remove(content);
					content.Update();
					((DependencyObject)content).SetCurrentValue(DeferredContentControl.VisibilityProperty, DependencyProperty.UnsetValue);
				}
			}

			if (m_ToBeRefreshedSet.Count > 0)
			{
				Dispatcher.CurrentDispatcher.BeginInvoke(new Action(Worker), DispatcherPriority.ContextIdle);
			}
			else
			{
				m_Working = false;
			}
		}
	}
}
