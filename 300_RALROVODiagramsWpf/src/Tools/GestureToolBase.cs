/*
 * Implements the phase machine a gesture tool runs through: testing, starting, then performing. A
 * caller feeds events to TestEvent while the tool is in testing phase, calls Start once, then
 * calls ConsumeEvent for later events, and calls Reset to go back to testing; the phase checks
 * throw if this order is broken. Every entry point takes the same lock and passes the event to
 * TranslateEvent, which maps the routed event name onto the virtual OnMouse hooks that subclasses
 * override. Subclasses report back through CanStart, HasStopped and CaptureInputAfterStart, and
 * they reach the diagram through Environment.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Input;
using System.Windows;
using System.Diagnostics;
using System.Windows.Threading;

namespace RALROVO.Diagrams.Wpf.Tools
{
	public abstract class GestureToolBase : IGestureTool
	{
		/// <summary>
		/// Shared lock for TestEvent, Start, ConsumeEvent and Reset. Monitor is reentrant, so a
		/// hook running under it on the same thread can call back into these methods without
		/// blocking.
		/// </summary>
		private object m_Locker = new object();
		private ToolEnvironmentBase m_Envionment;
		private bool m_HandleEvents = true;
		private bool m_HasStopped;

		private bool m_Testing;
		private bool m_Starting;
		private bool m_Performing;
		private bool m_CanStart;
		private bool m_CaptureInput;

		public GestureToolBase()
		{
			// A new tool begins in testing phase, so TestEvent and Start are accepted and
			// ConsumeEvent throws until Start has run.
			TestingPhase = true;
		}

		public void ConsumeEvent(RoutedEventArgs e)
		{
			Monitor.Enter(m_Locker);
			try
			{

				// Legal only after Start (starting phase) or after a previous ConsumeEvent
				// (performing phase). The first call moves the tool from starting to performing,
				// which also clears the other two flags.
				if (!PerformingPhase && !StartingPhase)
				{
					throw new Exception("Cannot perform in other way than after starting phase or in already perform phase");
				}

				PerformingPhase = true;

				TranslateEvent(e);

				// With HandleEvents true the event is marked handled, so it stops routing, unless
				// a hook has put the tool back into testing phase. With HandleEvents false it is
				// explicitly marked unhandled, which overrides anything a hook set.
				if (TestingPhase == false && this.HandleEvents)
				{
					e.Handled = true;
				}
				else if (this.HandleEvents == false)
				{
					e.Handled = false;
				}
			}
			finally
			{
				Monitor.Exit(m_Locker);
			}
		}

		/// <summary>
		/// Hooks see TestingPhase true here, which HandleGestureBase uses to decide CanStart. The
		/// event's Handled flag is left as it is.
		/// </summary>
		public void TestEvent(System.Windows.RoutedEventArgs e)
		{
			Monitor.Enter(m_Locker);
			try
			{
				if (!TestingPhase)
				{
					throw new Exception("Cannot test when not in testing phase");
				}

				TranslateEvent(e);
			}
			finally
			{
				Monitor.Exit(m_Locker);
			}
		}

		public bool HandleEvents
		{
			get { return m_HandleEvents; }
			set { m_HandleEvents = value; }
		}

		public bool HasStopped
		{
			get { return m_HasStopped; }
			protected set { m_HasStopped = value; }
		}

		/// <summary>
		/// Clears HasStopped and CanStart and returns to testing phase before the OnReset hook
		/// runs, so overrides see the clean state.
		/// </summary>
		public void Reset()
		{
			Monitor.Enter(m_Locker);
			try
			{

				HasStopped = false;

				TestingPhase = true;
				CanStart = false;

				OnReset();
			}
			finally
			{
				Monitor.Exit(m_Locker);
			}
		}

		public bool CanStart
		{
			get
			{
				return m_CanStart;
			}
			protected set
			{
				m_CanStart = value;
			}
		}

		/// <summary>
		/// Allowed only from testing phase. Entering starting phase also clears CanStart, and the
		/// triggering event then reaches the hooks with TestingPhase false.
		/// </summary>
		public void Start(RoutedEventArgs e)
		{

			Monitor.Enter(m_Locker);
			try
			{
				if (!TestingPhase)
				{
					throw new Exception("Cannot start in other way than after testing phase");
				}

				StartingPhase = true;
				TranslateEvent(e);
			}
			finally
			{
				Monitor.Exit(m_Locker);
			}
		}

		public ToolEnvironmentBase Environment
		{
			get
			{
				return m_Envionment;
			}
			set
			{
				// OnEnvironmentChanged fires only when the reference actually changes, and it
				// receives the previous value, possibly null, first.
				if (m_Envionment != value)
				{
					ToolEnvironmentBase oldOne = m_Envionment;
					m_Envionment = value;

					this.OnEnvironmentChanged(oldOne, value);
				}
			}
		}

		public bool CaptureInputAfterStart
		{
			get
			{
				return m_CaptureInput;
			}
			protected set
			{
				m_CaptureInput = value;
			}
		}

		public bool TestingPhase
		{
			get { return m_Testing; }
			private set
			{
				// Each phase setter clears the other two flags, so at most one phase is true at a
				// time. Setting any phase to false leaves the tool in no phase.
				m_Performing = m_Starting = false;
				m_Testing = value;
			}
		}

		public bool StartingPhase
		{
			get { return m_Starting; }
			private set
			{
				m_Performing = m_Testing = false;
				m_Starting = value;
				// Entering starting phase always withdraws the start request, so CanStart must be
				// set again during a later testing phase.
				this.CanStart = false;
			}
		}

		public bool PerformingPhase
		{
			get { return m_Performing; }
			private set
			{
				m_Starting = m_Testing = false;
				m_Performing = value;
			}
		}

		/// <summary>
		/// Dispatches on the routed event name. A mouse down also raises OnMouseClick for
		/// ClickCount 1 or OnMouseDoubleClick for ClickCount 2; higher counts get only OnMouseDown.
		/// Any other name goes to OnGeneralInput.
		/// </summary>
		private void TranslateEvent(RoutedEventArgs e)
		{
			MouseButtonEventArgs mouseEvt = e as MouseButtonEventArgs;
			switch (e.RoutedEvent.Name)
			{
				case "PreviewMouseDown":
					OnMouseDown(mouseEvt);
					switch (mouseEvt.ClickCount)
					{
						case 1:
							OnMouseClick(mouseEvt);
							break;
						case 2:
							OnMouseDoubleClick(mouseEvt);
							break;
					}
					break;
				case "PreviewMouseUp":
					OnMouseUp(mouseEvt);
					break;
				case "PreviewMouseMove":
					OnMouseMove(e as MouseEventArgs);
					break;
				case "PreviewMouseWheel":
					OnMouseWheel(e as MouseWheelEventArgs);
					break;
				default:
					OnGeneralInput(e);
					break;
			}
		}

		public DiagramToolLayer ToolOverlay
		{
			get
			{
				return this.Environment.ToolOverlay;
			}
		}

		public DiagramToolLayer ToolUnderlay
		{
			get
			{
				return Environment.ToolUnderlay;
			}
		}

		public DiagramTree DiagramTree
		{
			get
			{
				return Environment.DiagramTree;
			}
		}

		public DiagramComponent DiagramComponent
		{
			get
			{
				// Returns null while no Environment is assigned.
				if (this.Environment != null)
					return this.Environment.DiagramComponent;
				else
					return null;
			}
		}

		public virtual void OnMouseDown(MouseButtonEventArgs e)
		{

		}

		public virtual void OnMouseUp(MouseButtonEventArgs e)
		{

		}

		public virtual void OnMouseMove(MouseEventArgs e)
		{

		}

		public virtual void OnMouseClick(MouseButtonEventArgs e)
		{

		}

		public virtual void OnMouseDoubleClick(MouseButtonEventArgs e)
		{

		}

		public virtual void OnMouseWheel(MouseWheelEventArgs e)
		{

		}

		public virtual void OnGeneralInput(RoutedEventArgs e)
		{

		}

		public virtual void OnReset()
		{

		}

		public virtual void OnEnvironmentChanged(ToolEnvironmentBase oldOne, ToolEnvironmentBase newOne)
		{
		}

		#region implementation details

		/// <summary>
		/// Snapshot of the phase flags together with the event that produced them, kept by
		/// RecordState for inspection in a debugger.
		/// </summary>
		[DebuggerDisplay("Args = {Args}, hs = {HasStopped}, ts = {Testing}, st = {Starting}, perf = {Performing}, cs = {CanStart}")]
		protected class StateRecord
		{
			public RoutedEventArgs Args;
			public bool HasStopped;

			public bool Testing;
			public bool Starting;
			public bool Performing;
			public bool CanStart;
		}

		private List<StateRecord> m_PreviousStates = new List<StateRecord>();

		/// <summary>
		/// Records the current state. For tool state tracking
		/// </summary>
		[Conditional("DEBUG_DIAGRAM_TOOL")]
		private void RecordState(RoutedEventArgs args)
		{

			// Calls to RecordState compile only when DEBUG_DIAGRAM_TOOL is defined. Past 1000
			// entries, the oldest are dropped down to the last 100: at 1001 records, 901 are
			// removed, and the new record brings the count to 101.
			if (m_PreviousStates.Count > 1000)
			{
				m_PreviousStates.RemoveRange(0, m_PreviousStates.Count - 100);
			}

			m_PreviousStates.Add(new StateRecord()
			{
				Args = args,
				HasStopped = this.HasStopped,
				Testing = TestingPhase,
				Starting = StartingPhase,
				Performing = PerformingPhase,
				CanStart = this.CanStart
			});
		}

		#endregion
	}
}
