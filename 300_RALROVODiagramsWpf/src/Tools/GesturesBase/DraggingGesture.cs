/*
 * Moves the selected elements by dragging with the left button. A left press during testing
 * resolves an ISelectAction for the component and an IMoveAction for its selection, and arms
 * m_pressed only if both exist. The next move sets CanStart when something is picked under the
 * pointer. In the starting phase, the selection is replaced by the element at the pointer unless
 * the pointer is already over the selection, and the move action begins. Each performing move
 * applies the pointer delta, and a left release ends the move and stops the gesture.
 */
using RALROVO.Diagrams.Wpf.ActionsBase;
using System;
using System.Windows.Input;
using System.Windows;

namespace RALROVO.Diagrams.Wpf.Tools.GesturesBase
{
	/// <summary>
	/// Gesture for dragging the selected objects
	/// </summary>
	public class DraggingGesture : GestureToolBase
	{
		/// <summary>
		/// Constructor
		/// </summary>
		public DraggingGesture()
		{
			this.CaptureInputAfterStart = true;
		}

		private IMoveAction m_ActualMoveAction;
		private ISelectAction m_ActualSelectAction;
		private Point m_LastMousePos;
		/// <summary>
		/// True only between a qualifying left press and the first following mouse move.
		/// </summary>
		private bool m_pressed;

		///<inheritdoc/>
		public override void OnMouseDown(MouseButtonEventArgs e)
		{
			if (e.ChangedButton == MouseButton.Left)
			{
				if (this.TestingPhase)
				{
					this.m_ActualSelectAction = ActionsResolver.ResolveActionInterface(typeof(ISelectAction), DiagramComponent) as ISelectAction;
					this.m_ActualMoveAction = ActionsResolver.ResolveActionInterface(typeof(IMoveAction), DiagramComponent.LogicalSelection) as IMoveAction;
					if (m_ActualSelectAction != null && m_ActualMoveAction != null)
					{
						m_pressed = true;
					}
				}
			}
		}

		///<inheritdoc/>
		public override void OnMouseMove(MouseEventArgs e)
		{

			if (this.TestingPhase)
			{
				if (m_pressed)
				{
					if (Environment.TreePickedObjects.Count > 0)
					{
						this.CanStart = true;
					}
					// Disarmed after that first move whether or not the gesture could start, so a
					// press followed by moves over empty space never starts it later.
					m_pressed = false;
				}
			}
			else
			{
				if (this.StartingPhase)
				{
					if (!this.Environment.IsOverSelection)
					{
						this.m_ActualSelectAction.StartAction(this.DiagramComponent);
						this.m_ActualSelectAction.Clear(this.DiagramComponent);
						this.m_ActualSelectAction.DoSelect(this.DiagramComponent, e.GetPosition(this.DiagramTree), Selection.SelectedSetOperationKind.Add, Selection.SelectType.AddElementsOnly);
						this.m_ActualSelectAction.EndAction(this.DiagramComponent);
					}
					this.m_ActualMoveAction.StartAction(this.DiagramComponent.LogicalSelection);
					// Baseline for the first delta, taken in DiagramTree coordinates like every
					// later position.
					this.m_LastMousePos = e.GetPosition(this.DiagramTree);
				}
				else
				{
					if (this.PerformingPhase)
					{
						if (this.DiagramComponent.LogicalSelection.Count > 0)
						{
							// Delta since the previous move: from (100,50) to (112,47) moves the
							// selection by (12,-3); zero-length deltas are skipped, and the
							// baseline is still updated when the selection is empty.
							var hVector = e.GetPosition(this.DiagramTree) - this.m_LastMousePos;
							if (hVector.Length > 0)
							{
								m_ActualMoveAction.Move(this.DiagramComponent.LogicalSelection, hVector, TransformationsHelper.CoordinatesFrameType.Parent);
							}
						}
						this.m_LastMousePos = e.GetPosition(this.DiagramTree);
					}
				}
			}
		}

		///<inheritdoc/>
		public override void OnMouseUp(MouseButtonEventArgs e)
		{
			if (e.ChangedButton == MouseButton.Left)
			{
				if (this.PerformingPhase)
				{
					// The move action is ended only if the drag reached the performing phase; a
					// release before that just disarms the press.
					this.m_ActualMoveAction.EndAction(this.DiagramComponent.LogicalSelection);
					this.HasStopped = true;
				}
				this.m_pressed = false;
			}
		}
	}
}
