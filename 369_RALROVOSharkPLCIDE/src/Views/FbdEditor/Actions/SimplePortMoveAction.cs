using System.Linq;
using System.Windows;
using RALROVO.Core.Extensions;
using RALROVO.Diagrams.Graphs.Wpf;
using RALROVO.Diagrams.Graphs.Wpf.NodesBase;
using RALROVO.Diagrams.Graphs.Wpf.Nodes;
using RALROVO.Diagrams.Wpf;
using RALROVO.Diagrams.Wpf.ActionsBase;
using System.Diagnostics.CodeAnalysis;

namespace RALROVO.SharkPLC.IDE.Views.FbdEditor.Actions
{
  [SuppressMessage(
    "StyleCop.CSharp.MaintainabilityRules",
    "SA1402:FileMayOnlyContainASingleClass",
    Justification = "Small internal class")]
  public class SimplePortMoveAction : AbstractSynchronousAction, IMoveAction
  {
    public SimplePortMoveAction()
    {
        this.AllowMoveVertically = this.AllowMoveHorizontally = true;
    }
    /// <summary>
    /// True when move allowed horizontaly
    /// </summary>
    private bool m_AllowsMoveHorizontally;

    /// <summary>
    /// True when move allowed verticaly
    /// </summary>
    private bool m_AllowsMoveVertically;

    /// <summary>
    /// Moves the object about a given offset, performs snapping if set and
    /// checks boundaries constraints.
    /// </summary>
    /// <param name="o">specific dependency element</param>
    /// <param name="delta">movement offset vector in the given coordinate system</param>
    /// <param name="coordType">Coordinates type identifier.</param>
    public void Move(DependencyObject o, Vector delta, TransformationsHelper.CoordinatesFrameType coordType)
    {
        this.CheckAction(o);

        if (!this.AllowMoveHorizontally)
        {
            delta.X = 0;
        }

        if (!this.AllowMoveVertically)
        {
            delta.Y = 0;
        }

        var port = o as LogicalSchemaGenericPort;
        var testBounds = port.Bounds;
        // Shrinks the test box by 10 at the top and bottom, so a port must overlap a neighbour by
        // more than that margin to count as hitting it.
        testBounds.Inflate(0, -10);

        // EN/ENO ports never move or swap.
        if (port.WrappedModel.GetIsEnEno())
        {
            return;
        }

        // Takes the first visible sibling port the dragged port overlaps. Hidden ports are ignored
        // so they cannot take part in a reorder.
        var intersectedPort = port.ParentGraphicalNode.Ports.OfType<LogicalSchemaGenericPort>()
            .Where(p => p != port).Where(p => p.Visibility == Visibility.Visible) // only visible ports
            .Where(p => testBounds.IntersectsWith(p.Bounds)).FirstOrDefault();

        // When the port overlaps a sibling with a different order, the two swap LayoutOrder
        // instead of the port moving freely. EN/ENO siblings never swap.
        if (intersectedPort != null && intersectedPort.LayoutOrder != port.LayoutOrder &&
            !intersectedPort.WrappedModel.GetIsEnEno())
        {
            var tempOrder = port.LayoutOrder;
            port.LayoutOrder = intersectedPort.LayoutOrder;
            intersectedPort.LayoutOrder = tempOrder;

            // Forces the node to lay out again so the swapped order shows.
            port.ParentGraphicalNode.InvalidateMeasure();
        }
        else
        {
            TransformationsHelper.TranslationAdd(o, delta, coordType);

            var bounds = port.Bounds;
            if (intersectedPort != null)
            {
                var intersectedPortBounds = intersectedPort.Bounds;
                // After a free move, the port is pushed vertically out of any overlap with the
                // neighbour it hit.
                if (bounds.Top >= intersectedPortBounds.Top && bounds.Top < intersectedPortBounds.Bottom)
                {
                    TransformationsHelper.TranslationAdd(o, new Vector(0, intersectedPortBounds.Bottom - bounds.Top), coordType);
                }
                else if (bounds.Top < intersectedPortBounds.Top && bounds.Bottom > intersectedPortBounds.Top)
                {
                    TransformationsHelper.TranslationAdd(o, new Vector(0, intersectedPortBounds.Top - bounds.Bottom), coordType);
                }
            }

            // Bounds are read again because the overlap correction above may have moved the port.
            bounds = port.Bounds;
            var nodeBounds = TransformationsHelper.ComputeBounds(
                port.ParentGraphicalNode,
                TransformationsHelper.CoordinatesFrameType.Object,
                TransformationsHelper.BoundingBoxAccuracyType.FullBoundingBox);
            // Keeps the port vertically inside its parent node's bounds.
            if (bounds.Top < nodeBounds.Top)
            {
                TransformationsHelper.TranslationAdd(o, new Vector(0, nodeBounds.Top - bounds.Top), coordType);
            }
            else if (bounds.Bottom > nodeBounds.Bottom)
            {
                TransformationsHelper.TranslationAdd(o, new Vector(0, nodeBounds.Bottom - bounds.Bottom), coordType);
            }
        }
    }

    /// <summary>
    /// Call this method to end the move of a GraphicalObject.
    /// </summary>
    /// <param name="o">dependency element</param>
    public override void EndAction(DependencyObject o)
    {
        this.CheckAction(o);
        base.EndAction(o);
    }

    /// <summary>
    /// This method calls CheckAction so that the object o is verified (see Diagrams: Actions description)
    /// and call the mother class implementation of the method.
    /// </summary>
    /// <param name="o">Object we attach the action on</param>
    public override void StartAction(DependencyObject o)
    {
        // Only ports can take this action; anything else throws here.
        if (!(o is GraphicalPort))
        {
            throw new System.Exception("This action can be attached only to ports");
        }
        
        base.StartAction(o);
    }
    
    /// <summary>
    /// Gets flags saying what types of elements can take this action
    /// </summary>
    public override ActionTarget AllowedTargets
    {
        get
        {
            return ActionTarget.PrimaryTarget;
        }
    }

    /// <summary>
    /// Horizontal move allowance.
    /// </summary>
    /// <value>true value if action can translate the element in horizontal direction; false otherwise</value>
    public bool AllowMoveHorizontally
    {
        get
        {
            return this.m_AllowsMoveHorizontally;
        }

        set
        {
            this.m_AllowsMoveHorizontally = value;
        }
    }

    /// <summary>
    /// Vertical move allowance.
    /// </summary>
    /// <value>true value if action can translate the element in vertical direction; false otherwise</value>
    public bool AllowMoveVertically
    {
        get
        {
            return this.m_AllowsMoveVertically;
        }

        set
        {
            this.m_AllowsMoveVertically = value;
        }
    }
  }
}
