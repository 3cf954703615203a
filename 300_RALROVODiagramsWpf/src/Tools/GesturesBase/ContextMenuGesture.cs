/*
 * Opens the diagram component's context menu when the right button is released. During testing, a
 * right-button mouse-up sets CanStart; once starting, ApplicationCommands.ContextMenu is executed
 * against the component and the gesture stops.
 */
using RALROVO.Diagrams.Wpf.ActionsBase;
using System;
using System.Windows.Input;
using System.Windows;

namespace RALROVO.Diagrams.Wpf.Tools.GesturesBase
{
	/// <summary>
	/// Gesture that brings up the <see cref="System.Windows.Controls.ContextMenu"/> 
	/// </summary>
	public class ContextMenuGesture : GestureToolBase
	{
		#region Gesture Members

		///<inheritdoc/>
		public override void OnMouseUp(MouseButtonEventArgs e)
		{
			if (this.TestingPhase)
			{
				if (e.ChangedButton == MouseButton.Right)
				{
					this.CanStart = true;
				}
			}
			else
			{
				if (this.StartingPhase)
				{
					ApplicationCommands.ContextMenu.Execute(null, this.Environment.DiagramComponent);
					this.HasStopped = true;
				}
			}
		}
		#endregion

	}
}
