/*
 * Removes the given elements from their layers in the component the action was started on.
 */
using System;
using System.Windows;
using System.Collections.Generic;

namespace RALROVO.Diagrams.Wpf.ActionsBase.DefaultActionsImplementation
{
	public class DeleteAction : AbstractDiagramAction, IDeleteAction
	{
		public virtual void Delete(DependencyObject o, IEnumerable<DependencyObject> elements)
		{
			this.CheckAction(o);

			// Each element is checked inside the loop, so a foreign element throws after the
			// earlier ones were already removed.
			foreach (FrameworkElement element in elements)
			{
				if (DiagramComponent.GetDiagramComponent(element) != this.DiagramComponent)
				{
					throw new ArgumentException("Cannot delete object from other diagram components!!!");
				}

				DiagramComponent.GetLayer(element).RemoveElement(element);
			}
		}
	}
}
