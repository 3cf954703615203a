using System;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Security;

namespace RALROVO.EvaluationEngine.FBD
{
	/// <summary>
	/// Common base class for library description and FBD node class description. Members of this class are utilized
	/// mainly in the toolbox layout and configuration user interfaces.
	/// </summary>
	public abstract class FBDDescription
	{
		/// <summary>
		/// The fields are set only in the constructor and exposed read-only.
		/// </summary>
		private string m_group;
		private string m_name;
		private string m_description;
		private string m_help_keyword;
		private string m_help_file;
		private NodeActivation m_node_activation;

		/// <summary>
		/// Creates instance of node class, if this description is class type. If this description is not type decription, null is returned.
		/// </summary>
		public abstract FunctionNode CreateInstance (Guid guid);

		/// <summary>
		/// This method returns true if and only if this description is description of type which object passed as node is.
		/// </summary>
		public abstract bool TypeEquals (FunctionNode node);

		/// <summary>
		/// Gets group to which belongs library or type specified by this description
		/// </summary>
		public string Group
		{
			get
			{
				return m_group;
			}
		}

		/// <summary>
		/// Gets name of library or type specified by this description
		/// </summary>
		public string Name
		{
			get
			{
				return m_name;
			}
		}

		/// <summary>
		/// Gets description of library or type specified by this description
		/// </summary>
		public string Description
		{
			get
			{
				return m_description;
			}
		}

		public string HelpKeyword
		{
			get
			{
				return m_help_keyword;
			}
		}

		public string HelpFile
		{
			get
			{
				return m_help_file;
			}
		}
		

		public NodeActivation NodeActivation
		{
			get
			{
				return m_node_activation;
			}
		}

		/// <summary>
		/// The values are stored as given. node_activation may be null, and then NodeActivation
		/// returns null.
		/// </summary>
		public FBDDescription (string group, string name, string description, string help_keyword, string help_file, NodeActivation node_activation)
		{
			m_group = group;
			m_name = name;
			m_description = description;
			m_help_keyword = help_keyword;
			m_help_file = help_file;
			m_node_activation = node_activation;
		}

		public override string ToString ()
		{
			return m_name;
		}


	}
}
