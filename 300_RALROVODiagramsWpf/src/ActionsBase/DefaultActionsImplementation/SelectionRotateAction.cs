using System;
using System.Windows;

namespace RALROVO.Diagrams.Wpf.ActionsBase.DefaultActionsImplementation
{
	/// <summary>
	/// SelectionRotateAction class.
	/// </summary>
	public class SelectionRotateAction: AbstractAsynchronousAction, ISelectionRotateAction
	{
        /// <summary>
		/// Gets the allowed targets.
		/// </summary>
		/// <value>The allowed targets.</value>
		/// <returns>Allowed Targets</returns>
		public override ActionTarget AllowedTargets
		{
			get
			{
				return ActionTarget.Selection;
			}
		}

		#region Action Start
		/// <summary>
		/// Defines the SelectionRotateAction start implementation.
		/// </summary>
		/// <param name="o"><see cref="SelectionRotateAction" /> instance this method is applied to.</param>
        public override void StartAction(System.Windows.DependencyObject o)
        {
			// starting selection action
			base.StartAction(o);

			// redirecting the call
			foreach(DependencyObject ccell in m_LogicalSelection)
			{

				// Children are started about their own default center; the overload with a point
				// passes a shared center.
				IRotateAction tmp = ActionsResolver.ResolveActionInterface(typeof(IRotateAction), ccell) as IRotateAction;

				if (tmp != null)
					tmp.StartAction(ccell);
			}

			// update the selection's bounds

			m_LogicalSelection.UpdateBounds();

        }
		#endregion

		#region Action End
		/// <summary>
		/// Defines the SelectionRotateAction end implemnetation.
		/// </summary>
		/// <param name="o"><see cref="SelectionRotateAction" /> instance this method is applied to.</param>
		public override void EndAction(DependencyObject o)
		{
			// Children are resolved again from the current selection, so objects added mid-action
			// get an EndAction without a start.
			base.EndAction(o);

			// redirecting the call

			foreach(DependencyObject ccell in m_LogicalSelection)
			{
                IRotateAction tmp = ActionsResolver.ResolveActionInterface(typeof(IRotateAction), ccell) as IRotateAction;

				if (tmp != null)
					tmp.EndAction(ccell);
			}

			// update the selection's bounds

			m_LogicalSelection.UpdateBounds();
		}

		#endregion
		
		#region Rotate
		/// <summary>
		/// The angle is absolute and applied to every child. CheckAction is not called here, so
		/// this also runs when the action was not started.
		/// </summary>
		public void RotateAbsolute(DependencyObject o, double angle)
		{
			foreach(DependencyObject ccell in m_LogicalSelection)
			{
                IRotateAction tmp = ActionsResolver.ResolveActionInterface(typeof(IRotateAction), ccell) as IRotateAction;

				if (tmp != null)
					tmp.RotateAbsolute(ccell, angle);
			}

			// update the selection's bounds

			m_LogicalSelection.UpdateBounds();
		}
		#endregion

		#region Memebers

		/// <summary>
		/// Zalogovane logicke objekty v selections
		/// </summary>
        protected Selection m_LogicalSelection;

		#endregion

        #region Constructors

        public SelectionRotateAction(Selection ls)
		{
            m_LogicalSelection = ls;
        }
        #endregion

        #region Helper - start start

        /// <summary>
        /// Unlike the default start, this overload does not update the selection bounds at the end.
        /// </summary>
        public void StartAction(DependencyObject o, Point center)
		{
			base.StartAction(o);

			foreach(DependencyObject ccell in m_LogicalSelection)
			{
                IRotateAction tmp = ActionsResolver.ResolveActionInterface(typeof(IRotateAction), ccell) as IRotateAction;

				if (tmp != null)
					tmp.StartAction(ccell, center);
			}
		}
		#endregion

	}
}
