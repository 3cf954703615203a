/*
 * Draws and maintains a vertical rail of fixed-size slots at the left or right edge of a function
 * block diagram. The rail owns a group of `LadderElement` children, one per slot from `MinSlot` to
 * `MaxSlot`. Changing either bound re-positions the rail at once and schedules a single rebuild of
 * the slot elements on the UI context. The rebuild trims or adds elements and stacks them 20 units
 * apart. When the rail's render transform changes, that transform is copied onto the element group
 * so the slots move with it.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using RALROVO.Diagrams.Wpf;
using RALROVO.Diagrams.Graphs;
using RALROVO.Diagrams.Graphs.Wpf;
using RALROVO.SharkPLC.IDE.Definitions.FbdModel;

using Point = System.Windows.Point;
using Size = System.Windows.Size;
using Vector = System.Windows.Vector;
using System.Windows.Media;
using System.Windows;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.SharkPLC.IDE.Views.FbdEditor.Behavior;

namespace RALROVO.SharkPLC.IDE.Views.FbdEditor
{
  public class Ladder : DiagramElementBase
  {
    /// <summary>
    /// Holds the slot elements in slot order; it is typed as a list but is a `LogicalGroup`, which
    /// is why it is cast back when transforms are applied.
    /// </summary>
    private IList<DependencyObject> m_Group = new LogicalGroup();

    public Ladder(FbdEditorViewFactory vf, LadderType type,
      FbdGraph logicalGraph, Graph parentGraph)
    {
      ClipToBounds = true;
      
      ViewFactory = vf;
      ParentGraph = parentGraph;
      Type = type;


      // Setting `NaN` leaves the size to `MeasureOverride`, which derives it from the slot range.
      Width = Height = double.NaN; // do not specify actual dimentions
      // With the defaults −20 and 20 the rail has 41 slots, 820 units high. The first setter call
      // already posts a rebuild, and that rebuild runs after both bounds are set.
      MinSlot = -20;
      MaxSlot = 20;

      // These are lazy LINQ queries, so each enumeration re-reads the graph's current nodes and
      // their ladder assignment.
      Nodes = logicalGraph.Nodes.Where(node => FbdEditorProperties.Ladder.Get(node) == Type);
      GraphicalNodes = Nodes.Select(node => ParentGraph.GetViewFor(node));

      // This query collects nodes attached to either rail, whatever this rail's own type.
      AllLadderNodes = (from node in logicalGraph.Nodes where FbdEditorProperties.Ladder.Get(node) != LadderType.None select node);
    }

    public sealed override HostingTarget AllowedHostingTarget
    {
      get { return HostingTarget.ForeignParent; }
    }

    // parent is intended top-level element right now
    // (but it may change)
    public sealed override bool IsIntendedTopElement { get { return true; } }

    public LadderType Type { get; private set; }

    public Graph ParentGraph { get; private set; }

    public IEnumerable<GraphicalNode> GraphicalNodes { get; private set; }

    public IEnumerable<FbdNode> Nodes { get; private set; }

    public IEnumerable<FbdNode> AllLadderNodes { get; private set; }

    private int m_MinSlot;
    public int MinSlot
    {
      get { return m_MinSlot; }
      set
        {
          if (value != MinSlot)
          {
            m_MinSlot = value;
            DeferredUpdate();
          }
        }
    }

    private int m_MaxSlot;
    public int MaxSlot
    {
      get { return m_MaxSlot; }
      set
        {
          if (value != MaxSlot)
          {
            m_MaxSlot = value;
            DeferredUpdate();
          }
        }
    }

    protected override void OnRender(DrawingContext drawingContext)
    {
      // The same 1-unit pen draws both the outline and the slot separators.
      var borderPen = new Pen()
        {
          Brush = this.BorderBrush,
          Thickness = 1
        };


      drawingContext.DrawRectangle(
        this.Background ?? Brushes.Transparent,
        borderPen,
        new Rect(0, 0, ActualWidth, ActualHeight));

      // A separator is drawn every 20 units across the fixed 80-unit width, matching the slot
      // height used by `LadderElement`.
      for (var i = 20; i < ActualHeight; i += 20)
      {
        drawingContext.DrawLine(borderPen, new Point(0, i), new Point(80, i));
      }
    }

    protected override Size MeasureOverride(Size availableSize)
    {
      // Height is slot count × 20, for example (20 − (−20) + 1) × 20 = 820.
      return new Size(80, (MaxSlot - MinSlot + 1) * 20);
    }

    protected override Size ArrangeOverride(Size finalSize)
    {
      return finalSize;
    }

    /// <summary>
    /// Places the rail relative to the underlay's bounds. Its top is at `MinSlot` × 20, so −20 puts
    /// it at y = −400 and slot 0 sits at y = 0.
    /// </summary>
    public void UpdateTransform()
    {
      var bounds = FbdEditorProperties.ProperBounds.Get(ParentGraph.UnderlayGraph);

      var slotCount = MaxSlot - MinSlot + 1;
      var numY = (MinSlot * 20);

      // This guards against an inverted range (`MaxSlot` < `MinSlot`), which collapses the height
      // to 0 instead of going negative.
      Height = slotCount > 0 ? (slotCount * 20) : 0;

      if (Type == LadderType.Left)
      {
        TransformationsHelper.TranslationSet(this, new Vector(bounds.Left, numY), TransformationsHelper.CoordinatesFrameType.Parent);
      }
      else
      {
        // The right rail is shifted left by its 80-unit width so its outer edge lines up with the
        // right bound.
        TransformationsHelper.TranslationSet(this, new Vector(bounds.Right - 80, numY), TransformationsHelper.CoordinatesFrameType.Parent);
      }
    }

    // this variable must only be set on UI thread
    private volatile bool m_SuppressUpdateLadder = false;
    /// <summary>
    /// The transform is applied on every change, but the element rebuild is coalesced. Further
    /// changes made before the posted rebuild runs only move the rail, and the single rebuild later
    /// reads the final `MinSlot`/`MaxSlot`.
    /// </summary>
    private void DeferredUpdate()
    {
      UpdateTransform();

      if (m_SuppressUpdateLadder) { return; }

      m_SuppressUpdateLadder = true;
      InvalidateMeasure(); // because elements are transformed over them intensively

      GlobalContext.UIContext.Post((state) =>
        {
          UpdateLadderElements();
        }, null);
    }

    private void UpdateLadderElements()
    {
      // Elements are trimmed from or added to the end of the list, so existing elements keep their
      // positions in the stack.
      var slotCount = MaxSlot - MinSlot + 1;

      // short them if necessary
      while (m_Group.Count > slotCount)
      {
        Layer.RemoveElement(((LadderElement)m_Group[m_Group.Count - 1]));
        m_Group.RemoveAt(m_Group.Count - 1);
      }

      // grow them if necessary
      for (var i = m_Group.Count; i < slotCount; i++)
      {
        var el = new LadderElement(ViewFactory, Type)
        {
          Width = 80, // the size specified explicitly (critical)
          Height = 20
        };

        Layer.AddElement(el);
        m_Group.Add(el);
      }

      // position elements
      var k = 0;
      foreach (var el in m_Group)
      {
        // Offsets are relative to the group: element k sits at y = k × 20, so 41 elements span y =
        // 0 to 800.
        TransformationsHelper.TranslationSet(el, new Vector(0, k++ * 20), TransformationsHelper.CoordinatesFrameType.Parent);
      }

      // Clearing the flag lets the next bound change schedule another rebuild.
      m_SuppressUpdateLadder = false;
    }

    protected override void OnPropertyChanged(System.Windows.DependencyPropertyChangedEventArgs e)
    {
      base.OnPropertyChanged(e);
      if (e.Property == RenderTransformProperty)
      {
        OnNodePositionChanged();
      }
    }

    /// <summary>
    /// Keeps the slot elements visually attached to the rail. The rail's local transform is applied
    /// to the whole group after its own rotation and translation are cleared.
    /// </summary>
    public void OnNodePositionChanged()
    {
      Matrix objectLocalTransform;
      TransformationsHelper.GetObjectLocalTransform(this, out objectLocalTransform);

      TransformationsHelper.ClearRotationTranslation((LogicalGroup)m_Group);
      DiagramComponent.SetGeneralTransform((LogicalGroup)m_Group, objectLocalTransform);
    }

    public FbdEditorViewFactory ViewFactory { get; set; }
  }
}
