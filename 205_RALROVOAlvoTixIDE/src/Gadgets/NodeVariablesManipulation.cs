/*
 * Records which nodes were created or removed in an evaluation engine, along with the variables
 * those nodes own, so that the engine's variable table can later be rolled back. Each store call
 * snapshots the engine variables whose parent node has the given GUID. If a record for the same
 * node with the opposite status already exists, the two cancel and that record is dropped instead.
 * RestoreNodeVariables walks the records in storing order, removing variables of created nodes
 * from the engine and reinserting those of removed nodes. Clear forgets the records without
 * touching the engine.
 */
using System;
using System.Collections.Generic;

using RALROVO.EvaluationEngine.FBD;
using RALROVO.EvaluationEngine.FBD.Variables;

namespace RALROVO.AlvoTix.IDE.Gadgets
{
    internal class NodeVariablesManipulation
    {
        private readonly Evaluation m_engine;
        private readonly List<NodeVariables> m_nodes;


        #region Public methods

        public NodeVariablesManipulation (Evaluation engine)
        {
            m_engine = engine;
            m_nodes = new List<NodeVariables> ();
        }

        public void Clear ()
        {
            m_nodes.Clear ();
        }
        /// <summary>
        /// Returns true for any non-empty GUID, whether a record was added or an opposite one
        /// cancelled; Guid.Empty is ignored and returns false. Example: storing g as Created and
        /// then g as Removed leaves no record for g, so a restore does nothing for that node.
        /// </summary>
        public bool StoreNodeVariables (Guid node_guid, NodeStatus status)
        {
            bool node_added = false;
            if (node_guid != Guid.Empty)
            {
                // first try to remove the variable with the opposite status-- if there is no opposite variable, then add it
                if (!RemoveNodeVariables (node_guid, GetOppositeStatus (status)))
                {
                    // The snapshot is taken now from the engine's current variables, so for a
                    // removed node this must run while its variables are still in the engine, or
                    // the restore reinserts nothing.
                    m_nodes.Add (new NodeVariables (node_guid, status, m_engine));
                }

                node_added = true;
            }
            return node_added;
        }
        public void RestoreNodeVariables ()
        {
            m_nodes.ForEach (nv => nv.RestoreVariableChanges (m_engine));
        }

        #endregion

        #region Private methods

        /// <summary>
        /// List.Find returns null when no record matches, and removing null from a list without
        /// nulls returns false, which makes StoreNodeVariables add a new record.
        /// </summary>
        private bool RemoveNodeVariables (Guid node_guid, NodeStatus status)
        {
            if (node_guid != Guid.Empty)
            {
                return m_nodes.Remove (m_nodes.Find (nv => (nv.NodeGuid == node_guid && nv.NodeEngineStatus == status)));
            }
            return false;
        }

        /// <summary>
        /// Any maps to itself, so two stores with status Any for the same node also cancel each
        /// other.
        /// </summary>
        private NodeStatus GetOppositeStatus (NodeStatus status)
        {
            switch (status)
            {
                case NodeStatus.Created :   return NodeStatus.Removed;
                case NodeStatus.Removed :   return NodeStatus.Created;
                default                 :   return NodeStatus.Any;
            }
        }

        #endregion

        #region NodeVariables nested class

        private class NodeVariables
        {
            #region Member variables

            private readonly Guid m_node_guid;
            private NodeStatus m_node_engine_status;
            private readonly List<VariableItem> m_node_variables;

            #endregion

            #region Public properties

            public Guid NodeGuid { get { return m_node_guid; } }
            public NodeStatus NodeEngineStatus 
            { 
                get { return m_node_engine_status; }
                set { m_node_engine_status = value; }
            }

            #endregion

            #region Construction/Destruction

            public NodeVariables (Guid node_guid, NodeStatus node_status, Evaluation engine)
            {
                m_node_guid = node_guid;
                m_node_engine_status = node_status;
                m_node_variables = new List<VariableItem>();
                AddNodeVariables (node_guid, engine);
            }

            #endregion

            #region Public methods

            /// <summary>
            /// Undoes the recorded change: variables of a created node are removed from the engine,
            /// and those of a removed node are put back under their AccessGUID. Status Any or a
            /// null engine does nothing.
            /// </summary>
            public void RestoreVariableChanges (Evaluation engine)
            {
                if (engine != null)
                {
                    switch (m_node_engine_status)
                    {
                        case NodeStatus.Created :   RemoveNodeVariablesFromEngine(engine);
                                                    break;
                        case NodeStatus.Removed :   AddNodeVariablesToEngine(engine);
                                                    break;
                    }
                }
            }

            #endregion

            #region Private methods

            /// <summary>
            /// Scans every dictionary entry of engine.Variables and matches on ParentNode.GUID;
            /// entries whose value is not a VariableItem or has no parent node are skipped.
            /// </summary>
            private void AddNodeVariables (Guid node_guid, Evaluation engine)
            {
                if (engine != null && node_guid != Guid.Empty)
                {
                    foreach (System.Collections.DictionaryEntry dictEntr in engine.Variables)
                    {
                        VariableItem vi = dictEntr.Value as VariableItem;
                        if (vi != null && vi.ParentNode != null && vi.ParentNode.GUID == node_guid)
                        {
                            m_node_variables.Add (vi);
                        }
                    }
                }
            }

            private void AddNodeVariablesToEngine (Evaluation engine)
            {
                if (engine != null)
                {
                    foreach (VariableItem vi in m_node_variables)
                    {
                        engine.Variables.InsertVariable (vi.AccessGUID, vi);
                    }
                }
            }

            private void RemoveNodeVariablesFromEngine (Evaluation engine)
            {
                if (engine != null)
                {
                    foreach (VariableItem vi in m_node_variables)
                    {
                        engine.Variables.Remove (vi.AccessGUID, true, true);
                    }
                }
            }

            #endregion
        }

        #endregion

        #region Public enums

        public enum NodeStatus
        {
            Created,
            Removed,
            Any
        }

        #endregion
    }
}
