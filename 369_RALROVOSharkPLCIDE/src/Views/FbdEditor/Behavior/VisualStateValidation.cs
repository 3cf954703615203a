/*
 * Keeps FBD diagram elements on a 20-unit grid and inside the graph bounds. The
 * GetPositionCorrection overloads compute the offset from an element's translation to its allowed
 * position. ValidatePosition applies that offset directly to one node, or to a whole graph through
 * each view's move action. GetPositionDeltaCorrection clamps a planned drag, TweakPositions frees
 * ladder slots, and the remaining helpers look up ladders and nodes by ladder type.
 */
using RALROVO.ApplicationModel.Definitions.Layout;
using RALROVO.Core.Extensions;
using RALROVO.Core.Utility;
using RALROVO.Diagrams.Graphs;
using RALROVO.Diagrams.Graphs.Wpf;
using RALROVO.Diagrams.Wpf;
using RALROVO.Diagrams.Wpf.ActionsBase;
using RALROVO.SharkPLC.IDE.Definitions.FbdModel;
using RALROVO.SharkPLC.IDE.Views.FbdEditor.Actions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace RALROVO.SharkPLC.IDE.Views.FbdEditor.Behavior
{
	public static class VisualStateValidation
	{
		/// <summary>
		/// True only while the graph-wide ValidatePosition runs its move actions; volatile, so a
		/// read on another thread sees the latest write.
		/// </summary>
		internal static volatile bool IsValidating = false;

		private const double GridSize = 20;

		#region Bounds

		/// <summary>
		/// Grows the rectangle outward to whole grid cells, rounding left and top down and right
		/// and bottom up, so (15, 25, 30, 10) becomes (0, 20, 60, 20).
		/// </summary>
		public static Rect GetProperBounds(Rect bounds)
		{
			Point bottomRight = bounds.BottomRight;
			bounds.X = Math.Floor(bounds.X / GridSize) * GridSize;
			bounds.Y = Math.Floor(bounds.Y / GridSize) * GridSize;
			bounds.Width = Math.Ceiling(bottomRight.X / GridSize) * GridSize - bounds.X;
			bounds.Height = Math.Ceiling(bottomRight.Y / GridSize) * GridSize - bounds.Y;
			return bounds;
		}

		public static int GetSlotFromBounds(this Rect bounds)
		{
			return (int)Math.Floor(bounds.Y / GridSize);
		}

		public static int GetSlotFromPosition(this Vector position)
		{
			return (int)Math.Floor(position.Y / GridSize);
		}

		#endregion

		#region Coordinates

		public static Vector GetPositionCorrection(GraphicalNode gn)
		{
			return GetPositionCorrection((FbdNode)gn.WrappedModel);
		}

		public static Vector GetPositionCorrection(FbdNode node)
		{
			LadderType ladderType = FbdEditorProperties.Ladder.Get(node);
			Vector translation = FbdEditorProperties.Translation.Get(node);
			Vector corrected = translation;
			Rect gridBounds = FbdEditorProperties.Bounds.Get(node.Graph);
			const double marginToRightSlotsBorder = 80;
			// Free nodes snap down to the grid and are clamped to the graph bounds shrunk by 80 on
			// the left, 160 on the right, 40 at the top, and one cell more than the larger port
			// count at the bottom.
			if(ladderType == LadderType.None)
			{
				int maxSymbolCount = Math.Max(node.GetVisibleInputCount(), node.GetVisibleOutputCount());
				gridBounds.X += marginToRightSlotsBorder;
				gridBounds.Width = Math.Max(0, gridBounds.Width - 3.0 * marginToRightSlotsBorder);
				gridBounds.Y += 2.0 * GridSize;
				gridBounds.Height = Math.Max(0, gridBounds.Height - GridSize * (2 + maxSymbolCount + 1));
				corrected = new Vector(
					Math.Floor(translation.X / GridSize) * GridSize,
					Math.Floor(translation.Y / GridSize) * GridSize
				);
				// Example: bounds (0, 0, 1000, 600) with at most 3 ports on a side allow (80, 40)
				// to (840, 520); a translation of (853, 17) snaps to (840, 0), clamps to (840, 40)
				// and gives the correction (-13, 23).
				corrected.X = Math.Max(Math.Min(corrected.X, gridBounds.Right), gridBounds.Left);
				corrected.Y = Math.Max(Math.Min(corrected.Y, gridBounds.Bottom), gridBounds.Top);
			}
			else
			{
				// A right ladder's column lies 80 units in from the graph's right edge, and other
				// ladders use the left edge. The row comes from LadderOrder and is clamped between
				// the top and one cell above the bottom.
				if(ladderType == LadderType.Right)
				{
					gridBounds.X += gridBounds.Width - marginToRightSlotsBorder;
				}
				corrected = new Vector(gridBounds.X, FbdEditorProperties.LadderOrder.Get(node) * GridSize);
				gridBounds.Height = Math.Max(gridBounds.Height - GridSize, 0);
				corrected.Y = Math.Max(Math.Min(corrected.Y, gridBounds.Bottom), gridBounds.Top);
			}
			return corrected - translation; // correction
		}

		public static Vector GetPositionCorrection(GraphicalObject go)
		{
			return GetPositionCorrection((FbdNote)go.WrappedModel);
		}

		/// <summary>
		/// Notes snap down and are clamped so that their whole size stays inside the graph; a note
		/// larger than the graph is pinned to its top-left corner.
		/// </summary>
		public static Vector GetPositionCorrection(FbdNote note)
		{
			Vector translation = FbdEditorProperties.Translation.Get(note);
			Vector corrected = translation;
			Rect gridBounds = FbdEditorProperties.Bounds.Get(note.Graph);
			gridBounds.Width = Math.Max(gridBounds.Width - FbdEditorProperties.Width.Get(note), 0);
			gridBounds.Height = Math.Max(gridBounds.Height - FbdEditorProperties.Height.Get(note), 0);
			corrected = new Vector(
				Math.Floor(translation.X / GridSize) * GridSize,
				Math.Floor(translation.Y / GridSize) * GridSize
			);
			corrected.X = Math.Max(Math.Min(corrected.X, gridBounds.Right), gridBounds.Left);
			corrected.Y = Math.Max(Math.Min(corrected.Y, gridBounds.Bottom), gridBounds.Top);
			return corrected - translation; // correction
		}

		public static Vector GetPositionCorrection(this DependencyObject view)
		{
			if(view is GraphicalNode)
			{
				return GetPositionCorrection((GraphicalNode)view);
			}
			if(view is GraphicalObject)
			{
				return GetPositionCorrection((GraphicalObject)view);
			}
			return new Vector();
		}

		/// <summary>
		/// For drag-and-drop it corrects the given delta so that the move operation is valid
		/// </summary>
		public static Vector GetPositionDeltaCorrection(FbdNode node, Vector desiredDelta)
		{
			// Unlike GetPositionCorrection, this checks the position after the planned delta and
			// does not snap it. For example, a non-call free node at X 100 dragged by -150, in a
			// graph starting at X 0, gets a correction of +50.
			LadderType ladderType = FbdEditorProperties.Ladder.Get(node);
			Vector translation = FbdEditorProperties.Translation.Get(node) + desiredDelta;
			Vector corrected = translation;
			Rect gridBounds = FbdEditorProperties.Bounds.Get(node.Graph);
			const double marginToRightSlotsBorder = 80;
			if(ladderType != LadderType.None)
			{
				if(ladderType == LadderType.Right)
				{
					gridBounds.X += gridBounds.Width - marginToRightSlotsBorder;
				}
				gridBounds.Height = Math.Max(gridBounds.Height - GridSize, 0);
				// Zero width pins X to the ladder column, so horizontal drags of ladder nodes are
				// cancelled.
				gridBounds.Width = 0;
			}
			else
			{
				// Call nodes get the same shrunken area as free nodes in GetPositionCorrection;
				// other free nodes keep only 80 units clear on the right and one cell at the
				// bottom.
				if(node.GetIsCall())
				{
					int maxSymbolCount = Math.Max(node.GetVisibleInputCount(), node.GetVisibleOutputCount());
					gridBounds.X += marginToRightSlotsBorder;
					gridBounds.Width = Math.Max(0, gridBounds.Width - 3.0 * marginToRightSlotsBorder);
					gridBounds.Y += 2.0 * GridSize;
					gridBounds.Height = Math.Max(0, gridBounds.Height - GridSize * (2 + maxSymbolCount + 1));
				}
				else
				{
					gridBounds.Width = Math.Max(gridBounds.Width - marginToRightSlotsBorder, 0);
					gridBounds.Height = Math.Max(gridBounds.Height - GridSize, 0);
				}
			}
			corrected.X = Math.Max(Math.Min(corrected.X, gridBounds.Right), gridBounds.Left);
			corrected.Y = Math.Max(Math.Min(corrected.Y, gridBounds.Bottom), gridBounds.Top);
			return corrected - translation; // correction
		}

		#endregion

		public static void ValidatePosition(FbdNode node)
		{
			Vector translationCorrection = GetPositionCorrection(node);
			FbdEditorProperties.Translation.Set(node, FbdEditorProperties.Translation.Get(node) + translationCorrection);
		}

		public static void ValidatePosition(this Graph graph)
		{
			IsValidating = true;
			var diagramTree = graph.DiagramComponent.DiagramTree;
			// collect all nodes that need correction
			var matched = graph.UnderlayGraph.Nodes.Select(n => graph.GetViewFor(n)).Select(n => new { view = n, action = ActionsResolver.ResolveActionInterface(typeof(IMoveAction), n) as IMoveAction, corr = GetPositionCorrection(n) }).Where(n => n.corr != new Vector()).ToList();
			// start move action for all nodes that need correction
			foreach(var item in matched)
			{
				// All move actions start before any node moves, and all end after every move, so
				// the corrections form one batch; nodes already in place are left out.
				item.action.StartAction(item.view);
			}
			foreach(var item in matched)
			{
				item.action.Move(item.view, item.corr, TransformationsHelper.CoordinatesFrameType.Local);
			}
			// end actions
			foreach(var item in matched)
			{
				item.action.EndAction(item.view);
			}
			IsValidating = false;
		}

		public static void TweakPositions(this ILogicalGraphModel graph, LadderType ladderType, IEnumerable<ILogicalNodeModel> nodesToTweak)
		{
			var actednodes = nodesToTweak.Where(l => FbdEditorProperties.Ladder.Get(l) == ladderType).ToDictionary(l => l, l => l);
			if(actednodes.Count == 0)
			{
				return;
			}
			var occupied = actednodes.Keys.GroupBy(n => FbdEditorProperties.LadderOrder.Get(n)).ToDictionary(n => n.Key, n => n);
			// Sorts by LadderOrder and puts a node from nodesToTweak before another node with the
			// same order, so the tweaked node keeps that slot.
			var comparer = ComparerFactory.Create<ILogicalNodeModel>((x, y) =>
			{
				int result = FbdEditorProperties.LadderOrder.Get(x).CompareTo(FbdEditorProperties.LadderOrder.Get(y));
				if(result != 0)
				{
					return result;
				}
				if(x == y)
				{
					return 0;
				}
				if(actednodes.ContainsKey(x))
				{
					return -1;
				}
				if(actednodes.ContainsKey(y))
				{
					return 1;
				}
				return result;
			});
			var nodes = GetNodes(graph, ladderType).OrderBy(ln => ln, comparer).ToArray();
			int lastOccupied = int.MinValue;
			for(int i = 0; i < nodes.Length; i++)
			{
				int lo = FbdEditorProperties.LadderOrder.Get(nodes[i]);
				if(actednodes.ContainsKey(nodes[i]))
				{
					lastOccupied = Math.Max(lo + 1, lastOccupied);
					continue;
				}
				// A colliding node moves to the first slot from lastOccupied that no tweaked node
				// holds. For example, tweaked A at 2, B at 2 and C at 3 send B to 3 and C to 4.
				if(lo < lastOccupied)
				{
					for(; occupied.ContainsKey(lastOccupied); lastOccupied++)
					{
						;
					}
					FbdEditorProperties.LadderOrder.Set(nodes[i], lastOccupied++);
				}
				else
				{
					lastOccupied = lo;
				}
			}
		}

		#region Layers

		/// <summary>
		/// Call nodes belong to no ladder and get null; other nodes get the ladder whose type
		/// matches their Ladder property, or null.
		/// </summary>
		public static Ladder GetLadder(GraphicalNode node)
		{
			if(node.WrappedModel.GetIsCall())
			{
				return null;
			}
			var type = FbdEditorProperties.Ladder.Get(((GraphicalNode)node).WrappedModel);
			return GetLadderLayer(node.DiagramTree).Children.OfType<Ladder>().Where(l => l.Type == type).FirstOrDefault();
		}

		public static DiagramTreeLayer GetLadderLayer(this DiagramTree tree)
		{
			for(int i = 0; i < tree.Layers.Count; i++)
			{
				if(tree.Layers[i].Name == "ladderLayer")
				{
					return tree.Layers[i];
				}
			}
			return null;
		}

		public static Ladder GetLadder(this Graph graph, LadderType type)
		{
			return GetLadderLayer(graph.DiagramComponent.DiagramTree).Children.OfType<Ladder>().Where(l => l.Type == type).FirstOrDefault();
		}

		//get eventual ladder where this node can be placed
		public static Ladder GetLadderByBounds(GraphicalNode node)
		{
			// Takes the first ladder whose left or right edge lies within one grid cell of the
			// node's matching edge; call nodes get null.
			if(node.WrappedModel.GetIsCall())
			{
				return null;
			}
			Rect gnBounds = node.Bounds;
			return GetLadderLayer(node.DiagramTree).Children.OfType<Ladder>().Select(i => new { i = i, parentBounds = TransformationsHelper.ComputeBounds(i) }).Where(a => Math.Abs(gnBounds.Right - a.parentBounds.Right) < GridSize || Math.Abs(gnBounds.Left - a.parentBounds.Left) < GridSize).Select(a => a.i).FirstOrDefault();
		}

		public static GraphicalNode FindLadderNeighbour(Ladder ladder, GraphicalNode gn, Rect testBounds)
		{
			// Returns the first other visible ladder node whose bounds intersect testBounds, or
			// null if there is none.
			return ladder.GraphicalNodes.Where(p => p != gn).Where(p => p.Visibility == Visibility.Visible).Where(p => testBounds.IntersectsWith(p.Bounds)).FirstOrDefault();
		}

		#endregion

		#region Graph manipulation

		public static IEnumerable<ILogicalNodeModel> GetNodes(ILogicalGraphModel graph, LadderType type)
		{
			return graph.Nodes.Where(n => FbdEditorProperties.Ladder.Get(n) == type);
		}

		public static IEnumerable<FbdNode> GetNodes(FbdGraph graph, LadderType type)
		{
			return graph.Nodes.Where(n => FbdEditorProperties.Ladder.Get(n) == type);
		}

		public static IEnumerable<GraphicalNode> GetNodes(Graph graph, LadderType type)
		{
			return GetLadder(graph, type).GraphicalNodes;
		}

		#endregion
	}
}
