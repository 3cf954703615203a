/*
 * Runs an action over several started targets in rounds. Each CheckAction adds its target to a
 * barrier set, and a repeat within the same round throws. Once all started targets have checked
 * in, the next call clears the set. A state field goes from End to Start on starting, to Action on
 * the first check, and back to End in EndAction.
 */
using System;
using System.Windows;
using System.Collections;
using RALROVO.Core.Gettext;

namespace RALROVO.Diagrams.Wpf.ActionsBase
{
	public abstract class AbstractSynchronousAction : AbstractAsynchronousAction
	{
		protected enum State { Start, Action, End };
		private Hashtable m_BarrierCollection = new Hashtable();
		private State m_ActualState = State.End;

		protected bool IsFirstInRound => this.m_BarrierCollection.Count == 1;

		protected bool IsLastInRound => this.m_BarrierCollection.Count == this.PerObjectState.Count;

		protected bool IsInRound(DependencyObject o)
		{
			return this.m_BarrierCollection.ContainsKey(o);
		}

		public override void CheckAction(DependencyObject o)
		{
			// For example, with A and B started, checks of A and then B fill the set; checking A
			// again sees 2 == 2 and opens a new round.
			bool resetBarrier = (this.m_BarrierCollection.Count == this.PerObjectState.Count);

			if (resetBarrier)
			{
				this.m_BarrierCollection.Clear();
			}
			else if (this.m_BarrierCollection.ContainsKey(o))
			{
				throw new Exception("Action performed twice on the target object per one Round");
			}

			this.m_BarrierCollection.Add(o, null);

			this.m_ActualState = this.m_ActualState == State.Start ? State.Action : this.m_ActualState;
		}

		public override void StartAction(DependencyObject o)
		{
            bool ok = false;

            // Further starts are allowed only before the first check, or from End with an empty
            // barrier.
            if ((this.m_ActualState == State.End && this.m_BarrierCollection.Count == 0) || this.m_ActualState == State.Start)
            {
                ok = true;
            }
			
			if (!ok)
			{
				throw new Exception(SH.Format("Cannot start a new action cycle until the previous action cycle finishes ({0} - {1})", m_ActualState, m_BarrierCollection.Count));
			}

			this.m_ActualState = State.Start;
			base.StartAction(o);
		}

		public override void EndAction(DependencyObject o)
		{
			this.CheckTarget(o);

			if (!this.PerObjectState.Contains(o))
			{
				throw new Exception("Cannot stop an action on an object for which the Action has not started yet");
			}

			this.m_ActualState = State.End;

			// A complete round ends every target at once, not only o.
			if (this.m_BarrierCollection.Count == this.PerObjectState.Count)
			{
				this.m_BarrierCollection.Clear();
				this.PerObjectState.Clear();
			}
			else
			{
				this.m_BarrierCollection.Remove(o);
				this.PerObjectState.Remove(o);
			}
		}
	}
}
