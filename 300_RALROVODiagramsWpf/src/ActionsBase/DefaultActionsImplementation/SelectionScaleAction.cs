using System;
using System.Windows;
using RALROVO.Diagrams.Wpf.Utilities;

namespace RALROVO.Diagrams.Wpf.ActionsBase.DefaultActionsImplementation
{
	/// <summary>
	/// SelectionScaleAction class.
	/// </summary>
	public class SelectionScaleAction:AbstractSequentialAction, ISelectionScaleAction
	{
        #region Helpers

        /// <summary>
        /// Holds temporary offset.
        /// </summary>
        private Vector NonAlignedOffset;

        /// <summary>
        /// Set only by the start that takes an anchor, so Scale does nothing unless that start ran;
        /// cleared in EndAction.
        /// </summary>
        private bool m_StartedRelative;
        private Rect m_origBounds;
        private Vector m_origDragCenter;
        private Vector m_origCenter;
        private CenteredLocationKind m_CenterKind;
        #endregion

		#region Memebers

		/// <summary>
		/// Zalogovane logicke objekty v selections
		/// </summary>
        protected Selection m_LogicalSelection;

		#endregion

		#region Constructors

        public SelectionScaleAction(Selection ls)
		{     
            m_LogicalSelection = ls;
        }
        #endregion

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
		/// Defines the SelectionScaleAction start implementation.
		/// </summary>
		/// <param name="o"><see cref="SelectionScaleAction" /> instance this method is applied to.</param>
		public override void StartAction(DependencyObject o)
		{
			StartAction(o, CenteredLocationKind.NW);
		}
		#endregion

		#region Action End
		/// <summary>
		/// Defines the SelectionScaleAction end implemnetation.
		/// </summary>
		/// <param name="o"><see cref="SelectionScaleAction" /> instance this method is applied to.</param>
		public override void EndAction(DependencyObject o)
		{
			base.EndAction(o);

			// redirecting the call

			foreach(DependencyObject ccell in m_LogicalSelection)
			{
                IScaleAction tmp = ActionsResolver.ResolveActionInterface(typeof(IScaleAction), ccell) as IScaleAction;

				if (tmp != null)
					tmp.EndAction( ccell );
			}
				
            // Later Scale calls become no-ops until the next anchored start.
            m_StartedRelative = false;
			// update the selection's bounds

			m_LogicalSelection.UpdateBounds();
		}
		#endregion
		
		#region Scale
		public void Scale(DependencyObject o, Vector delta)
		{
			// this action must be started prior Zoom is performed
			CheckAction(o);

            // Silently ignored when no anchor was set up.
            if (!m_StartedRelative)
                return;

            Vector NonAlignedDelta = NonAlignedOffset;

            NonAlignedOffset += delta;

            // Handle position relative to the anchor, measured at start.
            Vector relativeSzStart = m_origDragCenter - m_origCenter; // relative position of the unadjusted 'drag center'

            Vector relativeSzChanged = m_origDragCenter + NonAlignedOffset - m_origCenter; ;
            Vector newCenterPosition = m_origDragCenter + NonAlignedOffset; // aligned 'drag center'

            // As in resize: snapping is skipped on the axis an edge handle cannot move.
            if (m_LogicalSelection.DiagramComponent.ViewGrid != null)
            {
                Grid grid = m_LogicalSelection.DiagramComponent.ViewGrid;

                // align if NOT aligned just on single axis (according to 'drag center')
                if (m_CenterKind != CenteredLocationKind.N && m_CenterKind != CenteredLocationKind.S)
                {
                    relativeSzChanged.X += grid.SnapHorizontal(newCenterPosition.X) - newCenterPosition.X;
                }
                if (m_CenterKind != CenteredLocationKind.E && m_CenterKind != CenteredLocationKind.W)
                {
                    // The vertical axis is snapped with the vertical snap.
                    relativeSzChanged.Y += grid.SnapVertical(newCenterPosition.Y) - newCenterPosition.Y;
                }
            }

            // compute (final) scale factor

            double factorXFin = (Math.Abs(relativeSzStart.X) > 0) ? (relativeSzChanged.X/relativeSzStart.X) : 1;
            // Unlike resize, negative factors are kept here, so dragging past the anchor mirrors
            // the selection. A zero extent gives a factor of 1.
            double factorYFin = (Math.Abs(relativeSzStart.Y) > 0) ? (relativeSzChanged.Y/relativeSzStart.Y) : 1;
            // factors computed

            // go through selected and perform ScaleAbsolute on each ScaleAction
            foreach (DependencyObject ccell in m_LogicalSelection)
            {
                IScaleAction tmp = ActionsResolver.ResolveActionInterface(typeof(IScaleAction), ccell) as IScaleAction;

                if (tmp != null)
                {
                    // Each child's ScaleAbsolute clamps tiny factors and applies them about the
                    // shared anchor.
                    tmp.ScaleAbsolute(ccell, factorXFin, factorYFin);
                }
            }
            // update the selection's bounds

            m_LogicalSelection.UpdateBounds();
		}
		#endregion
		#region Scale
		public void ScaleAbsolute(DependencyObject o, double factorX, double factorY)
		{
			// this action must be started prior Zoom is performed
			CheckAction(o);

            foreach (DependencyObject ccell in m_LogicalSelection)
            {
                IScaleAction tmp = ActionsResolver.ResolveActionInterface(typeof(IScaleAction), ccell) as IScaleAction;

                if (tmp != null)
                {
                    // Factors are passed through unchanged; each child clamps them itself.
                    tmp.ScaleAbsolute(ccell, factorX, factorY);
                }
            }

			// update the selection's bounds

			m_LogicalSelection.UpdateBounds();
		}

		#endregion

        #region Helper - StartAction with center

		/// <summary>
		/// Starts the action02.
		/// </summary>
		/// <param name="o">The o.</param>
		/// <param name="center">The center.</param>
		public void StartAction(DependencyObject o, CenteredLocationKind center)
		{
            // Enables the relative Scale calls until EndAction.
            m_StartedRelative = true;

            m_CenterKind = center;

            base.StartAction(o);

            NonAlignedOffset = new Vector(0, 0);

            // get original bounds
            m_origBounds = m_LogicalSelection.SelectionBounds;

            // calculate original center
            m_origCenter = (Vector)m_origBounds.Location;

            m_origDragCenter = (Vector)m_origBounds.Location;

            // The anchor is opposite the dragged location. Custom throws after the base start has
            // already run.
            switch (center)
            {
                case CenteredLocationKind.N:
                    m_origCenter += new Vector(0.5 * m_origBounds.Width, 0);
                    m_origDragCenter += new Vector(0.5 * m_origBounds.Width, m_origBounds.Height);
                    break;
                case CenteredLocationKind.S:
                    m_origCenter += new Vector(0.5 * m_origBounds.Width, m_origBounds.Height);
                    m_origDragCenter += new Vector(0.5 * m_origBounds.Width, 0);
                    break;
                case CenteredLocationKind.W:
                    m_origCenter += new Vector(0, 0.5 * m_origBounds.Height);
                    m_origDragCenter += new Vector(m_origBounds.Width, 0.5 * m_origBounds.Height);
                    break;
                case CenteredLocationKind.E:
                    m_origCenter += new Vector(m_origBounds.Width, 0.5 * m_origBounds.Height);
                    m_origDragCenter += new Vector(0, 0.5 * m_origBounds.Height);
                    break;
                case CenteredLocationKind.NE:
                    m_origCenter += new Vector(m_origBounds.Width, 0);
                    m_origDragCenter += new Vector(0, m_origBounds.Height);
                    break;
                case CenteredLocationKind.NW:
                    m_origCenter += new Vector(0, 0);
                    m_origDragCenter += new Vector(m_origBounds.Width, m_origBounds.Height);
                    break;
                case CenteredLocationKind.SE:
                    m_origCenter += new Vector(m_origBounds.Width, m_origBounds.Height);
                    m_origDragCenter += new Vector(0, 0);
                    break;
                case CenteredLocationKind.SW:
                    m_origCenter += new Vector(0, m_origBounds.Height);
                    m_origDragCenter += new Vector(m_origBounds.Width, 0);
                    break;
                case CenteredLocationKind.Custom:
                    throw new NotImplementedException();
            }

            foreach (DependencyObject ccell in m_LogicalSelection)
            {
                IScaleAction tmp = ActionsResolver.ResolveActionInterface(typeof(IScaleAction), ccell) as IScaleAction;
                if (tmp != null)
                {
                    // All children scale about the same selection anchor, so their relative layout
                    // is kept.
                    tmp.StartAction(ccell,(Point)m_origCenter);
                }
            }
		}
		#endregion
	}
}
