/*
 * Routes orthogonal connector lines through free space by running an A* search over a graph of
 * horizontal free-space strips. Setting CurrentSchemaLayout calls CreateStateSpaceGraph, which
 * turns each strip into a StateSpaceNode and links strips in adjacent rows whose horizontal ranges
 * overlap. The constructor creates a layout but does not build this graph, so the layout must be
 * assigned before routing. ComputeRouteInCurrentLayout wraps the start and goal strips in
 * SearchNodes, calls the inherited FindPath, and turns the returned chain into corner points. Each
 * SearchNode's cost comes from a heuristic that rebuilds the polyline back to the start and stores
 * it in PointPath, which Paint draws.
 */
namespace RALROVO.AlvoTix.IDE.Gadgets.LineRouting
{
	#region Using directives
	using Northwoods.Go;
	using System;
	using System.Collections;
	using System.Drawing;
	using RALROVO.Diagrams.Wpf.Utilities;
	using System.Drawing.Drawing2D;
	using System.Windows.Forms;
	#endregion 

	/// <summary>
	/// Routing algorithm that owns the strip graph, the heuristic shared by every SearchNode, and
	/// the last rough route found, which Paint uses.
	/// </summary>
	public class PLCLineRoutingAlgorithm2 : 
		AStarAlgorithm,
		ILineRoutingAlgorithm, IVisualizable
	{
		#region public classes
		/// <summary>
		/// Heuristic that scores a partial route by the length of an orthogonal polyline traced
		/// from the goal back through each strip crossing to the start.
		/// </summary>
		public class ManhattanDistanceHeuristic : AStarAlgorithm.IHeuristics
		{
			#region class data
			protected IOrthogonalLayout currentSchemaLayout;
			#endregion //class data

			/// <summary>
			/// Returns whichever of A and B is closer to Query; on a tie it returns A.
			/// </summary>
			protected float GetNearer(float A, float B, float Query)
			{
				float res = A;
				if (Math.Abs(A - Query) > Math.Abs(B - Query))
				{
					res = B;
				}
				return res;
			}

			/// <summary>
			/// Linear blend in which A weights v1 and 1-A weights v2; A = 0.25 with v1 = 0 and v2 =
			/// 8 gives 6.
			/// </summary>
			protected float Interpolate(float A, float v1, float v2)
			{
				return (A*v1 + (1-A)*v2);
			}

			protected float GetManhattanDistance(PointF A, PointF B)
			{
				return Math.Abs(A.X - B.X) + Math.Abs(A.Y - B.Y);
			}
			/// <summary>
			/// A zero estimate makes SearchNode.ComputeCost use the path cost alone as the total
			/// cost, so the search expands nodes in order of cost so far.
			/// </summary>
			public virtual float EstimatedOptimalDistance(AStarAlgorithm.IStateSpaceSearchNode ifrom, AStarAlgorithm.IStateSpaceSearchNode igoal) 
			{
				return 0f;
			}

			/// <summary>
			/// Walks from this node back to the root, moving a point from AbsGoal across each strip
			/// boundary and adding up Manhattan lengths. The polyline is stored in from.PointPath,
			/// running from the goal to the start.
			/// </summary>
			public virtual float ComputeToCost(AStarAlgorithm.IStateSpaceSearchNode ifrom)
			{
				float dist = 1f;

				PLCLineRoutingAlgorithm2.SearchNode from = ifrom as PLCLineRoutingAlgorithm2.SearchNode;
				PLCLineRoutingAlgorithm2.SearchNode pred = (PLCLineRoutingAlgorithm2.SearchNode)from.Predecessor;

				#region Manhattan Distance
				dist = 0;

				PLCLineRoutingAlgorithm2.SearchNode node = from;
				// The point starts at the goal and is moved step by step toward the start.
				PointF pt = from.AbsGoal;
				from.PointPath.Clear();

				while (node != null)
				{
					from.PointPath.Add(pt);
					if (node.HasPredecessor)
					{
						pred = (PLCLineRoutingAlgorithm2.SearchNode)node.Predecessor;

						// Copies of the crossing intervals; the intersection below only narrows
						// the range used for this step.
						Interval1D trn = node.EfectivePredTransition;
						Interval1D predtrn = pred.EfectivePredTransition;

						float intermRange1 = 0;

						// The crossing line is the edge of this node's strip that faces the
						// predecessor strip: its top if the predecessor lies entirely above,
						// otherwise its bottom.
						if (pred.StateNode.Range2.max <= node.StateNode.Range2.min)
						{
							intermRange1 = node.StateNode.Range2.min;
						}
						else
						{
							intermRange1 = node.StateNode.Range2.max;
						}

						// When two consecutive crossings overlap, a straight vertical run can pass
						// both, so the allowed x range shrinks to their common part.
						if ((pred.HasPredecessor)&&(trn.Overlaps(predtrn)))
						{
							trn.Intersect(predtrn);
						}

						// If the current x fits inside the crossing, the step is purely vertical;
						// otherwise the point moves to the nearer end of the crossing.
						if (trn.Contains(pt.X))
						{
							float diff = GetManhattanDistance(pt , new PointF(pt.X, intermRange1));
							dist += diff;
							pt.Y = intermRange1;
						}
						else
						{
							// Example: pt (10,50), crossing [20,40], line y 30: dmax = 30+20 = 50
							// and dmin = 10+20 = 30, so the point moves to (20,30) and adds 30. On
							// a tie the max end is used.
							float dmax = GetManhattanDistance(pt , new PointF(trn.max, intermRange1));
							float dmin = GetManhattanDistance(pt , new PointF(trn.min, intermRange1));

							if (dmax > dmin)
							{
								dist += dmin;
								pt = new PointF(trn.min, intermRange1);
							}
							else
							{
								dist += dmax;
								pt = new PointF(trn.max, intermRange1);
							}
						}
					}
					else
					{
						// The root node closes the path with the Manhattan distance from the start
						// point.
						dist += GetManhattanDistance(node.AbsStart, pt);
					}
					node = node.Predecessor as PLCLineRoutingAlgorithm2.SearchNode;
				}
				// The last entry in PointPath is always the start, so the list runs from goal to
				// start.
				from.PointPath.Add(from.AbsStart);
				#endregion

				return dist;
			}

			public virtual IOrthogonalLayout CurrentSchemaLayout
			{
				get { return currentSchemaLayout; }
				set { currentSchemaLayout = value; }
			}
		}

		/// <summary>
		/// Same polyline trace, but each bend adds a fixed penalty so that routes with fewer
		/// corners score lower.
		/// </summary>
		public class CornerCountingHeuristic : PLCLineRoutingAlgorithm2.ManhattanDistanceHeuristic
		{
			public override float EstimatedOptimalDistance(AStarAlgorithm.IStateSpaceSearchNode ifrom, AStarAlgorithm.IStateSpaceSearchNode igoal) 
			{
				return 0f;
			}

			public override float ComputeToCost(AStarAlgorithm.IStateSpaceSearchNode ifrom)
			{
				float dist = 1f;
				// A bend costs 100 units of length, so one corner outweighs any detour shorter
				// than 100.
				float cornerWeight = 100;

				PLCLineRoutingAlgorithm2.SearchNode from = ifrom as PLCLineRoutingAlgorithm2.SearchNode;
				PLCLineRoutingAlgorithm2.SearchNode pred = (PLCLineRoutingAlgorithm2.SearchNode)from.Predecessor;

				#region Manhattan Distance
				dist = 0;

				PLCLineRoutingAlgorithm2.SearchNode node = from;
				PointF pt = from.AbsGoal;
				from.PointPath.Clear();

				while (node != null)
				{
					from.PointPath.Add(pt);
					if (node.HasPredecessor)
					{
						pred = (PLCLineRoutingAlgorithm2.SearchNode)node.Predecessor;

						Interval1D trn = node.EfectivePredTransition;
						Interval1D predtrn = pred.EfectivePredTransition;

						float cornerCost = 0;
						// Skips ahead over consecutive nodes whose crossings overlap, treating
						// them as one straight run. Because node itself advances, the outer loop
						// continues from the last node in that run. The loop stops before the
						// root, which has no crossing.
						while ((pred.HasPredecessor)&&(trn.Overlaps(predtrn)))
						{
							trn.Intersect(predtrn);
							node = pred;
							pred = (PLCLineRoutingAlgorithm2.SearchNode)node.Predecessor;
							predtrn = pred.EfectivePredTransition;
						}

						float intermRange1 = 0;

						// Unlike the base class, the crossing line is taken from the predecessor
						// strip: its bottom edge if that strip lies above this one, otherwise its
						// top edge.
						if (pred.StateNode.Range2.max <= node.StateNode.Range2.min)
						{
							intermRange1 = pred.StateNode.Range2.max;
						}
						else
						{
							intermRange1 = pred.StateNode.Range2.min;
						}

						// Changing y away from the point's current line counts as a bend.
						if (intermRange1 != pt.Y)
						{   
							cornerCost += cornerWeight;
						}

						// When the x of the point lies outside the crossing, the sideways move
						// adds a second bend on top of any bend from the y change.
						if (trn.Contains(pt.X))
						{
							float diff = GetManhattanDistance(pt , new PointF(pt.X, intermRange1));
							dist += diff;
							pt.Y = intermRange1;
						}
						else
						{
							float dmax = GetManhattanDistance(pt , new PointF(trn.max, intermRange1));
							float dmin = GetManhattanDistance(pt , new PointF(trn.min, intermRange1));

							if (dmax > dmin)
							{
								dist += dmin;
								pt = new PointF(trn.min, intermRange1);
							}
							else
							{
								dist += dmax;
								pt = new PointF(trn.max, intermRange1);
							}

							// This is the penalty for the horizontal shift to the nearer end of
							// the crossing.
							cornerCost += cornerWeight;
						}

						dist += cornerCost;
					}
					else 
					{
						dist += GetManhattanDistance(node.AbsStart, pt);
						PointF stPt = node.AbsStart;

						// A final bend is charged unless the traced point lands exactly on the
						// start.
						if (!((stPt.X == pt.X)&&(stPt.Y == pt.Y)))
							dist += cornerWeight;
					}
					node = node.Predecessor as PLCLineRoutingAlgorithm2.SearchNode;
				}
				from.PointPath.Add(from.AbsStart);
				#endregion

				return dist;
			}
		}

		#region class StateSpaceNodeKey
		/// <summary>
		/// Hashable key made of a grid index and an orientation, with its hash stored ahead of time
		/// and recomputed whenever either part is set.
		/// </summary>
		public class StateSpaceNodeKey
		{
			#region class data
			protected Index2D m_index;
			protected OrthoOrientation m_orient;
			protected int m_hashcode;
			#endregion

			#region class properties
			public Index2D Index
			{
				get { return m_index; }
				set 
				{
					m_index = value;
					ComputeHashCode();
				}
			}
			public OrthoOrientation Orient
			{
				get { return m_orient; }
				set
				{
					m_orient = value;
					ComputeHashCode();
				}
			}
			#endregion
			#region constructors
			public StateSpaceNodeKey(StateSpaceNode node)
			{
				m_index = node.Index;
				m_orient = node.Orient;
				ComputeHashCode();
			}

			public StateSpaceNodeKey(Index2D index, OrthoOrientation orientation)
			{
				m_index = index;
				m_orient = orientation;
				ComputeHashCode();
			}

			public StateSpaceNodeKey()
			{
				m_index = Index2D.Empty;
				m_orient = OrthoOrientation.HORIZONTAL;
				ComputeHashCode();
			}
			#endregion
			#region class methods
			protected void ComputeHashCode()
			{
				// The index hash is offset by a constant and then shifted left by the
				// orientation's enum value, so the same index gives different hashes for different
				// orientations. Overflow wraps in the default unchecked context.
				int indexMult = m_index.GetHashCode()  + 0x70A0A0A0;
				int orient = (int)m_orient;
				m_hashcode = (indexMult) << orient;
			}
			#endregion
			
			#region overriden object methods
			public override bool Equals(object obj)
			{
				bool res = false;

				// Comparing the stored hashes first is a quick filter; matching hashes are then
				// checked field by field, because shifted hashes can collide.
				if (obj.GetHashCode() == GetHashCode())
				{
					StateSpaceNodeKey ssnk = obj as StateSpaceNodeKey;
					
					if ((ssnk.m_index.Equals(m_index))&&(ssnk.m_orient == m_orient))
					{
						res = true;
					}
					
				}

				return res;
			}
			public override int GetHashCode()
			{
				return m_hashcode;
			}
			#endregion
		}
		#endregion

		#region class StateSpaceNode
		/// <summary>
		/// One free strip of the layout. For HORIZONTAL strips, Range1 is the x extent and Range2
		/// the y extent, as Paint shows. Neighbors and Transitions are parallel arrays.
		/// </summary>
		public class StateSpaceNode
		{
			#region class data
			private StateSpaceNode[] m_neighbors;
			/// <summary>
			/// Transitions[k] is the x range shared with Neighbors[k], the only span where a
			/// vertical line can pass between the two strips.
			/// </summary>
			private Interval1D[] m_transitions;
			private int m_hashcode;
			private Index2D m_index;
			private GridSpaceState m_spaceType;
			private OrthoOrientation m_orient;
			private bool m_start;
			private bool m_end;
			/// <summary>
			/// Public fields filled directly by CreateStateSpaceGraph after construction.
			/// </summary>
			public Interval1D Range1;
			public Interval1D Range2;
			#endregion

			#region properties
			public GridSpaceState SpaceType
			{
				get { return m_spaceType; }
				set { m_spaceType = value; }
			}

			public OrthoOrientation Orient
			{
				get { return m_orient; }
				set { m_orient = value; UpdateHashCode();}
			}
			public Index2D Index
			{
				get { return m_index; }
				set 
				{
					m_index = value;
					UpdateHashCode();
				}
			}

			public StateSpaceNode[] Neighbors
			{
				get { return m_neighbors; }
				set { m_neighbors = value; }
			}

			public Interval1D[] Transitions
			{
				get { return m_transitions; }
				set { m_transitions = value; }
			}

			public bool Start
			{
				get { return m_start; }
				set { m_start = value;}
			}

			public bool End
			{
				get { return m_end; }
				set { m_end = value;}
			}
			#endregion

			#region class methods
			protected void UpdateHashCode()
			{
				int indexMult = m_index.GetHashCode() + 0x70A0A0A0;
				int orient = (int)m_orient;
				m_hashcode = (indexMult) << orient;
			}
			#endregion
			#region class constructor
			public StateSpaceNode(Index2D ind, OrthoOrientation orient)
			{
				Index = ind;
				Orient = orient;
			}
			public StateSpaceNode(Index2D index, 
				GridSpaceState state, 
				OrthoOrientation orient,
				Interval1D range1, Interval1D range2)
			{
				Index = index;
				SpaceType = state;
				Orient = orient;
				Range1 = range1;
				Range2 = range2;
			}
			#endregion

			public override int GetHashCode()
			{
				return m_hashcode;
			}
			public override bool Equals(object obj)
			{
				bool res = false;
				StateSpaceNode node = obj as StateSpaceNode;
				res = (node.Index.i == this.Index.i)&&(node.Index.j == this.Index.j)&&(node.Orient == this.Orient);
				return res;
			}

			/// <summary>
			/// Looks up the neighbor by reference equality and returns its shared range, or
			/// Interval1D.Empty when the node is not a neighbor.
			/// </summary>
			public Interval1D GetTransition(StateSpaceNode neighbour)
			{
				Interval1D res = Interval1D.Empty;
				for (int i = 0;i<m_neighbors.Length;i++)
				{
					if (m_neighbors[i] == neighbour)
					{
						res = m_transitions[i];
						break;
					}
				}
				return res;
			}
		}
		#endregion

		#region class SearchNode
		/// <summary>
		/// A search-tree node: one strip together with the chain of predecessors that reached it,
		/// plus the costs the A* base class sorts on.
		/// </summary>
		public class SearchNode : IStateSpaceSearchNode
		{
			#region class data
			private AStarAlgorithm.IHeuristics heuristic;
			private PLCLineRoutingAlgorithm2.StateSpaceNode stateNode;
			private float cost;
			private float toCost;
			private int step;
			private SearchNode predecessor;
			private PointF absGoal;
			private PointF absStart;
			private Interval1D predTransition;
			private Interval1D efectivePredTransition;
			private SearchNode lastNonDirectNode;
			private PointF transitionPoint;
			/// <summary>
			/// Goal-to-start polyline written by the heuristic on each cost computation and read by
			/// Paint.
			/// </summary>
			private IList pointpath = new ArrayList();

			#endregion

			#region constructor
			public SearchNode(
				StateSpaceNode st, 
				AStarAlgorithm.IHeuristics heur,
				PointF absoluteGoal,
				PointF absoluteStart)
			{
				this.StateNode = st;
				this.Heuristic = heur;
				this.absGoal = absoluteGoal;
				absStart = absoluteStart;
				PredTransition = Interval1D.Empty;
				transitionPoint = absoluteStart;
			}
			#endregion

			#region class properties
			public IList PointPath
			{
				get { return pointpath; }
				set { pointpath = value; }
			}

			public PointF TransitionPoint
			{
				get { return transitionPoint; }
				set { transitionPoint = value; }
			}

			public float ToCost
			{
				get { return toCost; }
				set { toCost = value; }
			}

			public Index2D Index
			{
				get { return this.StateNode.Index; }
			}
			public OrthoOrientation Orient
			{
				get { return StateNode.Orient; }
			}
			public GridSpaceState SpaceType
			{
				get { return StateNode.SpaceType; }
			}
			public AStarAlgorithm.IHeuristics Heuristic
			{
				get { return heuristic; }
				set { heuristic = value; }
			}
			public StateSpaceNode StateNode
			{
				get { return stateNode; }
				set { stateNode = value; }
			}

			public SearchNode LastNonDirectNode
			{
				get { return lastNonDirectNode; }
			}

			public PointF AbsGoal
			{
				get { return absGoal; }
				set { absGoal = value; }
			}

			public PointF AbsStart
			{
				get { return absStart; }
				set { absStart = value; }
			}

			/// <summary>
			/// Besides storing the raw crossing, the setter works out the effective crossing. When
			/// this crossing overlaps the predecessor's effective one, the two intersect and
			/// lastNonDirectNode is inherited, so a straight run keeps one anchor. Otherwise it
			/// tries the predecessor's raw crossing. The predecessor must already be set, since the
			/// setter reads it.
			/// </summary>
			public Interval1D PredTransition
			{
				get { return predTransition; }
				set 
				{ 
					predTransition = value;	
					// For a root node, lastNonDirectNode is the node itself and the effective
					// crossing is empty.
					lastNonDirectNode = this;
					if (HasPredecessor)
					{
						efectivePredTransition = PredTransition;
						SearchNode pr = predecessor;
						lastNonDirectNode = pr;
						// Example: a crossing of [0,20] after an effective crossing of [10,30]
						// becomes [10,20].
						if (predTransition.Overlaps(pr.EfectivePredTransition))
						{
							efectivePredTransition.Intersect(pr.EfectivePredTransition);
							lastNonDirectNode = pr.lastNonDirectNode;
						}
						else if (predTransition.Overlaps(pr.PredTransition))
						{
							efectivePredTransition.Intersect(pr.PredTransition);
						}
					}
					else
					{
						efectivePredTransition = Interval1D.Empty;
					}
				}
			}

			public Interval1D EfectivePredTransition
			{
				get { return efectivePredTransition; }
			}

			#region IStateSpaceSearchNode Members icomparable and icloneable
			public override float Cost
			{
				get { return cost; }
			}

			public override int Step
			{
				get
				{
					return step;
				}
				set
				{
					step = value;
				}
			}

			public override bool HasPredecessor
			{
				get
				{
					return (predecessor != null);
				}
			}

			public override IStateSpaceSearchNode Predecessor
			{
				get
				{
					return predecessor;
				}
			}

			/// <summary>
			/// Only free strips can be entered, except the strips flagged as start or end.
			/// </summary>
			public override bool IsValidState
			{
				get
				{
					return (SpaceType == GridSpaceState.EMPTY)||(stateNode.Start || stateNode.End);
				}
			}
			/// <summary>
			/// For a root node, the cost so far is zero. Every other node asks the heuristic to
			/// re-trace its whole chain, so each computation takes time in proportion to path
			/// depth.
			/// </summary>
			public override void ComputeCost(IStateSpaceSearchNode goal)
			{
				if (HasPredecessor)
				{
					toCost = Heuristic.ComputeToCost(this);
					cost = Heuristic.EstimatedOptimalDistance(this, goal as SearchNode) + ToCost;
				}
				else
				{
					toCost = 0;
					cost = Heuristic.EstimatedOptimalDistance(this, goal as SearchNode);
				}
			}

			/// <summary>
			/// Fills the buffer from firstFreeIndex with one node per neighbor strip and reuses any
			/// SearchNode already in a slot instead of allocating. Invalid successors and the strip
			/// just left do not advance ffi, so the next neighbor overwrites their slot. Count is
			/// the number of slots accepted.
			/// </summary>
			public override bool GetSuccessors(IStateSpaceSearchNode[] buffer, int firstFreeIndex, out int count)
			{
				bool res = false;
				count = 0;
				// The check is strict: enough room for every neighbor is required, otherwise the
				// method returns false with count 0.
				if (firstFreeIndex + stateNode.Transitions.Length < buffer.Length)
				{
					int ffi = firstFreeIndex;
					for (int k = 0; k <  stateNode.Transitions.Length; k++)
					{
						// A slot holding a node from an earlier expansion has its strip, endpoints
						// and heuristic overwritten.
						SearchNode nd = buffer[ffi] as PLCLineRoutingAlgorithm2.SearchNode;
						if (nd == null)
						{
							buffer[ffi] = new PLCLineRoutingAlgorithm2.SearchNode(stateNode.Neighbors[k], Heuristic,absGoal, absStart);
							nd = (PLCLineRoutingAlgorithm2.SearchNode)buffer[ffi];
						}
						else
						{
							nd.StateNode = StateNode.Neighbors[k];
							nd.AbsGoal = absGoal;
							nd.AbsStart = AbsStart;
							nd.Heuristic = Heuristic;
						}
						// Going straight back to the strip just left is not allowed.
						if ((predecessor == null) || (!(nd.Equals(predecessor))))
						{
							if (nd.IsValidState)
							{
								// The predecessor is set before PredTransition because that setter
								// reads the predecessor chain.
								nd.predecessor = this;
								nd.PredTransition = stateNode.Transitions[k];
								ffi ++;
							}
						}
					}
					count = ffi - firstFreeIndex;
					res = true;
				}
				return res;
			}

			public override bool IsSameState(IStateSpaceSearchNode goal)
			{
				return Equals(goal);
			}

			public override object Clone()
			{
				throw new NotSupportedException();
			}
			#endregion //IStateSpaceSearchNode Members


			#endregion

			#region class methods
			#region object overrides

			/// <summary>
			/// Identity follows the strip alone, so the search treats two paths to the same strip
			/// as the same state.
			/// </summary>
			public override int GetHashCode()
			{
				return stateNode.GetHashCode();
			}
			public override bool Equals(object obj)
			{
				
				SearchNode node = obj as SearchNode;
				return node.stateNode.Equals(this.stateNode);
				
			}

			/// <summary>
			/// Orders by cost, then by index i, then j, then orientation, so two nodes compare
			/// equal only when all of these match.
			/// </summary>
			public override int CompareTo(object obj)
			{
				int res = -1;
				SearchNode node = (SearchNode)obj;
				if (Cost<node.Cost)
				{
					res = -1;
				}
				else if (Cost>node.Cost)
				{
					res = 1;
				}
				else if (node.Index.i < Index.i)
				{
					res = 1;
				}
				else if (node.Index.i > Index.i)
				{
					res = -1;
				}
				else if (node.Index.j < Index.j)
				{
					res = 1;
				}
				else if (node.Index.j > Index.j)
				{
					res = -1;
				}
				else if (node.Orient > Orient)
				{
					res = -1;
				}
				else if (node.Orient < Orient)
				{
					res = 1;
				}
				else
				{
					res = 0;
				}
				return res;
			}
			#endregion

			#endregion
		}
		#endregion
		#endregion

		#region class data
		/// <summary>
		/// Node chain returned by FindPath; the last element is the goal end and is walked back
		/// through its predecessors.
		/// </summary>
		public IList roughRoute;

		/// <summary>
		/// Maps an Index2D to its StateSpaceNode; lookups use new Index2D values, so they depend on
		/// Index2D value equality.
		/// </summary>
		protected Hashtable states = new Hashtable();

		protected IOrthogonalLayout grid;
		protected AStarAlgorithm.IHeuristics heuristic;

		/// <summary>
		/// Distance the route steps out from each endpoint along its given direction before the
		/// search starts.
		/// </summary>
		protected float m_gridSize;
		protected bool m_drawStates;

		#region evenimente
		public event EventHandler Changed;
		#endregion

		#endregion class data

		#region class properties
		public AStarAlgorithm.IHeuristics Heuristic
		{
			get { return heuristic;}
			set { heuristic = value; }
		}
		public bool DrawStates
		{
			get { return m_drawStates; }
			set { m_drawStates = value;}
		}
		public RectangleF Bounds
		{
			get { return grid.BoundaryRect; }
		}
		#endregion class properties

		#region class constructors
		/// <summary>
		/// With no heuristic given, the corner-counting one is used; either way it receives the
		/// layout created here.
		/// </summary>
		public PLCLineRoutingAlgorithm2(RectangleF bounds, float gridSize, AStarAlgorithm.IHeuristics h)
		{
			grid = new PLCSchemaLayoutImpl2(bounds);
			if (h == null)
			{
				heuristic = new CornerCountingHeuristic();
			}
			else
			{
				heuristic = h;
			}
			heuristic.CurrentSchemaLayout = grid;
			m_gridSize = gridSize;
		}
		#endregion class constructors

		#region IVisualizable implementation
		/// <summary>
		/// Fills each strip of the last route in opaque red, clipped to the layout bounds, then
		/// draws the second-to-last node's traced polyline in yellow.
		/// </summary>
		public virtual void Paint(Graphics g)
		{
			if (DrawStates)
			{
				SizeF sizePt = new SizeF(2, 2);

				float alphaStep = 255f/overallSteps;

				float alpha = 0;
				if (roughRoute != null)
				{
					RectangleF currRect;

					foreach (SearchNode nd in roughRoute)
					{
						alpha = 255;

						currRect = RectangleF.Empty;
						switch (nd.Orient)
						{
							case OrthoOrientation.HORIZONTAL:
								currRect = new RectangleF(nd.StateNode.Range1.min,nd.StateNode.Range2.min,
									nd.StateNode.Range1.Length, nd.StateNode.Range2.Length);
								break;

							case OrthoOrientation.VERTICAL:
								currRect = new RectangleF(nd.StateNode.Range2.min,nd.StateNode.Range1.min,
									nd.StateNode.Range2.Length, nd.StateNode.Range1.Length);
								break;
						}
						// For VERTICAL nodes, the ranges are swapped so that Range2 becomes the x
						// extent.
						currRect = RectangleF.Intersect(currRect, CurrentSchemaLayout.BoundaryRect);
						g.FillRectangle(new SolidBrush(Color.FromArgb((int)alpha, Color.Red)), currRect);
					}

					// The polyline is drawn only when the route has more than two nodes; the first
					// segment drawn joins the first point to itself.
					if (roughRoute.Count > 2)
					{
						using (Pen p = new Pen(Color.Yellow, 3))
						{
							PointF ptPrev = (PointF)(roughRoute[roughRoute.Count - 2] as SearchNode).PointPath[0]; 
							foreach(PointF pt in (roughRoute[roughRoute.Count - 2] as SearchNode).PointPath)
							{
								g.DrawLine(p, pt, ptPrev);
								ptPrev = pt;
							}
						}
					}
						
				}
			}
		}
		#endregion IVisualizable implementation

		/// <summary>
		/// Passes null as the event arguments.
		/// </summary>
		public void RaiseChanged()
		{
			if (Changed != null)
			{
				Changed(this, null);
			}
		}

		/// <summary>
		/// Rebuilds states from the layout's horizontal continuous spaces. Row i, entry j becomes
		/// Index2D(i,j). Strips in adjacent rows whose x ranges overlap are linked in both
		/// directions, with the overlap as the crossing.
		/// </summary>
		protected virtual void CreateStateSpaceGraph()
		{
			states.Clear();
			Hashtable nodes = new Hashtable();
			int i = 0;
			int j = 0;

			// Only horizontal strips are built, which is why routing always looks up start and
			// goal with HORIZONTAL.
			IList m_spaceGridH = grid.GetContinuousSpacesGrid(OrthoOrientation.HORIZONTAL);
			for (i = 0; i < m_spaceGridH.Count; i++)
			{
				IList row = m_spaceGridH[i] as IList;
				for (j = 0; j < row.Count; j++)
				{
					Interval2D interv = (Interval2D)row[j];
					Index2D currIndex = new Index2D(i,j);
					StateSpaceNode node = new StateSpaceNode(currIndex , OrthoOrientation.HORIZONTAL);
					node.Range1 = interv.interval_1;
					node.Range2 = interv.interval_2;
					node.SpaceType = grid.GetContinuousSpaceType(currIndex, OrthoOrientation.HORIZONTAL);
					states.Add(currIndex , node);
					nodes.Add(node , new ArrayList());
				}
			}

			
			// Sweeps each pair of adjacent rows. This assumes both rows hold disjoint intervals
			// sorted by x, so the scan of the next row can resume near where the previous overlap
			// run ended.
			for (i = 0; i < m_spaceGridH.Count - 1; i++)
			{
				IList currRow = m_spaceGridH[i] as IList;
				IList nextRow = m_spaceGridH[i+1] as IList;
				int collisionCnt = 0;
				for (j = 0; j < currRow.Count; j++)
				{
					Interval1D currEntry = ((Interval2D)currRow[j]).interval_1;

					bool inIntersection = false;
					// Example: current row [0,10],[20,30], next row [0,5],[8,22],[25,40]. [0,10]
					// links to a=0 and a=1 and stops at a=2 with collisionCnt 1. [20,30] then
					// starts at a=1 and links to a=1 with [20,22] and to a=2 with [25,30].
					for (int a = collisionCnt; a< nextRow.Count; a++)
					{
						Interval1D compEntry = ((Interval2D)nextRow[a]).interval_1;
						if (compEntry.Overlaps(currEntry))
						{
							// The overlap is from the larger minimum to the smaller maximum.
							float intrvl_range_min;
							float intrvl_range_max;
							if (compEntry.min > currEntry.min)
							{
								intrvl_range_min = compEntry.min;
							}
							else
							{
								intrvl_range_min = currEntry.min;
							}
				
							if (compEntry.max < currEntry.max)
							{
								intrvl_range_max = compEntry.max;
							}
							else
							{
								intrvl_range_max = currEntry.max;
							}
							// Both strips get the link, so the graph is undirected.
							IList currLinks = (IList)nodes[states[new Index2D(i,j)]];
							IList nextLinks = (IList)nodes[states[new Index2D(i+1,a)]];

							currLinks.Add(new DictionaryEntry(new Index2D(i+1,a), new Interval1D(intrvl_range_min, intrvl_range_max)));
							nextLinks.Add(new DictionaryEntry(new Index2D(i,j), new Interval1D(intrvl_range_min, intrvl_range_max)));
							inIntersection = true;
						}
						else if (inIntersection)
						{
							// Resumes at the last overlapping entry, because the next current
							// interval may still overlap it.
							collisionCnt = a - 1;
							break;
						}
					}
					
				}
			}
			// Turns each node's link list into the parallel Neighbors and Transitions arrays.
			foreach(StateSpaceNode nd in nodes.Keys)
			{
				IList cntns= (IList)nodes[nd];
				Interval1D[] trans = new Interval1D[cntns.Count];
				StateSpaceNode[] neigh = new StateSpaceNode[cntns.Count];
				int cnt = 0;
				foreach(DictionaryEntry entry in cntns)
				{
					StateSpaceNode stn = (StateSpaceNode)states[(Index2D)entry.Key];
					trans[cnt] = (Interval1D)entry.Value;
					neigh[cnt] = stn;
					cnt ++;
				}
				nd.Transitions = trans;
				nd.Neighbors = neigh;
			}
		}

		public virtual PointF[] ComputeRouteInCurrentLayout(OrthoDirection toDir, IObstacle[] from, PointF to)
		{
			return null;

		}

		/// <summary>
		/// Routes from ofrom to oto. Each endpoint is pushed one grid step out in its direction;
		/// the strips are searched and the result is returned as points from ofrom to oto. Returns
		/// null if either pushed point is in filled space or no path is found.
		/// </summary>
		public virtual PointF[] ComputeRouteInCurrentLayout(OrthoDirection fromDir, OrthoDirection toDir, PointF ofrom, PointF oto)
		{
			OrthoOrientation inOut = OrthoOrientation.HORIZONTAL;
			OrthoOrientation outIn = OrthoOrientation.HORIZONTAL;
		
			PointF[] coords = null;

			PointF start = PointF.Empty;
			PointF goal = PointF.Empty;
			
			// Indexed as east, south, west, north; +y points down, since south adds to Y.
			SizeF[] dirSize = 
				{
					new SizeF(m_gridSize, 0),
					new SizeF(0, m_gridSize),
					new SizeF(-m_gridSize, 0),
					new SizeF(0, -m_gridSize)
				};

			#region pointspec
			// Example: ofrom (0,0) leaving EAST with grid size 10 gives start (10,0). NORTH or
			// SOUTH also marks the point as vertical for the filled-space test.
			switch (fromDir)
			{
				case OrthoDirection.EAST:
					start = PointF.Add(ofrom, dirSize[0]);
					break;

				case OrthoDirection.WEST:
					start = PointF.Add(ofrom, dirSize[2]);
					break;

				case OrthoDirection.SOUTH:
					start = PointF.Add(ofrom, dirSize[1]);
					inOut = OrthoOrientation.VERTICAL;
					break;

				case OrthoDirection.NORTH:
					start = PointF.Add(ofrom, dirSize[3]);
					inOut = OrthoOrientation.VERTICAL;
					break;

				case OrthoDirection.NO_DIR_SPEC:
					start = ofrom;
					break;
			}
			
			switch (toDir)
			{
				case OrthoDirection.EAST:
					goal = PointF.Add(oto, dirSize[0]);
					break;

				case OrthoDirection.WEST:
					goal = PointF.Add(oto, dirSize[2]);
					break;

				case OrthoDirection.SOUTH:
					goal = PointF.Add(oto, dirSize[1]);
					outIn = OrthoOrientation.VERTICAL;
					break;

				case OrthoDirection.NORTH:
					goal = PointF.Add(oto, dirSize[3]);
					outIn = OrthoOrientation.VERTICAL;
					break;

				case OrthoDirection.NO_DIR_SPEC:
					goal = oto;
					break;
			}
			#endregion

			// Changed is raised only when both endpoints are free, whether or not a path is then
			// found.
			if (!grid.IsInFilledSpace(start, inOut) && !grid.IsInFilledSpace(goal, outIn))
			{
				Index2D startIndex = grid.GetContinuousSpaceIndex(start, OrthoOrientation.HORIZONTAL);
				Index2D goalIndex = grid.GetContinuousSpaceIndex(goal, OrthoOrientation.HORIZONTAL);
				
				StateSpaceNode stst = (StateSpaceNode)states[startIndex];
				StateSpaceNode enst = (StateSpaceNode)states[goalIndex];


				SearchNode ssf = new SearchNode(stst, this.Heuristic, goal, start);
				SearchNode sst = new SearchNode(enst, this.Heuristic, goal, start);
				// The goal node carries the same endpoints, and 5000 is passed to FindPath.
				roughRoute = FindPath(ssf, sst, 5000);

				ArrayList pts = null;

				if (roughRoute != null)
				{
					pts = new ArrayList();
					// Rebuilds the corner points from goal to start in the same way the heuristic
					// traces its polyline.
					SearchNode node = (SearchNode)roughRoute[roughRoute.Count - 1];
					PointF prevPt = goal;
					while (node != null)
					{
						pts.Add(prevPt);
						if (node.HasPredecessor)
						{
							SearchNode nextNode = (SearchNode)node.Predecessor;
							Interval1D trans = node.EfectivePredTransition;
							Interval1D nextTrans = nextNode.EfectivePredTransition;
							PointF newPt = PointF.Empty;
							float y = 0;

							// The crossing line is the predecessor strip's edge facing this strip:
							// its bottom edge if it lies above, otherwise its top edge.
							if (nextNode.StateNode.Range2.max <= node.StateNode.Range2.min)
							{
								y= nextNode.StateNode.Range2.max;
							}
							else
							{
								y = nextNode.StateNode.Range2.min;
							}
							if (trans.Contains(prevPt.X))
							{
								newPt.Y = y;
								newPt.X = prevPt.X;
							}
							else
							{
								float dmax = VectorMath.GetManhattanDistance(
									prevPt , new PointF(trans.max, y));
								float dmin = VectorMath.GetManhattanDistance(
									prevPt , new PointF(trans.min, y));

								// Example: prevPt (50,80), crossing [10,30], y 40: dmax 60 and
								// dmin 80, so newPt is (30,40) and the corner (30,80) is added
								// below.
								if (dmax > dmin)
								{
									newPt = new PointF(trans.min, y);
								}
								else
								{
									newPt = new PointF(trans.max, y);
								}
									
							}

							// A diagonal step is split into a horizontal leg followed by a
							// vertical leg by inserting the corner between them.
							if ((newPt.X != prevPt.X) && (newPt.Y != prevPt.Y))
							{
								pts.Add(new PointF(newPt.X, prevPt.Y));
							}

							prevPt = newPt;
						}
						else 
						{
							// The last leg to the start gets a corner at the start's x when the
							// points differ.
							if ((start.X != prevPt.X) || (start.Y != prevPt.Y))
							{
								pts.Add(new PointF(start.X, prevPt.Y));
							}
							
						}
						node = node.Predecessor as SearchNode;
						
					}
					// The list runs goal to start; appending start and ofrom, putting oto in
					// front, and reversing gives ofrom, start, corners, goal, oto.
					pts.Add(start);
					pts.Add(ofrom);
					pts.Insert(0, oto);
					pts.Reverse();
					coords = new PointF[pts.Count];
					pts.CopyTo(coords);
				}

				RaiseChanged();
			}

			return coords;
		}


		#region interface ILineRoutingAlgorithm
		/// <summary>
		/// Assigning a layout rebuilds the whole state graph; the heuristic keeps the layout it was
		/// given earlier.
		/// </summary>
		public IOrthogonalLayout CurrentSchemaLayout
		{
			get { return grid; }
			set 
			{
				grid = value;
				CreateStateSpaceGraph();
			}
		}
		#endregion interface ILineRoutingAlgorithm
	}
}
