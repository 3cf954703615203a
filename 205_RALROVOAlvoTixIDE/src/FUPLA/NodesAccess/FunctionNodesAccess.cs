using System;
using System.Collections.Generic;

using RALROVO.EvaluationEngine.FBD;
using RALROVO.EvaluationEngine.FBD.Variables;

namespace RALROVO.AlvoTix.IDE.FUPLA.NodesAccess
{    
    /// <summary>
    /// Functions for accessing Function nodes and its actual values.
    /// Uses other access classes to get to different list objects.
    /// </summary>
    class FunctionNodesAccess
    {
        /// <summary>
        /// Gets function node by GUID from Groups
        /// </summary>
        /// <param name="guid">node GUID</param>
        /// <param name="evaluation">Evaluation class/object</param>
        /// <returns>Founded function node or null</returns>
        public static FunctionNode GetNodeFromGroups( Guid guid, Evaluation evaluation )
        {
            return null;
        }

        /// <summary>
        /// Gets function node by GUID from Expression items list
        /// </summary>
        /// <param name="guid">node GUID</param>
        /// <param name="list">Expression items list object</param>
        /// <returns>Founded function node or null</returns>
        public static FunctionNode GetNodeFromExpressionList( Guid guid, ExpressionItemsList list )
        {
            return null;
        }

        /// <summary>
        /// Gets node where variable is set
        /// </summary>
        /// <param name="guid">variable GUID</param>
        /// <param name="evaluation">Evaluation class/object</param>
        /// <returns>Founded function node or null</returns>
        public static FunctionNode GetNodeFromVariables( Guid guid, Evaluation evaluation )
        {
            FunctionNode node = null;
            if ( evaluation != null )
            {
                // Entries whose value is not a VariableItem, or whose engine variable has no
                // parent node, are skipped. The first parent node whose GUID matches is returned,
                // and a null evaluation gives null.
                foreach ( System.Collections.DictionaryEntry o in evaluation.Variables )
                {
                    VariableItem item = o.Value as VariableItem;
                    if ( item != null && item.EngineVariable != null &&
                         item.EngineVariable.ParentNode != null && item.EngineVariable.ParentNode.GUID == guid )
                    {
                        node = item.EngineVariable.ParentNode;
                        break;
                    }
                }
            }

            return node;
        }

        /// <summary>
        /// Gets list of nodes with at least one output connected
        /// </summary>
        /// <param name="evaluation">Evaluation class/object</param>
        /// <returns>List of function nodes</returns>
        public static List<FunctionNode> GetNodesFromGroups( Evaluation evaluation )
        {
            return null;
        }

        /// <summary>
        /// Gets list of nodes with at least one output connected
        /// </summary>
        /// <param name="list">Expression item list</param>
        /// <returns>List of function nodes</returns>
        public static List<FunctionNode> GetNodesFromExpressionList( ExpressionItemsList list )
        {
            return null;
        }

        /// <summary>
        /// Gets list of nodes from variables (function nodes where variables are used as output)
        /// </summary>
        /// <param name="evaluation">Evaluation class/object</param>
        /// <returns>List of function nodes</returns>
        public static List<FunctionNode> GetNodesFromVariables( Evaluation evaluation )
        {
            // A null evaluation gives null, not an empty list. Each parent node appears once even
            // when several variables share it. The Contains check is linear, so the cost grows
            // with the square of the variable count.
            if ( evaluation != null )
            {
                List <FunctionNode> list = new List<FunctionNode>();
                foreach ( System.Collections.DictionaryEntry o in evaluation.Variables )
                {
                    VariableItem item = o.Value as VariableItem;
                    if ( item != null && item.EngineVariable != null && 
                         item.EngineVariable.ParentNode != null && !list.Contains( item.EngineVariable.ParentNode ) )
                    {
                        list.Add( item.EngineVariable.ParentNode );
                    }
                }

                return list;
            }

            return null;
        }
    }
}
