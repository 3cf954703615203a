/*
 * Scrolls the diagram's ScrollViewer in steps of 50 while the left button is held with the pointer
 * inside a band of the given thickness along any edge of the diagram component. During the testing
 * phase, a left-button press or a pressed-button move inside that band sets CanStart. The same
 * event creates a DispatcherTimer that calls UpdateScroll on the component's dispatcher at the
 * given interval. Ticks scroll only in the performing phase. Releasing the button or moving back
 * into the inner area sets HasStopped, and OnReset stops the timer and raises the cancel flag,
 * both guarded by m_TimerLock.
 */
using RALROVO.Diagrams.Wpf.ActionsBase;
using System;
using System.Windows.Input;
using System.Windows;
using System.Windows.Threading;

namespace RALROVO.Diagrams.Wpf.Tools.GesturesBase
{
	/// <summary>
	/// Gesture class that is responsible for autoscrolling when mouse is close to the boudary region of <see cref="Wpf.DiagramComponent"/>
	/// </summary>
	public class AutoscrollGesture : GestureToolBase
	{
		/// <summary>
		/// Set by OnReset and cleared by InitTimer; each tick checks it under the lock first, so a
		/// tick that is already queued when the timer is stopped does nothing.
		/// </summary>
		private volatile bool m_IsCanceled = false;
		private readonly object m_TimerLock = new object();

		/// <summary>
		/// Replaced by a new timer on every InitTimer call; OnReset stops it and sets it to null.
		/// </summary>
		private DispatcherTimer m_DispatcherTimer;
		/// <summary>
		/// Distance from each edge, in the component's ActualWidth/ActualHeight units, within which
		/// the pointer triggers scrolling.
		/// </summary>
		private double m_ActiveAreaThickness;
		private TimeSpan m_ScrollInterval;

		/// <summary>
		/// Class constructor
		/// </summary>
		/// <param name="activeAreaThickness">The thickness of the active area</param>
		/// <param name="scrollInterval">Time interval between two scroll operations</param>
		public AutoscrollGesture(double activeAreaThickness, TimeSpan scrollInterval)
		{
			m_ActiveAreaThickness = activeAreaThickness;
			m_ScrollInterval = scrollInterval;
		}


		/// <summary>
		/// implementation of the core functionality
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="arg"></param>
		private void UpdateScroll(object sender, EventArgs arg)
		{
			lock (this.m_TimerLock)
			{
				if (m_IsCanceled)
				{
					return;
				}
				var diagramCenter = new Vector(this.DiagramComponent.ActualWidth / 2, this.DiagramComponent.ActualHeight / 2);
				// Pointer position is read live on every tick relative to the diagram component,
				// so holding the mouse still in the band keeps scrolling.
				var mousePos = (Vector)Mouse.GetPosition(this.DiagramComponent);
				var diff = mousePos - diagramCenter;
				// Ticks that arrive while the gesture is still testing or starting leave the
				// offsets alone.
				if (this.PerformingPhase)
				{
					// Each edge is tested on its own, so a corner scrolls both axes in one tick:
					// with thickness 20 and a 500x400 component, the point (490, 5) scrolls right
					// by 50 and up by 50.
					if (mousePos.X > this.DiagramComponent.ActualWidth - m_ActiveAreaThickness)
					{
												double newPos = this.DiagramComponent.ScrollViewer.HorizontalOffset + 50;
                        this.DiagramComponent.ScrollViewer.ScrollToHorizontalOffset(newPos);
					}
					if (mousePos.X < m_ActiveAreaThickness)
					{
												double newPos = this.DiagramComponent.ScrollViewer.HorizontalOffset - 50;
                        this.DiagramComponent.ScrollViewer.ScrollToHorizontalOffset(newPos);
					}
					if (mousePos.Y > this.DiagramComponent.ActualHeight - m_ActiveAreaThickness)
					{
												double newPos = this.DiagramComponent.ScrollViewer.VerticalOffset + 50;
                        this.DiagramComponent.ScrollViewer.ScrollToVerticalOffset(newPos);
					}
					if (mousePos.Y < m_ActiveAreaThickness)
					{
												double newPos = this.DiagramComponent.ScrollViewer.VerticalOffset - 50;
                        this.DiagramComponent.ScrollViewer.ScrollToVerticalOffset(newPos);
					}
				}
			}
		}

		/// <summary>
		/// Returns true when the point lies in the edge band, i.e. outside the bounds shrunk by the
		/// thickness on every side: a 400x300 component with thickness 20 leaves the inner rect
		/// (20,20)-(380,280), so (10,150) gives true. If the thickness exceeds half a side, Inflate
		/// yields an empty rect that contains nothing, so every point counts as in the band.
		/// </summary>
		private bool TestScroll(Point diagramPoint)
		{
			bool hRes = false;
			Rect hRect = new Rect(0, 0, this.DiagramComponent.ActualWidth, this.DiagramComponent.ActualHeight);
			hRect.Inflate(-m_ActiveAreaThickness, -m_ActiveAreaThickness);
			if (!hRect.Contains(diagramPoint))
			{
				hRes = true;
			}
			return hRes;
		}

		#region Gesture Members

		///<inheritdoc/>
		public override void OnMouseDown(MouseButtonEventArgs e)
		{
			// Only a left-button press inside the band starts the gesture and its timer.
			if (this.TestingPhase)
			{
				if (e.LeftButton == MouseButtonState.Pressed)
				{
					if (this.TestScroll(e.GetPosition(this.DiagramComponent)))
					{
						this.CanStart = true;
						this.InitTimer();
					}
				}
			}
		}

		///<inheritdoc/>
		public override void OnMouseUp(MouseButtonEventArgs e)
		{
			// Releasing any button after the gesture has started ends it; the timer keeps running
			// until OnReset stops it.
			if (this.PerformingPhase || StartingPhase)
			{
				this.HasStopped = true;
			}
		}

		///<inheritdoc/>
		public override void OnMouseMove(MouseEventArgs e)
		{
			if (this.PerformingPhase)
			{
				// Moving back into the inner area ends scrolling at once, even with the button
				// still held.
				if (!TestScroll(e.GetPosition(this.DiagramComponent)))
				{
					this.HasStopped = true;
					return;
				}
			}
			else
			{
				if (this.TestingPhase && e.LeftButton == MouseButtonState.Pressed)
				{
					if (this.TestScroll(e.GetPosition(this.DiagramComponent)))
					{
						this.CanStart = true;
						this.InitTimer();
					}
				}
			}
		}

		private void InitTimer()
		{
			lock (this.m_TimerLock)
			{
				// The timer is bound to the component's dispatcher at Input priority, so
				// UpdateScroll runs on the thread that owns the ScrollViewer; the cancel flag is
				// cleared so ticks from this new timer take effect.
				this.m_DispatcherTimer = new DispatcherTimer(this.m_ScrollInterval, DispatcherPriority.Input, this.UpdateScroll, this.DiagramComponent.Dispatcher);
				this.m_DispatcherTimer.Start();
				this.m_IsCanceled = false;
			}
		}

		///<inheritdoc/>
		public override void OnReset()
		{
			lock (this.m_TimerLock)
			{
				// The null check makes repeated resets harmless; the cancel flag is raised only
				// when a timer existed.
				if (this.m_DispatcherTimer != null)
				{
					this.m_DispatcherTimer.Stop();
					this.m_DispatcherTimer = null;
					this.m_IsCanceled = true;
				}
			}
		}
		#endregion
	}
}
