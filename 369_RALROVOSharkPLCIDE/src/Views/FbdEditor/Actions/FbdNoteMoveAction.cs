/*
 * Moves a multiselection of diagram notes, which are graphical objects, as one block. The first
 * Move call of each round computes the shared delta, corrected against the graph bounds and the
 * selection bounds built from GetLocalSelectionBounds. Every object in the round is then shifted
 * by that same delta, both in its translation and its RSS center. StartAction creates the shared
 * context when it is absent, and EndAction discards it.
 */
using System;
using System.Linq;
using System.Windows;
using RALROVO.Diagrams.Graphs.Wpf;
using RALROVO.Diagrams.Wpf;
using RALROVO.Diagrams.Wpf.ActionsBase;

namespace RALROVO.SharkPLC.IDE.Views.FbdEditor.Actions
{
    public class FbdNoteMoveAction : AbstractSynchronousAction, IMoveAction, IMultiselectionAction
    {
        public override ActionTarget AllowedTargets
        {
            get { return ActionTarget.Multiselection; }
        }

        private MoveActionContext m_Context;

        public Rect GetLocalSelectionBounds()
        {
            Rect result = Rect.Empty;
            foreach (DiagramElementBase element in this.PerObjectState.Keys)
            {
                GraphicalObject graphicalObject = element as GraphicalObject;
                // Plain union of the objects' own Bounds, without the padding that node moves add.
                result = Rect.Union(result, graphicalObject.Bounds);
            }
            return result;
        }

        public void SetMultiSetectionBounds(Rect bounds)
        {
            m_Context.SelectionBounds = bounds;
        }

        public override void StartAction(DependencyObject o)
        {
            if (!(o is GraphicalObject))
                throw new Exception("This action can be attached only to graphical objects");

            base.StartAction(o);
            
            if (m_Context == null)
            {
                m_Context = new MoveActionContext();
            }
        }

        public void Move(DependencyObject o, Vector delta, TransformationsHelper.CoordinatesFrameType coordType)
        {
            CheckAction(o);
            GraphicalObject graphicalObject = o as GraphicalObject;
            if (IsFirstInRound)
            {
                m_Context.SelectionMoveDelta = delta;
                ActionHelpers.AccumulateCorrectedDelta(ActionHelpers.GetCorrection(FbdEditorProperties.Bounds.Get(graphicalObject.ParentGraph.UnderlayGraph), m_Context.SelectionBounds, m_Context.SelectionMoveDelta), m_Context);
            }

            // Uses the context delta rather than the delta argument, so all objects move by the
            // same corrected amount; the RSS center is moved with the translation to keep the two
            // aligned.
            TransformationsHelper.TranslationAdd(o, m_Context.SelectionMoveDelta, coordType);
            TransformationsHelper.RSSCenterAdd(o, coordType, m_Context.SelectionMoveDelta);
        }

        public override void EndAction(DependencyObject o)
        {
            CheckAction(o);
            base.EndAction(o);

            // Cleared so the next drag starts with a new context.
            m_Context = null;
        }
    }
}
