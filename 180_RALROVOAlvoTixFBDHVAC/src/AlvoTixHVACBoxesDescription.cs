/*
 * Describes one function-block type to the FBD engine by holding a single prototype node. Every
 * instance it creates is a clone of that prototype under the caller's guid, and type checks are
 * delegated to the prototype. When a node activation is supplied, it is passed to the base
 * description and also applied to the prototype before any instance is cloned from it.
 */
using RALROVO.EvaluationEngine.FBD;

namespace RALROVO.AlvoTix.FBDHVAC
{
    internal class AlvoTixHVACBoxesDescription : FBDDescription
    {
        /// <summary>
        /// Relative path of the help file; it is passed to the base constructor for every
        /// description built by this class.
        /// </summary>
        private const string HELP_FILE = "Help\\AlvoTix.chm";

        /***************************** Constructors ********************************/

        internal AlvoTixHVACBoxesDescription(string group, string name, string description, string help_keyword, NodeActivation node_activation,
            FunctionNode pattern_node)
            : base(group, name, description, help_keyword, HELP_FILE, node_activation)
        {
            m_pattern = pattern_node;
            // The shorter constructor passes null here, so no subfunction is activated on the
            // prototype in that case.
            if (node_activation != null)
            {
                m_pattern.ActivateSubfunction(node_activation);
            }
        }

        internal AlvoTixHVACBoxesDescription(string group, string name, string description, string help_keyword, FunctionNode pattern_node)
            : this(group, name, description, help_keyword, null, pattern_node) { }

        /******************************** FBDType ***********************************/

        public override FunctionNode CreateInstance(System.Guid guid)
        {
            // Callers never receive the prototype itself, only a clone of it carrying the supplied
            // guid.
            return m_pattern.VirtualClone(guid);
        }

        public override bool TypeEquals(FunctionNode node)
        {
            return m_pattern.TypeEquals(node);
        }

        /********************** Private implementation **************************/

        private FunctionNode m_pattern;
    }
}
