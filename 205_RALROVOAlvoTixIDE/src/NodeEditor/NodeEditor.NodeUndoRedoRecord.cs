/*
 * Stores one undo step for a function node: a configuration to restore for undo and one for redo,
 * plus the OPC visibility flags to apply with each. DoUndo and DoRedo both go through DoUndoRedo.
 * It calls CopyTerminals on the chosen configuration with the live node and then sets visibility
 * on the project's variables.
 */
using System;

using RALROVO.EvaluationEngine;
using RALROVO.EvaluationEngine.FBD;
using RALROVO.EvaluationEngine.FBD.Variables;

using RALROVO.AlvoTix.IDE.Projects;


namespace RALROVO.AlvoTix.IDE.NodeEditor
{
	/// <summary>
	/// One variable's OPC visibility flag, looked up by its GUID when a step is applied.
	/// </summary>
	public struct OPCVisibilityRecord
	{
		public Guid VariableGUID;
		public bool Visible;
		public OPCVisibilityRecord(Guid guid, bool visible)
		{
			VariableGUID = guid;
			Visible = visible;
		}
	}
	public class NodeUndoRedoRecord
	{
		private PLCProject m_project;

		private FunctionNode m_undo_node_configuration;
		private FunctionNode m_redo_node_configuration;

		private FunctionNode m_node;

		private OPCVisibilityRecord[] m_undo_opc_visibility_configuration;
		private OPCVisibilityRecord[] m_redo_opc_visibility_configuration;

		public NodeUndoRedoRecord(PLCProject project, FunctionNode node, FunctionNode undo_node_configuration, FunctionNode redo_node_configuration, OPCVisibilityRecord[] undo_opc_visibility_configuration, OPCVisibilityRecord[] redo_opc_visibility_configuration)
		{
			m_project						= project;
			m_undo_node_configuration		= undo_node_configuration;
			m_redo_node_configuration		= redo_node_configuration;
			m_node							= node;
			m_undo_opc_visibility_configuration	= undo_opc_visibility_configuration;
			m_redo_opc_visibility_configuration	= redo_opc_visibility_configuration;

			// If any of the three nodes is missing, or they are not all the same runtime type, all
			// three are cleared. DoUndo and DoRedo then do nothing, and visibility is not applied
			// either.
			if (m_undo_node_configuration == null || m_redo_node_configuration == null || m_node == null ||
				m_node.GetType() != m_undo_node_configuration.GetType() || m_node.GetType() != m_redo_node_configuration.GetType())
				m_redo_node_configuration = m_node = m_undo_node_configuration = null;
		}
		public void DoUndo()
		{

			DoUndoRedo(m_undo_node_configuration, m_undo_opc_visibility_configuration);
		}
		public void DoRedo()
		{
			DoUndoRedo(m_redo_node_configuration, m_redo_opc_visibility_configuration);
		}

		private void SetOPCVisibility(OPCVisibilityRecord[] opc_visibility)
		{
			if (opc_visibility == null || m_project == null)
				return;
			VariablesStorage variables_storage = m_project.Evaluation.Variables;
			if (variables_storage != null)
				for (int i=0; i<opc_visibility.Length; ++i)
				{
					// GUIDs with no matching variable are skipped.
					VariableItem v = variables_storage[opc_visibility[i].VariableGUID];
					if (v != null)
						v.OPCVisible = opc_visibility[i].Visible;
				}
		}

		private void DoUndoRedo(FunctionNode node_configuration, OPCVisibilityRecord[] opc_visibility)
		{
			if (m_project == null || m_node == null || node_configuration == null)
				return;
			// Terminals are copied before visibility is set. The early return above skips both
			// steps.
			node_configuration.CopyTerminals(m_node);
			SetOPCVisibility(opc_visibility);
		}
	}
}
