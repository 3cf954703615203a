using System;
using System.Windows;

namespace RALROVO.SharkPLC.IDE.Views.FbdEditor.Actions
{
	public static class ActionHelpers
	{
		internal static Vector GetCorrection(Rect graphBounds, Rect selectionBounds, Vector plannedDeltaMove)
		{
			Vector correction = new Vector();
			// Only the edge moved towards is checked: leftward moves clamp to the left border,
			// other moves to the right border including width.
			if(Math.Sign(plannedDeltaMove.X) < 0)
			{
				if(selectionBounds.X + plannedDeltaMove.X < graphBounds.X)
				{
					// The correction is positive and cancels the overshoot, e.g. bounds X 0,
					// selection X 10, delta -15 gives correction 5.
					correction.X = graphBounds.X - (selectionBounds.X + plannedDeltaMove.X);
				}
			}
			else
			{
				if(selectionBounds.X + plannedDeltaMove.X + selectionBounds.Width > graphBounds.X + graphBounds.Width)
				{
					correction.X = (graphBounds.X + graphBounds.Width) - (selectionBounds.X + plannedDeltaMove.X + selectionBounds.Width);
				}
			}
			if(Math.Sign(plannedDeltaMove.Y) < 0)
			{
				if(selectionBounds.Y + plannedDeltaMove.Y < graphBounds.Y)
				{
					correction.Y = graphBounds.Y - (selectionBounds.Y + plannedDeltaMove.Y);
				}
			}
			else
			{
				if(selectionBounds.Y + plannedDeltaMove.Y + selectionBounds.Height > graphBounds.Y + graphBounds.Height)
				{
					correction.Y = (graphBounds.Y + graphBounds.Height) - (selectionBounds.Y + plannedDeltaMove.Y + selectionBounds.Height);
				}
			}
			return correction;
		}

		internal static void AccumulateCorrectedDelta(Vector correction, MoveActionContext moveActionContext)
		{
			double correctionX = moveActionContext.AccumulatedCorrection.X, correctionY = moveActionContext.AccumulatedCorrection.Y, deltaX = moveActionContext.SelectionMoveDelta.X, deltaY = moveActionContext.SelectionMoveDelta.Y;
			AccumulateCorrectedDelta(correction.X, ref correctionX, ref deltaX);
			AccumulateCorrectedDelta(correction.Y, ref correctionY, ref deltaY);
			moveActionContext.AccumulatedCorrection.X = correctionX;
			moveActionContext.AccumulatedCorrection.Y = correctionY;
			moveActionContext.SelectionMoveDelta.X = deltaX;
			moveActionContext.SelectionMoveDelta.Y = deltaY;
			moveActionContext.AccumulatedSelectionMoveDelta.X += deltaX;
			moveActionContext.AccumulatedSelectionMoveDelta.Y += deltaY;
		}

		// correction for part that becomes "outside of graph" resets it to zero and we compensate by actual delta here
		// once correction has been reset, regular delta decreases it (to zero), but correction is working in opposite direction than regular delta so it must increase with each move so that we are back on track
		internal static void AccumulateCorrectedDelta(double correction, ref double accumulatedCorrection, ref double delta)
		{
			// A non-zero correction is added to both the stored total and this step's delta, so
			// the selection stops at the border.
			if(correction != 0)
			{
				accumulatedCorrection += correction;
				delta += correction;
			}
			else if(delta != 0 && accumulatedCorrection != 0)
			{
				// When moving back the way the correction pushed, the delta is first used up
				// paying back the stored correction so the pointer and selection realign; e.g.
				// stored 5, delta 8 gives delta 3 and stored 0.
				if(Math.Sign(accumulatedCorrection) == Math.Sign(delta))
				{
					if(Math.Abs(delta) > Math.Abs(accumulatedCorrection))
					{
						delta -= accumulatedCorrection; //accumulated correction will be cleared and delta plus correction returned - so that the starting position doesn't change
						accumulatedCorrection = 0;
					}
					else
					{
						accumulatedCorrection -= delta;
						delta = 0;
					}
				}
			}
		}
	}
}
