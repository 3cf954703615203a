/*
 * Narrows actions to DiagramComponent targets and keeps the started component, so derived actions
 * can reach its tool layers and tree through the shortcut properties.
 */
using System.Windows;

namespace RALROVO.Diagrams.Wpf.ActionsBase
{
	public abstract class AbstractDiagramAction : AbstractSequentialAction
	{
		private DiagramComponent m_DiagramComponent;

		public DiagramToolLayer ToolOverlay => this.DiagramComponent.ToolOverlay;

		public DiagramToolLayer ToolUnderlay => this.DiagramComponent.ToolUnderlay;

		public DiagramTree DiagramTree => this.DiagramComponent.DiagramTree;

		public DiagramComponent DiagramComponent
		{
			get => this.m_DiagramComponent;
			private set => this.m_DiagramComponent = value;
		}

		public sealed override ActionTarget AllowedTargets => ActionTarget.DiagramComponent;

		public override void StartAction(DependencyObject o)
		{
			base.StartAction(o);
			// base.StartAction has already run CheckTarget with only the DiagramComponent flag
			// allowed. EndAction does not clear this field, so it keeps the last component.
			this.DiagramComponent = (DiagramComponent) o;
		}
	}
}
