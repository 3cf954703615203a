/*
 * Puts the diagram's selection overlay into edit mode and gives keyboard focus to the element
 * under the pointer on mouse-up. During testing, a mouse-up sets CanStart only when an
 * ISelectAction can be resolved for the component; the next mouse-up handles focus and selection
 * and then stops the gesture. Mouse-down and mouse-move do nothing. An environment change turns
 * edit mode and element focusability off on both the old and the new diagram.
 */
using RALROVO.Diagrams.Wpf.ActionsBase;
using static RALROVO.Diagrams.Wpf.Selection;
using System;
using System.Windows.Input;
using System.Windows;

namespace RALROVO.Diagrams.Wpf.Tools.GesturesBase
{
	/// <summary>
	/// Gesture responsible for the enabling <see cref="Wpf.Tools.GestureToolBase.DiagramComponent"/> in-place editing function
	/// </summary>
	public class CustomEditGesture : GestureToolBase
	{
		/// <summary>
		/// Constructor
		/// </summary>
		public CustomEditGesture()
		{
			this.HandleEvents = true;
		}

		/// <summary>
		/// Resolved during the testing phase and reused by the later mouse-up that performs the
		/// edit.
		/// </summary>
		private ISelectAction m_CurrentSelectAction;

		///<inheritdoc/>
		public override void OnMouseDown(MouseButtonEventArgs e)
		{

		}
		///<inheritdoc/>
		public override void OnMouseMove(MouseEventArgs e)
		{

		}

		///<inheritdoc/>
		public override void OnMouseUp(MouseButtonEventArgs e)
		{
			if (this.TestingPhase)
			{
				this.m_CurrentSelectAction = ActionsResolver.ResolveActionInterface(typeof(ISelectAction), this.DiagramComponent) as ISelectAction;
				if (this.m_CurrentSelectAction != null)
				{
					this.CanStart = true;
					return;
				}
			}
			else
			{
				if (StartingPhase || PerformingPhase)
				{
					DiagramComponent.LogicalSelection.Overlay.EditMode = true;
					if (Environment.TreePickedObjects.Count > 0)
					{
						FrameworkElement element = Environment.TreePickedObjects[0];
						// If the picked element is already the first selected element it only
						// receives focus. Otherwise the selection is rebuilt around it.
						if (DiagramComponent.LogicalSelection.Count > 0 && element == DiagramComponent.LogicalSelection[0])
						{
							element.Focusable = true;
							FocusManager.SetFocusedElement(DiagramComponent, element);
						}
						else
						{
							// The selection change is wrapped in StartAction/EndAction. Other
							// selected elements lose focusability before Clear, and the picked
							// element becomes focusable and focused before being added back as the
							// only selected element.
							m_CurrentSelectAction.StartAction(DiagramComponent);
							foreach (FrameworkElement selected in DiagramComponent.LogicalSelection)
							{
								if (selected != element)
								{
									selected.Focusable = false;
								}
							}
							m_CurrentSelectAction.Clear(DiagramComponent);
							element.Focusable = true;
							FocusManager.SetFocusedElement(DiagramComponent, element);
							m_CurrentSelectAction.DoSelect(DiagramComponent, element, Selection.SelectedSetOperationKind.Add, Selection.SelectType.AddElementsOnly);
							m_CurrentSelectAction.EndAction(DiagramComponent);
						}
					}
					else
					{
						// With nothing picked under the pointer, every selected element becomes
						// unfocusable and focus returns to the component itself.
						foreach (FrameworkElement selected in DiagramComponent.LogicalSelection)
						{
							selected.Focusable = false;
						}
						FocusManager.SetFocusedElement(DiagramComponent, DiagramComponent);
					}
					HasStopped = true;
				}
			}
		}

		///<inheritdoc/>
		public override void OnGeneralInput(RoutedEventArgs e)
		{
			base.OnGeneralInput(e);
		}

		///<inheritdoc/>
		public override void OnReset()
		{
			DiagramComponent component = this.DiagramComponent;
			base.OnReset();
		}

		///<inheritdoc/>
		public override void OnEnvironmentChanged(ToolEnvironmentBase oldOne, ToolEnvironmentBase newOne)
		{
			// Either environment may be null, e.g. on first attach or detach, so each side is
			// reset only when present.
			if (oldOne != null)
			{
				oldOne.DiagramComponent.LogicalSelection.Overlay.EditMode = false;
				oldOne.DiagramComponent.ElementsFocusable = false;
			}
			if (newOne != null)
			{
				newOne.DiagramComponent.LogicalSelection.Overlay.EditMode = false;
				newOne.DiagramComponent.ElementsFocusable = false;
			}
		}
	}
}
