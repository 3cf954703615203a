/*
 * Moves started elements by a delta, with a switch for each axis. Several elements may be started
 * at once because this class does not derive from the sequential base.
 */
using System;
using System.Windows;

namespace RALROVO.Diagrams.Wpf.ActionsBase.DefaultActionsImplementation
{
	public class MoveAction : AbstractAsynchronousAction, IMoveAction
	{
		private bool m_AllowsMoveHorizontally;
		private bool m_AllowsMoveVertically;

		public bool AllowMoveHorizontally
		{
			get =>  this.m_AllowsMoveHorizontally;
			set => this.m_AllowsMoveHorizontally = value; 
		}

		public bool AllowMoveVertically
		{
			get => this.m_AllowsMoveVertically;
			set => this.m_AllowsMoveVertically = value; 
		}

		public void Move(DependencyObject o, Vector delta, TransformationsHelper.CoordinatesFrameType coordType)
		{
			// Only the started entry is checked here; the type was checked when o was started.
			if (!this.IsStartedFor(o))
			{
				throw new Exception("Cannot run Move on object  for which Action has not yet started");
			}

			// Zeroing a disabled axis lets callers pass raw deltas; for example, (5, 3) with
			// horizontal moves off becomes (0, 3), and that same vector goes to both helper calls.
			if (!AllowMoveHorizontally) delta.X = 0.0;
			if (!AllowMoveVertically) delta.Y = 0;

			TransformationsHelper.TranslationAdd(o, delta, coordType);

			TransformationsHelper.RSSCenterAdd(o, coordType, delta);
		}

		public override void StartAction(DependencyObject o)
		{
			base.StartAction(o);
		}

		public override ActionTarget AllowedTargets
		{
			get
			{
				return ActionTarget.Element;
			}
		}

		public MoveAction()
		{
			AllowMoveVertically = AllowMoveHorizontally = true;
		}
	}
}
