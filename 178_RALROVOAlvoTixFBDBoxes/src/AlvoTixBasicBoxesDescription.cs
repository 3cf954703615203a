using RALROVO.EvaluationEngine.FBD;

namespace RALROVO.AlvoTix.FBDBoxes
{
    /// <summary>
    /// A catalogue entry of the basic box library: its place in the menu, its description and a
    /// pattern node that new boxes are cloned from (shaped as the HVAC library's description).
    /// </summary>
    internal class AlvoTixBasicBoxesDescription : FBDDescription
    {
        private const string HELP_FILE = "Help\\AlvoTix.chm";

        internal AlvoTixBasicBoxesDescription(string group, string name, string description, string help_keyword, NodeActivation node_activation,
            FunctionNode pattern_node)
            : base(group, name, description, help_keyword, HELP_FILE, node_activation)
        {
            m_pattern = pattern_node;
            if (node_activation != null)
            {
                m_pattern.ActivateSubfunction(node_activation);
            }
        }

        internal AlvoTixBasicBoxesDescription(string group, string name, string description, string help_keyword, FunctionNode pattern_node)
            : this(group, name, description, help_keyword, null, pattern_node) { }

        public override FunctionNode CreateInstance(System.Guid guid)
        {
            return m_pattern.VirtualClone(guid);
        }

        public override bool TypeEquals(FunctionNode node)
        {
            return m_pattern.TypeEquals(node);
        }

        private FunctionNode m_pattern;
    }
}
