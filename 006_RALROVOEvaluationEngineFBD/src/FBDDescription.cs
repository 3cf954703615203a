namespace RALROVO.EvaluationEngine.FBD
{
    using System;

    /// <summary>
    /// The signature of constructor and execution of a function block node.
    /// </summary>
    public class NodeActivation
    {
        /// <summary>
        /// The list of parameters
        /// </summary>
        public object[] Parameters;

        /// <summary>
        /// Initializes a new instance of the <see cref="T:NodeActivation"/> class.
        /// </summary>
        /// <param name="parameters">The parameters.</param>
        public NodeActivation(object[] parameters)
        {
            // The array is kept as given, not copied, so later changes by the caller show through.
            Parameters = parameters;
        }
    }

    /// <summary>
    /// Information about an FBD function (procedural or functional block),
    /// like description string, signature and how to create a new object
    /// from this description.
    /// </summary>
    public abstract class FBDDescription
    {
        /// <summary>
        /// The FBD group (if any) that this FBD description belongs to.
        /// </summary>
        private string m_group;

        /// <summary>
        /// The name of this function (FBD description)
        /// </summary>
        private string m_name;

        /// <summary>
        /// The description that describes this FBD function node.
        /// </summary>
        private string m_description;

        /// <summary>
        /// Help key name.
        /// </summary>
        private string m_help_keyword;

        /// <summary>
        /// The help file name.
        /// </summary>
        private string m_help_file;

        /// <summary>
        /// The node signature for creating this node
        /// </summary>
        private NodeActivation m_node_activation;

        /// <summary>
        /// Given this function description
        /// create an instance of this function as a FBD node.
        /// </summary>
        /// <param name="guid">The unique id of this node</param>
        public abstract FunctionNode CreateInstance(Guid guid);

        /// <summary>
        /// Tests if a given node has the same type than this description.
        /// </summary>
        /// <param name="node">The node.</param>
        /// <returns></returns>
        public abstract bool TypeEquals(FunctionNode node);


        /// <summary>
        /// Gets the FBD group (if any) that this FBD function belongs to.
        /// </summary>
        /// <value>The group.</value>
        public string Group => m_group;

        /// <summary>
        /// Gets name of this FBD function.
        /// </summary>
        /// <value>The name.</value>
        public string Name => m_name;

        /// <summary>
        /// Gets the description that describes this FBD function.
        /// </summary>
        /// <value>The description.</value>
        public string Description => m_description;

        /// <summary>
        /// Gets the help keyword.
        /// </summary>
        /// <value>The help keyword.</value>
        public string HelpKeyword => m_help_keyword;

        /// <summary>
        /// Gets the help file.
        /// </summary>
        /// <value>The help file.</value>
        public string HelpFile => m_help_file;

        /// <summary>
        /// Gets the node signature used for creating this node,
        /// </summary>
        /// <value>The node activation.</value>
        public NodeActivation NodeActivation => m_node_activation;


        /// <summary>
        /// Initializes a new instance of the <see cref="FBDDescription"/> class.
        /// </summary>
        /// <param name="group">The FBD group (if any) that this FBD function belongs to.</param>
        /// <param name="name">The name of this FBD function.</param>
        /// <param name="description">The description that describes this FBD function.</param>
        /// <param name="help_keyword">The help keyword.</param>
        /// <param name="help_file">The help file.</param>
        /// <param name="node_activation">The node signature used for creating this node</param>
        public FBDDescription(string group, string name, string description, 
			string help_keyword, string help_file, NodeActivation node_activation)
        {
            m_group = group;
            m_name = name;
            m_description = description;
            m_help_keyword = help_keyword;
            m_help_file = help_file;
            m_node_activation = node_activation;
        }

        /// <summary>
        /// Returns the string of this description.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // Returns the name only, which makes lists of descriptions display the function name.
            return m_name;
        }
    }
}
