using System.Windows;
using RALROVO.Diagrams.Wpf.Utilities;

namespace RALROVO.Diagrams.Wpf.ActionsBase.DefaultActionsImplementation
{
    /// <summary>
    /// SelectionResizeAction class.
    /// </summary>
    public class SelectionResizeAction : AbstractAsynchronousAction, ISelectionResizeAction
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
		/// Defines the SelectionResizeAction start implementation.
		/// </summary>
		/// <param name="o"><see cref="SelectionResizeAction" /> instance this method is applied to.</param>
		public override void StartAction(DependencyObject o)
		{
            // The default anchor is NW: the top-left stays fixed and the bottom-right corner is
            // dragged.
            StartAction(o, CenteredLocationKind.NW);
		}
		#endregion

		#region Action End
		/// <summary>
		/// Defines the SelectionResizeAction end implemnetation.
		/// </summary>
		/// <param name="o"><see cref="SelectionResizeAction" /> instance this method is applied to.</param>
		public override void EndAction(DependencyObject o)
		{
			// The children are resolved again from the live selection rather than from a snapshot
			// taken at start.
			base.EndAction(o);

			// redirecting the call

			foreach(DependencyObject ccell in m_LogicalSelection)
			{
                // Elements without a resize action are skipped.
                IResizeAction tmp = ActionsResolver.ResolveActionInterface(typeof(IResizeAction), ccell) as IResizeAction;

				if (tmp != null)
					tmp.EndAction(ccell);
			}

			// update the selection's bounds

			m_LogicalSelection.UpdateBounds();
		}

		#endregion
		
		#region Constructor

		/// <summary>
		/// Initializes a new instance of the <see cref="SelectionResizeAction"/> class.
		/// 
		/// Assigns logical selection to be used during operations.
		/// </summary>
		/// <param name="logicalSelection">The logical selection this action is connected to.</param>
        public SelectionResizeAction(Selection logicalSelection)
        {
			// The selection is shared, not copied.
			m_LogicalSelection = logicalSelection;
        }

        #endregion

        #region Memebers

    	#region Helpers


	    /// <summary>
	    /// Holds temporary offset.
	    /// </summary>
	    private Vector NonAlignedOffset;


	    
	    /// <summary>
		/// Original Selection bounds 
		/// </summary>
		private Rect m_OrigBounds;

		/// <summary>
		/// Selection centre at the start of operation
		/// </summary>
		private Vector m_OrigCenter;

		/// <summary>
		/// Original position of the dargged center
		/// </summary>
		private Vector m_OrigDragCenter;

        
        /// <summary>
		/// What part of the selection is being dragged
		/// </summary>
        private CenteredLocationKind m_CenterKind;
		/// <summary>
		/// Zalogovane logicke objekty v selections
		/// </summary>
        protected Selection m_LogicalSelection;


    	#endregion

        /// <summary>
        /// Resizes the selection by absolute factors; this action does nothing here.
        /// </summary>
        /// <param name="o">The object.</param>
        /// <param name="factorX">Horizontal factor.</param>
        /// <param name="factorY">Vertical factor.</param>
        public void ResizeAbsolute(DependencyObject o, double factorX, double factorY)
        {
        }

        /// <summary>
        /// Resizes the selected items by the dragged offset.
        /// </summary>
        /// <param name="o"></param>
        /// <param name="delta"></param>
        public void Resize(DependencyObject o, Vector delta)
        {
            // this action must be started prior Move is performed
            CheckAction(o);

            // taking non aligned vector
	        Vector NonAlignedDelta = NonAlignedOffset;

            // update offset
            NonAlignedOffset += delta;

            
            // Vector from the fixed anchor to the dragged handle at start. On an axis where it is
            // zero there is nothing to scale, and the factor stays 1.
            Vector relativeSzStart = m_OrigDragCenter - m_OrigCenter; // relative position of the unadjusted 'drag center'

            // Same vector after the raw drag; snapping may adjust it below.
            Vector relativeSzChangeFinal = m_OrigDragCenter + NonAlignedOffset - m_OrigCenter; // total relative displacement of the unadjusted 'drag center'
            Vector newCenterPosition = m_OrigDragCenter + NonAlignedOffset; // aligned 'drag center'

            // With no grid, the raw drag is used as it is.
            if(m_LogicalSelection.DiagramComponent.ViewGrid != null)
            {
                Grid grid = m_LogicalSelection.DiagramComponent.ViewGrid;

                // align if NOT aligned just on single axis (according to 'drag center')
                if(m_CenterKind != CenteredLocationKind.N && m_CenterKind != CenteredLocationKind.S)
                {
                    // Edge handles N and S move only vertically, so X is not snapped for them;
                    // likewise E and W are not snapped on Y.
                    relativeSzChangeFinal.X += grid.SnapHorizontal(newCenterPosition.X) - newCenterPosition.X;
                }
                if(m_CenterKind != CenteredLocationKind.E && m_CenterKind != CenteredLocationKind.W)
                {
                    // Y is snapped with the vertical snap, so each axis uses its own spacing.
                    relativeSzChangeFinal.Y += grid.SnapVertical(newCenterPosition.Y) - newCenterPosition.Y;
                }
            }

            //  compute (final) resize factor
            double factorXFin = (System.Math.Abs(relativeSzStart.X) > 0) ? (relativeSzChangeFinal.X/relativeSzStart.X) : 1.0;
            // Factor = new anchor-to-handle distance / old one. With an anchor at x=0 and the
            // handle moved from 100 to 150, the factor is 1.5.
            double factorYFin = (System.Math.Abs(relativeSzStart.Y) > 0) ? (relativeSzChangeFinal.Y/relativeSzStart.Y) : 1.0;
            // Dragging past the anchor would give a negative factor; it is clamped to zero, so
            // there is no mirroring.
            factorXFin = (factorXFin < 0) ? 0.0 : factorXFin;
            factorYFin = (factorYFin < 0) ? 0.0 : factorYFin;
            // factors computed

            // go through selected and perform ResizeAbsolute on each ResizeAction
            foreach(DependencyObject ccell in m_LogicalSelection)
            {
                // Each item is resized relative to the state it had at start, so factors stay
                // absolute across steps.
                IResizeAction tmp = ActionsResolver.ResolveActionInterface(typeof(IResizeAction), ccell) as IResizeAction;

                if(tmp != null)
                {
                    // position

                    Vector origPos = tmp.GetOriginalPos(ccell);
                    // Item positions are scaled about the anchor. With the anchor at 0, a position
                    // of 40 and factor 1.5, the item moves to 60.
                    Vector relativePosOrigTmp = origPos - m_OrigCenter;
                    relativePosOrigTmp.X *= factorXFin;
                    relativePosOrigTmp.Y *= factorYFin;
                    
                    Vector newPos = relativePosOrigTmp + m_OrigCenter;

                    // size

                    Vector originalSize = (Vector)tmp.GetOriginalSize(ccell);
                    Vector newSize = originalSize;
                    // Zero-sized items such as lines cannot be multiplied, so they grow by the
                    // handle's raw displacement instead.
                    newSize.X = (originalSize.X == 0) ? (relativeSzChangeFinal - relativeSzStart).X : originalSize.X * factorXFin;
                    newSize.Y = (originalSize.Y == 0) ? (relativeSzChangeFinal - relativeSzStart).Y : originalSize.Y * factorYFin;

                    // Passes the size change and position change relative to the original state,
                    // not to the previous step.
                    tmp.ResizeAbsolute(ccell, newSize - originalSize, newPos - origPos);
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
            // Stored before the base start so the kind is set whenever Resize runs.
            m_CenterKind = center;

            base.StartAction(o);

            // Zeroed once per drag; Resize keeps adding to it until the next start.
            NonAlignedOffset = new Vector(0, 0);

            // get original bounds
            m_OrigBounds = m_LogicalSelection.SelectionBounds;

            // calculate original center
            m_OrigCenter = (Vector)m_OrigBounds.Location;

            m_OrigDragCenter = (Vector)m_OrigBounds.Location;

            // The anchor is the point opposite the named location, so NW keeps the top-left fixed
            // and drags the bottom-right. Custom is not supported and throws.
            switch (center)
            {
                case CenteredLocationKind.N:
                    m_OrigCenter += new Vector(0.5 * m_OrigBounds.Width, 0);
                    m_OrigDragCenter += new Vector(0.5 * m_OrigBounds.Width, m_OrigBounds.Height);
                    break;
                case CenteredLocationKind.S:
                    m_OrigCenter += new Vector(0.5 * m_OrigBounds.Width, m_OrigBounds.Height);
                    m_OrigDragCenter += new Vector(0.5 * m_OrigBounds.Width, 0);
                    break;
                case CenteredLocationKind.W:
                    m_OrigCenter += new Vector(0, 0.5 * m_OrigBounds.Height);
                    m_OrigDragCenter += new Vector(m_OrigBounds.Width, 0.5 * m_OrigBounds.Height);
                    break;
                case CenteredLocationKind.E:
                    m_OrigCenter += new Vector(m_OrigBounds.Width, 0.5 * m_OrigBounds.Height);
                    m_OrigDragCenter += new Vector(0, 0.5 * m_OrigBounds.Height);
                    break;
                case CenteredLocationKind.NE:
                    m_OrigCenter += new Vector(m_OrigBounds.Width, 0);
                    m_OrigDragCenter += new Vector(0, m_OrigBounds.Height);
                    break;
                case CenteredLocationKind.NW:
                    m_OrigCenter += new Vector(0, 0);
                    m_OrigDragCenter += new Vector(m_OrigBounds.Width, m_OrigBounds.Height);
                    break;
                case CenteredLocationKind.SE:
                    m_OrigCenter += new Vector(m_OrigBounds.Width, m_OrigBounds.Height);
                    m_OrigDragCenter += new Vector(0,0);
                    break;
                case CenteredLocationKind.SW:
                    m_OrigCenter += new Vector(0, m_OrigBounds.Height);
                    m_OrigDragCenter += new Vector(m_OrigBounds.Width,0);
                    break;
                case CenteredLocationKind.Custom:
					throw new System.NotImplementedException();
            }

            // go through all subselected items
            // call ResizeAction's start
            foreach(DependencyObject ccell in m_LogicalSelection)
            {
                // Each child action captures its own original position and size here, which Resize
                // later measures against.
                IResizeAction resAction = ActionsResolver.ResolveActionInterface(typeof(IResizeAction), ccell) as IResizeAction;
                if(resAction != null)
                {
                    resAction.StartAction(ccell);
                }
            }
        }
        #endregion
    }

}
