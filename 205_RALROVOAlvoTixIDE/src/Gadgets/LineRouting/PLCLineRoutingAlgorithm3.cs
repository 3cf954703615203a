/*
 * Supplies four interchangeable A* cost models for orthogonal line routing, along with the routing
 * algorithm that uses them. The algorithm splits the grid's free space into horizontal and
 * vertical corridor states and links each vertical corridor to the horizontal corridors it
 * crosses. It then searches that graph from the corridor next to the start point to the corridor
 * next to the goal point, and turns the resulting chain into a polyline of corner points. Each
 * heuristic prices a search node by corners, by the distance between consecutive corridors and, in
 * one model, by filled corridors crossed. CreateStateSpaceGraph must run before routing, because
 * the heuristics read the Neighbors arrays it fills.
 */
using System;
using System.Collections;
using System.Drawing;
using RALROVO.Diagrams.Wpf.Utilities;
using System.Windows.Forms;

namespace RALROVO.AlvoTix.IDE.Gadgets.LineRouting
{
    /// <summary>
    /// Summary description for PLCLineRoutingAlgorithm3.
    /// </summary>
    public class PLCLineRoutingAlgorithm3 : PLCLineRoutingAlgorithm2
    {
        #region Nested type: CCManhattanCrossPenaltyHeuristic

        /// <summary>
        /// Cost model that charges heavily for corners, lightly for distance, and adds a penalty
        /// for each FILLED neighbouring corridor a segment passes over; EstimatedOptimalDistance
        /// and ComputeToCost both read the three penalty fields below.
        /// </summary>
        public class CCManhattanCrossPenaltyHeuristic : AStarAlgorithm.IHeuristics
        {
            #region Nested type: CCManhattanCrossPenaltyHeuristic

            protected IOrthogonalLayout currentSchemaLayout;
            /// <summary>
            /// These initial values are only defaults: every call to EstimatedOptimalDistance or
            /// ComputeToCost resets the three fields to 1000, 0.1 and 100 before using them.
            /// </summary>
            private float CornerPenalty = 1e+002f;
            private float DistanceMult = 0.1f;
            private float LineCrossPenalty = 1e+001f;

            #endregion

            #region CCManhattanCrossPenaltyHeuristic Members

            /// <summary>
            /// Counts the FILLED neighbours of node whose cross range (Range2) overlaps the shorter
            /// of the two spans that join nodeA's and nodeB's cross ranges, so a result of 0 means
            /// no filled corridor lies in between.
            /// </summary>
            protected static int GetFilledStatesBetween(StateSpaceNode node, StateSpaceNode nodeA, StateSpaceNode nodeB)
            {
                int count = 0;

                // The first span joins the near edges (A.max to B.min) and the second joins the
                // far edges (A.min to B.max); a span built backwards reports empty and is swapped
                // so its ends come out in order.
                Interval1D checkRange = new Interval1D(nodeA.Range2.max,nodeB.Range2.min);
                Interval1D checkRange2 = new Interval1D(nodeA.Range2.min,nodeB.Range2.max);
                if( checkRange.IsEmpty )checkRange.Swap();
                if( checkRange2.IsEmpty )checkRange2.Swap();
                // Keeping the shorter span counts only the obstacles the line must cross for
                // certain, not those reached by going around the far side.
                Interval1D smallRange = checkRange.Length > checkRange2.Length ? checkRange2 : checkRange;

                // Neighbors is filled by CreateStateSpaceGraph, so this count is only meaningful
                // after the graph has been built.
                foreach( StateSpaceNode n in node.Neighbors )
                {
                    if( n.SpaceType == GridSpaceState.FILLED )
                    {
                        if( n.Range2.Overlaps(smallRange) ) count++;
                    }
                }

                return count;
            }


            /// <summary>
            /// Works like the overload above, except that one end is a point rather than a
            /// corridor, as at the route's start or goal.
            /// </summary>
            protected static int GetFilledStatesBetween(StateSpaceNode node, PointF nodeA, StateSpaceNode nodeB)
            {
                int count = 0;
                // The point's coordinate is taken on the axis that runs across nodeB: Y for a
                // horizontal corridor and X for a vertical one. This makes it comparable with
                // nodeB.Range2.
                float aCoord = nodeB.Orient == OrthoOrientation.HORIZONTAL ? nodeA.Y : nodeA.X;

                Interval1D checkRange = new Interval1D(aCoord, nodeB.Range2.min);
                Interval1D checkRange2 = new Interval1D(aCoord, nodeB.Range2.max);
                if( checkRange.IsEmpty )checkRange.Swap();
                if( checkRange2.IsEmpty )checkRange2.Swap();
                // Of the spans from the point to either edge of nodeB, the shorter one is used.
                // For example, with a point at 10 and nodeB.Range2 of 30 to 50, the span runs from
                // 10 to 30.
                Interval1D smallRange = checkRange.Length > checkRange2.Length ? checkRange2 : checkRange;

                foreach( StateSpaceNode n in node.Neighbors )
                {
                    if( n.SpaceType == GridSpaceState.FILLED )
                    {
                        if( n.Range2.Overlaps(smallRange) ) count++;
                    }
                }

                return count;
            }

            /// <summary>
            /// Counts the FILLED neighbours of node whose cross range overlaps the single span
            /// between two points.
            /// </summary>
            protected static int GetFilledStatesBetween(StateSpaceNode node, PointF nodeA, PointF nodeB)
            {
                int count = 0;
                // Both coordinates are taken along node's own direction, X for horizontal and Y
                // for vertical, because that is the axis the line travels inside node.
                float aCoord = node.Orient == OrthoOrientation.HORIZONTAL ? nodeA.X : nodeA.Y;
                float bCoord = node.Orient == OrthoOrientation.HORIZONTAL ? nodeB.X : nodeB.Y;

                Interval1D checkRange = new Interval1D(aCoord, bCoord);
                if( checkRange.IsEmpty )checkRange.Swap();

                foreach( StateSpaceNode n in node.Neighbors )
                {
                    if( n.SpaceType == GridSpaceState.FILLED )
                    {
                        if( n.Range2.Overlaps(checkRange) ) count++;
                    }
                }

                return count;
            }


            /// <summary>
            /// Estimates the remaining cost as a number of corners times CornerPenalty. If the two
            /// corridors cross, it also adds LineCrossPenalty for each filled corridor lying
            /// between them.
            /// </summary>
            public virtual float EstimatedOptimalDistance(AStarAlgorithm.IStateSpaceSearchNode ifrom,
                                                          AStarAlgorithm.IStateSpaceSearchNode igoal)
            {
                CornerPenalty = 1000f;
                DistanceMult = 0.1f;
                LineCrossPenalty = 100f;

                // Starts from a worst case of three corners, which is 3000 at the penalty set
                // above.
                float dist = CornerPenalty + CornerPenalty + CornerPenalty;

                SearchNode from = ifrom as SearchNode;
                SearchNode goal = igoal as SearchNode;

                PointF vgoal = goal.AbsGoal;

                bool invlineCross = false;


                Rectangle R = Rectangle.Empty;
                // Corridors with the same orientation need one corner fewer, which leaves 2000.
                if( from.Orient == goal.Orient )
                {
                    //Same orientation --> save a corner count
                    dist -= CornerPenalty;
                }
                else
                {
                    // Range1 runs along a corridor and Range2 across it, so these two overlaps
                    // mean the perpendicular corridors actually intersect. Reaching the goal then
                    // takes a single turn, and two corners are removed, which leaves 1000.
                    if( from.StateNode.Range1.Overlaps(goal.StateNode.Range2) &&
                        from.StateNode.Range2.Overlaps(goal.StateNode.Range1) )
                    {
                        invlineCross = true;
                        dist -= CornerPenalty;
                        dist -= CornerPenalty; //An additional corner more
                    }
                }
                // Both cases are empty, so the result does not depend on from.Orient apart from
                // the tests above.
                switch( from.Orient )
                {
                    case OrthoOrientation.HORIZONTAL:
                        break;
                    case OrthoOrientation.VERTICAL:
                        break;
                }

                // The filled-corridor counts are added only when the corridors intersect. In every
                // other case the estimate is purely a count of corners.
                if( invlineCross )
                {
                    //The optimal heuristic should know not to move through the verticle
                    //line crossing area so these parts of the distance computation is
                    //unnecessary, however with the current heuristic being slightly under
                    //the optimal value this computation should (I think) be correct
                    if( from.HasPredecessor )
                    {
                        // With a predecessor, the span measured inside from runs between the goal
                        // corridor and the corridor the line entered from.
                        SearchNode pred = (SearchNode) from.Predecessor;
                        dist += GetFilledStatesBetween(from.StateNode, goal.StateNode, pred.StateNode)*
                                LineCrossPenalty;
                    }
                    else
                    {
                        dist += GetFilledStatesBetween(from.StateNode, from.AbsStart, goal.StateNode)*LineCrossPenalty;
                    }
                    // The goal corridor is charged for the obstacles between the goal point and
                    // from, so obstacles at both ends are priced.
                    dist += GetFilledStatesBetween(goal.StateNode, vgoal, from.StateNode)*LineCrossPenalty;
                }

                return dist;
            }


            /// <summary>
            /// Computes the cost so far by walking the entire predecessor chain from scratch; no
            /// stored ToCost is reused. Each link adds a corner, the gap between consecutive
            /// corridors and the filled corridors crossed.
            /// </summary>
            public virtual float ComputeToCost(AStarAlgorithm.IStateSpaceSearchNode ifrom)
            {
                CornerPenalty = 1000f;
                DistanceMult = 0.1f;
                LineCrossPenalty = 100f;

                float toCost = 0.0f;
                SearchNode from = ifrom as SearchNode;
                SearchNode par = (SearchNode) from.Predecessor;
                SearchNode curr = par;
                SearchNode next = from;
                Interval1D currRange = from.StateNode.Range2;
                // The starting value is minus half of from's cross width. For example, a corridor
                // 40 wide starts at -20, so wider corridors come out cheaper.
                toCost = -from.StateNode.Range2.Length*0.5f;

                // The loop starts at the parent, so a node without a predecessor keeps only the
                // width term.
                while( curr != null )
                {
                    // Each predecessor in the chain is one change of corridor, and each change is
                    // a corner.
                    toCost += CornerPenalty;

                    if( curr.HasPredecessor )
                    {
                        par = (SearchNode) curr.Predecessor;

                        Interval1D parRange = par.StateNode.Range2;
                        // Finds the gap between the parent's and the current cross ranges. For
                        // example, with current 10 to 20 and parent 0 to 5, this branch adds
                        // (10-5)*0.1 = 0.5; with parent 25 to 30, the other branch adds
                        // (25-20)*0.1 = 0.5.
                        if( parRange.max <= currRange.min )
                        {
                            toCost += ((currRange.min - parRange.max)*DistanceMult);
                        }
                        else
                        {
                            toCost += ((parRange.min - currRange.max)*DistanceMult);
                        }

                        // Charges the obstacles inside curr that lie between the corridor the line
                        // came from and the corridor it leaves to.
                        toCost += GetFilledStatesBetween(curr.StateNode, par.StateNode, next.StateNode)*LineCrossPenalty;

                        // The parent's range becomes the reference when the parent is measured
                        // against its own predecessor on the next pass.
                        currRange = parRange;
                    }
                    else
                    {
                        // At the root, the distance is measured from the start point's coordinate
                        // along the root corridor.
                        float lastDist;
                        lastDist = curr.Orient == OrthoOrientation.HORIZONTAL
                                       ? curr.AbsStart.X
                                       : curr.AbsStart.Y; //For horizontal both x and y values matter
                        // Only a start point outside currRange adds distance. For example, a start
                        // at 50 with range 10 to 20 adds 3, and a start at 15 inside the range
                        // adds nothing.
                        if( currRange.max <= lastDist )
                        {
                            toCost += ((lastDist - currRange.max)*DistanceMult);
                        }
                        else
                        {
                            if( currRange.min >= lastDist )
                            {
                                toCost += ((currRange.min - lastDist)*DistanceMult);
                            }
                        }
                        toCost += GetFilledStatesBetween(curr.StateNode, curr.AbsStart, next.StateNode)*
                                  LineCrossPenalty;
                    }

                    // next trails curr by one step, so each corridor's filled-state count sees the
                    // corridor after it.
                    next = curr;
                    curr = curr.Predecessor as SearchNode;
                }

                return toCost;
            }


            public virtual IOrthogonalLayout CurrentSchemaLayout
            {
                get { return currentSchemaLayout; }
                set { currentSchemaLayout = value; }
            }

            #endregion
        }

        #endregion

        #region Nested type: CCManhattanHeuristic

        /// <summary>
        /// Cheaper corner-and-distance model with no crossing penalty; its estimate counts only
        /// corners, because DistanceMult is zeroed in EstimatedOptimalDistance.
        /// </summary>
        public class CCManhattanHeuristic : AStarAlgorithm.IHeuristics
        {
            #region Nested type: CCManhattanHeuristic

            protected IOrthogonalLayout currentSchemaLayout;
            private float CornerPenalty = 1e+002f;
            private float DistanceMult = 2e+001f;

            #endregion

            #region CCManhattanHeuristic Members

            public virtual float EstimatedOptimalDistance(AStarAlgorithm.IStateSpaceSearchNode ifrom,
                                                          AStarAlgorithm.IStateSpaceSearchNode igoal)
            {
                // Both fields are reset on every call. DistanceMult is set to 0 here and to 0.1 in
                // ComputeToCost.
                CornerPenalty = 100f;
                DistanceMult = 0.0f;

                // The estimate starts at three corners, 300, and drops by 100 for matching
                // orientation and for each goal coordinate the corridor already spans. A
                // horizontal corridor of the same orientation that spans the goal's X and Y
                // reaches 0.
                float dist = CornerPenalty + CornerPenalty + CornerPenalty;

                SearchNode from = ifrom as SearchNode;
                SearchNode goal = igoal as SearchNode;

                PointF vgoal = goal.AbsGoal;

                Rectangle R = Rectangle.Empty;
                if( from.Orient == goal.Orient )
                {
                    //Same orientation --> save a corner count
                    dist -= CornerPenalty;
                }
                switch( from.Orient )
                {
                    case OrthoOrientation.HORIZONTAL:

                        // For a horizontal corridor, Range1 is the X extent and Range2 the Y
                        // extent, so containment means no turn is needed on that axis.
                        if( from.StateNode.Range1.Contains(vgoal.X) )
                        {
                            dist -= CornerPenalty;
                        }

                        float xdist = Math.Min(Math.Abs(vgoal.X - from.StateNode.Range1.min),
                                               Math.Abs(vgoal.X - from.StateNode.Range1.max));

                        if( from.StateNode.Range2.Contains(vgoal.Y) )
                        {
                            dist -= CornerPenalty;
                        }

                        xdist += Math.Min(Math.Abs(vgoal.Y - from.StateNode.Range2.min),
                                          Math.Abs(vgoal.Y - from.StateNode.Range2.max));
                        // With DistanceMult at 0, the distance to the nearest edge computed above
                        // adds nothing to the estimate.
                        dist += (xdist*DistanceMult);

                        break;
                    case OrthoOrientation.VERTICAL:

                        if( from.StateNode.Range1.Contains(vgoal.Y) )
                        {
                            dist -= CornerPenalty;
                        }

                        float ydist = Math.Min(Math.Abs(vgoal.Y - from.StateNode.Range1.min),
                                               Math.Abs(vgoal.Y - from.StateNode.Range1.max));

                        if( from.StateNode.Range2.Contains(vgoal.X) )
                        {
                            dist -= CornerPenalty;
                        }

                        ydist += Math.Min(Math.Abs(vgoal.X - from.StateNode.Range2.min),
                                          Math.Abs(vgoal.X - from.StateNode.Range2.max));
                        dist += (ydist*DistanceMult);

                        break;
                }

                return dist;
            }


            #endregion

            #region IHeuristics Members

            /// <summary>
            /// Starts from the parent's stored ToCost plus one corner. It then walks the whole
            /// chain back to the root and adds the scaled gaps between consecutive cross ranges on
            /// top of that.
            /// </summary>
            public virtual float ComputeToCost(AStarAlgorithm.IStateSpaceSearchNode ifrom)
            {
                CornerPenalty = 100f;
                DistanceMult = 0.1f;

                float toCost = 0.0f;
                SearchNode from = ifrom as SearchNode;
                SearchNode par = (SearchNode) from.Predecessor;

                SearchNode curr = par;
                Interval1D currRange = from.StateNode.Range2;
                // When there is no parent, the cost stays 0, because the loop below also does not
                // run.
                if( curr != null ) toCost = curr.ToCost + CornerPenalty;


                // The gap rules match CCManhattanCrossPenaltyHeuristic.ComputeToCost; the
                // difference is that no corner or filled-corridor term is added inside the loop.
                while( curr != null )
                {
                    if( curr.HasPredecessor )
                    {
                        par = (SearchNode) curr.Predecessor;

                        Interval1D parRange = par.StateNode.Range2;
                        if( parRange.max <= currRange.min )
                        {
                            toCost += ((currRange.min - parRange.max)*DistanceMult);
                        }
                        else
                        {
                            toCost += ((parRange.min - currRange.max)*DistanceMult);
                        }

                        currRange = parRange;
                    }
                    else
                    {
                        float lastDist;
                        lastDist = curr.Orient == OrthoOrientation.HORIZONTAL
                                       ? curr.AbsStart.X
                                       : curr.AbsStart.Y; //For horizontal both x and y values matter
                        if( currRange.max <= lastDist )
                        {
                            toCost += ((lastDist - currRange.max)*DistanceMult);
                        }
                        else
                        {
                            if( currRange.min >= lastDist )
                            {
                                toCost += ((currRange.min - lastDist)*DistanceMult);
                            }
                        }
                    }

                    curr = curr.Predecessor as SearchNode;
                }

                return toCost;
            }


            public virtual IOrthogonalLayout CurrentSchemaLayout
            {
                get { return currentSchemaLayout; }
                set { currentSchemaLayout = value; }
            }

            #endregion
        }

        #endregion

        #region Nested type: CornerCountingHeuristic

        /// <summary>
        /// Simplest model: the cost so far is the number of corridor changes, and the estimate
        /// counts the turns still needed.
        /// </summary>
        public class CornerCountingHeuristic : AStarAlgorithm.IHeuristics
        {
            #region Nested type: CornerCountingHeuristic

            protected IOrthogonalLayout currentSchemaLayout;

            #endregion

            #region CornerCountingHeuristic Members

            public virtual float EstimatedOptimalDistance(AStarAlgorithm.IStateSpaceSearchNode ifrom,
                                                          AStarAlgorithm.IStateSpaceSearchNode igoal)
            {
                // At most two turns are assumed, and one is removed for each goal coordinate the
                // corridor already covers. A corridor that contains the goal point estimates 0.
                float dist = 2;

                SearchNode from = ifrom as SearchNode;
                SearchNode goal = igoal as SearchNode;

                PointF vgoal = goal.AbsGoal;

                Rectangle R = Rectangle.Empty;
                switch( from.Orient )
                {
                    case OrthoOrientation.HORIZONTAL:
                        // For a horizontal corridor, Range1 holds X and Range2 holds Y. The
                        // vertical case below checks the axes the other way round.
                        if( from.StateNode.Range1.Contains(vgoal.X) )
                        {
                            dist--;
                        }
                        if( from.StateNode.Range2.Contains(vgoal.Y) )
                        {
                            dist--;
                        }
                        break;
                    case OrthoOrientation.VERTICAL:
                        if( from.StateNode.Range1.Contains(vgoal.Y) )
                        {
                            dist--;
                        }
                        if( from.StateNode.Range2.Contains(vgoal.X) )
                        {
                            dist--;
                        }
                        break;
                }

                return dist;
            }


            #endregion

            #region IHeuristics Members

            /// <summary>
            /// The cost is the chain length: the root is 0, and each node adds 1 to its parent's
            /// ToCost. A node three links from the root therefore costs 3.
            /// </summary>
            public virtual float ComputeToCost(AStarAlgorithm.IStateSpaceSearchNode ifrom)
            {
                float toCost = 0.0f;
                SearchNode from = ifrom as SearchNode;
                SearchNode par = (SearchNode) from.Predecessor;

                if( par != null ) toCost = par.ToCost + 1;

                return toCost;
            }


            public virtual IOrthogonalLayout CurrentSchemaLayout
            {
                get { return currentSchemaLayout; }
                set { currentSchemaLayout = value; }
            }

            #endregion
        }

        #endregion

        #region Nested type: ManhattanDistanceHeuristic

        /// <summary>
        /// Distance-only model. Its estimate is 0 once a predecessor exists, and it is the
        /// start-to-goal Manhattan distance at the root.
        /// </summary>
        public class ManhattanDistanceHeuristic : AStarAlgorithm.IHeuristics
        {
            #region Nested type: ManhattanDistanceHeuristic

            protected IOrthogonalLayout currentSchemaLayout;
            private float DistanceMult = 0.1f;

            #endregion

            #region ManhattanDistanceHeuristic Members

            public virtual float EstimatedOptimalDistance(AStarAlgorithm.IStateSpaceSearchNode ifrom,
                                                          AStarAlgorithm.IStateSpaceSearchNode igoal)
            {
                // DistanceMult is zeroed here and set back to 0.1 in ComputeToCost, so the two
                // methods never share a value.
                DistanceMult = 0.0f;

                float dist = 0;

                SearchNode from = ifrom as SearchNode;
                SearchNode goal = igoal as SearchNode;

                SearchNode par = (SearchNode) from.Predecessor;
                PointF vgoal = goal.AbsGoal;

                Rectangle R = Rectangle.Empty;
                // Both orientation cases compute the same sum, the distance from the parent's and
                // from's cross ranges to the goal. Because it is multiplied by 0, it contributes
                // nothing.
                if( par != null )
                {
                    switch( from.Orient )
                    {
                        case OrthoOrientation.HORIZONTAL:
                            float xdist = Math.Min(Math.Abs(vgoal.X - par.StateNode.Range2.min),
                                                   Math.Abs(vgoal.X - par.StateNode.Range2.max));

                            xdist += Math.Min(Math.Abs(vgoal.Y - from.StateNode.Range2.min),
                                              Math.Abs(vgoal.Y - from.StateNode.Range2.max));
                            dist += (xdist*DistanceMult);
                            break;
                        case OrthoOrientation.VERTICAL:
                            float ydist = Math.Min(Math.Abs(vgoal.X - par.StateNode.Range2.min),
                                                   Math.Abs(vgoal.X - par.StateNode.Range2.max));

                            ydist += Math.Min(Math.Abs(vgoal.Y - from.StateNode.Range2.min),
                                              Math.Abs(vgoal.Y - from.StateNode.Range2.max));
                            dist += (ydist*DistanceMult);
                            break;
                    }
                }
                else
                {
                    // At the root, the estimate is the value VectorMath.GetManhattanDistance
                    // returns for the goal and the start point, with no multiplier.
                    dist += VectorMath.GetManhattanDistance(vgoal, from.AbsStart);
                }

                return dist;
            }


            #endregion

            #region IHeuristics Members

            /// <summary>
            /// Starts from the parent's ToCost and adds the scaled gaps of the whole chain, using
            /// the same gap rules as the other heuristics.
            /// </summary>
            public virtual float ComputeToCost(AStarAlgorithm.IStateSpaceSearchNode ifrom)
            {
                DistanceMult = 0.1f;

                float toCost = 0.0f;
                SearchNode from = ifrom as SearchNode;
                SearchNode par = (SearchNode) from.Predecessor;

                SearchNode curr = par;
                Interval1D currRange = from.StateNode.Range2;
                // When there is no parent, the cost stays 0.
                if( curr != null ) toCost = curr.ToCost;


                while( curr != null )
                {
                    if( curr.HasPredecessor )
                    {
                        par = (SearchNode) curr.Predecessor;

                        Interval1D parRange = par.StateNode.Range2;
                        if( parRange.max <= currRange.min )
                        {
                            toCost += ((currRange.min - parRange.max)*DistanceMult);
                        }
                        else
                        {
                            toCost += ((parRange.min - currRange.max)*DistanceMult);
                        }

                        currRange = parRange;
                    }
                    else
                    {
                        float lastDist;
                        lastDist = curr.Orient == OrthoOrientation.HORIZONTAL
                                       ? curr.AbsStart.X
                                       : curr.AbsStart.Y; //For horizontal both x and y values matter
                        if( currRange.max <= lastDist )
                        {
                            toCost += ((lastDist - currRange.max)*DistanceMult);
                        }
                        else
                        {
                            if( currRange.min >= lastDist )
                            {
                                toCost += ((currRange.min - lastDist)*DistanceMult);
                            }
                        }
                    }

                    curr = curr.Predecessor as SearchNode;
                }

                return toCost;
            }


            public virtual IOrthogonalLayout CurrentSchemaLayout
            {
                get { return currentSchemaLayout; }
                set { currentSchemaLayout = value; }
            }

            #endregion
        }

        #endregion

        #region Constructors / Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="PLCLineRoutingAlgorithm3"/> class.
        /// </summary>
        /// <param name="bounds">The bounds.</param>
        /// <param name="gridSize">Size of the grid.</param>
        /// <param name="h">The h.</param>
        public PLCLineRoutingAlgorithm3(RectangleF bounds, float gridSize, AStarAlgorithm.IHeuristics h)
            : base(bounds, gridSize, h)
        {
        }

        #endregion

        #region Overrides

        /// <summary>
        /// When state drawing is enabled, draws each corridor of the last rough route in opaque
        /// red, then each traversed state in half-transparent purple.
        /// </summary>
        public override void Paint(Graphics g)
        {
            // если не отображать - вернуться
            if( !m_drawStates )
                return;

            SizeF sz = new SizeF(2.0f, 2.0f);
            int total = (int) (((1.0f*255.0f)/overallSteps));
            float val = 0;

            // traversedStates is drawn only inside this block, so a failed search, which leaves
            // roughRoute null, shows nothing.
            if( roughRoute != null )
            {
                RectangleF R;
                foreach( SearchNode sn in roughRoute )
                {
                    val = 255.0f;
                    R = RectangleF.Empty;
                    // A horizontal corridor puts Range1 on X and Range2 on Y; a vertical corridor
                    // swaps them, so both turn into an axis-aligned rectangle.
                    switch( sn.Orient )
                    {
                        case OrthoOrientation.HORIZONTAL:
                            R = new RectangleF(
                                sn.StateNode.Range1.min,
                                sn.StateNode.Range2.min,
                                sn.StateNode.Range1.Length,
                                sn.StateNode.Range2.Length
                                );
                            break;
                        case OrthoOrientation.VERTICAL:
                            R = new RectangleF(
                                sn.StateNode.Range2.min,
                                sn.StateNode.Range1.min,
                                sn.StateNode.Range2.Length,
                                sn.StateNode.Range1.Length
                                );
                            break;
                    }
                    // Clipping to the layout boundary keeps corridors that run to the edge of the
                    // grid from being painted outside it.
                    R = RectangleF.Intersect(R, CurrentSchemaLayout.BoundaryRect);
                    g.FillRectangle(new SolidBrush(Color.FromArgb((int) val, Color.Red)), R);
                }

                // Alpha 128 lets the red route show through the explored states painted over it.
                foreach( SearchNode sn in traversedStates )
                {
                    val = 128.0f;
                    R = RectangleF.Empty;
                    switch( sn.Orient )
                    {
                        case OrthoOrientation.HORIZONTAL:
                            R = new RectangleF(
                                sn.StateNode.Range1.min,
                                sn.StateNode.Range2.min,
                                sn.StateNode.Range1.Length,
                                sn.StateNode.Range2.Length
                                );
                            break;
                        case OrthoOrientation.VERTICAL:
                            R = new RectangleF(
                                sn.StateNode.Range2.min,
                                sn.StateNode.Range1.min,
                                sn.StateNode.Range2.Length,
                                sn.StateNode.Range1.Length
                                );
                            break;
                    }
                    R = RectangleF.Intersect(R, CurrentSchemaLayout.BoundaryRect);
                    g.FillRectangle(new SolidBrush(Color.FromArgb((int) val, Color.MediumPurple)), R);
                }
            }
        }

        /// <summary>
        /// Rebuilds the routing graph. Each horizontal and vertical continuous space becomes a
        /// state, and each crossing vertical/horizontal pair is linked in both directions together
        /// with the interval where they overlap.
        /// </summary>
        protected override void CreateStateSpaceGraph()
        {
            // States left from an earlier layout are discarded, so calling this again replaces the
            // graph rather than extending it.
            states.Clear();
            // HH maps each state key to a list of (neighbour node, overlap interval) pairs that is
            // collected before being turned into arrays.
            Hashtable HH = new Hashtable();
            int i = 0;
            int j = 0;

            // create H states
            IList HSpaces = grid.GetContinuousSpacesGrid(OrthoOrientation.HORIZONTAL);
            for (i = 0; i < HSpaces.Count; i++)
            {
                IList IL = HSpaces[i] as IList;
                for (j = 0; j < IL.Count; j++)
                {
                    Interval2D Inter = (Interval2D) IL[j];
                    // A state is identified by its row and column in the grid's space list
                    // together with its orientation, so H and V states can share an index without
                    // clashing.
                    Index2D key = new Index2D(i, j);

                    // создать узел состояния
                    StateSpaceNode N = new StateSpaceNode(key, OrthoOrientation.HORIZONTAL);
                    N.Range1 = Inter.interval_1;
                    N.Range2 = Inter.interval_2;
                    // The space type stored here is what GetFilledStatesBetween tests against
                    // FILLED.
                    N.SpaceType = grid.GetContinuousSpaceType(key, OrthoOrientation.HORIZONTAL);

                    StateSpaceNodeKey nkey = new StateSpaceNodeKey(N);
                    states.Add(nkey, N);
                    HH.Add(nkey, new ArrayList());
                }
            }

            // create V states
            i = 0;
            j = 0;
            IList VSpaces = grid.GetContinuousSpacesGrid(OrthoOrientation.VERTICAL);
            for (i = 0; i < VSpaces.Count; i++)
            {
                IList IL = VSpaces[i] as IList;
                for (j = 0; j < IL.Count; j++)
                {
                    Interval2D Inter = (Interval2D) IL[j];
                    Index2D key = new Index2D(i, j);

                    // создать узел состояния
                    StateSpaceNode N = new StateSpaceNode(key, OrthoOrientation.VERTICAL);
                    N.Range1 = Inter.interval_1;
                    N.Range2 = Inter.interval_2;
                    N.SpaceType = grid.GetContinuousSpaceType(key, OrthoOrientation.VERTICAL);

                    StateSpaceNodeKey nkey = new StateSpaceNodeKey(N);
                    states.Add(nkey, N);
                    HH.Add(nkey, new ArrayList());
                }
            }

            // make transition
            j = 0;
            // minJGrid holds one column cursor per horizontal row. A cursor only moves forward
            // while vertical spaces are scanned, so each row is walked left to right once per
            // vertical row.
            Index2D[] minJGrid = new Index2D[HSpaces.Count];

            for (i = 0; i < HSpaces.Count; i++)
            {
                minJGrid[i] = new Index2D(i, 0);
            }

            // These two keys are mutated and reused only for lookups into HH and states. The keys
            // stored in the tables are the ones created above.
            StateSpaceNodeKey Key1 = new StateSpaceNodeKey();
            StateSpaceNodeKey Key2 = new StateSpaceNodeKey();
            // foreach rows
            for (i = 0; i < VSpaces.Count; i++)
            {
                IList R = (IList) VSpaces[i];
                // startRange lets the next vertical space in the same row skip horizontal rows
                // that lie above the last overlapping one; it resets to 0 for each vertical row.
                int startRange = 0;

                //foreach cols
                for (j = 0; j < R.Count; j++)
                {
                    Interval2D BBox = (Interval2D) R[j];

                    bool startIntersection = false;

                    // intersect horizonal line inside verticals box
                    for (int k = startRange; k < HSpaces.Count; k++)
                    {
                        IList HRow = (IList) HSpaces[k];
                        // Only the horizontal space under this row's cursor is tested, not every
                        // space in the row.
                        Interval2D ToInterSect = (Interval2D) HRow[minJGrid[k].j];

                        // A horizontal space's interval_2 and a vertical space's interval_1 are
                        // both Y extents, so this tests whether the row shares height with the
                        // vertical box.
                        if (ToInterSect.interval_2.Overlaps(BBox.interval_1))
                        {
                            // If the space under the cursor does not reach the box in X, the
                            // cursor moves one space to the right and that space is used instead.
                            if (!ToInterSect.interval_1.Overlaps(BBox.interval_2))
                            {
                                minJGrid[k].j++;
                                ToInterSect = (Interval2D) HRow[minJGrid[k].j];
                            }

                            // Ovl1 is the shared Y extent and Ovl2 the shared X extent. Each is
                            // stored on the node that moves along that axis.
                            Interval1D Ovl1 = ToInterSect.interval_2;
                            Ovl1.Intersect(BBox.interval_1);
                            Interval1D Ovl2 = ToInterSect.interval_1;
                            Ovl2.Intersect(BBox.interval_2);


                            Key1.Index = new Index2D(i, j);
                            Key1.Orient = OrthoOrientation.VERTICAL;
                            IList L1 = (IList) HH[Key1];

                            Key2.Index = new Index2D(k, minJGrid[k].j);
                            Key2.Orient = OrthoOrientation.HORIZONTAL;
                            IList L2 = (IList) HH[Key2];


                            // The link is recorded on both nodes, so the search can turn from
                            // vertical to horizontal and back.
                            L1.Add(
                                new DictionaryEntry(states[Key2], Ovl1));
                            L2.Add(
                                new DictionaryEntry(states[Key1], Ovl2));

                            startIntersection = true;
                        }
                        else if( startIntersection )
                        {
                            // The first miss after a run of overlapping rows ends the scan. k-1 is
                            // the last row that overlapped, and the next column resumes from it.
                            startRange = k - 1;
                            break;
                        }
                    }
                }
            }

            // Converts each collected list into two parallel arrays, so Transitions[n] is the
            // overlap shared with Neighbors[n].
            foreach (StateSpaceNodeKey key in HH.Keys)
            {
                StateSpaceNode node = (StateSpaceNode) states[key];
                IList IL = (IList) HH[key];


                Interval1D[] inter = new Interval1D[IL.Count];
                StateSpaceNode[] nodes = new StateSpaceNode[IL.Count];

                j = 0;
                foreach (DictionaryEntry DE in IL)
                {
                    inter[j] = (Interval1D) DE.Value;
                    nodes[j] = (StateSpaceNode) DE.Key;
                    j++;
                }

                node.Transitions = inter;
                node.Neighbors = nodes;
            }
        }

        /// <summary>
        /// Computes the route in current layout.
        /// </summary>
        /// <param name="toDir">To dir.</param>
        /// <param name="from">From.</param>
        /// <param name="to">To.</param>
        /// <returns></returns>
        public virtual PointF[] ComputeRouteInCurrentLayout(OrthoDirection toDir /* DUMMY */, IObstacle[] from,
                                                            PointF to)
        {
            return null;
        }

        /// <summary>
        /// ComputeRouteInCurrentLayout, который использует A* 
        /// </summary>
        /// <param name="fromDir">From dir.</param>
        /// <param name="toDir">To dir.</param>
        /// <param name="ofrom">The ofrom.</param>
        /// <param name="oto">The oto.</param>
        /// <returns></returns>
        public override PointF[] ComputeRouteInCurrentLayout(OrthoDirection fromDir, OrthoDirection toDir,
                                                             PointF ofrom, PointF oto)
        {
            // Both orientations default to horizontal. Only NORTH or SOUTH switches an end point
            // to vertical.
            OrthoOrientation SOrt = OrthoOrientation.HORIZONTAL;
            OrthoOrientation TOrt = OrthoOrientation.HORIZONTAL;
            PointF[] result = null;

            PointF startP = PointF.Empty;
            PointF goalP = PointF.Empty;
            // One grid step east, south, west and north. Y grows downward, so SOUTH is +Y.
            SizeF[] ProbSizes = new SizeF[]
                                  {
                                      new SizeF(m_gridSize, 0),
                                      new SizeF(0, m_gridSize), new SizeF(-m_gridSize, 0), new SizeF(0, -m_gridSize)
                                  };

            // The start is probed one grid step out from ofrom in fromDir, which places it in the
            // free corridor beside the connector and not on it.
            switch( fromDir )
            {
                case OrthoDirection.EAST:
                    startP = PointF.Add(ofrom, ProbSizes[0]);
                    break;
                case OrthoDirection.WEST:
                    startP = PointF.Add(ofrom, ProbSizes[2]);
                    break;
                case OrthoDirection.SOUTH:
                    startP = PointF.Add(ofrom, ProbSizes[1]);
                    SOrt = OrthoOrientation.VERTICAL;
                    break;
                case OrthoDirection.NORTH:
                    startP = PointF.Add(ofrom, ProbSizes[3]);
                    SOrt = OrthoOrientation.VERTICAL;
                    break;
                case OrthoDirection.NO_DIR_SPEC:
                    startP = ofrom;
                    break;
                default:
                    break;
            }
            switch( toDir )
            {
                case OrthoDirection.EAST:
                    goalP = PointF.Add(oto, ProbSizes[0]);
                    break;
                case OrthoDirection.WEST:
                    goalP = PointF.Add(oto, ProbSizes[2]);
                    break;
                case OrthoDirection.SOUTH:
                    goalP = PointF.Add(oto, ProbSizes[1]);
                    TOrt = OrthoOrientation.VERTICAL;
                    break;
                case OrthoDirection.NORTH:
                    goalP = PointF.Add(oto, ProbSizes[3]);
                    TOrt = OrthoOrientation.VERTICAL;
                    break;
                case OrthoDirection.NO_DIR_SPEC:
                    goalP = oto;
                    break;
                default:
                    break;
            }

            // Each probed point is mapped to the continuous space that contains it, using the
            // orientation chosen for that end.
            Index2D sindx = grid.GetContinuousSpaceIndex(startP, SOrt);
            Index2D gindx = grid.GetContinuousSpaceIndex(goalP, TOrt);
            StateSpaceNode ssNode = (StateSpaceNode) states[new StateSpaceNodeKey(sindx, SOrt)];
            StateSpaceNode gsNode = (StateSpaceNode) states[new StateSpaceNodeKey(gindx, TOrt)];

            // Both search nodes carry the same goal and start points, which the heuristics read as
            // AbsGoal and AbsStart.
            SearchNode N = new SearchNode(ssNode, Heuristic, goalP, startP);
            SearchNode N2 = new SearchNode(gsNode, Heuristic, goalP, startP);
            // The Start and End flags mark the two corridors only for the length of this search
            // and are cleared below.
            ssNode.Start = gsNode.End = true;
            // roughRoute is a list of search nodes, ending with the goal; Paint reads it later.
            roughRoute = FindPath(N, N2, 5000);

            if (roughRoute != null)
            {
                ArrayList AL = new ArrayList();

                // The chain is walked from the goal back to the root, and a corner point is
                // emitted for each corridor change.
                SearchNode curr = (SearchNode) roughRoute[roughRoute.Count - 1]; //из последнего в первый 
                PointF currP = goalP;
                while( curr != null )
                {
                    AL.Add(currP);

                    // Each corner keeps the current point's coordinate along curr's axis and moves
                    // across it into the previous corridor. At the root, an extra point at the
                    // start's X is added when the route is not already at startP.
                    if( curr.HasPredecessor )
                    {
                        SearchNode pre = (SearchNode) curr.Predecessor;

                        Interval1D preRange = pre.StateNode.Range2;

                        PointF newP = PointF.Empty;
                        // предыдущий телом
                        if (pre.HasPredecessor)
                        {
                            if (curr.Orient == OrthoOrientation.HORIZONTAL)
                            {
                                newP.Y = currP.Y;
                                // The corner sits at the middle of the previous corridor's cross
                                // range. For example, a previous range of 20 to 60 gives X = 40.
                                newP.X = (preRange.max + preRange.min) * 0.5f;
                            }
                            else
                            {
                                newP.X = currP.X;
                                newP.Y = (preRange.max + preRange.min) * 0.5f;
                            }
                        }
                        else
                        {
                            // When the previous corridor is the root, the corner is aligned with
                            // the start point rather than with the middle of that corridor.
                            if (curr.Orient == OrthoOrientation.HORIZONTAL)
                            {
                                newP.Y = currP.Y;
                                newP.X = startP.X;
                            }
                            else
                            {
                                newP.X = currP.X;
                                newP.Y = startP.Y;
                            }
                        }

                        currP = newP;
                    }

                    else if (startP.X != currP.X || startP.Y != currP.Y)
                        AL.Add(new PointF(startP.X, currP.Y));

                    curr = curr.Predecessor as SearchNode;
                }

                // The list runs goal-first, so appending startP and ofrom and inserting oto at the
                // front gives, after the reverse, the order ofrom, startP, corners, goalP, oto.
                AL.Add(startP);
                AL.Add(ofrom);

                AL.Insert(0, oto);
                AL.Reverse();

                result = new PointF[AL.Count];
                AL.CopyTo(result);
            }

            // The flags are cleared whether or not a route was found, so the next search starts
            // unmarked.
            ssNode.Start = gsNode.End = false;

            // Raises the change notification even when the result is null, so the painted search
            // states are refreshed in either case.
            RaiseChanged();

            return result;
        }

        #endregion
    }
}
