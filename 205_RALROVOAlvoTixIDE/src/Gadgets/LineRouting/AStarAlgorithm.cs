using System;
using System.Collections;

namespace RALROVO.AlvoTix.IDE.Gadgets.LineRouting
{
    /// <summary>
    /// Best-first A* search over abstract state nodes; open, closed and the successor buffer are
    /// fields, so one instance must not run two searches at once.
    /// </summary>
    public class AStarAlgorithm
    {
        #region inner classes and interfaces
        public interface IHeuristics
        {
            /// <summary>
            /// Datermines the estimated optimal cost of finding a path between from and goal state.
            /// </summary>
            float EstimatedOptimalDistance(IStateSpaceSearchNode from, IStateSpaceSearchNode goal);
            float ComputeToCost(IStateSpaceSearchNode node);
            IOrthogonalLayout CurrentSchemaLayout { get; set; }
        }

        /// <summary>
        /// Nodes serve as keys in the open and closed tables and in the sorted open list, so
        /// Equals, GetHashCode and CompareTo must agree on state identity, and CompareTo must order
        /// cheapest first.
        /// </summary>
        public abstract class IStateSpaceSearchNode:ICloneable, IComparable
        {
            public abstract float Cost
            {
                get;
            }

            public abstract int Step { get; set; }

            public abstract bool HasPredecessor { get; }
            public abstract IStateSpaceSearchNode Predecessor { get; }
            /// <summary>
            /// Computes the state's cost assuming that it has a predecessor and therefore has already been assigned a step index
            /// </summary>
            public abstract void ComputeCost(IStateSpaceSearchNode goal);

            /// <summary>
            /// Put all the states' successors into the buffer with index in the range from firstFreeIndex to buffer.Length.
            /// </summary>
            /// <param name="buffer">Buffer for caching the states</param>
            /// <param name="firstFreeIndex">The index of the first free slot in buffer</param>
            /// <param name="count">Number of successors in the buffer after the firstFreeIndex</param>
            /// <returns>If the buffer is not large enough, returns false."count" in this case contanis the required buffer capacity (as last free -> """so far the buffer state contains count + firstFreeIndex -1 states""").</returns>
            public abstract bool GetSuccessors(IStateSpaceSearchNode[] buffer, int firstFreeIndex, out int count);

            public abstract bool IsSameState(IStateSpaceSearchNode goal);

            public abstract override bool Equals(object o);

            public abstract override int GetHashCode();

            public abstract bool IsValidState
            {
                get;
            }

            public abstract int CompareTo(object obj);

            public abstract object Clone();
        }

        #endregion

        /// <summary>
        /// Finds a path from start node to goal node.
        /// </summary>
        /// <param name="start">The start state node form which the path should be computed</param>
        /// <param name="goal">The goal state node to which the path should be computed</param>
        /// <param name="maxSteps">Not evaluated</param>
        /// <returns>Path as IList of IStateSpaceSearchNode's. The first node is the "start", the last node is the "goal" state.</returns>
        public virtual IList FindPath(IStateSpaceSearchNode start,IStateSpaceSearchNode goal, int maxSteps)
        {
            //initialization
            openSorted.Clear();
            // The successor buffer is not cleared; it is overwritten from index 0 on each run.
            open.Clear();
            closed.Clear();

            IList valid = null;
            // With an invalid start or goal, or no path between them, the result is null, not an
            // empty list.
            if(start.IsValidState && goal.IsValidState)
            {
                //estimated steps (stating from start, without start)
                int estimatedSteps = 1;
                int firstFreeIndex = 0;

                open.Add(start, start);
                openSorted.Add(start, start);

                IStateSpaceSearchNode best = null;

                while (open.Count > 0)
                {
                    //get best in traversal
                    best = (IStateSpaceSearchNode)openSorted.GetByIndex(0);
                    // Step records the order in which nodes are expanded, starting at 1.
                    best.Step = estimatedSteps;
                    estimatedSteps++;

                    // Stops on the goal before expanding it, so the goal node is never put into
                    // closed.
                    if (best.Equals(goal))
                    {
                        break;
                    }
                    int vertexCount = 0;
                    bool canGetBuffer = false;
                    

                    //get successors of the best state
                    canGetBuffer = best.GetSuccessors(stateBuffer, firstFreeIndex, out vertexCount);
                    //try if the buffer is enough.
                    if (!canGetBuffer)
                    {
                        //vertexCount is here the length: buffer must be increased
                        int boundary = firstFreeIndex + vertexCount + 1000;//assume that we need additional 1000 slots
                        IStateSpaceSearchNode[] newStateBuffer = new IStateSpaceSearchNode[boundary];
                        Array.Copy(stateBuffer, newStateBuffer, stateBuffer.Length);
                        stateBuffer = newStateBuffer;

                        //now reinvoke to try to get all the successors into new buffer
                        canGetBuffer = best.GetSuccessors(stateBuffer, firstFreeIndex, out vertexCount);

                        if (!canGetBuffer)
                        {
                             throw new Exception("Cannot create successors of state in buffer");
                        }
                    }

                    int firstSuccessor = firstFreeIndex;
                    int boundaryIndex = firstFreeIndex + vertexCount;
                    // Successors accumulate in the buffer for the whole run and are never freed,
                    // so its size grows with the number of generated states.
                    firstFreeIndex += vertexCount;

                    for (int i = firstSuccessor; i < boundaryIndex; i++)
                    {
                        IStateSpaceSearchNode successor = stateBuffer[i];
                        successor.ComputeCost(goal);

                        IStateSpaceSearchNode inClosed = (IStateSpaceSearchNode)closed[successor];

                        IStateSpaceSearchNode inOpen = (IStateSpaceSearchNode)this.open[successor];

                        //check whether the same state is already in open or closed
                        if ((inOpen == null || inOpen.Cost > successor.Cost))
                        {
                            if (inClosed != null)
                            {
                                if (inClosed.Cost <= successor.Cost)
                                    continue;
                                else
                                    closed.Remove(successor);
                            }
                            else
                            {
                                if (inOpen != null)
                                {
                                    // The old entry is removed before adding, since both tables
                                    // reject duplicate keys.
                                    openSorted.Remove(inOpen);
                                    open.Remove(inOpen);
                                }
                            }
                            open.Add(successor, successor);
                            openSorted.Add(successor, successor);
                        }
                    }


                    // Best is moved to closed only after its successors are handled.
                    open.Remove(best);
                    openSorted.Remove(best);
                    closed.Add(best, best);
                }

                // Keeps the closed states of the last run for inspection.
                traversedStates.Clear();
                traversedStates.AddRange(closed.Values);
                // If open empties without reaching the goal, there is no path and the result stays
                // null.
                if (best.Equals(goal))
                {
                    valid = new ArrayList();
                    while (best.HasPredecessor)
                    {
                        valid.Insert(0, best);

                        best = best.Predecessor;
                    }

                    valid.Insert(0, best);
                }
                runCounter++;
                this.overallSteps = estimatedSteps;
                stepsAccumulator += estimatedSteps;

                float average = (float)stepsAccumulator / runCounter;
            }
            return valid;
        }

        protected ArrayList traversedStates = new ArrayList();
        protected int overallSteps = 1;

        protected int stepsAccumulator = 0;
        protected int runCounter = 0;

        protected SortedList openSorted = new SortedList();

        protected Hashtable open = new Hashtable();

        protected Hashtable closed = new Hashtable();

        protected IStateSpaceSearchNode[] stateBuffer = new IStateSpaceSearchNode[1000];
    }
}
