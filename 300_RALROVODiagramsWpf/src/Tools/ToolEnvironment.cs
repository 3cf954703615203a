/*
 * Concrete environment that answers positional queries by hit testing. On each mouse down, up or
 * move forwarded by the base Update, UpdatePositionalState picks the elements under the pointer in
 * the diagram tree and in the tool overlay and underlay. It then decides whether the pointer is
 * over the logical selection and caches the first manipulator and the first handle found among the
 * tool picks. Gestures read these cached results through the overridden properties until the next
 * mouse event.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using System.Windows;
using RALROVO.Diagrams.Wpf.HandlesBase;
using RALROVO.Diagrams.Wpf.ManipulatorsBase;
using IManipulator = RALROVO.Diagrams.Wpf.ManipulatorsBase.IManipulator;

namespace RALROVO.Diagrams.Wpf.Tools
{
	public class ToolEnvironment : ToolEnvironmentBase
	{
		private List<FrameworkElement> m_TreePickedObjects = new List<FrameworkElement>();
		private List<FrameworkElement> m_ToolPickedObjects = new List<FrameworkElement>();

		private bool m_IsDirectlyOverSelection;
		private bool m_IsOverSelection;
		private IManipulator m_actualManipulator;
		private HandleBase m_actualHandle;

		public override bool IsOverSelection
		{
			get { return m_IsOverSelection; }
		}

		public override bool IsDirectlyOverSelection
		{
			get { return m_IsDirectlyOverSelection; }
		}

		public override IManipulator ActualManipulator
		{
			get
			{
				return m_actualManipulator;
			}
		}

		/// <summary>
		/// Returns a fresh copy on each call, so callers can change the list without affecting the
		/// cached picks.
		/// </summary>
		public override List<FrameworkElement> ToolPickedObjects
		{
			get { return new List<FrameworkElement>(m_ToolPickedObjects); }
		}

		public override List<FrameworkElement> TreePickedObjects
		{
			get { return new List<FrameworkElement>(m_TreePickedObjects); }
		}

		public override FrameworkElement EventSource
		{
			get
			{
				if (CurrentEvent != null)
					return this.CurrentEvent.OriginalSource as FrameworkElement;
				else
					return null;
			}
		}

		public override HandleBase ActualHandle
		{
			get
			{
				return m_actualHandle;
			}
		}

		/// <summary>
		/// Returns the first IManipulator in tool pick order, with overlay picks before underlay
		/// picks, or null if none was picked. Only the cached list is read.
		/// </summary>
		public IManipulator FindManipulator(MouseEventArgs e)
		{
			IManipulator result = null;

			// determine manipulator state (if one is selected)
			foreach (FrameworkElement elem in m_ToolPickedObjects)
			{
				if (elem is IManipulator)
				{
					result = elem as IManipulator;
					break;
				}
			}

			return result;
		}

		/// <summary>
		/// Same scan as FindManipulator, but for HandleBase.
		/// </summary>
		public HandleBase FindHandle(MouseEventArgs e)
		{
			HandleBase result = null;

			foreach (FrameworkElement elem in m_ToolPickedObjects)
			{
				if (elem is HandleBase)
				{
					result = elem as HandleBase;
					break;
				}
			}

			return result;
		}

		public ToolEnvironment(DiagramComponent dc)
			: base(dc)
		{
		}

		#region implementation details

		protected override void OnMouseMove(MouseEventArgs e)
		{
			this.UpdatePositionalState(e);
		}

		protected override void OnMouseDown(MouseButtonEventArgs e)
		{
			this.UpdatePositionalState(e);
		}

		protected override void OnMouseUp(MouseButtonEventArgs e)
		{
			this.UpdatePositionalState(e);
		}

		/// <summary>
		/// Runs after the base Update has stored DiagramMousePosition and ToolMousePosition, which
		/// the picks below rely on.
		/// </summary>
		private void UpdatePositionalState(MouseEventArgs e)
		{
			// converts the position to inner diagram coordinates
			m_TreePickedObjects = this.DiagramTree.PickByPoint(this.DiagramMousePosition, null, m_TreePickedObjects);
			m_ToolPickedObjects = this.ToolOverlay.PickByPoint(ToolMousePosition, m_ToolPickedObjects);
			// Underlay picks are appended after overlay picks, so an overlay element wins in
			// FindManipulator and FindHandle.
			m_ToolPickedObjects.AddRange(ToolUnderlay.PickByPoint(ToolMousePosition, null));

			// determine if over a selection
			m_IsOverSelection = DiagramTree.ContainsPoint(DiagramComponent.LogicalSelection, e.GetPosition(DiagramTree));
			// Directly over means the first tree pick is itself in the selection. The && keeps
			// that first element from being read unless the point lies within the selection.
			m_IsDirectlyOverSelection = m_IsOverSelection && (DiagramComponent.LogicalSelection.Contains(TreePickedObjects[0]));

			// Computed only after both pick lists are rebuilt, so the results reflect this event.
			m_actualManipulator = FindManipulator(e);
			m_actualHandle = FindHandle(e);
		}
		#endregion
	}
}
