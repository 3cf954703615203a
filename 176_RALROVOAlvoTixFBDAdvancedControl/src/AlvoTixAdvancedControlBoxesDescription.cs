/*
 * Describes one function block type by holding a prototype node: CreateInstance returns a clone of
 * it under a new guid, TypeEquals defers to it, and the help file is fixed.
 */
using System;
using RALROVO.EvaluationEngine.FBD;
namespace RALROVO.AlvoTix.FBDAdvancedControl
{
	class AlvoTixAdvancedControlBoxesDescription : FBDDescription
	{
		private const string HELP_FILE = @"Help\AlvoTix.chm";
		private FunctionNode m_pattern;
		
		internal AlvoTixAdvancedControlBoxesDescription(string group, string name, string description, string help_keyword, NodeActivation node_activation, FunctionNode pattern_node) :
			base(group, name, description, help_keyword, HELP_FILE, node_activation)
		{
			// The prototype is stored first because ActivateSubfunction is called on it; when
			// node_activation is null the prototype is kept exactly as passed.
			m_pattern = pattern_node;
			if(node_activation != null)
			{
				// Activate the node and potential subfunction
				m_pattern.ActivateSubfunction(node_activation);
			}	
		}
		internal AlvoTixAdvancedControlBoxesDescription(string group, string name, string description, string help_keyword, FunctionNode pattern_node):this(group, name, description, help_keyword, null, pattern_node)
		{
		}
		public override FunctionNode CreateInstance(Guid guid)
		{
			return(m_pattern.VirtualClone(guid));
		}
		public override bool TypeEquals(FunctionNode node)
		{			
			return(m_pattern.TypeEquals(node));
		}
	}
}
