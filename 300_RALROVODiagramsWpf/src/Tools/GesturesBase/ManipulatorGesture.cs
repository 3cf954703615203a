/*
 * Routes mouse input to the manipulator that the environment reports under the pointer. During
 * testing, any move with a non-null ActualManipulator sets CanStart. After that, moves without an
 * active manipulation highlight the current manipulator, or stop the gesture when there is none. A
 * left press begins manipulating, later moves go to AdjustedAction, and the left release ends it.
 * OnReset finishes any unfinished manipulation with a null argument and removes the highlight.
 */
using RALROVO.Diagrams.Wpf.HandlesBase;
using RALROVO.Diagrams.Wpf.ManipulatorsBase;
using IManipulator = RALROVO.Diagrams.Wpf.ManipulatorsBase.IManipulator;
using System;
using System.Windows.Input;
using System.Windows;

namespace RALROVO.Diagrams.Wpf.Tools.GesturesBase
{
	/// <summary>
	/// Gesture for handling manipulators
	/// </summary>
	public class ManipulatorGesture : GestureToolBase
	{
		private IManipulator m_CurrentManipulator;
		/// <summary>
		/// True between a left press and the matching left release; while set, moves are passed to
		/// the manipulator instead of re-checking which one is under the pointer.
		/// </summary>
		private bool m_Manipulating;

		#region Gesture Members

		///<inheritdoc/>
		public override void OnMouseMove(MouseEventArgs e)
		{
			if (this.TestingPhase)
			{
				if (this.Environment.ActualManipulator != null)
				{
					this.CanStart = true;
					return;
				}
			}
			else
			{
				if (!this.m_Manipulating)
				{
					if (this.Environment.ActualManipulator == null)
					{
						this.HasStopped = true;
						return;
					}
					// The highlight moves from the previous manipulator to the new one, so at most
					// one of them is highlighted.
					if (this.m_CurrentManipulator != Environment.ActualManipulator)
					{
						if (this.m_CurrentManipulator != null)
						{
							this.m_CurrentManipulator.HighLight = false;
						}
						this.m_CurrentManipulator = Environment.ActualManipulator;
						this.m_CurrentManipulator.HighLight = true;
					}
					this.m_CurrentManipulator = Environment.ActualManipulator;
				}
				else
				{
					this.m_CurrentManipulator.AdjustedAction(e);
				}
			}
		}

		///<inheritdoc/>
		public override void OnMouseDown(MouseButtonEventArgs e)
		{
			if (!this.TestingPhase)
			{
				if (e.ChangedButton == MouseButton.Left)
				{
					this.m_Manipulating = true;
					// Relies on a preceding mouse move having set m_CurrentManipulator.
					m_CurrentManipulator.StartAction(e);
				}
			}
		}

		///<inheritdoc/>
		public override void OnMouseUp(MouseButtonEventArgs e)
		{
			if (!this.TestingPhase)
			{
				if (e.ChangedButton == MouseButton.Left)
				{
					this.m_Manipulating = false;
					m_CurrentManipulator.EndAction(e);
				}
			}
		}

		///<inheritdoc/>
		public override void OnReset()
		{
			// An interrupted manipulation receives EndAction(null) before its highlight is
			// cleared, so it sees the same end call as a normal release.
			if (m_Manipulating)
			{
				this.m_CurrentManipulator.EndAction(null);
				this.m_CurrentManipulator.HighLight = false;
				this.m_Manipulating = false;
			}
			else
			{
				if (this.m_CurrentManipulator != null)
				{
					this.m_CurrentManipulator.HighLight = false;
				}
			}
			this.m_CurrentManipulator = null;
			base.OnReset();
		}

		#endregion

	}
}
