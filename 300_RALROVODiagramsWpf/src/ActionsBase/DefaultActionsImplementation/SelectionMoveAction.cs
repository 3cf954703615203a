using System;
using System.Linq;
using System.Collections.Generic;
using System.Windows;
using RALROVO.Diagrams.Wpf.Utilities;

namespace RALROVO.Diagrams.Wpf.ActionsBase.DefaultActionsImplementation
{
	/// <summary>
	/// SelectionMoveAction class.
	/// </summary>
	public class SelectionMoveAction : AbstractAsynchronousAction, IMoveAction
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

        /// <summary>
        /// Gets or sets the align to grid.
        /// </summary>
        /// <value>The align to grid.</value>
        public bool AlignToGrid
        {
            get
            {
                return alignToGrid;
            }
            set
            {
                alignToGrid = value;
            }
        }

        /// <summary>
        /// The align to grid
        /// </summary>
        private bool alignToGrid = true;

		/// <summary>
		/// Holds temporary offset.
		/// </summary>
        private Vector alignedOffset;

        /// <summary>
		/// Holds the temporary backup of the non-aligned offset
		/// </summary>
		private Vector nonAlignedOffset;

		/// <summary>
		/// Selection bounds at start; grid alignment snaps these bounds shifted by the raw total
		/// offset.
		/// </summary>
		private Rect origBounds;


		#region Impultfaces
		/// <summary>
		/// Defines the <see cref="IMoveAction" />'s interface method.
		/// </summary>
		/// <param name="o"><see cref="SelectionMoveAction" /> instance this method is applied to.</param>
        /// <param name="delta">The vector.</param>
        /// <param name="coordType"><see cref="TransformationsHelper.CoordinatesFrameType" /> the value is stored in.</param>
		public void Move(DependencyObject o, Vector delta, TransformationsHelper.CoordinatesFrameType coordType)
		{
			 // A move is only valid between StartAction and EndAction, since the frozen snapshot
			 // exists only then.
			 if(!IsStartedFor(o))
                throw new System.Exception("Cannot run Move on object for which Action has not yet started");

            // Raw total before this step. The delta applied below is measured against the
            // previously applied aligned total.
            Vector nonAlignedDelta = nonAlignedOffset;
            nonAlignedOffset += delta;

			Grid dc_grid = this.m_LogicalSelection.DiagramComponent.ViewGrid;
            if (dc_grid != null)
            {
                if (AlignToGrid)
                {
					// Added special test for move and nonempty selection for grid align
					if (origBounds != Rect.Empty)
					{
						// The selection's four corners at the raw position are snapped, and on
						// each axis the smallest correction wins. This puts the nearest corner on
						// the grid instead of stretching to fit all four.
						Rect newBounds = origBounds;
						newBounds.Offset(nonAlignedOffset);

						// Align the left edge
						Vector aligned_delta1 = dc_grid.AlignVector((Vector)(newBounds.TopLeft));
						Vector offset_delta1 = aligned_delta1 - (Vector)(newBounds.TopLeft);

						// Align the right edge
						Vector aligned_delta2 = dc_grid.AlignVector((Vector)(newBounds.TopRight));
						Vector offset_delta2 = aligned_delta2 - (Vector)(newBounds.TopRight);

						// Compute the alignment for bottom-right vector
						Vector aligned_delta3 = dc_grid.AlignVector((Vector)(newBounds.BottomRight));
						Vector offset_delta3 = aligned_delta3 - (Vector)(newBounds.BottomRight);

						// Compute the alignment for bottom-left vector
						Vector aligned_delta4 = dc_grid.AlignVector((Vector)(newBounds.BottomLeft));
						Vector offset_delta4 = aligned_delta4 - (Vector)(newBounds.BottomLeft);

						// Calculating the deltas

						double deltaX = CompareAbs(CompareAbs(offset_delta4.X, offset_delta3.X), CompareAbs(offset_delta1.X, offset_delta2.X));
						// Example: corner corrections on X of 3, -2, 4 and -1 give -1, the
						// correction with the smallest magnitude.
						double deltaY = CompareAbs(CompareAbs(offset_delta4.Y, offset_delta3.Y), CompareAbs(offset_delta1.Y, offset_delta2.Y));

						// This adds only the snap correction to delta; the raw offset from earlier
						// steps is reconciled below.
						delta.X += deltaX;
						delta.Y += deltaY;
					}
                }
            }
            
            // Turns the step into aligned-total minus previously applied total, so the children
            // always receive an increment. Example: applied 10, raw before 12, delta 3, snap -1
            // gives a step of 3 - 1 + 12 - 10 = 4, and the new applied total is 14.
            delta += nonAlignedDelta - alignedOffset;
            alignedOffset += delta;

            // handling associations...

            if (m_FrozenMultiSelectActions.Length > 0)
            {
                // Combined bounds of all multiselection participants, shared so each can lay out
                // against the whole group.
                Rect r = Rect.Empty;

                for (int i = 0; i < m_FrozenMultiSelectActions.Length; ++i)
                    r = Rect.Union(r, m_FrozenMultiSelectActions[i].GetLocalSelectionBounds());

                for (int i = 0; i < m_FrozenMultiSelectActions.Length; ++i)
                    m_FrozenMultiSelectActions[i].SetMultiSetectionBounds(r);
            }

            // redirecting the call

            for (int i = 0; i < m_FrozenSelection.Length; ++i)
            {
                // Objects with no resolved move action are skipped but stay in the snapshot, so
                // the indexes still match m_FrozenSelection.
                if (m_FrozenActions[i] != null)
                    m_FrozenActions[i].Move(m_FrozenSelection[i], delta, TransformationsHelper.CoordinatesFrameType.Parent);
            }

            // update the selection's bounds

            m_LogicalSelection.UpdateBounds();
		}
		#endregion

		#region Stuff

		/// <summary>
		/// Compares two values return smalle absolute value
		/// </summary>
		/// <param name="a">double value</param>
		/// <param name="b">double value</param>
		/// <returns>Compare absolute values</returns>
		private double CompareAbs(double a, double b)
		{
			// Ties return b.
			if (Math.Abs(a) < Math.Abs(b))
				return a;

			return b;
		}


		#endregion

		#region Action Start and End

		/// <summary>
		/// Defines the SelectionMoveAction start implementation.
		/// </summary>
		/// <param name="o"><see cref="SelectionMoveAction" /> instance this method is applied to.</param>
		public override void StartAction(DependencyObject o)
		{
			// Base start comes first; the snapshot is then frozen so later moves and the end call
			// act on the same objects even if the selection changes.
			base.StartAction(o);

			// handling the logical selection snapshot so that ending the actions is done in the proper order

			UpdateSelectionSnapshot();

			// redirecting the call

			for (int i = 0; i < m_FrozenSelection.Length; ++i)
			{
				if (m_FrozenActions[i] != null)
					m_FrozenActions[i].StartAction(m_FrozenSelection[i]);
			}

            // reset the offset

            nonAlignedOffset = new Vector(0, 0);
            // Both totals restart at zero; Move's reconciliation depends on them being equal at
            // start.
            alignedOffset = new Vector(0, 0);

          
          
            // when starting, the origBounds should be set
            this.origBounds = m_LogicalSelection.SelectionBounds;


            // update the selection's bounds

            m_LogicalSelection.UpdateBounds();
        }

		/// <summary>
		/// Defines the SelectionMoveAction end implemnetation.
		/// </summary>
		/// <param name="o"><see cref="SelectionMoveAction" /> instance this method is applied to.</param>
		public override void EndAction(DependencyObject o)
		{
			// The children end in snapshot order, and the snapshot is only released after that.
			base.EndAction(o);

            

			// redirecting the call

			for (int i = 0; i < m_FrozenSelection.Length; ++i)
			{
				if (m_FrozenActions[i] != null)
					m_FrozenActions[i].EndAction(m_FrozenSelection[i]);
			}

			// update the selection's bounds

			m_LogicalSelection.UpdateBounds();

			// clearing the logical selection snapshot

			ClearSelectionSnapshot();
		}

		/// <summary>
		/// Updates the snapshot snapshot.
		/// </summary>
		private void UpdateSelectionSnapshot()
		{
			// updating the snapshot

			DependencyObject[] tmpSel = m_LogicalSelection.ToArray();

			// In-place compaction: the first count slots hold the distinct objects, compared by
			// reference, in their first-seen order.
			int count = 0;

			for (int i = 0; i < tmpSel.Length; ++i)
			{
				// ensuring there are no duplicate items in the selection

				bool duplicate = false;

				for (int j = 0; j < count; ++j)
				{
					// Only the already-compacted prefix is searched. Quadratic, but the selection
					// order is kept.
					if ((object)tmpSel[j] == (object)tmpSel[i])
					{
						duplicate = true;
						break;
					}
				}

				if (!duplicate)
					tmpSel[count++] = tmpSel[i];
			}

			if (count != tmpSel.Length)
				Array.Resize(ref tmpSel, count);

			// finish the snapshot

			m_FrozenSelection = tmpSel;
			// Index-aligned with m_FrozenSelection; an entry may be null when no move action
			// resolves.
			m_FrozenActions = new IMoveAction[count];

			List<IMultiselectionAction> tmpMSA = new List<IMultiselectionAction>(count);

			for (int i = 0; i < count; ++i)
			{
                //resolving action for given object
                IMoveAction tmp = ActionsResolver.ResolveActionInterface(typeof(IMoveAction), tmpSel[i]) as IMoveAction;

				// moving the current action to the snapshot
                m_FrozenActions[i] = tmp;

				// handling the MultiSelection-type association

				if ((tmp is IMultiselectionAction) && (tmpMSA.IndexOf((IMultiselectionAction)tmp) == -1))
					tmpMSA.Add((IMultiselectionAction)tmp);
			}

			// Each multiselection action appears only once, even when it serves several objects.
			m_FrozenMultiSelectActions = tmpMSA.ToArray();
		}

		/// <summary>
		/// Clears the snapshot.
		/// </summary>
		private void ClearSelectionSnapshot()
		{
			// After this, Move and EndAction would fail on null arrays until the next StartAction.
			m_FrozenSelection = null;
			m_FrozenActions = null;
			m_FrozenMultiSelectActions = null;
		}

		#endregion

		#region Memebers

		/// <summary>
		/// Zalogovane logicke objekty v selections
		/// </summary>
        protected Selection m_LogicalSelection;

		/// <summary>
		/// Logical Objects which are parts of Selection
		/// </summary>
		private DependencyObject[] m_FrozenSelection;

		/// <summary>
		/// Posible Actions set
		/// </summary>
		private IMoveAction[] m_FrozenActions;

		/// <summary>
		/// List of associations
		/// </summary>
		private IMultiselectionAction[] m_FrozenMultiSelectActions;

		#endregion
		
		#region Constructor

		/// <summary>
		/// Holds Selection of the diagram
		/// </summary>
		/// <param name="logicalSelection">The logical selection.</param>
        public SelectionMoveAction(Selection logicalSelection)
        {
			// The selection is shared with the diagram, not copied.
			m_LogicalSelection = logicalSelection;
		}

		#endregion

	}
}
